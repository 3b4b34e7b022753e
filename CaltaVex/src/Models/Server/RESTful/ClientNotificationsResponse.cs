/*
 * Data contract for a set of notifications, a set of global notifications and their counts,
 * serialized under the same namespace as DdNotification.
 */
using CaltaVex.Models.Server.Notifications;
using System.Runtime.Serialization;

namespace CaltaVex.Models.Server.RESTful
{
  [DataContract(Namespace = DdNotification.Namespace)]
  public class ClientNotificationsResponse
  {
    [DataMember(EmitDefaultValue = false)]
    public DdNotification[] Notifications { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public DdNotification[] Globals { get; set; }

    /// <summary>
    /// Like every member here, a zero count is left out of the output rather than sent as 0, and a
    /// null array or id is left out too.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public int GlobalCount { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public int UnreadCount { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public int ReqTake { get; set; }

    [DataMember(EmitDefaultValue = false)]
    public string LastEvaluatedId { get; set; }
  }
}
