/*
 * Code-behind for a bar that starts at zero height and shows or hides itself by running
 * storyboards from its own resources whenever RequireApproval changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CaltaVex.Controls
{
    /// <summary>
    /// Interaction logic for InformationBar.xaml
    /// </summary>
    public partial class InformationBar : UserControl
    {
        public bool RequireApproval
        {
            get { return (bool)GetValue(RequireApprovalProperty); }
            set { SetValue(RequireApprovalProperty, value); }
        }

        /// <summary>
        /// The default is false, and the callback runs only when the value actually changes, so
        /// setting false on a new bar plays nothing.
        /// </summary>
        public static readonly DependencyProperty RequireApprovalProperty =
            DependencyProperty.Register("RequireApproval", typeof(bool), typeof(InformationBar),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnRequireApprovalPropertyChanged)));

        private static void OnRequireApprovalPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var infoBar = source as InformationBar;
            var newValue = (bool)e.NewValue;
            var oldValue = (bool)e.OldValue;
            // True starts the "BecomingVisible" storyboard and false starts "BecomingInvisible"; a
            // resource that is missing or is not a Storyboard is skipped.
            if (newValue && infoBar != null)
            {
                var becomingVisible = infoBar.Resources["BecomingVisible"] as Storyboard;
                if (becomingVisible != null)
                    infoBar.BeginStoryboard(becomingVisible);
            }
            else if (!newValue && infoBar != null)
            {
                var becomingInvisible = infoBar.Resources["BecomingInvisible"] as Storyboard;
                if (becomingInvisible != null)
                    infoBar.BeginStoryboard(becomingInvisible);
            }
        }

        public InformationBar()
        {
            InitializeComponent();
            // Zero height keeps the bar out of view until a storyboard changes it.
            Height = 0;
        }

    }
}
