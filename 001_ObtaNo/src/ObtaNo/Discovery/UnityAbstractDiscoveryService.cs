/*
 * Watches the liveness of devices in the shared device store and raises DeviceKilled for a device
 * that has gone quiet, as a Unity component. The constructor starts a System.Timers timer whose
 * Elapsed event calls CheckAlive off the Unity main thread. That check compares each active
 * device's last alive time against one of two millisecond limits, chosen by connection state.
 * Subclasses supply StartDiscovery, StopDiscovery and extra KillDevice behaviour.
 */
using System;
using System.Timers;
using ObtaNo.Devices;
using ObtaNo.Util.Logging;
using ObtaNo;
using ObtaNo.IO;

namespace ObtaNo.Discovery
{
	public class UnityAbstractDiscoveryService : UnityEngine.MonoBehaviour, IDiscoveryService
	{
		protected static ILogger logger = LoggerFactory.GetLogger("AbstractDiscovery");

		public event DiscoveryCompleteEvent DiscoveryComplete;
		public event DeviceKilledEvent DeviceKilled;
		public event DeviceAddedEvent DeviceAdded;

		protected System.Timers.Timer checkAliveTimer;
		protected IDeviceStore deviceStore;

		/// <summary>
		/// Limits in milliseconds: KeepAliveTimer applies to CONNECTED devices and PingAliveTimer
		/// to all others.
		/// </summary>
		private int keepAliveTimer = (int)SettingsManager.MAX_KEEPALIVE_TIMER;
		private int pingAliveTimer = (int)SettingsManager.MAX_ALIVE_TIMER;

		public UnityAbstractDiscoveryService()
		{
			StartAliveTimer();
			deviceStore = DeviceStore.GetInstance();
		}

		public virtual void StartDiscovery() { }
		public virtual void StopDiscovery() { }
        public void Dispose()
        {
            logger.Debug("DISPOSING DISCOVERY SERVICE");
            StopDiscovery();
            if (checkAliveTimer != null)
            {
                checkAliveTimer.Stop();
            }
        }

		#region Class Variables

		protected int KeepAliveTimer
		{
			get { return keepAliveTimer; }
			set { keepAliveTimer = value; }
		}

		protected int PingAliveTimer
		{
			get { return pingAliveTimer; }
			set { pingAliveTimer = value; }
		}

		#endregion

		protected virtual void StartAliveTimer()
		{
			checkAliveTimer = new System.Timers.Timer((double)SettingsManager.ALIVE_TIMER_FREQ);
			checkAliveTimer.Elapsed += new ElapsedEventHandler(CheckAlive);
			checkAliveTimer.Start();
		}

		protected virtual void CheckAlive(object sender, ElapsedEventArgs e)
		{
			long now = DateTime.Now.Ticks;
			int maxTimer = 0;

			if (deviceStore.Size() > 0)
			{
				// The loop runs over a ToList snapshot, so the store can change while it runs.
				foreach (BMDevice device in deviceStore.ToList())
				{
					if (device.GetActive())
					{
						TimeSpan span = new TimeSpan(now - device.GetAlive().Ticks);

						if (device.GetConnectionState() != ConnectionState.CONNECTED)
						{
							maxTimer = PingAliveTimer;
						}
						else
						{
							maxTimer = KeepAliveTimer;

						}

						// Dividing ticks (100 ns) by 10000 gives milliseconds. For example,
						// 30,000,000 ticks is 3000 ms, which is over a 2500 ms limit, so the
						// device is killed.
						bool check = (span.Ticks / 10000 > maxTimer);
						if (check)
						{
							/****
							 * if the device has recently changed states, let the process take place (no need to prematurely disconnect)
							 */
							if (device.GetConnectionState() == ConnectionState.CONNECTED)
							{
								long timeSinceConnecting = now - device.GetConnectionTime().Ticks;
								TimeSpan connectTime = new TimeSpan(timeSinceConnecting);
								logger.Debug("Time since Connectiong: " + (timeSinceConnecting / 100000));
								// A CONNECTED device gets a 2000 ms grace period after its
								// connection time, so a recent state change is not cut off.
								if (connectTime.Ticks / 10000 < 2000)
								{
									continue;
								}
							}

							logger.Debug("No ping received for {0}ms [{1}ms]", span.Ticks / 10000, maxTimer);
							KillDevice(device);

							// At most one device is killed per timer tick; any other stale device
							// waits for the next tick.
							break;
						}
					}
				}
			}

		}

		public virtual void KillDevice(BMDevice device)
		{
			logger.Debug("Inside kilLDevice for AbstractDiscv");

			// With no subscriber the kill is only logged.
			if (DeviceKilled != null)
			{
				DeviceKilled(device);
			}
			else
			{
				logger.Debug("No DeviceKilled Found in AbstractDiscoveryService");
			}
		}


	}
}
