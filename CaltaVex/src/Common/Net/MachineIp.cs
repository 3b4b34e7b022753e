/*
 * Finds this machine's IPv4 address on the network that has a default gateway. FindGatewayDetail
 * walks the network interfaces and builds subnet bounds from the first interface that is up and
 * has an IPv4 gateway and mask. GetDefaultNetwork then resolves the host's own addresses through
 * DNS and keeps the first IPv4 one lying strictly inside those bounds. Any exception is logged and
 * becomes null, and IpAddress turns that null into an empty string.
 */
using ServiceStack.Logging;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using BrideMex.Common;

namespace CaltaVex.Common.Net
{
    /// <summary>
    /// Pairs the gateway's subnet bounds with the local address chosen inside them;
    /// GetDefaultNetwork sets Detail before DefaultIpv4.
    /// </summary>
    public class DefaultNetwork
    {
        private SubnetDetail detail;
        private IPAddress defaultIpv4;

        public SubnetDetail Detail
        {
            get { return detail; }
            set { detail = value; }
        }

        public IPAddress DefaultIpv4
        {
            get { return defaultIpv4; }
            set { defaultIpv4 = value; }
        }
    }

    public static class MachineIp
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (MachineIp));

        /// <summary>
        ///     Retrieve current machine's IP Address by wildcard gateway match
        /// </summary>
        public static string IpAddress
        {
            get
            {
                var dnw = Default;
                // DefaultIpv4 is never null here, because a network is only returned once an
                // address matched.
                return dnw == null ? string.Empty : dnw.DefaultIpv4.ToString();
            }
        }

        public static DefaultNetwork Default
        {
            // Each read queries the interfaces and DNS again and caches nothing, so two reads can
            // differ.
            get { return GetDefaultNetworkWithException(); }
        }

        private static DefaultNetwork GetDefaultNetworkWithException()
        {
            try {
                // Errors from interface enumeration or DNS are swallowed here, so callers get the
                // same null for a failure as for no matching network.
                return GetDefaultNetwork();
            }
            catch (Exception ex) {
                Log.Warn("Retrieve Default Network Encounter Error", ex);
                return null;
            }
        }

        private static DefaultNetwork GetDefaultNetwork()
        {
            SubnetDetail gateWayDetail = FindGatewayDetail();
            if (gateWayDetail == null) return null;

            // The addresses come from resolving the machine's own name, not from the interface
            // found above, so any local IPv4 address inside the gateway's subnet can be chosen.
            IPAddress[] ipaListInMachine = Dns.GetHostAddresses(Dns.GetHostName());
            var result = new DefaultNetwork {Detail = gateWayDetail};
            foreach (IPAddress address in ipaListInMachine.Where(address => address.AddressFamily == AddressFamily.InterNetwork)) {
                // The first IPv4 address of this host inside the gateway's subnet is chosen.
                result.DefaultIpv4 = NetworkAssist.IsIpInRange(gateWayDetail, address) ? address : null;
                if (result.DefaultIpv4 != null) return result;
            }
            // Reached when no IPv4 host address lies strictly between the subnet id and the
            // broadcast address.
            return null;
        }

        private static SubnetDetail FindGatewayDetail()
        {
            NetworkInterface[] interfaceList = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var networkInterface in interfaceList) {
                IPInterfaceProperties ipProperty = networkInterface.GetIPProperties();
                GatewayIPAddressInformationCollection gatewayInformations = ipProperty.GatewayAddresses;
                UnicastIPAddressInformationCollection unicastInformations = ipProperty.UnicastAddresses;
                var gatewayAddress = FindIpv4GatewayAddress(gatewayInformations);
                var subnetMask = FindIpv4Subnetmask(unicastInformations);

                // Interfaces that are down or lack an IPv4 gateway or mask are skipped; the first
                // usable one wins.
                if (networkInterface.OperationalStatus != OperationalStatus.Up || NetEx.AnyNull(gatewayAddress, subnetMask)) continue;

                var result = NetworkAssist.GetSubnetDetail(gatewayAddress, subnetMask);
                if (result != null) return result;
            }
            return null;
        }

        private static IPAddress FindIpv4Subnetmask(UnicastIPAddressInformationCollection unicastInformations)
        {
            if (unicastInformations == null || unicastInformations.Count == 0) return null;
            // Uses the mask of the interface's first IPv4 unicast address.
            return
                unicastInformations.Where(
                    unicastInfo => unicastInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(unicastInfo => unicastInfo.IPv4Mask)
                    .FirstOrDefault();
        }

        private static IPAddress FindIpv4GatewayAddress(GatewayIPAddressInformationCollection gatewayInformation)
        {
            // A list holding only IPv6 gateways also gives null through FirstOrDefault.
            if (gatewayInformation == null || gatewayInformation.Count == 0)
                return null;

            return
                gatewayInformation.Select(gatewayInfo => gatewayInfo.Address)
                    .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
