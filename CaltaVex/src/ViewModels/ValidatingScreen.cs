using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Caliburn.Micro;

namespace CaltaVex.ViewModels
{
    /// <summary>
    /// A screen whose properties carry System.ComponentModel.DataAnnotations attributes (such as
    /// [Required(ErrorMessage = ...)]). Validate() checks them all; the messages are also given
    /// to bound views through IDataErrorInfo.
    /// </summary>
    public class ValidatingScreen : Screen, IDataErrorInfo
    {
        /// <summary>
        /// True when every attributed property is valid. Raises a change of Error so a view
        /// showing it is brought up to date.
        /// </summary>
        public bool Validate()
        {
            var results = new List<ValidationResult>();
            var isValid = Validator.TryValidateObject(this, new ValidationContext(this), results, true);
            NotifyOfPropertyChange(() => Error);
            return isValid;
        }

        /// <summary>
        /// The messages of every invalid property, one per line; null when all are valid.
        /// </summary>
        public string Error
        {
            get
            {
                var results = new List<ValidationResult>();
                Validator.TryValidateObject(this, new ValidationContext(this), results, true);
                return ToMessage(results);
            }
        }

        /// <summary>
        /// The messages of the named property, one per line; null when it is valid or has no
        /// such property.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var property = GetType().GetProperty(columnName);
                if (property == null) return null;

                var results = new List<ValidationResult>();
                Validator.TryValidateProperty(property.GetValue(this),
                    new ValidationContext(this) { MemberName = columnName }, results);
                return ToMessage(results);
            }
        }

        private static string ToMessage(ICollection<ValidationResult> results)
        {
            return results.Count == 0 ? null : string.Join("\n", results.Select(result => result.ErrorMessage));
        }
    }
}
