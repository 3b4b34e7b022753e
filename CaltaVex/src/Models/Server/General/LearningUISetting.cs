/*
 * Settings for the learning section: a DisableCentre flag plus a menu name and a centre name.
 * Until they are set, DisableCentre reads false and both names read null. Setters store values
 * without checks.
 */
namespace CaltaVex.Models.Server.General
{
    public class LearningUISetting
    {
        private bool _disableCentre;
        private string _menuName;
        private string _centreName;


        public bool DisableCentre
        {
            get { return _disableCentre; }
            set
            {

                _disableCentre = value;
            }
        }
        public string MenuName
        {
            get { return _menuName; }
            set
            {

                _menuName = value;
            }
        }
        public string CentreName
        {
            get { return _centreName; }
            set
            {
                
                _centreName = value;
            }
        }
    }
}
