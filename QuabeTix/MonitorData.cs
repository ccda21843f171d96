/*
 * Holds two string values behind plain get/set properties with no change notification, and the
 * parameterless constructor leaves both of them null.
 */
namespace QuabeTix
{
    public class MonitorData
    {
        #region Data
        string monitorValue1;
        string monitorValue2;


        #endregion
        #region Constructor
        public MonitorData()
        { }
        #endregion

        #region Properties
        public string MonitorValue1
        {
            get { return monitorValue1; }
            set { monitorValue1 = value; }
        }

        public string MonitorValue2
        {
            get { return monitorValue2; }
            set { monitorValue2 = value; }
        }
        #endregion
    }
}
