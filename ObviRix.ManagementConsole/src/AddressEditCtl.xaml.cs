/*
 * Edits a postal address whose field layout depends on the chosen country. Changing the country
 * queues UpdateCountryFields. That method reads the captions from AddressConfig, refills the state
 * and city combo boxes, and decides for each field whether it shows as a combo box, a text box or
 * not at all. The property getters then read whichever control is visible, so callers get a plain
 * string whatever the layout. ValidateData reports the first missing required field, and treats
 * state and postal code as required only when their captions are non-empty.
 */
using System.Collections;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalviLin.Data;

namespace ObviRix.ManagementConsole
{
    public partial class AddressEditCtl : UserControl
    {
        public AddressEditCtl()
        {
            InitializeComponent();
            // Countries must be filled in before Country is set, because the setter looks the name
            // up among the items.
            AddressConfig.PopulateCountryPicklist(AddressCountry_txt);
            if (User.Current != null)
                Country = string.IsNullOrEmpty(User.Current.Country) ? global::T.U(58) : User.Current.Country;
        }

        public string Country
        {
            get { return (string)AddressCountry_txt.SelectedItem; }
            set
            {
                int index = AddressCountry_txt.Items.IndexOf(value);
                // An unknown country falls back to the default entry. If that entry is missing
                // too, the index is -1 and the selection is cleared.
                AddressCountry_txt.SelectedIndex = index > -1 ? index : AddressCountry_txt.Items.IndexOf(global::T.U(58));
                AddressState_cb.Items.Clear();
                // States are refilled immediately. The SelectionChanged handler later refills both
                // states and cities and updates visibility through the dispatcher.
                AddressConfig.PopulateStatePicklist((string)AddressCountry_txt.SelectedItem, AddressState_cb);
            }
        }

        public string AddressLine1
        {
            get { return AddressLine1_txt.Text.Trim(); }
            set { AddressLine1_txt.Text = value; }
        }

        public string AddressLine2
        {
            get { return AddressLine2_txt.Text.Trim(); }
            set { AddressLine2_txt.Text = value; }
        }

        /// <summary>
        /// Casts each item to NameValue and returns the zero-based position of the first item whose
        /// Value matches. For example, values "A","B" with "B" gives 1. No match gives -1, which
        /// clears a combo box selection when assigned.
        /// </summary>
        public int FindValue(ICollection collection, string value)
        {
            int index = -1;
            foreach (AddressConfig.NameValue item in collection)
            {
                index++;
                if (item.Value == value)
                    return index;
            }
            return -1;
        }

        public string City
        {
            get
            {
                // When the combo box is shown, this returns the selected item's Value, or empty if
                // nothing is selected; otherwise it returns the trimmed text.
                if (AddressCity_cb.Visibility == Visibility.Visible)
                    return AddressCity_cb.SelectedItem != null ? ((AddressConfig.NameValue)AddressCity_cb.SelectedItem).Value : string.Empty;
                return AddressCity_txt.Text.Trim();
            }
            set
            {
                // Both controls are written, since which one is shown depends on the country
                // layout.
                AddressCity_cb.SelectedIndex = FindValue(AddressCity_cb.Items, value);
                AddressCity_txt.Text = value;
            }
        }

        public string State
        {
            get
            {
                if (AddressState_cb.Visibility == Visibility.Visible)
                    return AddressState_cb.SelectedItem != null ? ((AddressConfig.NameValue)AddressState_cb.SelectedItem).Value : string.Empty;
                // Returns empty when both state controls are hidden, which happens when the
                // country has no state caption.
                if (AddressState_txt.Visibility == Visibility.Visible)
                    return AddressState_txt.Text.Trim();
                return string.Empty;
            }
            set
            {
                AddressState_cb.SelectedIndex = FindValue(AddressState_cb.Items, value);
                AddressState_txt.Text = value;
            }
        }

        public string PostalCode
        {
            get
            {
                if (AddressPostalCode_txt.Visibility == Visibility.Visible)
                    return AddressPostalCode_txt.Text.Trim();
                return string.Empty;
            }
            set { AddressPostalCode_txt.Text = value; }
        }

        public string PhoneNumber
        {
            get
            {
                if (AddressPhoneNumber_txt.Visibility == Visibility.Visible)
                    return AddressPhoneNumber_txt.Text.Trim();
                return string.Empty;
            }
            set { AddressPhoneNumber_txt.Text = value; }
        }

        public bool DisplayPhoneNumber
        {
            get { return AddressPhoneNumber_txt.Visibility == Visibility.Visible; }
            set
            {
                // The label and the text box always share the same visibility.
                Visibility visibility = value ? Visibility.Visible : Visibility.Collapsed;
                AddressPhoneNumber_txt.Visibility = visibility;
                AddressPhoneNumber_lbl.Visibility = visibility;
            }
        }

        public bool ValidateData(out string errorString)
        {
            errorString = null;
            // Checks run in order and stop at the first failure. The message is formatted with the
            // field's current caption, and the method returns true only when no message was set.
            if (AddressLine1.Length == 0 && AddressLine2.Length == 0)
                errorString = global::T.U(59);
            else if (City.Trim().Length == 0)
                errorString = string.Format(global::T.U(60), AddressCity_lbl.Text);
            else if (AddressState_lbl.Text.Length > 0 && State.Length == 0)
                errorString = string.Format(global::T.U(60), AddressState_lbl.Text);
            else if (AddressPostalCode_lbl.Text.Length > 0 && PostalCode.Trim().Length == 0)
                errorString = string.Format(global::T.U(60), AddressPostalCode_lbl.Text);
            return string.IsNullOrEmpty(errorString);
        }

        private void AddressCountry_txt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Defers the layout update until the selection change has been processed.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(UpdateCountryFields));
        }

        private void UpdateCountryFields()
        {
            string cityTitle, stateTitle, zipTitle;
            // Captions are set first, because the state and postal visibility below depends on the
            // label text.
            AddressConfig.GetConfigValues((string)AddressCountry_txt.SelectedItem, out cityTitle, out stateTitle, out zipTitle);
            AddressCity_lbl.Text = cityTitle;
            AddressState_lbl.Text = stateTitle;
            AddressPostalCode_lbl.Text = zipTitle;

            AddressCity_cb.Items.Clear();
            AddressState_cb.Items.Clear();
            AddressConfig.PopulateStatePicklist((string)AddressCountry_txt.SelectedItem, AddressState_cb);
            AddressConfig.PopulateCityPicklist((string)AddressCountry_txt.SelectedItem, AddressCity_cb);

            // The city uses a combo box when the country lists cities, and a free-text box
            // otherwise.
            if (AddressCity_cb.Items.Count > 0)
            {
                AddressCity_cb.Visibility = Visibility.Visible;
                AddressCity_txt.Visibility = Visibility.Collapsed;
            }
            else
            {
                AddressCity_cb.Visibility = Visibility.Collapsed;
                AddressCity_txt.Visibility = Visibility.Visible;
            }

            // The state field has three cases: a list gives a combo box, a caption without a list
            // gives a text box, and no caption hides the state entirely.
            if (AddressState_cb.Items.Count > 0)
            {
                AddressState_cb.Visibility = Visibility.Visible;
                AddressState_txt.Visibility = Visibility.Collapsed;
                AddressState_lbl.Visibility = Visibility.Visible;
            }
            else if (AddressState_lbl.Text.Length > 0)
            {
                AddressState_cb.Visibility = Visibility.Collapsed;
                AddressState_txt.Visibility = Visibility.Visible;
                AddressState_lbl.Visibility = Visibility.Visible;
            }
            else
            {
                AddressState_cb.Visibility = Visibility.Collapsed;
                AddressState_txt.Visibility = Visibility.Collapsed;
                AddressState_lbl.Visibility = Visibility.Collapsed;
            }

            // An empty postal caption hides the postal field, and PostalCode then returns empty.
            if (AddressPostalCode_lbl.Text.Length > 0)
            {
                AddressPostalCode_lbl.Visibility = Visibility.Visible;
                AddressPostalCode_txt.Visibility = Visibility.Visible;
            }
            else
            {
                AddressPostalCode_lbl.Visibility = Visibility.Collapsed;
                AddressPostalCode_txt.Visibility = Visibility.Collapsed;
            }
        }
    }
}
