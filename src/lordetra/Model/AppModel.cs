
/*
 * Holds one static reference to the most recently constructed AppModel, which any code can read or
 * replace through Instance.
 */
namespace lordetra.Model
{
    public class AppModel : BaseModel
    {
        #region Variables
        static AppModel m_instance;
        #endregion
        #region Properties
        public static AppModel Instance
        {
            get { return AppModel.m_instance; }
            set { AppModel.m_instance = value; }
        }
        #endregion
        #region Constructors
        public AppModel()
        {
            // Each new AppModel overwrites the earlier reference; Instance stays null until one is
            // constructed or assigned.
            AppModel.m_instance = this;
        }
        #endregion
    }
}
