/*
 * Prompt window that shows a message and collects one line of text; Message and Value read and
 * write the XAML text boxes directly, and the OK and Cancel handlers report the choice through
 * DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CaltaVex.Controls
{
    /// <summary>
    /// Interaction logic for JSPrompt.xaml
    /// </summary>
    public partial class JSPrompt : Window
    {
        #region Constructor

        public JSPrompt()
        {
            // Must run before Message or Value are used, because they reach controls created from
            // the XAML.
            this.InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        public string Message
        {
            get { return this.txtMessage.Text; }
            set { this.txtMessage.Text = value; }
        }

        public string Value
        {
            // Holds the typed text whether OK or Cancel was chosen, so callers check DialogResult
            // first.
            get { return this.txtValue.Text; }
            set { this.txtValue.Text = value; }
        }

        #endregion Properties

        #region Event Handlers

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog, which
            // then returns false.
            DialogResult = false;
            this.Close();
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        #endregion Event Handlers
    }
}
