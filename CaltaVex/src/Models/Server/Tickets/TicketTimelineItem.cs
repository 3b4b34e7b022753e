/*
 * Holds one entry on a ticket's timeline, linked back to its ticket through TicketId.
 */
using ServiceStack.DataAnnotations;
using System;

namespace CaltaVex.Models.Server.Tickets
{
    public class TicketTimelineItem
    {
        public Int32 ItemId { get; set; }

        public Int32 DetailId { get; set; }

        public Int32 TimeEntryId { get; set; }

        public Int32 TicketId { get; set; }

        public TimelineItemStates TimelineItemState { get; set; }

        public String[] Types { get; set; }

        public DateTime Timestamp { get; set; }

        public String Detail { get; set; }

        public String CreatedBy { get; set; }

        /// <summary>
        /// Always reads the float literal 0.2f widened to Double, which is close to but not exactly
        /// 0.2; assignments are ignored.
        /// </summary>
        public Double HeightValue
        {
            get { return 0.2f; }
            set { }
        }
    }
}
