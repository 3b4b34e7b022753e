namespace CaltaVex.Classes
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The web browser extensions.
    /// </summary>
    public static class WebBrowserExtensions
    {
        #region Static Fields

        /// <summary>
        /// The bindable source property.
        /// </summary>
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached(
                "BindableSource", 
                typeof(Uri), 
                typeof(WebBrowserExtensions), 
                new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The get bindable source.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// The System.Uri.
        /// </returns>
        public static Uri GetBindableSource(DependencyObject obj)
        {
            return (Uri)obj.GetValue(BindableSourceProperty);
        }

        /// <summary>
        /// The set bindable source.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public static void SetBindableSource(DependencyObject obj, Uri value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        /// <summary>
        /// The bindable source property changed.
        /// </summary>
        /// <param name="o">
        /// The o.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The attached property does nothing on elements other than WebBrowser.
            var browser = o as WebBrowser;
            if (browser == null)
            {
                return;
            }

            // WebBrowser.Source is not bindable itself, so this attached property forwards a bound
            // Uri to it.
            var uri = e.NewValue as Uri;
            if (uri == null)
            {
                // A null Uri clears the browser's source; the new WebBrowser only replaces the
                // local variable, not the control in the tree.
                browser.Source = null;
                browser = new WebBrowser();
            }
            else
            {
                browser.Source = uri;
            }
        }

        #endregion
    }
}
