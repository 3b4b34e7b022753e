using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CaltaVex.Classes
{
  /// <summary>
  /// A list box that can be extended to support a scroll to bottom method when stuff is added in the view.
  /// </summary>
  public class ExtendedListBox : ListBox {

    public ExtendedListBox() {

      // since this is a control that has custom behavior, we don't require a protocol that will 
      // be too abstract beyond the definition here. This won't be dependency injectible unless we need
      // multiple implementations of the same protocol. That said, its protocol will be declared here.
      var collection = this.Items.SourceCollection as INotifyCollectionChanged;
      // Fires on adds, removes and resets alike. It scrolls only while at least one item remains,
      // so clearing the list does not scroll.
      collection.CollectionChanged += (_, __) => { if (this.Items.Count > 0) ScrollToBottom(); };
    }

    public void ScrollToBottom() {
      // Returns null until the template has produced a ScrollViewer, and then nothing scrolls.
      var scrollViewer = GetDescendantByType(this, typeof(ScrollViewer)) as ScrollViewer;

      if (null == scrollViewer)
        return;

      scrollViewer.ScrollToBottom();
    }

    /// <summary>
    /// Depth-first search that returns the first element whose exact type matches. Subclasses of
    /// the requested type are not found.
    /// </summary>
    private static Visual GetDescendantByType(Visual element, Type type) {
      if (null == element)
        return null;

      if (element.GetType() == type)
        return element;

      Visual foundElement = null;
      // Forces the template to build so that its children exist for the search below.
      if ((element as FrameworkElement) != null)
        (element as FrameworkElement).ApplyTemplate();

      for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) {
        // Children that are not Visuals cast to null and are skipped by the null check on entry.
        var visual = VisualTreeHelper.GetChild(element, i) as Visual;
        foundElement = GetDescendantByType(visual, type);
        if (null != foundElement)
          break;
      }

      return foundElement;
    }


  }
}
