/*
 * Holds the group name and item name for the recommendation UI. Both are null until set and are
 * stored without checks.
 */
namespace CaltaVex.Models.Server.General
{
    public class RecommendationUiSetting
    {
        private string _groupName;
        private string _itemName;

        public string GroupName
        {
            get { return _groupName; }
            set
            {

                _groupName = value;
            }
        }
        public string ItemName
        {
            get { return _itemName; }
            set
            {
                
                _itemName = value;
            }
        }
    }
}
