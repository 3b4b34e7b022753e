/*
 * Groups the learning and recommendation UI settings and adds a helper that fills in any missing
 * parts.
 */
namespace CaltaVex.Models.Server.General
{
    public class ClientUISetting
    {
        /// <summary>
        /// Fills only nulls. A null setting becomes a new one, and a null Learning or
        /// Recommendation gets a default instance. Existing values are kept, and the passed object
        /// is changed in place and returned.
        /// </summary>
        public static ClientUISetting MockUp(ClientUISetting setting)
        {
            setting = setting ?? new ClientUISetting();
            setting.Learning = setting.Learning ?? new LearningUISetting();
            setting.Recommendation = setting.Recommendation ?? new RecommendationUiSetting();
            return setting;
        }

        private LearningUISetting _learning;
        private RecommendationUiSetting _recommendation;

        public LearningUISetting Learning
        {
            get { return _learning; }
            set
            {
                _learning = value;
            }
        }
        public RecommendationUiSetting Recommendation
        {
            get { return _recommendation; }
            set
            {
                
                _recommendation = value;
            }
        }
    }
}
