/*
 * A WPF control that lets the user build an account or contact filter and copies those choices
 * into and out of a ReportXml's named filters. The constructor fills two combo boxes with
 * relative-date choices, and setting Scope relabels the page and collapses several panels. The
 * selection-changed handlers use three bool flags so that a show or hide storyboard starts only
 * when the state changes. Validate stops at the first inconsistent choice with a message box,
 * Apply writes the controls into rx.Filters, and Load reads them back, so the string values the
 * last two use must match exactly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Allador.Util;

namespace ObviRix.Drarovik
{
    public partial class CrmAccountFilterCtl : IReportDefinitionCtl
    {
        #region Variable declrations
        /// <summary>
        /// Sentinel item text. Comparing a combo's SelectedItem.ToString() to it decides whether a
        /// free-form date is shown, validated and saved. Apply stores it verbatim in the filters,
        /// and Load finds it again with Items.IndexOf, so changing it stops older saved reports
        /// from restoring their date choice.
        /// </summary>
        private const string OnOrAfterDateText = "On or after a specific date...";
        /// <summary>
        /// Holds "Account" or "Contact" as passed to Scope; Apply writes it to the AccountType
        /// filter. It stays null until Scope receives one of those two values.
        /// </summary>
        private string scopeValue;
        /// <summary>
        /// True while ScopeCombo's sentinel is not selected and false while it is; the handler
        /// flips it so storyboards start only on a change.
        /// </summary>
        private bool dateTextVisible = true;
        /// <summary>
        /// Same role as dateTextVisible, but for ListValueCombo and ListTextBox.
        /// </summary>
        private bool secondDateVisible = true;
        private bool keywordVisible = true;
        #endregion

        #region Constructor
        public CrmAccountFilterCtl()
        {
            InitializeComponent();
            // The combos are filled only after InitializeComponent, because that call assigns the
            // named control fields.
            PopulateComboBox(ScopeCombo);
            PopulateComboBox(ListValueCombo);

            ((Storyboard)this.Resources["Key001"]).Begin(this);
        }
        #endregion

        #region IReportDefinitionCtl members
        #region Property Scope
        /// <summary>
        /// The getter adds an "s" prefix, so after setting "Contact" it returns "sContact". The
        /// setter acts only on "Account" and "Contact"; any other value leaves scopeValue and the
        /// UI unchanged.
        /// </summary>
        public string Scope
        {
            get { return @"s" + scopeValue; }
            set
            {
                switch (value)
                {
                    case "Account":
                        {
                            scopeValue = "Account";
                            OnFilterTypeChanged("Account");
                            OnFilterTypeChanged();
                            break;
                        }
                    case "Contact":
                        {
                            scopeValue = "Contact";
                            OnFilterTypeChanged("Contact");
                            OnFilterTypeChanged();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Builds every caption from the type name. For example, "Account" gives the title
        /// "Accounts query page" and the hint "The account's taxonomy is". The three status
        /// captions wrap the name in StringTable entries.
        /// </summary>
        private void OnFilterTypeChanged(string type)
        {
            TitleText.Text = type + "s query page";
            SubtitleText.Text = type + "s with low resistance";
            DefaultStatusOption.Content = StringTable.GetString(3) + type + StringTable.GetString(4);
            ActiveStatusOption.Content = StringTable.GetString(5) + type + StringTable.GetString(4);
            InactiveStatusOption.Content = StringTable.GetString(6) + type + StringTable.GetString(4);
            ChoiceHeaderText.Text = type + StringTable.GetString(7);
            SecondaryHeaderText.Text = type + " query page";
            ListHeaderText.Text = type + " #";
            ListHintText.Text = "The " + type.ToLower() + @"'s taxonomy is";
        }

        /// <summary>
        /// Collapses the same four elements for either scope value.
        /// </summary>
        private void OnFilterTypeChanged()
        {
            StatusPanelGrid.Visibility = Visibility.Collapsed;
            StatusBorder.Visibility = Visibility.Collapsed;
            ScopeBorder.Visibility = Visibility.Collapsed;
            PrimaryGrid.Visibility = Visibility.Collapsed;
        }
        #endregion
        #region Function PopulateComboBox
        /// <summary>
        /// Adds nine fixed choices, with the sentinel last, then selects "This month" by looking up
        /// its text (index 7). The control's validation depends on this preselection.
        /// </summary>
        private static void PopulateComboBox(ComboBox cbx)
        {
            cbx.Items.Add("Today");
            cbx.Items.Add("Yesterday");
            cbx.Items.Add("Last week");
            cbx.Items.Add("Last month");
            cbx.Items.Add("Last quarter");
            cbx.Items.Add("Last semester");
            cbx.Items.Add("Last year");
            cbx.Items.Add("This month");
            cbx.Items.Add(OnOrAfterDateText);
            cbx.SelectedIndex = cbx.Items.IndexOf("This month");
        }
        #endregion
        #region Function IsChecked
        /// <summary>
        /// A null IsChecked, the indeterminate state of a three-state toggle, counts as unchecked.
        /// </summary>
        private static bool IsChecked(System.Windows.Controls.Primitives.ToggleButton cb)
        {
            return cb.IsChecked != null && cb.IsChecked.Value;
        }       
        #endregion
        #region Function IsIntrinsicComparison
        /// <summary>
        /// A case-insensitive substring test: "Yesterday team" returns true because its lowered
        /// form contains "yesterday".
        /// </summary>
        private static bool IsIntrinsicComparison(string comparison)
        {
            comparison = comparison.ToLower();
            if (comparison.Contains("today") || comparison.Contains("yesterday"))
                return true;
            return false;
        }       
        #endregion
        #region Event Ln_GotFocus
        /// <summary>
        /// Moves focus to DateTextBox with all its text selected, so typing replaces the whole
        /// value.
        /// </summary>
        private void Ln_GotFocus(object sender, EventArgs e)
        {
            DateTextBox.SelectAll();
            DateTextBox.Focus();
        }       
        #endregion
        #region Event Cd_GotFocus
        /// <summary>
        /// Same pattern as Ln_GotFocus, for ListTextBox.
        /// </summary>
        private void Cd_GotFocus(object sender, EventArgs e)
        {
            ListTextBox.SelectAll();
            ListTextBox.Focus();
        }       
        #endregion
        #region Event LastActiveQuickDateCbx_SelectionChanged
        /// <summary>
        /// Reads ScopeCombo rather than the sender. Choosing the sentinel seeds DateTextBox with a
        /// default date and starts Key002, and leaving it starts Key003. If the sentinel is chosen
        /// twice in a row, the second time does nothing because the flag is already false.
        /// </summary>
        private void LastActiveQuickDateCbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ScopeCombo.SelectedItem != null && ScopeCombo.SelectedItem.ToString() == OnOrAfterDateText)
            {
                if (dateTextVisible)
                {
                    dateTextVisible = false;
                    DateTextBox.Text = "12/31/2009";

                    ((Storyboard)this.Resources["Key002"]).Begin(this);
                }
            }
            else
            {
                if (!dateTextVisible)
                {
                    dateTextVisible = true;
                    ((Storyboard)this.Resources["Key003"]).Begin(this);
                }
            }
        }       
        #endregion
        #region Event CreatedDateNarrowCbx_SelectionChanged
        /// <summary>
        /// Mirrors the ScopeCombo handler for ListValueCombo, using ListTextBox and storyboards
        /// Key004 and Key005.
        /// </summary>
        private void CreatedDateNarrowCbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListValueCombo.SelectedItem != null && ListValueCombo.SelectedItem.ToString() == OnOrAfterDateText)
            {
                if (secondDateVisible)
                {
                    secondDateVisible = false;
                    ListTextBox.Text = "12/31/2009";

                    ((Storyboard)this.Resources["Key004"]).Begin(this);
                }
            }
            else
            {
                if (!secondDateVisible)
                {
                    secondDateVisible = true;
                    ((Storyboard)this.Resources["Key005"]).Begin(this);
                }
            }
        }       
        #endregion
        #region Event OwnerTypeRow1Option2Cbx_SelectionChanged
        /// <summary>
        /// Same flag pattern keyed on EndDateCombo's special owner item, using Key006 and Key007.
        /// No text is seeded here.
        /// </summary>
        private void OwnerTypeRow1Option2Cbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EndDateCombo.SelectedItem != null && EndDateCombo.SelectedItem.ToString() == "people I am not assigned to")
            {
                if (keywordVisible)
                {
                    keywordVisible = false;
                    ((Storyboard)this.Resources["Key006"]).Begin(this);
                }
            }
            else
            {
                if (!keywordVisible)
                {
                    keywordVisible = true;
                    ((Storyboard)this.Resources["Key007"]).Begin(this);
                }
            }
        }       
        #endregion
        #region Event PbnlLastActivePageEntry_Loaded
        /// <summary>
        /// Starts Key007, the storyboard used when the special item is left, if KeywordPanel is not
        /// collapsed at load.
        /// </summary>
        private void PbnlLastActivePageEntry_Loaded(object sender, RoutedEventArgs e)
        {
            if (KeywordPanel != null && KeywordPanel.Visibility != Visibility.Collapsed)
                     ((Storyboard)this.Resources["Key007"]).Begin(this);
        }
        #endregion
        #region Event PbnlLastActivePageEntry_IsVisibleChanged
        /// <summary>
        /// Replays Key006 when KeywordPanel is collapsed but the special owner item is still
        /// selected.
        /// </summary>
        private void PbnlLastActivePageEntry_IsVisibleChanged(object sender, RoutedEventArgs e)
        {
            if (KeywordPanel != null && KeywordPanel.Visibility == Visibility.Collapsed && EndDateCombo.SelectedItem != null &&
                EndDateCombo.SelectedItem.ToString() == "people I am not assigned to")
                ((Storyboard)this.Resources["Key006"]).Begin(this);
        }

        #endregion
        #region Function Validate
        /// <summary>
        /// Checks run in a fixed order. The first one that fails shows its message and returns
        /// false, and true means none fired.
        /// </summary>
        public bool Validate()
        {
            DateTime proxyDate;

            // Needs a non-null SelectedItem, so an empty selection falls through to the
            // SelectedIndex check below.
            if (IsChecked(ScopeOption) && IsChecked(ScopeSubOption) && ScopeCombo.SelectedItem != null &&
                ScopeCombo.SelectedItem.ToString() == OnOrAfterDateText)
            {
                if (DateTime.TryParse(DateTextBox.Text, out proxyDate) == false)
                {
                    MessageBox.Show("Please ensure a valid date was entered.", "Report Definition!");
                    return false;
                }
            }

            // SelectedIndex is -1 only if the selection was cleared. One way is Load passing text
            // that is not in the list, because IndexOf then returns -1.
            if (IsChecked(ScopeOption) && IsChecked(ScopeSubOption) && ScopeCombo.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a date from the drop-down menu.", "Report Definition!");
                return false;
            }

            if (IsChecked(ScopeOption) && IsChecked(ScopeSubOption) && IsChecked(AmountOption))
            {
                decimal lastActiveLeaseActivationInMonths;
                // Only whether the text parses as a decimal matters; the parsed value is
                // discarded.
                if (Decimal.TryParse(AmountTextBox.Text, out lastActiveLeaseActivationInMonths) == false)
                {
                    MessageBox.Show("Please ensure a valid months value was entered.", "Report Definition!");
                    return false;
                }
            }

            if (IsChecked(ListOption) && ListValueCombo.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a date qualifier from the drop-down menu.", "Report Definition!");
                return false;
            }

            if (IsChecked(ListOption) && ListValueCombo.SelectedItem != null && ListValueCombo.SelectedItem.ToString() == OnOrAfterDateText)
            {
                DateTime created1SpecificDate;
                if (DateTime.TryParse(ListTextBox.Text, out created1SpecificDate) == false)
                {
                    MessageBox.Show("Please ensure a valid date was entered.", "Report Definition!");
                    return false;
                }
            }

            if (IsChecked(DateRangeOption) && IsChecked(DateRangeStartOption) && StartDateCombo.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a one owner criteria option.", "Report Definition!");
                return false;
            }

            if (IsChecked(DateRangeOption) && IsChecked(DateRangeEndOption) && EndDateCombo.SelectedIndex < 0)
            {
                MessageBox.Show("Please select a many owner criteria option.", "Report Definition!");
                return false;
            }

            // Rejects keyword text containing "today" or "yesterday" when the special owner item
            // is chosen.
            if (IsChecked(DateRangeOption) && IsChecked(DateRangeEndOption) && EndDateCombo.SelectedItem != null &&
                EndDateCombo.SelectedItem.ToString() == "people I am not assigned to"
                && IsIntrinsicComparison(KeywordTextBox.Text))
            {
                MessageBox.Show("Please select an actual owner instead of an intrinsic (relative) group.", "Report Definition!");
                return false;
            }
            
            // Passes if any direct CheckBox child of MultiSelectGrid is checked; children that are
            // not CheckBoxes are skipped.
            if (IsChecked(MultiSelectOption))
            {
                Boolean verified = false;

                foreach (var child in MultiSelectGrid.Children)
                {
                    if (child is CheckBox)
                    {
                        var checkBoxVar = (CheckBox)child;
                        if (IsChecked(checkBoxVar))
                        {
                            verified = true;
                            break;
                        }
                    }
                }
                if (!verified)
                {
                    MessageBox.Show("At least one account taxonomy type must be selected.", "Report Definition!");
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region Function Apply
        /// <summary>
        /// Writes each filter by key with the string values that Load's switches expect. Some
        /// values are written regardless of the options that govern them.
        /// </summary>
        public void Apply(ReportXml rx)
        {
            rx.Filters["AccountType"].Value = scopeValue;

            string workHolder;
            // Active maps to "30Days" and Inactive to "90Days"; anything else becomes "Never",
            // which Load restores as the default option.
            if (IsChecked(ActiveStatusOption)) workHolder = "30Days";
            else if (IsChecked(InactiveStatusOption)) workHolder = "90Days";
            else workHolder = "Never";
            rx.Filters["LastActive"].Value = workHolder;

            // The type is "None" when ScopeOption is unchecked, "Open events" when ScopeAllOption
            // is checked, and otherwise the combo text. The specific date is written only for the
            // sentinel.
            if (IsChecked(ScopeOption))
            {
                if (IsChecked(ScopeAllOption)) workHolder = "Open events";
                else
                {
                    workHolder = ScopeCombo.SelectedItem.ToString();
                    if (workHolder == OnOrAfterDateText) rx.Filters["LastActiveNarrow1"].Value = DateTextBox.Text;
                }
            }
            else workHolder = "None";
            rx.Filters["LastActiveNarrow1Type"].Value = workHolder;

            rx.Filters["LastActiveNarrowNoEvent"].Value = IsChecked(NoAmountOption) ? "None" : "True";

            // Saved even when NoAmountOption is checked; Load restores it only when the flag above
            // is "True".
            rx.Filters["LastActiveNarrowNoEventDate"].Value = AmountTextBox.Text;

            if (IsChecked(NoListOption)) rx.Filters["CreatedDateNarrowCondition"].Value = "None";
            else
            {
                rx.Filters["CreatedDateNarrowCondition"].Value = "True";
                if (ListValueCombo.SelectedItem != null)
                {
                    rx.Filters["CreatedDateNarrow1Type"].Value = ListValueCombo.SelectedItem.ToString();
                    if (ListValueCombo.SelectedItem.ToString() == OnOrAfterDateText) rx.Filters["CreatedDateNarrow1"].Value = ListTextBox.Text;
                }
            }

            rx.Filters["CreatedDateNarrow2Condition"].Value = IsChecked(DateRangeOption) ? "True" : "None";

            // DateRangeEndOption chooses GreaterThanEqual with EndDateCombo's displayed item;
            // otherwise LessThanEqual is used with StartDateCombo's. Both are written even when
            // DateRangeOption is unchecked, since only the condition filter records that.
            rx.Filters["CreatedDateNarrow2Operator"].Value = IsChecked(DateRangeEndOption) ? "GreaterThanEqual" : "LessThanEqual";
            rx.Filters["CreatedDateNarrow2Type"].Value = IsChecked(DateRangeEndOption) ? EndDateCombo.SelectionBoxItem.ToString() : StartDateCombo.SelectionBoxItem.ToString();

            // Reads back the type just written, so the keyword is saved only for the special owner
            // item.
            if (rx.Filters["CreatedDateNarrow2Type"].Value == "people I am not assigned to") rx.Filters["CreatedDateNarrow2"].Value = KeywordTextBox.Text;


            // Each checked box appends ";" plus its content, so boxes "A" and "C" give ";A;C".
            // Load splits with RemoveEmptyEntries, which drops the leading empty piece.
            if (IsChecked(MultiSelectOption))
            {
                rx.Filters["OneOwner"].Value = "True";

                var note = new System.Text.StringBuilder();
                int numChecked = 0;
                CheckBox chkBox;

                foreach (var child in MultiSelectGrid.Children)
                {
                    if (child is CheckBox)
                    {
                        chkBox = (CheckBox)child;
                        if (IsChecked(chkBox))
                        {
                            numChecked++;
                            note.Append(";" + chkBox.Content);
                        }
                    }
                }

                // Children.Count includes non-CheckBox children, so the counts match only when
                // every child is a checked CheckBox. In that case OneOwner becomes "None" and no
                // list is written.
                if (numChecked == MultiSelectGrid.Children.Count) rx.Filters["OneOwner"].Value = "None"; else rx.Filters["OwnersListOneOwner"].Value = note.ToString();
            }
            else rx.Filters["OneOwner"].Value = "None";
        }
        #endregion
        #region Function Load
        /// <summary>
        /// Reverses Apply. It only sets options and never clears them, so check boxes in
        /// MultiSelectGrid are only ever checked here.
        /// </summary>
        public void Load(ReportXml rx)
        {
            switch (rx.Filters["LastActive"].Value)
            {
                case "30Days": ActiveStatusOption.IsChecked = true; break;
                case "90Days": InactiveStatusOption.IsChecked = true; break;
                default: DefaultStatusOption.IsChecked = true; break;
            }

            switch (rx.Filters["LastActiveNarrow1Type"].Value)
            {
                case "None": NoScopeOption.IsChecked = true; break;
                case "Open events":
                    {
                        ScopeOption.IsChecked = true;
                        ScopeAllOption.IsChecked = true;
                        break;
                    }
                default:
                    {
                        ScopeOption.IsChecked = true;
                        ScopeSubOption.IsChecked = true;
                        // Unknown text makes IndexOf return -1, which clears the selection;
                        // Validate then asks for a date.
                        ScopeCombo.SelectedIndex = ScopeCombo.Items.IndexOf(rx.Filters["LastActiveNarrow1Type"].Value);
                        if (rx.Filters["LastActiveNarrow1Type"].Value == OnOrAfterDateText)
                        {
                            DateTextBox.Text = rx.Filters["LastActiveNarrow1"].Value;
                        }
                        break;
                    }
            }

            switch (rx.Filters["LastActiveNarrowNoEvent"].Value)
            {
                case "True":
                    {
                        AmountOption.IsChecked = true;
                        AmountTextBox.Text = rx.Filters["LastActiveNarrowNoEventDate"].Value;
                        break;
                    }
                default: NoAmountOption.IsChecked = true; break;
            }

            // A value other than "None" or "True" leaves both list options as they were.
            switch (rx.Filters["CreatedDateNarrowCondition"].Value)
            {
                case "None": NoListOption.IsChecked = true; break;
                case "True":
                    {
                        ListOption.IsChecked = true;
                        ListValueCombo.SelectedIndex = ListValueCombo.Items.IndexOf(rx.Filters["CreatedDateNarrow1Type"].Value);
                        if (rx.Filters["CreatedDateNarrow1Type"].Value == OnOrAfterDateText)
                        {
                            ListTextBox.Text = rx.Filters["CreatedDateNarrow1"].Value;
                        }
                        break;
                    }
            }

            switch (rx.Filters["CreatedDateNarrow2Condition"].Value)
            {
                case "True":
                    {
                        DateRangeOption.IsChecked = true;
                        // An operator other than these two leaves both range sub-options
                        // unchecked.
                        switch (rx.Filters["CreatedDateNarrow2Operator"].Value)
                        {
                            case "GreaterThanEqual":
                                {
                                    DateRangeEndOption.IsChecked = true;
                                    // Selects by value, while Apply saved SelectionBoxItem's text.
                                    // The two agree only when the combo's items are those same
                                    // strings.
                                    EndDateCombo.SelectedItem = rx.Filters["CreatedDateNarrow2Type"].Value;
                                    if (rx.Filters["CreatedDateNarrow2Type"].Value == "people I am not assigned to") KeywordTextBox.Text = rx.Filters["CreatedDateNarrow2"].Value;
                                    break;
                                }
                            case "LessThanEqual":
                                {
                                    DateRangeStartOption.IsChecked = true;
                                    StartDateCombo.SelectedItem = rx.Filters["CreatedDateNarrow2Type"].Value;
                                    break;
                                }
                        }
                        break;
                    }
                default: NoDateFilterOption.IsChecked = true; break;
            }

            if (rx.Filters["OneOwner"].Value == "True") MultiSelectOption.IsChecked = true;


            // Skipped when Apply stored "None" because every box was checked.
            if (rx.Filters["OneOwner"].Value == "True" && !String.IsNullOrEmpty(rx.Filters["OwnersListOneOwner"].Value))
            {
                // Each saved name checks the first CheckBox whose content text matches exactly;
                // names with no match are ignored.
                string[] workArray = rx.Filters["OwnersListOneOwner"].Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var variableOne in workArray)
                {
                    foreach (var child in MultiSelectGrid.Children)
                    {
                        if (child is CheckBox)
                        {
                            var chkBox = (CheckBox)child;
                            if (chkBox.Content.ToString() == variableOne)
                            {
                                chkBox.IsChecked = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
