/*
 * Report filter control whose Value is the text of the date type chosen in a combo box, notifying
 * listeners through ValueChanged on every selection change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObviRix
{
    public partial class DateTypeFilter : UserControl, Reports.IFilter
    {

        public DateTypeFilter()
        {
            this.InitializeComponent();
        }

        #region IFilter Members

        public void Initialize(Reports.IFilter previousFilter)
        {
        }

        public event EventHandler ValueChanged;

        public object Value
        {
            get
            {
                // Assumes the items are ComboBoxItem instances and one is selected; the chosen
                // item's Content is returned as a string.
                return ((ComboBoxItem)DateTypeComboBox.SelectedItem).Content.ToString();
            }
        }

        #endregion

        private void cmbDateType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }
    }
}
