using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UccAPI
{
    /// <summary>
    /// Own implementation to determine the network adapter that is used when sending an infinite broadcast
    /// See: https://msdn.microsoft.com/en-us/library/windows/desktop/aa365915(v=vs.85).aspx
    /// See: https://msdn.microsoft.com/en-us/library/windows/desktop/aa365917(v=vs.85).aspx
    /// See: https://msdn.microsoft.com/en-us/library/windows/desktop/aa365921(v=vs.85).aspx
    /// </summary>
    internal class NetworkInterfaceHelper
    {
        private static Logger m_logger = null;

        /// <summary>
        /// Static initializer
        /// </summary>
        static NetworkInterfaceHelper()
        {
            m_logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Get best IP of own network interface
        /// </summary>
        /// <param name="addressString"></param>
        /// <returns></returns>
        internal static string GetBestOwnIp(string addressString)
        {
            IPAddress destination;
            if(IPAddress.TryParse(addressString, out destination) == false)
            {
                // Unparsable input gives null, while every failure after parsing gives an empty
                // string, so callers can tell the two apart.
                return null;
            }
            string ownIp = GetBestOwnIp(destination);
            m_logger.Info("Remote IP: {0}, best own IP: {1}", addressString, ownIp);
            return ownIp;
        }

        /// <summary>
        /// Try to find the best IP, that will succeed to connect
        /// </summary>
        /// <param name="destinationAddress"></param>
        /// <returns></returns>
        private static string GetBestOwnIp(IPAddress destinationAddress)
        {
            try
            {
                m_logger.Info("Destination: {0}", destinationAddress.ToString());

                uint interfaceIndex;
                // GetAddressBytes is in network order and BitConverter reads it little-endian, so
                // the uint keeps the bytes in the order the native API expects; an IPv6 address is
                // not rejected here and only its first four bytes are passed.
                int ret = IPHelperInvoke.GetBestInterface(BitConverter.ToUInt32(destinationAddress.GetAddressBytes(), 0), out interfaceIndex);
                if (ret != 0)
                {
                    m_logger.Error("Did not find best interface for destination {0}, error: {1}", destinationAddress.ToString(), ret);
                    // Non-zero is a Win32 error code from GetBestInterface.
                    return String.Empty;
                }

                MyAdapterInfo indexedInfo;
                // The cache is filled once at type initialization, so an interface that appeared
                // afterwards is reported here as not found.
                if (MyAdapterInfoCache.GetIndexedAdapterInfo((int)interfaceIndex, out indexedInfo) == false)
                {
                    m_logger.Error("Did not find interface with index {0}", interfaceIndex);
                    return String.Empty;
                }

                m_logger.Info("Best interface: Adapter {0}, {1}", indexedInfo.AdapterName, indexedInfo.AdapterDescription);

                // With one address there is nothing to choose, so the route lookup is skipped.
                if (indexedInfo.AddressList.Count == 1)
                {
                    string only = indexedInfo.AddressList[0];
                    m_logger.Info("Adapter {0}, {1} has one single IP address {2} -> take it as own IP address", indexedInfo.AdapterName, indexedInfo.AdapterDescription, only);
                    return only;
                }

                m_logger.Info("Adapter {0}, {1} has multiple IP addresses: {2}", indexedInfo.AdapterName, indexedInfo.AdapterDescription, indexedInfo.AddressList.Count);
                foreach (string address in indexedInfo.AddressList)
                {
                    m_logger.Info("Available IP address: {0}", address);
                }

                m_logger.Info("-> look for best route");
                int bestRouteInterfaceIndex = -1;
                // Only the next hop is used below; the returned interface index is logged but not
                // compared with the index from GetBestInterface.
                string bestRouteNextHop = GetBestRoute(destinationAddress, out bestRouteInterfaceIndex);
                string addressForCompare;
                if (MyAdapterInfoCache.IsNullIpAddress(bestRouteNextHop) == false)
                {
                    addressForCompare = bestRouteNextHop;
                    m_logger.Info("Find best matching own IP with next hop: {0} on interface {1}", addressForCompare, bestRouteInterfaceIndex);
                } else
                {
                    addressForCompare = destinationAddress.ToString();
                    m_logger.Info("Find best matching own IP with destination address: {0} on interface {1}", addressForCompare, bestRouteInterfaceIndex);
                }

                string best = string.Empty;
                int longestMatch = 0;
                foreach (string candidate in indexedInfo.AddressList)
                {
                    int match = 0;
                    for(int i = 0; i < addressForCompare.Length; i++)
                    {
                        if((i >= candidate.Length) || (candidate[i] != addressForCompare[i]))
                        {
                            break;
                        } else
                        {
                            ++match;
                        }
                    }
                    // Strict greater-than keeps the first candidate on a tie, so the order of
                    // AddressList decides between equally long prefixes.
                    if(match > longestMatch)
                    {
                        longestMatch = match;
                        best = candidate;
                    }
                }

                if (String.IsNullOrEmpty(best) == false)
                {
                    m_logger.Info("Longest match: {0}", best);
                    return best;
                } else if (indexedInfo.AddressList.Count > 0)
                {
                    m_logger.Info("Fallback to first address of best interface: {0}", indexedInfo.AddressList[0]);
                    return indexedInfo.AddressList[0];
                }
            } catch (System.Exception e)
            {
                m_logger.ErrorException("", e);
            }

            return String.Empty;
        }


        /// <summary>
        /// Use GetBestRoute(destination)
        /// See: https://msdn.microsoft.com/en-us/library/windows/desktop/aa365920(v=vs.85).aspx
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="interfaceIndex"></param>
        /// <returns></returns>
        private static String GetBestRoute(IPAddress destination, out int interfaceIndex)
        {
            interfaceIndex = -1;
            try
            {
                m_logger.Info("Destination: {0}", destination);

                // GetBestRoute takes a 32-bit IPv4 address, so other families are refused before
                // the bytes are converted.
                if (destination.AddressFamily != AddressFamily.InterNetwork)
                {
                    m_logger.Error("Destination IP is not IP4");
                    return String.Empty;
                }

                IPHelperInvoke.MIB_IPFORWARDROW bestRoute;
                // A source address of 0 lets Windows choose the route without a source
                // restriction.
                int ret = IPHelperInvoke.GetBestRoute(BitConverter.ToUInt32(destination.GetAddressBytes(), 0), 0, out bestRoute);
                if (ret != 0)
                {
                    m_logger.Error("Could not get best route to destination {0}, error {1}", destination, ret);
                    return String.Empty;
                }

                // dwForwardNextHop is an Int32 in network byte order; it is widened to long
                // without sign extension, as the IPAddress(long) constructor expects.
                IPAddress nextHop = IPAddressFromInt(bestRoute.dwForwardNextHop);
                IPAddress mask = IPAddressFromInt(bestRoute.dwForwardMask);

                // The interface index is set only on success; every failure path leaves it at -1.
                interfaceIndex = bestRoute.dwForwardIfIndex;

                m_logger.Info("Best route to {0}: next hop {1}, mask {2}, interface index: {3}", destination, nextHop, mask, interfaceIndex);

                return nextHop.ToString();
            } catch (System.Exception e)
            {
                m_logger.ErrorException("", e);
            }

            return String.Empty;
        }

        /// <summary>
        /// Widens the Int32 fields of MIB_IPFORWARDROW so they can go to the IPAddress(long)
        /// constructor.
        /// </summary>
        private static IPAddress IPAddressFromInt(int p)
        {
            return IPAddressFromInt((long)(uint)p);
        }

        private static IPAddress IPAddressFromInt(long p2)
        {
            return new IPAddress(p2);
        }
    }

    /// <summary>
    /// Wrapped adapter info
    /// </summary>
    internal class MyAdapterInfo    {
        /// <summary>
        /// Holds the adapter index as reported by GetAdaptersInfo; it is the key under which
        /// MyAdapterInfoCache stores this entry.
        /// </summary>
        private int m_index;
        private string m_adapterName;
        private string m_adapterDescription;
        /// <summary>
        /// The list is shared with the caller that built it, not copied; it is never null when
        /// built by RefreshAdapterInfos.
        /// </summary>
        private List<String> m_addresslist;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="index"></param>
        /// <param name="adapterName"></param>
        /// <param name="adapterDescription"></param>
        /// <param name="addressList"></param>
        internal MyAdapterInfo(int index, string adapterName, string adapterDescription, List<String> addressList)
        {
            m_index = index;
            m_adapterName = adapterName;
            m_adapterDescription = adapterDescription;
            m_addresslist = addressList;
        }

        internal int Index
        {
            get
            {
                return m_index;
            }
        }

        internal String AdapterName
        {
            get
            {
                return m_adapterName;
            }
        }

        internal string AdapterDescription
        {
            get
            {
                return m_adapterDescription;
            }
        }

        /// <summary>
        /// List of assigned IPs
        /// </summary>
        internal List<String> AddressList
        {
            get
            {
                return m_addresslist;
            }
        }
    }

    /// <summary>
    /// A utility class to build a MyAdapterInfo cache
    /// </summary>
    internal class MyAdapterInfoCache
    {
        private static Logger m_logger = null;
        /// <summary>
        /// Keyed by adapter index, which is the value GetBestInterface returns, so lookups need no
        /// search.
        /// </summary>
        private static ConcurrentDictionary<int, MyAdapterInfo> m_indexedIpAdapterInfos = null;

        /// <summary>
        /// Static initializer
        /// </summary>
        static MyAdapterInfoCache()
        {
            m_logger = NLog.LogManager.GetCurrentClassLogger();
            m_indexedIpAdapterInfos = new ConcurrentDictionary<int, MyAdapterInfo>();

            // Runs once on first use of the class; afterwards the cache only changes when
            // RefreshAdapterInfos is called again, so adapters added later are unknown to
            // GetBestOwnIp until then.
            RefreshAdapterInfos();
        }

        internal static bool GetIndexedAdapterInfo(int index, out MyAdapterInfo adapterInfo)
        {
            return m_indexedIpAdapterInfos.TryGetValue(index, out adapterInfo);
        }

        /// <summary>
        /// Check for no IP set
        /// </summary>
        /// <param name="candidate"></param>
        /// <returns></returns>
        internal static bool IsNullIpAddress(String candidate)
        {
            // Callers pass empty strings for failed lookups, so empty is treated the same as an
            // unset address.
            if(String.IsNullOrEmpty(candidate))
            {
                return true;
            }
            // Only this exact string counts as unset; other spellings of the zero address pass as
            // real addresses.
            if(candidate.Equals("0.0.0.0"))
            {
                return true;
            }
            return false;
        }

        internal static void RefreshAdapterInfos()
        {
            try
            {
                try
                {
                    // The first call uses a buffer for one adapter; on overflow GetAdaptersInfo
                    // writes the needed size back into bufferSize, which the reallocation then
                    // uses.
                    long bufferSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(IPHelperInvoke.IP_ADAPTER_INFO));
                    IntPtr pAdapterInfo = System.Runtime.InteropServices.Marshal.AllocHGlobal(new IntPtr(bufferSize));
                    int ret = IPHelperInvoke.GetAdaptersInfo(pAdapterInfo, ref bufferSize);
                    if (ret == IPHelperInvoke.ERROR_BUFFER_OVERFLOW)
                    {
                        // increase size as needed
                        pAdapterInfo = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(pAdapterInfo, new IntPtr(bufferSize));

                        // retry
                        ret = IPHelperInvoke.GetAdaptersInfo(pAdapterInfo, ref bufferSize);
                    }

                    // Contains pointer to current adapter info
                    IntPtr pEach = pAdapterInfo;

                    // Any failure of the retry, including a second overflow because adapters
                    // changed in between, leaves the cache unchanged and only frees the buffer.
                    if (ret == 0)
                    {
                        do
                        {
                            IPHelperInvoke.IP_ADAPTER_INFO myAdapterInfo = (IPHelperInvoke.IP_ADAPTER_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(
                                                    pEach, typeof(IPHelperInvoke.IP_ADAPTER_INFO));

                            m_logger.Info("Adapter {0}: {1}, {2}", myAdapterInfo.Index, myAdapterInfo.AdapterName, myAdapterInfo.AdapterDescription);

                            List<String> addressList = new List<string>();
                            {
                                // Now to find out all ip addresses associated with that same adapter.
                                try
                                {
                                    // The first address node is embedded in the adapter structure
                                    // itself; only the following nodes are reached through Next
                                    // pointers.
                                    IPHelperInvoke.IP_ADDR_STRING addrStr = myAdapterInfo.IpAddressList;
                                    do
                                    {
                                        String candidate = addrStr.IpAddress.Address;
                                        if(IsNullIpAddress(candidate) == false)
                                        {
                                            addressList.Add(candidate);
                                            m_logger.Info("Available IP address: {0}", candidate);
                                        }

                                        // stop when Next points to NULL
                                        if (addrStr.Next == IntPtr.Zero)
                                        {
                                            // exit loop
                                            break;
                                        }

                                        // next structure if any
                                        addrStr = (IPHelperInvoke.IP_ADDR_STRING)System.Runtime.InteropServices.Marshal.PtrToStructure(
                                         addrStr.Next, typeof(IPHelperInvoke.IP_ADDR_STRING));
                                    }
                                    while (true);
                                }
                                catch (System.Exception e)
                                {
                                    m_logger.ErrorException("", e);
                                }
                            }
                            MyAdapterInfo adapterInfo = new MyAdapterInfo(myAdapterInfo.Index, myAdapterInfo.AdapterName, myAdapterInfo.AdapterDescription, addressList);
                            // The indexer overwrites an existing entry with the same index, so a
                            // refresh replaces adapters but never removes ones that disappeared.
                            m_indexedIpAdapterInfos[myAdapterInfo.Index] = adapterInfo;
                            // move pointer
                            pEach = myAdapterInfo.Next;
                        } while (pEach != IntPtr.Zero);

                        {
                            // release memory
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(pAdapterInfo);
                        }
                    } else
                    {
                        // release memory
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(pAdapterInfo);
                    }
                }
                catch (System.Exception e)
                {
                    m_logger.ErrorException("", e);
                }
            }
            catch (System.Exception e)
            {
                m_logger.ErrorException("", e);
            }
            return;
        }

    }

    /// <summary>
    /// Helper classes to access OS IP adapter info
    /// See: https://www.codeproject.com/Tips/502485/Csharp-Code-to-Get-Network-Adapter-Information
    /// See https://social.msdn.microsoft.com/Forums/vstudio/en-US/24a2ccf9-f1c0-410d-925b-84286000bd47/enumerating-adapters-on-multihomed-systems-getadaptersinfo?forum=csharpgeneral
    /// See also https://community.sophos.com/products/secure-wireless/f/general-discussions/50191/sg-5x0-family-dhcp-system-error-111-during-static-ip-change
    /// </summary>
    public class IPHelperInvoke
    {
        //region 'Information taken from IPTypes.h'

        public const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
        /// <summary>
        /// The native arrays are these lengths plus four, which is why the SizeConst values add 4.
        /// </summary>
        public const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        public const int MAX_ADAPTER_NAME_LENGTH = 256;
        /// <summary>
        /// Win32 error code returned when the supplied buffer is too small.
        /// </summary>
        public const int ERROR_BUFFER_OVERFLOW = 111;

        /// <summary>
        /// CharSet.Ansi matches the single-byte strings in IP_ADAPTER_INFO, which ByValTStr fields
        /// read with the fixed sizes below.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref long pBufOutLen);

        [System.Runtime.InteropServices.DllImport("Iphlpapi.dll", SetLastError = true)]
        public static extern int GetBestInterface(UInt32 DestAddr, out UInt32 BestIfIndex);

        [System.Runtime.InteropServices.DllImport("Iphlpapi.dll", SetLastError = true)]
        public static extern int GetBestRoute(UInt32 dwDestAddr, UInt32 dwSourceAddr, IntPtr pBestRoute);

        [System.Runtime.InteropServices.DllImport("Iphlpapi.dll", SetLastError = true)]
        public static extern int GetBestRoute(uint dwDestAddr, uint dwSourceAddr, out MIB_IPFORWARDROW pBestRoute);

        [System.Runtime.InteropServices.DllImport("Iphlpapi.dll", SetLastError = true)]
        public static extern int GetBestInterfaceEx(byte[] socketAddress, out int pdwBestIfIndex);

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct IP_ADDRESS_STRING
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr,
                     SizeConst = 16)]
            public string Address;
        }
        //finally mapping the unmanaged structure to Managed C# struct.

        /// <summary>
        /// IP_ADAPTER_INFO structure
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa365918(v=vs.85).aspx
        /// The IP_ADAPTER_INFO structure contains information about a particular adapter. 
        /// This structure is part of the Iphlpapi.h header file.
        /// </summary>
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct IP_ADAPTER_INFO
        {
            /// <summary>
            /// Pointer to the next adapter in the list.
            /// </summary>
            public IntPtr Next;

            /// <summary>
            /// ComboIndex
            /// </summary>
            public Int32 ComboIndex;

            /// <summary>
            /// A null-terminated string that specifies the name of the adapter.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_NAME_LENGTH + 4)]
            public string AdapterName;

            /// <summary>
            /// A null-terminated string that contains the description of the adapter.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_DESCRIPTION_LENGTH + 4)]
            public string AdapterDescription;

            /// <summary>
            /// The length of the physical address for the adapter, in bytes.
            /// </summary>
            public UInt32 AddressLength;

            /// <summary>
            /// The the physical address (MAC) for the adapter.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
            public byte[] Address;

            /// <summary>
            /// The adapter index.
            /// </summary>
            public int Index;

            /// <summary>
            /// The type of adapter.
            /// </summary>
            public UInt32 Type;

            /// <summary>
            /// TRUE if DHCP is enabled on this adapter, otherwise FALSE.
            /// </summary>
            public UInt32 DhcpEnabled;

            /// <summary>
            /// Pointer to a linked list of IP address strings that specify the IP addresses for this adapter.
            /// </summary>
            public IntPtr CurrentIpAddress;

            /// <summary>
            /// IPv4 address.
            /// </summary>
            public IPHelperInvoke.IP_ADDR_STRING IpAddressList;

            /// <summary>
            /// Gatewar list.
            /// </summary>
            public IPHelperInvoke.IP_ADDR_STRING GatewayList;

            /// <summary>
            /// DHCP server.
            /// </summary>
            public IPHelperInvoke.IP_ADDR_STRING DhcpServer;

            /// <summary>
            /// Have WINS
            /// </summary>
            public bool HaveWins;

            /// <summary>
            /// Primary WINS server.
            /// </summary>
            public IPHelperInvoke.IP_ADDR_STRING PrimaryWinsServer;

            /// <summary>
            /// Secondary WINS server.
            /// </summary>
            public IPHelperInvoke.IP_ADDR_STRING SecondaryWinsServer;

            /// <summary>
            /// Lease obtained.
            /// </summary>
            public Int32 LeaseObtained;

            /// <summary>
            /// Lease expires.
            /// </summary>
            public Int32 LeaseExpires;
        } //IP_ADAPTER_INFO, *PIP_ADAPTER_INFO;

        /// <summary>
        /// IP_ADDR_STRING structure
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa366068(v=vs.85).aspx
        /// The IP_ADDR_STRING structure represents a node in a linked list of IPv4 addresses that are associated with an adapter. 
        /// This structure is returned by the GetAdaptersInfo function.
        /// This structure is part of the Iptypes.h header file.
        /// </summary>
        public struct IP_ADDR_STRING
        {
            /// <summary>
            /// Pointer to the next IPv4 address structure
            /// </summary>
            public IntPtr Next;

            /// <summary>
            /// Contains a null-terminated string that represents one IPv4 address that is bound to the adapter.
            /// </summary>
            public IPHelperInvoke.IP_ADDRESS_STRING IpAddress;

            /// <summary>
            /// Contains a null - terminated string that represents one IPv4 address filter for the IpAddress.
            /// </summary>
            public IPHelperInvoke.IP_ADDRESS_STRING IpMask;

            /// <summary>
            /// Reserved for future use.
            /// </summary>
            public Int32 Context;
        }

        /// <summary>
        /// Fields follow the native row in order; all are read as Int32 so addresses and masks
        /// arrive unchanged in network byte order.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct MIB_IPFORWARDROW
        {
            internal Int32 dwForwardDest;
            internal Int32 dwForwardMask;
            internal Int32 dwForwardPolicy;
            internal Int32 dwForwardNextHop;
            internal Int32 dwForwardIfIndex;
            internal Int32 dwForwardType;
            internal Int32 dwForwardProto;
            internal Int32 dwForwardAge;
            internal Int32 dwForwardNextHopAS;
            internal Int32 dwForwardMetric1;
            internal Int32 dwForwardMetric2;
            internal Int32 dwForwardMetric3;
            internal Int32 dwForwardMetric4;
            internal Int32 dwForwardMetric5;
        }

        //endregion
    } //class IPHelperInvoke
}
