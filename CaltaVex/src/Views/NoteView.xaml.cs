using System.Windows;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of the note dialog.
    /// </summary>
    public partial class NoteView : Window
    {
        public NoteView()
        {
            InitializeComponent();
        }
    }
}
