/*
 * Receives OSC messages over UDP and keeps one pressed flag per input 0..4. Start opens the
 * connection with host and ports from Config and registers a handler for each address, prefix plus
 * index. Each message sets its index from whether the first value is above zero.
 */
using UnityEngine;

[RequireComponent(typeof(Osc), typeof(UDPPacketIO))]
public class OSCInput : MonoBehaviour
{
	Osc oscHandler;

	internal bool isConnected
	{
		get;
		private set;
	}

	internal bool[] inputs = new bool[5];

	private void Start()
	{
		UDPPacketIO udpSender = GetComponent<UDPPacketIO>();

		// The arguments are host, broadcast port and listener port, in that order.
		udpSender.init(
			Config.Get<string>(Config.Property.OscHost), 
			Config.Get<int>(Config.Property.OscBroadcastPort), 
			Config.Get<int>(Config.Property.OscListenerPort));

		oscHandler = GetComponent<Osc>();
		oscHandler.init(udpSender);

		for(int i = 0; i < inputs.Length; i ++)
		{
			// This registers the addresses prefix+"0" through prefix+"4", one per entry in inputs.
			oscHandler.SetAddressHandler(Config.Get<string>(Config.Property.OscMsgPrefix)+i, ReceiveMessage);
		}

		// Set last, so InputManager reads inputs only once all handlers are registered.
		isConnected = true;
	}

	public void ReceiveMessage(OscMessage oscMessage)
	{
		// Removing the prefix from the address leaves the index: prefix+"3" gives 3.
		int msgNo = int.Parse(oscMessage.Address.Replace(Config.Get<string>(Config.Property.OscMsgPrefix), string.Empty));
		inputs[msgNo] = (int) oscMessage.Values[0] > 0; // 1 means down, 0 means up
	}
}
