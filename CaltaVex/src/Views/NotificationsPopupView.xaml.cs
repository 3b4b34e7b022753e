/*
 * Shows a popup window that slides in from the right edge of the work area when it loads, and
 * copies the window's mouse-over state into its view model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Point = System.Windows.Point;

namespace CaltaVex.Views
{
    /// <summary>
    /// Interaction logic for NotificationsPopupView.xaml
    /// </summary>
    public partial class NotificationsPopupView : Window
    {
        public NotificationsPopupView()
        {
            InitializeComponent();

            Loaded += OnLoaded;

            // IsMouseOver has no change event of its own, so a property descriptor calls the
            // handler each time it changes; a DataContext that is not a
            // NotificationsPopupViewModel is ignored.
            var mouseOverDesc = DependencyPropertyDescriptor.FromProperty(IsMouseOverProperty, typeof(Window));

            if (mouseOverDesc != null)
            {
                System.EventHandler onMouseOver = (sender, e) =>
                {
                    var m = DataContext as ViewModels.NotificationsPopupViewModel;

                    if(m == null) return;

                    m.IsMouseOver = IsMouseOver;
                };
                mouseOverDesc.AddValueChanged(this, onMouseOver);
                // The descriptor holds its listeners strongly, so a closed window lets go of it.
                Closed += (sender, e) => mouseOverDesc.RemoveValueChanged(this, onMouseOver);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetupInitial();
        }

        private void SetupInitial()
        {
            var screen = SystemParameters.WorkArea;

            var source = PresentationSource.FromVisual(this);

            // Without a presentation source or composition target, the window is neither placed
            // nor animated.
            if (source == null || source.CompositionTarget == null) return;

            // The work area's top-right corner is converted with the composition target's device
            // transform, and the window's left edge starts there, 100 units below the top.
            var transform = source.CompositionTarget.TransformFromDevice;
            var topRight = transform.Transform(screen.TopRight);

            Left = topRight.X;
            Top = topRight.Y + 100;

            // Width grows from 0 while Left moves left by the same amount over 0.4 seconds, so the
            // right edge stays at the screen edge. For example, a window 300 wide starting at Left
            // 1920 ends at Left 1620 with width 300.
            var targetWidth = ActualWidth;
            var targetLeft = Left - targetWidth;

            var widthAnimate = new DoubleAnimation(0, targetWidth, new Duration(System.TimeSpan.FromSeconds(0.4)));
            var leftAnimate = new DoubleAnimation(Left, targetLeft, new Duration(System.TimeSpan.FromSeconds(0.4)));

            Storyboard.SetTarget(widthAnimate, this);
            Storyboard.SetTargetProperty(widthAnimate, new PropertyPath(WidthProperty));
            Storyboard.SetTarget(leftAnimate, this);
            Storyboard.SetTargetProperty(leftAnimate, new PropertyPath(LeftProperty));

            var storyboard = new Storyboard { Children = { widthAnimate, leftAnimate } };

            storyboard.Begin(this);
        }
    }
}
