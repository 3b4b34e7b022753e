// Stand-in for the Telerik UI for WPF controls (not served here): RadTransitionControl as a plain
// ContentControl that holds the transition and its duration; it shows the new content at once.
using System;
using System.Windows.Controls;
using Telerik.Windows.Controls.TransitionEffects;

namespace Telerik.Windows.Controls
{
    public class RadTransitionControl : ContentControl
    {
        public TransitionProvider Transition { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
