/*
 * When executed, switches the client's content to the CertificationExams control and ignores its
 * startup parameter.
 */
using DalviLin.Runtime;

namespace ObviRix.Academic
{
    public class DisplayCertificationExamsActivity : IActivity
    {
        #region IActivity Members
        public void Execute(object startupParameter)
        {
            ClientUI.SetContentControl(typeof(CertificationExams));
        }
        #endregion
    }
}
