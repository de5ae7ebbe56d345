/*
 * Holds what auto-provisioning knows for one local IP and MAC address, plus the host address and
 * UCI port to use once a response arrives.
 */
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.jivesoftware.smackx.packet;
using org.xmlpull.v1;
using NLog;

using XmppConnection = org.jivesoftware.smack.Connection;

namespace UccAPI
{
	public class UccAutoProvisoningInfo
	{
		/// <summary>
		/// Starts with no response received, an empty host and UccAutoProvisioning's default port.
		/// </summary>
		internal UccAutoProvisoningInfo(System.Net.IPAddress localIpAddress, string macAddress)
		{
			LocalIpAddress = localIpAddress;
			MacAddress = macAddress;
			ReceivedAutoProvResponse = false;
			HostAddress = string.Empty;
			UciPort = UccAutoProvisioning.defaultUciPort;
		}

		public System.Net.IPAddress LocalIpAddress
		{
			get;
			set;
		}

		public string MacAddress
		{
			get;
			set;
		}

		public bool ReceivedAutoProvResponse
		{
			get;
			set;
		}

		public string HostAddress
		{
			get;
			set;
		}

		public int UciPort
		{
			get;
			set;
		}

		/// <summary>
		/// Empty until a host address has been set.
		/// </summary>
		public override string ToString()
		{
			return HostAddress;
		}
	}
}
