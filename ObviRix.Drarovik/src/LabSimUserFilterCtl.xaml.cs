/*
 * Filter page of a report definition that turns pairs of On/Off radio buttons, checkbox groups and
 * combos into enabled flags and values on a ReportXml's named filters, and reads them back. An On
 * radio generally enables the unrestricted filter, while Off enables the specific filters fed by
 * the checkboxes or combo beneath it. Validate rejects an Off choice with nothing selected beneath
 * it, warning and stopping at the first problem. It may also flip a radio to On, which only
 * reaches the report if Validate runs before Apply. Load reverses Apply, matching combo items by
 * their text or, for products, by ID.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using DalviLin.Data;
using Allador.Util;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows;

namespace ObviRix.Drarovik
{
    public partial class LabSimUserFilterCtl : UserControl, IReportDefinitionCtl
    {
        public LabSimUserFilterCtl()
        {
            InitializeComponent();

            (Resources["UnRollAnimation"] as Storyboard).Begin(this);

            // These combos hold quarter labels. Load finds a saved choice by matching its text
            // exactly, so renaming a label makes definitions saved with it load with no selection.
            Initialize(SelectedValueCombo);
            Initialize(SecondValueCombo);
            Initialize(ThirdValueCombo);
            // Only suite products, or products whose lowercased title contains "chemstudy", are
            // offered here, so Load can select no other product.
            foreach (Product p in Product.Products)
                if (p.Suite || p.Title.ToLower().Contains("chemstudy"))
                    ProductCombo.Items.Add(p);
        }

        /// <summary>
        /// Adds the seven quarter labels in chronological order, Q3 (2013) through Q1 (2015); every
        /// combo gets the same list, so a given index means the same quarter in all three.
        /// </summary>
        private static void Initialize(ComboBox cb)
        {
            cb.Items.Add("Q3 (2013)");
            cb.Items.Add("Q4 (2013)");
            cb.Items.Add("Q1 (2014)");
            cb.Items.Add("Q2 (2014)");
            cb.Items.Add("Q3 (2014)");
            cb.Items.Add("Q4 (2014)");
            cb.Items.Add("Q1 (2015)");
        }

        /// <summary>
        /// Treats an unset (null) state the same as unchecked, so only an explicit true counts.
        /// </summary>
        private static bool IsChecked(RadioButton rb)
        {
            return rb.IsChecked.HasValue && rb.IsChecked.Value;
        }
        /// <summary>
        /// Same rule as the RadioButton overload, applied to checkboxes.
        /// </summary>
        private static bool IsChecked(CheckBox cb)
        {
            return cb.IsChecked.HasValue && cb.IsChecked.Value;
        }

        /// <summary>
        /// Checks the groups in a fixed order and returns false at the first failure, right after
        /// its warning, so a user with several problems sees them one at a time. Returns true only
        /// when every Off choice has something selected beneath it.
        /// </summary>
        public bool Validate()
        {
            // Restricting course scope (Off) requires at least one of the seven scope checkboxes.
            if (IsChecked(Filter103OffRadio) &&
                (!IsChecked(ScopeOption1CheckBox) && !IsChecked(ScopeOption2CheckBox) &&
                !IsChecked(ScopeOption3CheckBox) && !IsChecked(ScopeOption4CheckBox) && !IsChecked(ScopeOption5CheckBox) &&
                !IsChecked(ScopeOption6CheckBox) && !IsChecked(ScopeOption7CheckBox)))
            {
                System.Windows.Forms.MessageBox.Show(
                    "You must select at least one course type to include in your report.",
                    "Orbis",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

            // Checking all seven scope options means no restriction, so the choice is switched to
            // On; Apply then enables FilterClassOrMonth as well as every scope filter.
            if (IsChecked(Filter103OffRadio) &&
                (IsChecked(ScopeOption1CheckBox) && IsChecked(ScopeOption2CheckBox) &&
                IsChecked(ScopeOption3CheckBox) && IsChecked(ScopeOption4CheckBox) && IsChecked(ScopeOption5CheckBox) &&
                IsChecked(ScopeOption6CheckBox) && IsChecked(ScopeOption7CheckBox)))
                Filter103OnRadio.IsChecked = true;

            // The type group follows the same two rules as the scope group, over its seven type
            // checkboxes.
            if (IsChecked(Filter111OffRadio) &&
                (!IsChecked(TypeOption1CheckBox) && !IsChecked(TypeOption2CheckBox) &&
                !IsChecked(TypeOption3CheckBox) && !IsChecked(TypeOption4CheckBox) &&
                !IsChecked(TypeOption5CheckBox) && !IsChecked(TypeOption6CheckBox) &&
                !IsChecked(TypeOption7CheckBox)))
            {
                System.Windows.Forms.MessageBox.Show(
                    "You must select at least one course type to include in your report.",
                    "Orbis",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

            if (IsChecked(Filter111OffRadio) &&
                (IsChecked(TypeOption1CheckBox) && IsChecked(TypeOption2CheckBox) &&
                IsChecked(TypeOption3CheckBox) && IsChecked(TypeOption4CheckBox) &&
                IsChecked(TypeOption5CheckBox) && IsChecked(TypeOption6CheckBox) &&
                IsChecked(TypeOption7CheckBox)))
                Filter111OnRadio.IsChecked = true;

            // Each combo-backed Off choice needs a selection; a null SelectedItem means the user
            // picked nothing.
            if (IsChecked(Filter119OffRadio) &&
                SelectedValueCombo.SelectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Please select a starting instructor activation quarter.",
                    "Orbis",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

            if (IsChecked(Filter121OffRadio) &&
                SecondValueCombo.SelectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Please select an ending instructor activation quarter.",
                    "Orbis",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                // Moves focus to the empty combo so the user can correct it directly; the
                // start-quarter check above does not do this.
                SecondValueCombo.Focus();
                return false;
            }

            if (IsChecked(Filter123OffRadio) &&
                ThirdValueCombo.SelectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Please list an individual instructor.",
                    "Orbis",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                ThirdValueCombo.Focus();
                return false;
            }

            if (IsChecked(Filter125OffRadio) &&
                ProductCombo.SelectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Please list a product.",
                    "Orbis",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                ProductCombo.Focus();
                return false;
            }

            // At least one of the four sub-options must be checked when Filter127 is Off.
            if (IsChecked(Filter127OffRadio) && (
                !IsChecked(SubOption1CheckBox) && !IsChecked(SubOption2CheckBox) &&
                !IsChecked(SubOption3CheckBox) && !IsChecked(SubOption4CheckBox)))
            {
                System.Windows.Forms.MessageBox.Show(
                    "Please select at least one sample size.",
                    "Orbis",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        public void Apply(ReportXml rx)
        {
            rx.Filters["FilterEndMonth"].Enabled = IsChecked(Filter102OnRadio);
            rx.Filters["FilterClassOrMonth"].Enabled = IsChecked(Filter103OnRadio);

            // Each scope checkbox maps one-to-one to a class-type filter whatever the Filter103
            // radio says, so the checks are saved even when the group is set to On.
            rx.Filters["FilterClassTypeIQF"].Enabled = IsChecked(ScopeOption1CheckBox);
            rx.Filters["FilterClassTypeIRF"].Enabled = IsChecked(ScopeOption2CheckBox);
            rx.Filters["FilterClassTypeLIB"].Enabled = IsChecked(ScopeOption3CheckBox);
            rx.Filters["FilterClassTypeMIF"].Enabled = IsChecked(ScopeOption4CheckBox);
            rx.Filters["FilterClassTypeOLP"].Enabled = IsChecked(ScopeOption5CheckBox);
            rx.Filters["FilterClassTypeSRT"].Enabled = IsChecked(ScopeOption6CheckBox);
            rx.Filters["FilterClassTypeWRK"].Enabled = IsChecked(ScopeOption7CheckBox);

            // The IQF student-type flag carries the Filter111 On state, while type options 1 to 7
            // map to IRF through OTH in order; Load reads them back with the same mapping.
            rx.Filters["FilterStudentTypeIQF"].Enabled = IsChecked(Filter111OnRadio);
            rx.Filters["FilterStudentTypeIRF"].Enabled = IsChecked(TypeOption1CheckBox);
            rx.Filters["FilterStudentTypeLIB"].Enabled = IsChecked(TypeOption2CheckBox);
            rx.Filters["FilterStudentTypeMIF"].Enabled = IsChecked(TypeOption3CheckBox);
            rx.Filters["FilterStudentTypeOLP"].Enabled = IsChecked(TypeOption4CheckBox);
            rx.Filters["FilterStudentTypeSRT"].Enabled = IsChecked(TypeOption5CheckBox);
            rx.Filters["FilterStudentTypeWRK"].Enabled = IsChecked(TypeOption6CheckBox);
            rx.Filters["FilterStudentTypeOTH"].Enabled = IsChecked(TypeOption7CheckBox);

            // The filter key comes from string-table entry 119; Load looks it up through the same
            // entry, so both sides use one key.
            rx.Filters[StringTable.GetString(119)].Enabled = IsChecked(Filter119OnRadio);
            // The start quarter is enabled only when restricted and a quarter is chosen, but its
            // value is saved whenever a quarter is selected, so the choice survives a switch back
            // to On.
            rx.Filters["FilterStartQuarter"].Enabled = IsChecked(Filter119OffRadio) && SelectedValueCombo.SelectedItem != null;
            if (SelectedValueCombo.SelectedItem != null)
                rx.Filters["FilterStartQuarter"].Value = SelectedValueCombo.SelectedItem.ToString();

            rx.Filters["FilterEndQuarter"].Enabled = IsChecked(Filter121OnRadio);
            rx.Filters["FilterEndQuarter2"].Enabled = IsChecked(Filter121OffRadio) 
                && SecondValueCombo.SelectedItem != null;
            if (SecondValueCombo.SelectedItem != null)
                rx.Filters["FilterEndQuarter2"].Value = SecondValueCombo.SelectedItem.ToString();

            rx.Filters[StringTable.GetString(123)].Enabled = IsChecked(Filter123OnRadio);
            // Unlike the two quarter filters, FilterStartMonth is enabled by the Off radio alone;
            // Validate is what guarantees a selection, whose label becomes the value.
            rx.Filters["FilterStartMonth"].Enabled = IsChecked(Filter123OffRadio);
            if (ThirdValueCombo.SelectedItem != null)
                rx.Filters["FilterStartMonth"].Value = ThirdValueCombo.SelectedItem.ToString();

            rx.Filters[StringTable.GetString(125)].Enabled = IsChecked(Filter125OnRadio);
            rx.Filters["FilterProduct"].Enabled = IsChecked(Filter125OffRadio);
            // The product is stored by its numeric ID as text, so ID 42 becomes "42"; Load parses
            // it back into an integer.
            if (ProductCombo.SelectedItem != null)
                rx.Filters["FilterProduct"].Value = ((Product)ProductCombo.SelectedItem).ID.ToString();

            rx.Filters[StringTable.GetString(127)].Enabled = IsChecked(Filter127OnRadio);
            // Each sample-size filter is enabled only when Filter127 is Off and its own checkbox
            // is checked; with On selected, all four are disabled.
            rx.Filters["FilterScoreLower"].Enabled = IsChecked(Filter127OffRadio) && IsChecked(SubOption1CheckBox);
            rx.Filters["FilterScoreUpper"].Enabled = IsChecked(Filter127OffRadio) && IsChecked(SubOption2CheckBox);
            rx.Filters["FilterPassFail"].Enabled = IsChecked(Filter127OffRadio) && IsChecked(SubOption3CheckBox);
            rx.Filters["FilterSampleClass"].Enabled = IsChecked(Filter127OffRadio) && IsChecked(SubOption4CheckBox);
        }

        /// <summary>
        /// Restores the controls from rx, mirroring Apply key for key; for each radio pair exactly
        /// one of On or Off is set to true.
        /// </summary>
        public void Load(ReportXml rx)
        {
            if (rx.Filters["FilterEndMonth"].Enabled)
                Filter102OnRadio.IsChecked = true;
            else
                Filter102OffRadio.IsChecked = true;

            if (rx.Filters["FilterClassOrMonth"].Enabled)
                Filter103OnRadio.IsChecked = true;
            else
                Filter103OffRadio.IsChecked = true;
            
            ScopeOption1CheckBox.IsChecked = rx.Filters["FilterClassTypeIQF"].Enabled;
            ScopeOption2CheckBox.IsChecked = rx.Filters["FilterClassTypeIRF"].Enabled;
            ScopeOption3CheckBox.IsChecked = rx.Filters["FilterClassTypeLIB"].Enabled;
            ScopeOption4CheckBox.IsChecked = rx.Filters["FilterClassTypeMIF"].Enabled;
            ScopeOption5CheckBox.IsChecked = rx.Filters["FilterClassTypeOLP"].Enabled;
            ScopeOption6CheckBox.IsChecked = rx.Filters["FilterClassTypeSRT"].Enabled;
            ScopeOption7CheckBox.IsChecked = rx.Filters["FilterClassTypeWRK"].Enabled;

            if (rx.Filters["FilterStudentTypeIQF"].Enabled)
                Filter111OnRadio.IsChecked = true;
            else
                Filter111OffRadio.IsChecked = true;

            TypeOption1CheckBox.IsChecked = rx.Filters["FilterStudentTypeIRF"].Enabled;
            TypeOption2CheckBox.IsChecked = rx.Filters["FilterStudentTypeLIB"].Enabled;
            TypeOption3CheckBox.IsChecked = rx.Filters["FilterStudentTypeMIF"].Enabled;
            TypeOption4CheckBox.IsChecked = rx.Filters["FilterStudentTypeOLP"].Enabled;
            TypeOption5CheckBox.IsChecked = rx.Filters["FilterStudentTypeSRT"].Enabled;
            TypeOption6CheckBox.IsChecked = rx.Filters["FilterStudentTypeWRK"].Enabled;
            TypeOption7CheckBox.IsChecked = rx.Filters["FilterStudentTypeOTH"].Enabled;

            if (rx.Filters[StringTable.GetString(119)].Enabled)
                Filter119OnRadio.IsChecked = true;
            else
                Filter119OffRadio.IsChecked = true;
            // IndexOf matches the saved text against the combo items; a label not in the list
            // gives -1, which leaves the combo with no selection. For example, "Q2 (2014)" selects
            // index 3.
            SelectedValueCombo.SelectedIndex = SelectedValueCombo.Items.IndexOf(rx.Filters["FilterStartQuarter"].Value);

            if (rx.Filters["FilterEndQuarter"].Enabled)
                Filter121OnRadio.IsChecked = true;
            else
                Filter121OffRadio.IsChecked = true;
            SecondValueCombo.SelectedIndex = SecondValueCombo.Items.IndexOf(rx.Filters["FilterEndQuarter2"].Value);

            if (rx.Filters[StringTable.GetString(123)].Enabled)
                Filter123OnRadio.IsChecked = true;
            else
                Filter123OffRadio.IsChecked = true;
            ThirdValueCombo.SelectedIndex = ThirdValueCombo.Items.IndexOf(rx.Filters["FilterStartMonth"].Value);

            if (rx.Filters[StringTable.GetString(125)].Enabled)
                Filter125OnRadio.IsChecked = true;
            else
                Filter125OffRadio.IsChecked = true;
            // An empty value means no product was saved and leaves the selection alone; otherwise
            // the value must parse as an integer.
            string v = rx.Filters["FilterProduct"].Value;
            if (v.Length > 0)
            {
                int ID = Convert.ToInt32(v);
                foreach (Product p in Product.Products)
                {
                    if (p.ID == ID)
                    {
                        // If the matching product was never added to the combo, IndexOf returns -1
                        // and the combo ends up with no selection; if no product has the ID, the
                        // selection is left unchanged.
                        ProductCombo.SelectedIndex = ProductCombo.Items.IndexOf(p);
                        break;
                    }
                }
            }

            if (rx.Filters[StringTable.GetString(127)].Enabled)
                Filter127OnRadio.IsChecked = true;
            else
                Filter127OffRadio.IsChecked = true;
            SubOption1CheckBox.IsChecked = rx.Filters["FilterScoreLower"].Enabled;
            SubOption2CheckBox.IsChecked = rx.Filters["FilterScoreUpper"].Enabled;
            SubOption3CheckBox.IsChecked = rx.Filters["FilterPassFail"].Enabled;
            SubOption4CheckBox.IsChecked = rx.Filters["FilterSampleClass"].Enabled;
        }
    }
}
