/*
 * Walks up the visual tree to find the nearest ancestor of a given type.
 */
using System.Windows;
using System.Windows.Media;

namespace CaltaVex.Controls
{
    public static class TreeHelper
    {
        public static T FindAncestor< T >( DependencyObject element ) where T : class
        {
            while( element != null )
            {
                // The parent is fetched before the test, so the starting element is never returned
                // even if it is a T. The loop ends when there is no parent, and then null is
                // returned.
                element = VisualTreeHelper.GetParent( element );

                var result = element as T;
                if( result != null )
                {
                  return result;
                }
            }
            
            return  default( T );            
        }
    }
}
