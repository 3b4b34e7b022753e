namespace CaltaVex.ViewModels {
    using System;
    using System.Windows.Media;

    using Caliburn.Micro;

    /// <summary>
    /// Caliburn.Micro screen that collects one line of text; AddNote closes it only when Note is
    /// non-empty, and GetNote hands back the trimmed text.
    /// </summary>
    public class NoteViewModel : Screen {
        string _placeholderText;
        string _note;
        string _helpText;
        string _title;

        /// <summary>
        /// Leaves every field null, so CanAddNote and CanShowHelp both start false.
        /// </summary>
        public NoteViewModel() {
        }

        #region Construction & Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="NoteViewModel"/> class.
        /// </summary>
        public NoteViewModel(string caption, string placeholdertext) {
            // The caption is used as the screen's DisplayName.
            base.DisplayName = caption;
            this.PlaceholderText = placeholdertext;
        }

        #endregion

	    public ImageSource Icon {
            get { return AppBootstrapper.Icon; }
        }

        public string Title {
            get { return this._title; }
            set {
                // Unlike the other setters, Title raises no change event when the value is the
                // same.
                if (this._title == value) return;
                this._title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public string PlaceholderText {
            get { return this._placeholderText; }
            set {
                this._placeholderText = value;
                NotifyOfPropertyChange(() => this.PlaceholderText);
            }
        }

        public string Note {
            get { return this._note; }
            set {
                this._note = value;
                NotifyOfPropertyChange(() => this.Note);
                // CanAddNote is derived from Note, so its change is raised here to refresh the
                // AddNote guard.
                NotifyOfPropertyChange(() => this.CanAddNote);
            }
        }

        public bool CanAddNote {
            // A whitespace-only note such as "  " still counts as present.
            get { return !String.IsNullOrEmpty(Note); }
        }
        public void AddNote() {

            if (!this.CanAddNote) return;                            // bad case

            // Closes the screen with true as the dialog result; the returned task is not awaited.
            TryCloseAsync(true);                                    // all done
        }

        public string GetNote() {
            // "  hi " becomes "hi"; null and all-blank notes are returned unchanged.
            return String.IsNullOrWhiteSpace(Note) ? Note : Note.Trim();
        }

        #region ShowHelp
        public bool CanShowHelp {
            get { return !String.IsNullOrEmpty(HelpText); }
        }
        public string HelpText {
            get { return this._helpText; }
            set {
                this._helpText = value;

                NotifyOfPropertyChange(() => this.HelpText);
                // CanShowHelp depends on HelpText, so its change is raised as well.
                NotifyOfPropertyChange(() => this.CanShowHelp);
            }
        }
        #endregion

    }

}
