/*
 * Response contract that exposes an ETag, menu groups and menu items through IUiSettings, with
 * each menu entry paired with an int token by TokenValuePair.
 */
using System.Collections.Generic;
using CaltaVex.Models.Interface;
using System.Runtime.Serialization;

namespace CaltaVex.Models.Server.RESTful
{
  [DataContract(Namespace = "http://vendor.example/v9.0/")]
  public class GetClientUiResponse : IUiSettings
  {
    [DataMember(EmitDefaultValue = false)]
    public string ETag { get; set; }

    /// <summary>
    /// A null list is omitted from the serialized response.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public IList<TokenValuePair<int, MenuGroup>> MenuGroups { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public IList<TokenValuePair<int, MenuGroupItem>> MenuItems { get; set; }
  }
}
