/*
 * Notification record whose Priority field is read as a bit set, with helpers testing flag bits
 * and checking expiry against the current UTC time.
 */
using System;

namespace CaltaVex.Models.Server.Notifications
{
    public class DdNotification : INotificationType
    {
        /// <summary>
        /// Data contract namespace of the support-desk service DTOs.
        /// </summary>
        public const string Namespace = "http://vendor.example/v9.0/";

        public string Id { get; set; }

        public DateTime CreateUtc { get; set; }

        public int Type { get; set; }

        public int TypeId { get; set; }

        public int Priority { get; set; }

        public string Message { get; set; }

        public DateTime? ExpiresUtc { get; set; }

        public bool Viewed { get; set; }


        public string Link { get; set; }

        public bool IsRequireDismiss()
        {
            // Bit test: true only when every bit of the constant is set in Priority, so other set
            // bits do not affect the result.
            return (Priority & Constants.PriorityDismiss) == Constants.PriorityDismiss;
        }

        public bool IsRequireSupport()
        {
            // Same bit test as IsRequireDismiss, applied to the support bit.
            return (Priority & Constants.PrioritySupport) == Constants.PrioritySupport;
        }

        public bool IsExpired()
        {
            // No expiry means never expired, and an expiry whose Kind is Local or Unspecified also
            // never counts as expired, so only a UTC-kind time earlier than now returns true.
            return ExpiresUtc.HasValue
                && ExpiresUtc.Value.Kind == DateTimeKind.Utc
                && ExpiresUtc.Value < DateTime.UtcNow;
        }
    }
}
