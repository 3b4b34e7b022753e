/*
 * Plain implementation of IUiSettings that holds an ETag, the menu groups and the menu items, each
 * keyed by an int token. Setters store the given list reference as is, with no copying, no checks
 * and no change notification.
 */
using System.Collections.Generic;

namespace CaltaVex.Models.Interface
{
    public class ClientUiSettings : IUiSettings
    {
        private string _eTag;
        private IList<TokenValuePair<int, MenuGroup>> _menuGroups;
        private IList<TokenValuePair<int, MenuGroupItem>> _menuItems;

        public string ETag
        {
            get { return _eTag; }
            set
            {
                
                _eTag = value;
            }
        }
        public IList<TokenValuePair<int, MenuGroup>> MenuGroups
        {
            get { return _menuGroups; }
            set
            {

                _menuGroups = value;
            }
        }
        public IList<TokenValuePair<int, MenuGroupItem>> MenuItems
        {
            get { return _menuItems; }
            set
            {

                _menuItems = value;
            }
        }
    }
}
