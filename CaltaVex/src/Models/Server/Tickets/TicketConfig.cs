/*
 * Describes one new-ticket template and chooses the screen that opens it. Create returns a bare
 * new-ticket view model for a null config, otherwise a config-based or form view model, depending
 * on a check of the two form URL parts.
 */
using Caliburn.Micro;
using CaltaVex.Common;
using CaltaVex.ViewModels;
using System;

namespace CaltaVex.Models.Server.Tickets
{
    public class TicketConfig
    {
        /// <summary>
        /// Shared static instance whose properties stay settable, so a change made through Default
        /// is seen by every user of it.
        /// </summary>
        public static readonly TicketConfig Default = new TicketConfig { DisplayName = "New Ticket" };

        public static Screen Create(TicketConfig config)
        {
            if (null == config)
            {
                return new NewTicketViewModel();
            }

            // When NetEx.AnyNullOrWhiteSpace returns true for these two parts, the config-based
            // view is used; otherwise the form view.
            if (NetEx.AnyNullOrWhiteSpace(
                config.FormUrlPath,
                config.FormUrlQuery))
            {
                return new NewTicketViewModel(config);
            }

            return new NewTicketFormViewModel(config);
        }

        public Int32 TicketConfigID { get; set; }

        public String DisplayName { get; set; }

        public String SummaryTemplate { get; set; }

        public String ProblemDescriptionTemplate { get; set; }

        public String FormUrlPath { get; set; }

        public String FormUrlQuery { get; set; }
    }
}
