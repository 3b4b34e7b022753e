/*
 * Phone entry data; at runtime every property starts unset, while Caliburn.Micro's design mode
 * gets sample values for previews.
 */
using Caliburn.Micro;

namespace CaltaVex.Models.Server.General {
    public class PhoneDetail {
        /// <summary>
        /// One shared zero-length array, reusable instead of allocating a new empty one.
        /// </summary>
        public static readonly PhoneDetail[] EmptyArray = new PhoneDetail[0];

        public PhoneDetail() {
            if( Execute.InDesignMode ) {
                TypeName = "Direct Test";
                IsDefault = true;
            }
        }

        public string Id { get; set; }
        public string TypeId { get; set; }
        public string TypeName { get; set; }
        public string Phone { get; set; }
        public string Ext { get; set; }
        public bool IsDefault { get; set; }
    }
}
