/*
 * Request contract carrying a language and an ETag string; either one left null is omitted from
 * the serialized request.
 */
using System.Runtime.Serialization;

namespace CaltaVex.Models.Server.RESTful
{
  [DataContract(Namespace = "http://vendor.example/v9.0/")]
  public class GetClientUiRequest
  {
    [DataMember(EmitDefaultValue = false)]
    public string Lang { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string ETag { get; set; }
  }
}
