// Stand-in for the Telerik UI for WPF transition effects (not served here): the transition types
// Controls/PageTransitionControl sets on RadTransitionControl, as plain holders of their settings.
using System.Windows;

namespace Telerik.Windows.Controls.TransitionEffects
{
    public abstract class TransitionProvider
    {
    }

    public class SlideAndZoomTransition : TransitionProvider
    {
        public double MinAlpha { get; set; }

        public double MinZoom { get; set; }

        public double StartSlideAt { get; set; }

        public FlowDirection SlideDirection { get; set; }
    }
}
