/*
 * Carries two DateTime values, Start and End, with no check that Start comes first.
 */
using System;

namespace CaltaVex.Models.Server.Tickets
{
    public class WorkingHoursDefinition
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
