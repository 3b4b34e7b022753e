/*
 * Copies the control's live mouse-over state into a DataContext implementing IIsMouseOver whenever
 * the pointer enters or leaves; other DataContexts are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CaltaVex.Models;

namespace CaltaVex.Views.ChatSession
{
    /// <summary>
    /// Interaction logic for ListItemView.xaml
    /// </summary>
    public partial class ListItemView : UserControl
    {
        public ListItemView()
        {
            InitializeComponent();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            UpdateMouseOver();
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            UpdateMouseOver();
        }

        /// <summary>
        /// Reads IsMouseOver itself rather than trusting which event fired, so enter and leave
        /// share one method.
        /// </summary>
        private void UpdateMouseOver()
        {
            var isHoverEntry = DataContext as IIsMouseOver;
            if (isHoverEntry == null) return;
            isHoverEntry.IsMouseOver = IsMouseOver;
        }
    }
}
