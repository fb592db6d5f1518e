/*
 * Polls a web registry every 4000 ms for the device list and raises DiscoveryComplete with each
 * list that is not null. Each tick builds a new WebGetDevicesOperation for the current HostURL and
 * subscribes op_DiscoveryComplete to it.
 */
using System.Collections.Generic;
using System.Timers;
using ObtaNo;

namespace ObtaNo.Discovery
{
	public class WebDiscoveryService : AbstractDiscoveryService, IDiscoveryService
	{
		public static string HostURL = "http://203.0.113.10:8080/bmregistry/BMRegistry";

		public event DiscoveryCompleteEvent DiscoveryComplete;
		private Timer timer;

		public WebDiscoveryService()
			: base()
		{
			
			// Sets the base ping limit to a very large value.
			this.PingAliveTimer = 1000000000;
		}

		public WebDiscoveryService(string serviceURL) : this()
		{
			// HostURL is static, so this constructor changes the URL for every instance.
			HostURL = serviceURL;
		}

		public override void StartDiscovery()
		{
			// Each start creates a new timer; StopDiscovery only stops the most recent one.
			timer = new Timer(4000);
			timer.Elapsed += new ElapsedEventHandler(poll);
			timer.Start();

			base.StartDiscovery();
		}

		public override void StopDiscovery()
		{
			if (timer != null)
			{
				timer.Stop();
			}
			base.StopDiscovery();
		}

		private void poll(object sender, ElapsedEventArgs e)
		{
            AbstractDiscoveryService.logger.Debug("POLLING");
			IDiscoveryOperation operation = new WebGetDevicesOperation(HostURL);
			operation.DiscoveryComplete += new DiscoveryCompleteEvent(op_DiscoveryComplete);
			operation.Execute();
		}

		private void op_DiscoveryComplete(List<BMDevice> devices)
		{
			if (DiscoveryComplete != null && devices != null)
			{
				DiscoveryComplete(devices);
			}
		}
	}
}
