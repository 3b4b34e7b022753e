using System.Windows.Controls;

namespace CaltaVex.Views
{
    /// <summary>
    /// Code-behind only loads the XAML of the learning centre.
    /// </summary>
    public partial class LearningCentreView : UserControl
    {
        public LearningCentreView()
        {
            InitializeComponent();
        }
    }
}
