/*
 * Extends a flow-document scroll viewer so callers can reach the inner ScrollViewer of its
 * template and be told whenever it scrolls. Each time the template is applied, the first-child
 * chain of the visual tree is walked to find the ScrollViewer. The scroll handler moves from the
 * old host to the new one, and the view jumps to the bottom. OnScrollChanged then fires once, so
 * listeners can read the fresh ContentHost.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace CaltaVex.Controls
{
    public class DocumentScrollViewer : FlowDocumentScrollViewer
    {
        public ScrollViewer ContentHost { get; private set; }

        public Action OnScrollChanged { get; set; }

        /// <summary>
        /// Follows only the first child at each level, so a ScrollViewer in a later sibling branch
        /// is not found. It returns null as soon as it reaches a leaf or a non-Visual node.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject control)
        {
            if (control == null)
                return null;

            var root = control;

            while (root != null && !(root is ScrollViewer))
            {
                if (VisualTreeHelper.GetChildrenCount(root) > 0)
                {
                    var visual = root as Visual;
                    if (visual == null) return null;
                    root = VisualTreeHelper.GetChild(visual, 0);
                }
                else
                    return null;
            }

            return root as ScrollViewer;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var oldContentHost = ContentHost;
            var newContentHost = GetScrollViewer(this);

            // Unhooking the previous host stops a replaced template from still raising callbacks
            // into this control.
            if (oldContentHost != null) oldContentHost.ScrollChanged -= ScrollChanged;
            if (newContentHost != null)
            {
                newContentHost.ScrollChanged += ScrollChanged;
                newContentHost.ScrollToBottom();
            }

            ContentHost = newContentHost;
            // Fired here even without a scroll, so a listener learns that ContentHost may have
            // changed.
            if (OnScrollChanged != null) OnScrollChanged();
        }

        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var act = OnScrollChanged;
            if (act == null) return;
            act();
        }
    }
}
