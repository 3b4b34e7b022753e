namespace CaltaVex.Helpers
{
    using System;
    using System.Windows.Data;
    using CaltaVex.Common;
    using CaltaVex.Models.Server;
    using CaltaVex.Models.Server.Tickets;

    /// <summary>
    /// The timeline icon converter.
    /// </summary>
    public class TimelineIconConverter : IValueConverter
    {
        #region Constants

        /// <summary>
        /// The resource path timeline icon format.
        /// </summary>
        private const string ResourcePathTimelineIconFormat = "/BrideMex.Client;component/Image/TimelineIcons/{0}";

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The convert.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        public object Convert(
            object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Bound values that are not timeline items produce no image.
            var item = value as TicketTimelineItem;
            if (item == null)
            {
                return null;
            }

            // Relative component URIs point into the BrideMex.Client assembly's TimelineIcons
            // folder.
            System.Uri img;
            switch (item.TimelineItemState)
            {
                case TimelineItemStates.ClientUpdate:
                    img = new System.Uri(string.Format(ResourcePathTimelineIconFormat, "CustomerUpdate.png"), System.UriKind.Relative);
                    break;
                case TimelineItemStates.Closed:
                    img = new System.Uri(string.Format(ResourcePathTimelineIconFormat, "Closed.png"), System.UriKind.Relative);
                    break;
                case TimelineItemStates.New:
                    img = new System.Uri(string.Format(ResourcePathTimelineIconFormat, "New.png"), System.UriKind.Relative);
                    break;
                case TimelineItemStates.NextAction:
                    img = new System.Uri(string.Format(ResourcePathTimelineIconFormat, "NextAction.png"), System.UriKind.Relative);
                    break;
                case TimelineItemStates.WorkedOn:
                    img = new System.Uri(string.Format(ResourcePathTimelineIconFormat, "WorkedOn.png"), System.UriKind.Relative);
                    break;
                case TimelineItemStates.Now:
                    img = new System.Uri(string.Format(ResourcePathTimelineIconFormat, "Now.png"), System.UriKind.Relative);
                    break;
                default:
                    // Unlisted states pass a null URI on to IconResourceManager.GetImage.
                    img = null;
                    break;
            }

            // Image loading is left to IconResourceManager rather than built here.
            return IconResourceManager.GetImage(img);
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        /// <exception cref="NotImplementedException">
        /// </exception>
        public object ConvertBack(
            object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
