/*
 * Address store persisted in Unity PlayerPrefs under "DNSAddresses" as an XML-serialized list of
 * address strings, loaded once in the constructor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.Net;
using System.IO;

using ObtaNo;

namespace ObtaNo
{
public class UnityDNSAddressStore:ObtaNo.IDNSAddressStore {
	
	XmlSerializer xsl = new XmlSerializer(typeof(List<string>));
	
	public List<string> addresses;
	
	public UnityDNSAddressStore(){
		if(PlayerPrefs.HasKey("DNSAddresses")){
			TextReader textReader = new StringReader(PlayerPrefs.GetString("DNSAddresses"));
			
			addresses = (List<string>) xsl.Deserialize(textReader);
		}else{
			addresses = new List<string>();
		}
	}
	
	/// <summary>
	/// Duplicates are detected by string comparison and ignored; otherwise the whole list is
	/// re-serialized and saved on each addition.
	/// </summary>
	public void addAddress(IPAddress address) {
			
		foreach(string aString in addresses){
			if(aString.ToString().Equals(address.ToString())) return;
		}
		
		addresses.Add(address.ToString());
		
		TextWriter textWriter = new StringWriter();
		xsl.Serialize(textWriter, addresses);
		PlayerPrefs.SetString("DNSAddresses", textWriter.ToString());
	}
	
	public void removeAddress(IPAddress address){
	}
	
	/// <summary>
	/// Each stored string is parsed back with IPAddress.Parse, in insertion order.
	/// </summary>
	public IPAddress[] getAddresses(){
		IPAddress[] result = new IPAddress[addresses.Count];
		
		for(int i = 0; i<addresses.Count; i++){
			result[i] = IPAddress.Parse(addresses[i]);
		}
		
		return result;
	}
}
}
