/*
 * Response contract listing notification ids with an optional unread count, sharing
 * DdNotification's namespace.
 */
using CaltaVex.Models.Server.Notifications;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CaltaVex.Models.Server.RESTful
{
  [DataContract(Namespace = DdNotification.Namespace)]
  public class NotificationReadResponse
  {
    [DataMember(EmitDefaultValue = false)]
    public ICollection<string> Ids { get; set; }

    /// <summary>
    /// Because the count is nullable, its default is null rather than 0, so a count of 0 is still
    /// written and only null is omitted.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public int? UnreadCount { get; set; }
  }
}
