/*
 * Maps a set of grouping radio buttons to the report's grouping key and back. Apply writes the key
 * of the first checked radio in order, an empty string meaning no grouping, and Load checks the
 * radio whose key matches the saved one. Validate always accepts.
 */
using System.Windows.Controls;
using Allador.Util;
using System.Windows;
using System.Windows.Media.Animation;

namespace ObviRix.Drarovik
{
    public partial class LabSimUserGroupingsCtl : UserControl, IReportDefinitionCtl
    {
        public LabSimUserGroupingsCtl()
        {
            InitializeComponent();
        }

        public bool Validate()
        {
            return true;
        }

        private static bool IsChecked(RadioButton rb)
        {
            return rb.IsChecked.HasValue && rb.IsChecked.Value;
        }

        public void Apply(ReportXml rx)
        {
            // If no radio is checked, Grouping keeps whatever value rx already had.
            if (IsChecked(NoGroupingRadio))
                rx.Grouping = "";
            else if (IsChecked(GroupingOption1Radio))
                rx.Grouping = "g_course_type";
            else if (IsChecked(GroupingOption2Radio))
                rx.Grouping = "g_instructor";
            else if (IsChecked(GroupingOption3Radio))
                rx.Grouping = "g_crash_kit";
            else if (IsChecked(GroupingOption4Radio))
                rx.Grouping = "g_month";
            else if (IsChecked(GroupingOption5Radio))
                rx.Grouping = "g_product";
        }

        public void Load(ReportXml rx)
        {
            string gv = rx.Grouping;
            // A null or unrecognised key leaves every radio as it was.
            if (gv != null)
            {
                if (gv == "")
                    NoGroupingRadio.IsChecked = true;
                else if (gv == "g_course_type")
                    GroupingOption1Radio.IsChecked = true;
                else if (gv == "g_instructor")
                    GroupingOption2Radio.IsChecked = true;
                else if (gv == "g_crash_kit")
                    GroupingOption3Radio.IsChecked = true;
                else if (gv == "g_month")
                    GroupingOption4Radio.IsChecked = true;
                else if (gv == "g_product")
                    GroupingOption5Radio.IsChecked = true;
            }
        }
    }
}
