/*
 * Extension checks on a notification's Priority flags for the dismiss and support marks; a null
 * notification reports false.
 */
using BrideMex.Messaging.ServiceModel.Notify;

namespace CaltaVex.Models.Server.Notifications
{
  public static class NotificationExt
  {
    public static bool IsRequireDismiss(this Notification notification)
    {
      // Masking and then comparing requires every bit of the constant to be set, not just any one
      // of them.
      return notification != null && (notification.Priority & Constants.PriorityDismiss) == Constants.PriorityDismiss;
    }

    public static bool IsRequireSupport(this Notification notification)
    {
      return notification != null && (notification.Priority & Constants.PrioritySupport) == Constants.PrioritySupport;
    }
  }
}
