/*
 * Keeps every known device in a two-level table, keyed first by DeviceType and then by device id,
 * and shares one store through GetInstance. Every method that touches the tables locks the outer
 * table's SyncRoot, so lookups, listing and disposal see both levels consistently. Devices enter
 * through AddDevice and leave through RemoveDevice, or all at once through Dispose or Clear, which
 * also dispose the stored devices. Lookups by id alone and by socket scan every type bucket.
 */
using ObtaNo.Util.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using ObtaNo.IO;

namespace ObtaNo.Devices
{
	public class DeviceStore : IDisposable, IDeviceStore
	{
		private static ILogger log = LoggerFactory.GetLogger ("DeviceStore");
		
		private static IDeviceStore instance;
		private static readonly object instanceLock = new object ();
		
		/// <summary>
		/// Maps DeviceType to an inner synchronized Hashtable of device id to BMDevice; the inner
		/// tables are created in AddDevice and are only used here while the outer SyncRoot is held.
		/// </summary>
		protected Hashtable devices = Hashtable.Synchronized (new Hashtable ());
		
		
		public DeviceStore ()
		{
		}
	
		public static IDeviceStore GetInstance ()
		{
			// The lock makes the null check and the assignment one step, so concurrent first calls
			// get the same store.
			lock (instanceLock) {
				if (instance == null) {
					IDeviceStore d = new DeviceStore ();
					instance = d;
					return d;
				} else {
					
					return instance;
				}
			}
		}
	
		public void Dispose ()
		{
			// Disposes the non-null devices in each bucket, then empties the buckets and the outer
			// table; the shared instance is left in place.
			lock (devices.SyncRoot) {
				IDictionaryEnumerator typeEnum = devices.GetEnumerator ();
				while (typeEnum.MoveNext()) {
					Hashtable idToDevice = (Hashtable)typeEnum.Value;
					IDictionaryEnumerator t = idToDevice.GetEnumerator ();
					while (t.MoveNext()) {
						BMDevice device = (BMDevice)t.Value;
						if (device != null) {
							device.Dispose ();
						}
					}
				
					idToDevice.Clear ();
				}
		
				devices.Clear ();
			}
		}
	
		public void AddDevice (BMDevice device)
		{
			// A null id is rejected before locking because the id is the inner key.
			if (device.GetDeviceId () == null) {
				throw new Exception ("Trying to add a device to the DeviceStore without a valid id");
			}
			lock (devices.SyncRoot) {
				DeviceType deviceType = device.GetDeviceType ();
	
				// first check if a device of this type is already in the hash
				if (!devices.ContainsKey (deviceType)) {
					// populate the map
					log.Debug ("adding the device: " + deviceType + " " + device.GetDeviceId ());
					// A type's bucket is created with its first device, and RemoveDevice does not
					// remove it even after it empties.
					devices.Add (deviceType, Hashtable.Synchronized (new Hashtable ()));
				}
	
				// now get the device id map for this type
				Hashtable idMap = (Hashtable)devices [deviceType];
	
				// A second device whose id is already in the bucket is ignored with a warning; the
				// stored device is kept, not replaced.
				if (idMap.ContainsKey (device.GetDeviceId ())) {
					log.Warn ("Trying to add a device to the DeviceStore that's already in there!");
					return;
				}
	
				idMap.Add (device.GetDeviceId (), device);
			}
		}
	
		public void RemoveDevice (BMDevice device)
		{
			lock (devices.SyncRoot) {
				DeviceType deviceType = device.GetDeviceType ();
				
				// An unknown type or an unknown id is a no-op.
				if (devices.ContainsKey (deviceType)) {
					
				
					Hashtable idMap = (Hashtable)devices [deviceType];
		
					// Remove the device
					idMap.Remove (device.GetDeviceId ());
				}
			}
		}
	
		public bool ContainsDevice (BMDevice device)
		{
			lock (devices.SyncRoot) {
				if (!devices.ContainsKey (device.GetDeviceType ())) {
					return false;
				}
	
				Hashtable idMap = (Hashtable)devices [device.GetDeviceType ()];
				return idMap.ContainsKey (device.GetDeviceId ());
			}
		}
	
		/// <summary>
		/// Linear scan of every bucket, so a matching id under any type returns true.
		/// </summary>
		public bool ContainsDevice (string id)
		{
			lock (devices.SyncRoot) {
				IDictionaryEnumerator typeEnum = devices.GetEnumerator ();
	
				while (typeEnum.MoveNext()) {
					Hashtable idMap = (Hashtable)typeEnum.Value;
					
					IDictionaryEnumerator t = idMap.GetEnumerator ();
					while (t.MoveNext()) {
						
						BMDevice dev = (BMDevice)t.Value;
						if (dev.GetDeviceId () == id) {
							return true;
						}
					}
				}
				return false;
			}
		}
	
		public BMDevice GetDevice (DeviceType type, string id)
		{
			lock (devices.SyncRoot) {
				if (devices.ContainsKey (type)) {
					Hashtable idMap = (Hashtable)devices [type];
			
					// Walks the bucket comparing each stored device's own id instead of looking up
					// the key; returns null if the type or the id is absent.
					IDictionaryEnumerator t = idMap.GetEnumerator ();
				
					BMDevice dev;
					while (t.MoveNext()) {
						dev = (BMDevice)t.Value;
						if (dev.GetDeviceId () == id) {
							return dev;
						}
					}
				}
				return null;
			}
		}
	
		/// <summary>
		/// Returns the first match in whatever order the Hashtables enumerate, so if two types
		/// share an id, which device comes back is not fixed.
		/// </summary>
		public BMDevice GetDevice (string id)
		{
			lock (devices.SyncRoot) {
				IDictionaryEnumerator typeEnum = devices.GetEnumerator ();
	
				while (typeEnum.MoveNext()) {
					Hashtable idMap = (Hashtable)typeEnum.Value;
					
					IDictionaryEnumerator t = idMap.GetEnumerator ();
					while (t.MoveNext()) {
						BMDevice dev = (BMDevice)t.Value;
						if (dev.GetDeviceId () == id) {
							return dev;
						}
					}
				}
				return null;
			}
		}
	
		public BMDevice[] ToArray ()
		{
			List<BMDevice> list = ToList ();
			BMDevice[] devs = new BMDevice[list.Count];
			list.CopyTo (devs);
			return devs;
		}
	
		public BMDevice[] GetDevicesOfType (DeviceType device)
		{
			lock (devices.SyncRoot) {
				if (devices.ContainsKey (device)) {
					// The array is sized from the bucket count under the lock, so the enumeration
					// fills it exactly; an unknown type yields an empty array, never null.
					BMDevice[] devicesByType = new BMDevice[((Hashtable)devices [device]).Count];
				
				
					Hashtable idMap = (Hashtable)devices [device];
					
					IDictionaryEnumerator t = idMap.GetEnumerator ();
					int count = 0;
					while (t.MoveNext()) {
						devicesByType [count] = (BMDevice)t.Value;
						count++;
					}
					return devicesByType;
				} else {
					return new BMDevice[0];
				}
			}
		}
		
		public BMDevice GetDeviceBySocket(BMSocket socket) {
			lock(devices.SyncRoot)
			{
				IDictionaryEnumerator typeEnum = devices.GetEnumerator();
				while (typeEnum.MoveNext()) {
					Hashtable idMap = (Hashtable)typeEnum.Value;
					
					IDictionaryEnumerator t = idMap.GetEnumerator();
					while (t.MoveNext()) {
						BMDevice dev = (BMDevice)t.Value;
						// Compares with == and returns the first device whose socket matches, or
						// null.
						if(dev.GetSocket() == socket)
						{
							return dev;
						}
					}
				}
				return null;
			}
		}
		
		/// <summary>
		/// Returns a new list, so callers may iterate it while the store changes.
		/// </summary>
		public List<BMDevice> ToList ()
		{
			lock (devices.SyncRoot) {
				List<BMDevice> list = new List<BMDevice> ();
				IDictionaryEnumerator typeEnum = devices.GetEnumerator ();
	
				while (typeEnum.MoveNext()) {
				
					Hashtable idMap = (Hashtable)typeEnum.Value;
					IDictionaryEnumerator t = idMap.GetEnumerator ();
					while (t.MoveNext()) {
						list.Add ((BMDevice)t.Value);
					}
				}
				return list;
			}
		}
	
		/// <summary>
		/// Disposes every device and empties the table under the outer lock, then sets the shared
		/// instance to null; GetInstance afterwards creates a new store.
		/// </summary>
		public void Clear ()
		{
			lock (devices.SyncRoot) {
				foreach (Hashtable idMap in devices.Values) {
					
					IDictionaryEnumerator t = idMap.GetEnumerator ();
					while (t.MoveNext()) {
						BMDevice dev = (BMDevice)t.Value;
						dev.Dispose ();
					}
					
					idMap.Clear ();
				}
				
				devices.Clear ();
			}
			instance = null;
		}
	
		public int Size ()
		{
			int size = 0;
			lock (devices.SyncRoot) {
				foreach (Hashtable idMap in devices.Values) {
					
					size += idMap.Count;
				}
			}
			return size;
		}
	}
}
