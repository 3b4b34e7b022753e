/*
 * Serializable login setting flag; because EmitDefaultValue is off, a false UsePasswordless is
 * left out of the output entirely.
 */
using System.Runtime.Serialization;

namespace CaltaVex.Models.Server.RESTful
{
  [DataContract(Namespace = "http://vendor.example/v9.0/")]
  public class ClientLoginSettingResponse
  {
    [DataMember(EmitDefaultValue = false)]
    public bool UsePasswordless { get; set; }
  }
}
