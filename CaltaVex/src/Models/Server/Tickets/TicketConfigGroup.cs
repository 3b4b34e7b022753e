/*
 * Pairs a display name with an array of ticket configs.
 */
using System;

namespace CaltaVex.Models.Server.Tickets
{
    public class TicketConfigGroup
    {
        public String DisplayName { get; set; }

        public TicketConfig[] TicketConfigs { get; set; }
    }
}
