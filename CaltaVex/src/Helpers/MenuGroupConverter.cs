/*
 * Converter that turns an int menu-group id into its display name, or into its icon when the
 * parameter is "icon" in any letter case. Both look the group up in the client UI settings cache.
 * The learning group's name comes from Config, and unknown groups fall back to "Others" or the
 * icon-std-document icon.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Caliburn.Micro;
using CaltaVex.Common;
using BrideMex.Common;


namespace CaltaVex.Helpers
{
    /// <summary>Convert MenuGroup property to group value.</summary>
    public class MenuGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-int values yield null in both modes.
            if (!(value is int)) return null;
            var groupValue = (int)value;
            return (parameter as string).OrEmpty().Equals("icon", StringComparison.InvariantCultureIgnoreCase) ? GetIcon(groupValue) : GetName(groupValue);
        }

        private static object GetName(int groupValue)
        {
            // Checked before the cache, so the learning group's name always comes from Config.
            if (groupValue == Constants.MenuGroupLearning) return Config.GetGroupLearningName();
            var group = Repository.ClientUiSettingCache.GetMenuGroup(groupValue);
            return group != null ? group.Name : "Others";
        }

        private static object GetIcon(int groupValue)
        {
            // Resolved from the Caliburn IoC container on every call.
            var iconManager = IoC.Get<IconResourceManager>();
            var group = Repository.ClientUiSettingCache.GetMenuGroup(groupValue);
            return iconManager.GetIcon(null, group != null ? group.Icon : "icon-std-document");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
