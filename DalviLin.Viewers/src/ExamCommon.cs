/*
 * Decides whether an exam may start, using the view count that Scores.MaxViewsExceeded reports for
 * the node: once the limit is exceeded it refuses with a message, otherwise it asks the user to
 * confirm unless the count equals int.MaxValue, and it returns true only when launch may proceed.
 */
using System.Windows.Forms;
using System.Xml;

namespace DalviLin.Viewers
{
    public static class ExamCommon
    {
        public static bool AllowLaunchFromMaxViews(XmlNode node)
        {
            int views;
            bool exceeded = Scores.MaxViewsExceeded(node, out views);

            string times;
            // Wording for the count in both messages, e.g. 1 gives "once", 2 gives "twice" and 3
            // gives "3 times".
            switch (views)
            {
                case 1: times = "once"; break;
                case 2: times = "twice"; break;
                default: times = string.Format("{0} times", views); break;
            }

            if (exceeded)
            {
                MessageBox.Show(string.Format(@"You can no longer take this exam because you are only permitted to take it {0}.", times),
                    "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            if (views < int.MaxValue)
            {
                if ( MessageBox.Show(string.Format("This exam can only be taken {0} and may require 60-90 minutes to complete.\r\n\r\nAre you sure you are ready to take the exam?", times), "LabSim", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return false;
            }
            return true;
        }
    }
}
