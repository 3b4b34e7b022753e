/*
 * Plain holder of four IP addresses: a host, its subnet mask, subnet ID and broadcast.
 */
using System.Net;

namespace CaltaVex.Common.Net {
  public class SubnetDetail {
    public IPAddress HostAddress { get; set; }
    public IPAddress SubnetMask { get; set; }
    public IPAddress SubnetId { get; set; }
    public IPAddress BroadcastAddress { get; set; }
  }
}
