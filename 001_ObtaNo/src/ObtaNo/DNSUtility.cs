/*
 * Finds this machine's IP addresses, optionally merged into a persistent IDNSAddressStore, and
 * caches them. It then matches a remote address against them by prefix to decide whether a device
 * is on a reachable network.
 */
using System;
using System.Net;
using System.Collections.Generic;
using ObtaNo.Util.Logging;

namespace ObtaNo
{
	public class DNSUtility{
		
		static ILogger log = LoggerFactory.GetLogger("DNSUtility");
		
		public DNSUtility ()
		{
		}
		
		/// <summary>
		/// Filled only by the first read of AddressList and kept afterwards.
		/// </summary>
		private static IPAddress[] addressList;
		
		/// <summary>
		/// Must be set before AddressList is first read, or stored addresses never reach the cache.
		/// </summary>
		public static IDNSAddressStore addressStore;
		
		/// <summary>
		/// Addresses of this machine's host entry are added to the store when one is set, and the
		/// stored list, including ones from earlier runs, is returned instead of the live one.
		/// </summary>
		public static IPAddress[] GetIPAddressList()
		{
			IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
			IPAddress[] ipAddresses = hostEntry.AddressList;
			
			log.Debug("Hostname: {0}", hostEntry.HostName);
			
			foreach (IPAddress ip in ipAddresses)
			{
				log.Debug("Ipaddress: "+ip.ToString());
				if(addressStore != null){
					addressStore.addAddress(ip);
				}
			}

			return addressStore!=null? addressStore.getAddresses(): ipAddresses;
		}
		
		private static void CreateAddressList()
		{
			IPAddress[] newIPs = GetIPAddressList();
			
			addressList = newIPs;
			
		}

		public static IPAddress[] AddressList {
			get { if (addressList == null) CreateAddressList();
				return addressList; }
		}

		public static IPAddress Address {
			get {
				if (AddressList != null && AddressList.Length > 0) {
					return AddressList[0];
				}
				return null;
			}
		}
		
		public static IPAddress[] GetSubDomainAddressList(string address)
		{
			List<IPAddress> subdomainIps = new List<IPAddress> ();
			
			String subString = address.Substring(0, address.LastIndexOf("."));
			
			log.Debug("SUBDOMAIN HAS BEEN FOUND!!! "+subString);
			
			foreach(IPAddress ip in AddressList){
				if(ip.ToString().Contains(subString)){
					log.Debug("Adding this to the list: "+ip.ToString());
					subdomainIps.Add(ip);
				}
			}
			
			IPAddress[] result = new IPAddress [subdomainIps.Count];
			
			subdomainIps.CopyTo(result);
			
			return result;
		}
		
		/// <summary>
		/// True only when the device has an address and at least one local address shares its
		/// prefix.
		/// </summary>
		public static bool DeviceOnAvailableSubDomain(BMDevice device){
			return device.GetAddress()!=null && device.GetAddress().address!=null && GetSubDomainAddressList(device.GetAddress().address.ToString()).Length>0;
		}
	}
	
}
