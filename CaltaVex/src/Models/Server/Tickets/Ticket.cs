/*
 * Carries one ticket's data as plain settable properties, with no logic or validation of its own.
 * Flat display fields such as status, priority and board name sit beside collections of timeline
 * items and working-hours definitions.
 */
using CaltaVex.Common;
using ServiceStack.DataAnnotations;
using System;
using System.Collections.Generic;

namespace CaltaVex.Models.Server.Tickets
{
    public class Ticket
    {
        public Int32 TicketId { get; set; }

        public String TicketNumber { get; set; }

        public String Summary { get; set; }

        public String CompanyName { get; set; }

        public String Phone { get; set; }

        /// <summary>
        /// Nullable, so a ticket may have no contact id at all.
        /// </summary>
        public Int32? ContactId { get; set; }

        public String ContactName { get; set; }

        public String ContactUserId { get; set; }

        public String MachineName { get; set; }

        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DateEntered { get; set; }

        public String Email { get; set; }

        public String EnteredBy { get; set; }

        public String Status { get; set; }

        public String Priority { get; set; }

        public String PriorityColor { get; set; }

        public DateTime? LastUpdated { get; set; }

        public String TicketType { get; set; }

        public String TicketSubType { get; set; }

        /// <summary>
        /// These flags are independent booleans; nothing here keeps CanClose, CanReopen and
        /// IsClosed consistent with each other or with DateClosed.
        /// </summary>
        public Boolean CanClose { get; set; }

        public Boolean CanReopen { get; set; }

        public Boolean IsClosed { get; set; }

        public DateTime? DateClosed { get; set; }

        public Boolean IsFlagged { get; set; }

        public Boolean CanFastTrack { get; set; }

        public Boolean IsApprovalRequired { get; set; }

        public Int32 CompanyId { get; set; }

        public Int32 BoardId { get; set; }

        /// <summary>
        /// Neither collection is initialised here, so both stay null until assigned.
        /// </summary>
        public ICollection<TicketTimelineItem> TicketTimelineItems { get; set; }

        public ICollection<WorkingHoursDefinition> WorkingHours { get; set; }

        public String BoardName { get; set; }

        public String RoomId { get; set; }

        public Boolean HasChatHistory { get; set; }
    }
}
