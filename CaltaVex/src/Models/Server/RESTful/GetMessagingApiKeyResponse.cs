/*
 * Response contract holding messaging connection details: a connection URL, Msp, a user auth id,
 * an API key, channel names and a StateBroadcast string.
 */
using System.Runtime.Serialization;

namespace CaltaVex.Models.Server.RESTful
{
  [DataContract(Namespace = "http://vendor.example/v9.0/")]
  public class GetMessagingApiKeyResponse
  {
    [DataMember(EmitDefaultValue = false)]
    public string ConnectionUrl { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string Msp { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string UserAuthId { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string ApiKey { get; set; }

    /// <summary>
    /// A null channel array is omitted from the output, but an empty array is still written because
    /// it is not the default value.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public string[] Channels { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string StateBroadcast { get; set; }
  }
}
