/*
 * Transition control that animates page changes over 0.3 seconds with a fading slide and no zoom,
 * choosing the slide direction from the new content.
 */
using System;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TransitionEffects;


namespace CaltaVex.Controls
{
    public class PageTransitionControl : RadTransitionControl
    {
        public PageTransitionControl()
        {
            this.Duration = TimeSpan.FromSeconds(0.3);
        }

        /// <summary>
        /// A new transition is set before the base call so the base uses it for this change. Null
        /// content slides left-to-right and any real page slides right-to-left.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (newContent == null)
            {
                this.Transition = new SlideAndZoomTransition() { MinAlpha = 0.0, MinZoom = 1.0, StartSlideAt = 0.0, SlideDirection = FlowDirection.LeftToRight };
            }
            else
            {
                this.Transition = new SlideAndZoomTransition() { MinAlpha = 0.0, MinZoom = 1.0, StartSlideAt = 0.0, SlideDirection = FlowDirection.RightToLeft };
            }

            base.OnContentChanged(oldContent, newContent);
        }
    }
}
