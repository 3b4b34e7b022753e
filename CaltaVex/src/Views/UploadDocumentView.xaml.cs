using System.Windows;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of the upload dialog.
    /// </summary>
    public partial class UploadDocumentView : Window
    {
        public UploadDocumentView()
        {
            InitializeComponent();
        }
    }
}
