/*
 * Wraps a PhoneDetail model for data binding: each property reads and writes straight through to
 * the model and raises a change notification on set. Selection is stored in the model's IsDefault
 * flag, and the item can be attached to a RadioGroup parent, which is consulted when it is
 * selected.
 */
namespace CaltaVex.ViewModels {
    using Caliburn.Micro;
    using CaltaVex.Models;
    using CaltaVex.Models.Server.General;

    public class PhoneDetailViewModel : PropertyChangedBase, IRadioItem<PhoneDetailViewModel>, IChild<RadioGroup<PhoneDetailViewModel>>, IChild {
        private readonly PhoneDetail _detail;

        public PhoneDetail Detail {
            get {
                return _detail;
            }
        }

        public string TypeName {
            get {
                return _detail.TypeName;
            }
            set {
                _detail.TypeName = value;
                NotifyOfPropertyChange(() => TypeName);
            }
        }

        public string Phone {
            get {
                return _detail.Phone;
            }
            set {
                _detail.Phone = value;
                NotifyOfPropertyChange(() => Phone);
            }
        }

        public string Ext {
            get {
                return _detail.Ext;
            }
            set {
                _detail.Ext = value;
                NotifyOfPropertyChange(() => Ext);
            }
        }

        public bool Selected {
            get {
                return _detail.IsDefault;
            }
            set {
                // Selecting with a parent attached goes through Parent.SelectOption; clearing, or
                // selecting with no parent, writes IsDefault directly.
                if (value && Parent != null) {
                    Parent.SelectOption(this);
                }
                else {
                    ChangeSelected(value);
                }
            }
        }

        public PhoneDetailViewModel() : this(null) { }

        public PhoneDetailViewModel(PhoneDetail phoneDetail) {
            // A null argument, including from the parameterless constructor, gets a fresh
            // PhoneDetail, so _detail is never null.
            _detail = phoneDetail ?? new PhoneDetail();
        }

        public RadioGroup<PhoneDetailViewModel> Parent { get; set; }

        object IChild.Parent {
            get {
                return Parent;
            }
            set {
                // A parent of any other type becomes null through the as cast instead of throwing.
                Parent = value as RadioGroup<PhoneDetailViewModel>;
            }
        }

        public void ChangeSelected(bool selected) {
            // Writes the flag without consulting Parent, then raises the notification under
            // Selected, the name bindings observe.
            _detail.IsDefault = selected;
            NotifyOfPropertyChange(() => Selected);
        }
    }
}
