/*
 * Shows one check box per report column plus one for the group header, and copies their states to
 * and from the visibility flags of a ReportXml. Load and Apply pair each box with the same column
 * key, so a load followed by an apply with no user changes leaves those flags as they were.
 * ViewMode renames three boxes after the report type and collapses four of them for the two
 * recognised modes.
 */
using System.Windows;
using System.Windows.Controls;
using Allador.Util;

namespace ObviRix.Drarovik
{
    /// <summary>
    /// Interaction logic for CrmAccountReportColumnsCtl.xaml
    /// </summary>
    public partial class CrmAccountReportColumnsCtl : UserControl, IReportDefinitionCtl
    {
        public CrmAccountReportColumnsCtl()
        {
            InitializeComponent();
        }

        private string ViewModeValue;
        public string ViewMode
        {
            get { return ViewModeValue; }
            set
            {
                ViewModeValue = value;
                // Values other than these two are stored but leave labels and visibility
                // unchanged.
                switch (ViewModeValue)
                {
                    case "Prospectus Reporting":
                        SetManagerOrFirm("Prospectus");
                        HidePortfolio();
                        break;
                    case "Compliance":
                        SetManagerOrFirm("Firm");
                        HidePortfolio();
                        break;
                }
            }
        }

        private void SetManagerOrFirm(string forRpt)
        {
            // With "Prospectus Reporting" this reads "Display Prospectus Group Header?", and
            // ShowColumn4 below becomes "Prospectus AUM Column?".
            this.ShowGroupColumn.Content = "Display " + forRpt + " Group Header?";
            this.ShowColumn2.Content = forRpt + " Group Column?";
            this.ShowColumn4.Content = forRpt + " AUM Column?";
        }
        private void HidePortfolio()
        {
            // Collapsing only hides the boxes. Apply still writes their current check state to the
            // report.
            this.ShowColumn3.Visibility = Visibility.Collapsed;
            this.ShowColumn6.Visibility = Visibility.Collapsed;
            this.ShowColumn16.Visibility = Visibility.Collapsed;
            this.ShowColumn17.Visibility = Visibility.Collapsed;
        }

        private static bool IsChecked(System.Windows.Controls.Primitives.ToggleButton button)
        {
            // A null (indeterminate) state is treated as unchecked, so Apply writes false for it.
            return button.IsChecked != null && button.IsChecked.Value;
        }

        public bool Validate()
        {
            // Always returns true, so no combination of ticked boxes is rejected.
            return true;
        }

        public void Apply(ReportXml rx)
        {
            // Each line sets one flag from one box and the lines do not depend on each other, so
            // their order does not matter. The key strings must match the column names the
            // ReportXml holds, and Load uses the same keys.
            rx.GroupColumns["Policy"].Visible = IsChecked(this.ShowGroupColumn);
            rx.Columns["SCHEME_NAME"].Visible = IsChecked(this.ShowColumn3);
            rx.Columns["AUM"].Visible = IsChecked(this.ShowColumn4);
            rx.Columns["BOARD_NAME"].Visible = IsChecked(this.ShowColumn5);
            rx.Columns["Territory"].Visible = IsChecked(this.ShowColumn6);
            rx.Columns["BOARD_CATEGORY_NAME"].Visible = IsChecked(this.ShowColumn7);
            rx.Columns["BOARD_POOL"].Visible = IsChecked(this.ShowColumn8);
            rx.Columns["PrimaryContact"].Visible = IsChecked(this.ShowColumn9);
            rx.Columns["LEGALTYPE"].Visible = IsChecked(this.ShowColumn10);
            rx.Columns["AGENCYTYPE"].Visible = IsChecked(this.ShowColumn11);
            rx.Columns["PROSPECTUS_NAME"].Visible = IsChecked(this.ShowColumn12);
            rx.Columns["DOCUMENT_TYPE_NAME"].Visible = IsChecked(this.ShowColumn13);
            rx.Columns["DOCUMENT_SUBTYPE_NAME"].Visible = IsChecked(this.ShowColumn14);
            rx.Columns["CREATE_DATE"].Visible = IsChecked(this.ShowColumn15);
            rx.Columns["MODIFY_DATE"].Visible = IsChecked(this.ShowColumn16);
            rx.Columns["LOCATION"].Visible = IsChecked(this.ShowColumn17);
            rx.Columns["COMMENT"].Visible = IsChecked(this.ShowColumn18);
        }

        public void Load(ReportXml rx)
        {
            // Mirrors Apply: each box takes the stored flag, overwriting whatever the user had
            // ticked.
            this.ShowGroupColumn.IsChecked = rx.GroupColumns["Policy"].Visible;
            this.ShowColumn3.IsChecked = rx.Columns["SCHEME_NAME"].Visible;
            this.ShowColumn4.IsChecked = rx.Columns["AUM"].Visible;
            this.ShowColumn5.IsChecked = rx.Columns["BOARD_NAME"].Visible;
            this.ShowColumn6.IsChecked = rx.Columns["Territory"].Visible;
            this.ShowColumn7.IsChecked = rx.Columns["BOARD_CATEGORY_NAME"].Visible;
            this.ShowColumn8.IsChecked = rx.Columns["BOARD_POOL"].Visible;
            this.ShowColumn9.IsChecked = rx.Columns["PrimaryContact"].Visible;
            this.ShowColumn10.IsChecked = rx.Columns["LEGALTYPE"].Visible;
            this.ShowColumn11.IsChecked = rx.Columns["AGENCYTYPE"].Visible;
            this.ShowColumn12.IsChecked = rx.Columns["PROSPECTUS_NAME"].Visible;
            this.ShowColumn13.IsChecked = rx.Columns["DOCUMENT_TYPE_NAME"].Visible;
            this.ShowColumn14.IsChecked = rx.Columns["DOCUMENT_SUBTYPE_NAME"].Visible;
            this.ShowColumn15.IsChecked = rx.Columns["CREATE_DATE"].Visible;
            this.ShowColumn16.IsChecked = rx.Columns["MODIFY_DATE"].Visible;
            this.ShowColumn17.IsChecked = rx.Columns["LOCATION"].Visible;
            this.ShowColumn18.IsChecked = rx.Columns["COMMENT"].Visible;
        }
    }
}
