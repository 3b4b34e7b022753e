/*
 * Holds one user's profile data, including name, phone, title, company and contact id, plus a set
 * of boolean flags used as display and feature switches, with full name derived from the two name
 * parts.
 */
namespace CaltaVex.Models.Server.General
{
    public class UserConfig
    {
        public string Username { get; set; }

        /// <summary>
        /// Nullable, so an unset contact id is distinct from zero.
        /// </summary>
        public int? ContactRecID { get; set; }

        public string Firstname { get; set; }

        public string Lastname { get; set; }

        public string FullName
        {
            // Joins the two parts with one space, and a null part formats as empty, so Firstname
            // "Ann" with a null Lastname gives "Ann " with a trailing space.
            get { return string.Format("{0} {1}", Firstname, Lastname); }
        }

        public string Phone { get; set; }

        public string Title { get; set; }

        public string Company { get; set; }

        public int CompanyId { get; set; }

        /// <summary>
        /// Each Show flag and NoScreenShot is a plain settable value; this class applies no rule
        /// between them.
        /// </summary>
        public bool ShowFastTrack { get; set; }

        public bool ShowApproval { get; set; }

        public bool ShowFlag { get; set; }

        public bool ShowInvoice { get; set; }

        public bool ShowConnectBooster { get; set; }

        public bool ShowLearning { get; set; }

        public bool ShowPaidInvoiceFilters { get; set; }

        public bool ShowAllTickets { get; set; }

        public bool ShowRecommendations { get; set; }

        public bool NoScreenShot { get; set; }

        public bool ShowChat { get; set; }

        public bool ShowNotifications { get; set; }
    }
}
