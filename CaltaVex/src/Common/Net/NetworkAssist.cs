/*
 * Works out the IPv4 subnet id and broadcast address from a host address and subnet mask, and
 * tests whether an address falls strictly between them. Addresses are handled as 4-byte arrays in
 * network order, and any address that is not 4 bytes, such as IPv6, gives null or false instead of
 * an error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using BrideMex.Common;

namespace CaltaVex.Common.Net
{
    public static class NetworkAssist
    {
        private static byte[] GetIpV4ByteArray(this IPAddress ipAddress)
        {
            byte[] address = ipAddress.GetAddressBytes();
            // IPv6 addresses give 16 bytes, so only IPv4 passes here.
            return address.Length == 4 ? address : null;
        }

        private static byte[] GetIpV4SubnetId(IList<byte> gateway, IList<byte> subnetMask)
        {
            var address = new byte[4];
            for (int i = 0; i < 4; i++) {
                address[i] = (byte) (gateway[i] & subnetMask[i]);
            }
            return address;
        }

        private static byte[] GetIpV4BroadcastId(IList<byte> subnetId, IList<byte> subnetMask)
        {
            var address = new byte[4];
            for (int i = 0; i < 4; i++) {
                address[i] = (byte) (subnetId[i] | subnetMask[i] ^ 255);
            }
            return address;
        }

        public static SubnetDetail GetSubnetDetail(IPAddress gateway, IPAddress subnetMask)
        {
            if (NetEx.AnyNull(gateway, subnetMask)) return null;

            var byteGateway = GetIpV4ByteArray(gateway);
            var byteSubnetMask = GetIpV4ByteArray(subnetMask);

            // A 16-byte gateway or mask becomes null above and stops here.
            if (NetEx.AnyNull(byteGateway, byteSubnetMask)) return null;

            var subnetId = GetIpV4SubnetId(byteGateway, byteSubnetMask);
            var broadcastId = GetIpV4BroadcastId(subnetId, byteSubnetMask);

            return new SubnetDetail
            {
                HostAddress = gateway,
                SubnetMask = subnetMask,
                SubnetId = new IPAddress(subnetId),
                BroadcastAddress = new IPAddress(broadcastId)
            };
        }

        /// <summary>
        /// A null detail or a detail missing any field is a caller error and throws. A null or
        /// non-IPv4 address is just reported as not in range.
        /// </summary>
        public static bool IsIpInRange(this SubnetDetail detail, IPAddress address)
        {
            if (detail == null) throw new ArgumentNullException("detail", "Subnet Detail cannot be null");

            if (address == null) return false;
            if (NetEx.AnyNull(detail.HostAddress, detail.SubnetMask, detail.SubnetId, detail.BroadcastAddress)) throw new ArgumentException("Subnet Detail is invalid");

            var ipByte = GetIpV4ByteArray(address);
            if (ipByte == null) return false;

            var subnetId = GetIpV4ByteArray(detail.SubnetId);
            var broadcastId = GetIpV4ByteArray(detail.BroadcastAddress);

            return GreaterThan(ipByte, subnetId) && LessThan(ipByte, broadcastId);
        }

        /// <summary>
        /// Compares the addresses byte by byte from the most significant byte. The first unequal
        /// byte decides, and fully equal addresses return false.
        /// </summary>
        private static bool GreaterThan(this IList<byte> source, IList<byte> target)
        {
            // brute compare 
            for (int i = 0; i < 4; i++) {
                var sourceByte = source[i];
                var targetByte = target[i];
                if (sourceByte < targetByte) return false; // source can't GreaterThan (even equal) to target
                if (sourceByte > targetByte) return true; // source is definitely GreaterThan target
                // otherwise continue check next byte
            }
            return false;
        }

        private static bool LessThan(this IList<byte> source, IList<byte> target)
        {
            // brute compare 
            for (int i = 0; i < 4; i++) {
                var sourceByte = source[i];
                var targetByte = target[i];
                if (sourceByte > targetByte) return false; // source can't LessThan (even equal) to target
                if (sourceByte < targetByte) return true; // source is definitely LessThan target
                // otherwise continue check next byte
            }
            return false;
        }
    }
}
