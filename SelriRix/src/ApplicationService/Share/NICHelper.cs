/*
 * Builds a NICList from the adapters the operating system reports. For each adapter it first finds
 * the first IPv6 unicast address, then makes one NIC per IPv4 unicast address, copying that IPv6
 * address, the MAC and the adapter type into each. Loopback entries are gathered separately and
 * appended after all others, so a caller reading the first entry gets a non-loopback address
 * whenever one exists.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// Lists the local adapters, one NIC per IPv4 address, loopback last.
    /// </summary>
    public class NICHelper
    {
        public NICHelper()
        {
        }

        public NICList GetNICList()
        {
            NICList nicList = new NICList();
            NICList loopback = new NICList();

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties properties = adapter.GetIPProperties();
                IPAddress ipv6 = null;
                // First pass: only the first IPv6 address in the list is kept, and an adapter
                // without one leaves IPv6 null on all its entries.
                foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
                {
                    if (ipv6 == null && address.Address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        ipv6 = address.Address;
                    }
                }

                foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
                {
                    // Only IPv4 addresses create entries, so an adapter that has only IPv6
                    // addresses adds nothing to the list.
                    if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }

                    NIC nic = new NIC();
                    nic.IPAddress = address.Address;
                    nic.SubnetMask = address.IPv4Mask;
                    nic.IPv6 = ipv6;
                    // PhysicalAddress.ToString gives hex digits without separators; an adapter
                    // with two IPv4 addresses yields two entries sharing this MAC and type.
                    nic.MAC = adapter.GetPhysicalAddress().ToString();
                    nic.Type = adapter.NetworkInterfaceType.ToString();

                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        loopback.Add(nic);
                    }
                    else
                    {
                        nicList.Add(nic);
                    }
                }
            }

            nicList.AddRange(loopback);
            return nicList;
        }
    }
}
