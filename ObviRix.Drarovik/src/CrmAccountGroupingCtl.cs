/*
 * Lets the user pick one grouping for a report and carries that choice between the control's
 * option buttons and a ReportXml. Load turns the stored grouping string into a checked option, and
 * Apply tests the options in a fixed order and writes the string of the first checked one.
 * ViewMode only changes the prompt text and which options are visible.
 */
using System.Windows;
using System.Windows.Controls;
using Allador.Util;

namespace ObviRix.Drarovik
{
    /// <summary>
    /// Interaction logic for CrmAccountGroupingCtl.xaml
    /// </summary>
    public partial class CrmAccountGroupingCtl : UserControl, IReportDefinitionCtl
    {

        public CrmAccountGroupingCtl()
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
                // Only these two modes change the layout. Other values are stored without effect,
                // and no mode makes collapsed options visible again.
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
            // For "Compliance" the prompt becomes "Firm Group".
            this.PromptText.Text = forRpt + " Group";
        }
        private void HidePortfolio()
        {
            this.OptionAccount.Visibility = Visibility.Collapsed;
            this.AccountHintLabel.Visibility = Visibility.Collapsed;
            this.OptionIndustry.Visibility = Visibility.Collapsed;
            this.IndustryHintLabel.Visibility = Visibility.Collapsed;
        }

        private static bool IsChecked(System.Windows.Controls.Primitives.ToggleButton button)
        {
            // IsChecked is a nullable bool, so the null (indeterminate) state counts as unchecked.
            return button.IsChecked != null && button.IsChecked.Value;
        }

        public bool Validate()
        {
            return true;
        }

        public void Apply(ReportXml rx)
        {
            // The first checked option wins. Visibility is not tested, so an option that is
            // collapsed but still checked is written anyway.
            if (IsChecked(this.OptionAccount)) { rx.Grouping = "Portfolio"; return; }
            if (IsChecked(this.OptionOwner)) { rx.Grouping = "Board"; return; }
            if (IsChecked(this.OptionRegion)) { rx.Grouping = "BoardCategory"; return; }
            if (IsChecked(this.OptionIndustry)) { rx.Grouping = "Territory"; return; }
            if (IsChecked(this.OptionOther)) { rx.Grouping = "AUM"; return; }
            // Reached when none of the five options above is checked, for example when OptionNone
            // is the one selected.
            rx.Grouping = "";
        }

        public void Load(ReportXml rx)
        {
            switch (rx.Grouping)
            {
                case "Portfolio":
                    this.OptionAccount.IsChecked = true;
                    break;
                case "Board":
                    this.OptionOwner.IsChecked = true;
                    break;
                case "BoardCategory":
                    this.OptionRegion.IsChecked = true;
                    break;
                case "Territory":
                    this.OptionIndustry.IsChecked = true;
                    break;
                case "AUM":
                    this.OptionOther.IsChecked = true;
                    break;
                // Covers unknown values, null, and the empty string that Apply writes.
                default:
                    this.OptionNone.IsChecked = true;
                    break;
            }
        }
    }
}
