/*
 * Base discovery service that raises DeviceAdded, DiscoveryComplete and DeviceKilled for
 * subclasses and runs a keep-alive timer over the shared DeviceStore. On each tick it measures how
 * long each active device has gone without data and, once that passes the timeout for its
 * connection state, reports the device through KillDevice.
 */
namespace ObtaNo.Discovery
{
	using System;
	using System.Collections.Generic;
	using System.Timers;
	using ObtaNo.Devices;
	using ObtaNo.IO;
	using ObtaNo.Util.Logging;

	public class AbstractDiscoveryService : IDiscoveryService
	{
		protected static ILogger logger = LoggerFactory.GetLogger ("AbstractDiscovery");
		
		public event DiscoveryCompleteEvent DiscoveryComplete;
		public event DeviceKilledEvent DeviceKilled;
		public event DeviceAddedEvent DeviceAdded;
		
		protected bool closing = false;
		
		//Keep Alive
		protected Timer checkAliveTimer;
		
		protected IDeviceStore deviceStore;
		
		private int keepAliveTimer = SettingsManager.MAX_KEEPALIVE_TIMER;
		private int pingAliveTimer = SettingsManager.MAX_ALIVE_TIMER;
		
		public AbstractDiscoveryService ()
		{
			StartAliveTimer ();
			deviceStore = DeviceStore.GetInstance ();
		}
		
		public virtual void StartDiscovery ()
		{
			closing = false;
		}
		
		public virtual void StopDiscovery ()
		{
			// Only sets closing; the keep-alive timer keeps running until Dispose.
			closing = true;
		}


		public virtual void Dispose ()
		{
			StopDiscovery ();
			if (this.checkAliveTimer != null) {
				this.checkAliveTimer.Stop ();
			}
		}
		
		protected void HandleDeviceAdded (BMDevice device)
		{
			if (DeviceAdded != null) {
				DeviceAdded (device);
			}
		}
		
		protected void HandleDiscoveryComplete (List<BMDevice> devices)
		{
			if (DiscoveryComplete != null) {
				DiscoveryComplete (devices);
			}
		}
		
		protected int KeepAliveTimer {
			get {
				return this.keepAliveTimer;
			}
			set {
				this.keepAliveTimer = value;
			}
		}
		protected int PingAliveTimer {
			get {
				return this.pingAliveTimer;
			}
			set {
				this.pingAliveTimer = value;
			}
		}
		/// <summary>
		/// A System.Timers.Timer raises Elapsed on a thread-pool thread, so CheckAlive runs off the
		/// caller's thread.
		/// </summary>
		protected virtual void StartAliveTimer() {
			checkAliveTimer = new Timer(SettingsManager.ALIVE_TIMER_FREQ);
			checkAliveTimer.Elapsed += new System.Timers.ElapsedEventHandler(CheckAlive);
			checkAliveTimer.Start();
		}
		
		protected virtual void CheckAlive(object sender, ElapsedEventArgs e) {
			long currTimeInTicks = DateTime.Now.Ticks;
			if (deviceStore.Size() > 0) {
				// Iterates a snapshot from ToList, so devices added or removed during the check do
				// not disturb the loop.
				foreach(BMDevice device in deviceStore.ToList()) {
					if (device.GetActive() ) {
						TimeSpan dur = new TimeSpan(currTimeInTicks - device.GetAlive().Ticks);
						// Devices not yet connected are measured against PingAliveTimer and
						// connected ones against KeepAliveTimer, both in milliseconds.
						int timeoutDuration = (device.GetConnectionState() != ConnectionState.CONNECTED) ? PingAliveTimer : KeepAliveTimer;
						if(dur.Ticks / TimeSpan.TicksPerMillisecond > timeoutDuration) {
							//give a freshly connected device 2 seconds before it can be timed out
							if(device.GetConnectionState() == ConnectionState.CONNECTED) {
								long timeSinceConnectionInTicks = currTimeInTicks - device.GetConnectionTime().Ticks;
								TimeSpan timeSinceConnection = new TimeSpan(timeSinceConnectionInTicks);
								logger.Debug("Time since Connectiong: " + (timeSinceConnectionInTicks / TimeSpan.TicksPerMillisecond));
								// For example, a connected device that is silent past its timeout
								// but connected 1500 ms ago is skipped on this tick.
								if(timeSinceConnection.Ticks / TimeSpan.TicksPerMillisecond < 2000) {
									continue;
								}
							}
							logger.Debug("No data received for {0}ms [{1}ms]", dur.Ticks / TimeSpan.TicksPerMillisecond, timeoutDuration);
							KillDevice(device);
							// At most one device is reported per tick; any others wait for a later
							// tick.
							break;
						}
					}
				}				
			}
		}
		
		/// <summary>
		/// Only raises DeviceKilled; it does not remove the device from the store.
		/// </summary>
		public virtual void KillDevice (BMDevice device)
		{
			if (DeviceKilled != null) {
				DeviceKilled(device);
			}
		}
	}
}
