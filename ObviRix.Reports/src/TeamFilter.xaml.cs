/*
 * A team picker with no upstream dependency: Initialize ignores the previous filter, Value is the
 * combo box's selected item, and each selection change raises ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObviRix.Reports;

namespace ObviRix
{
    public partial class TeamFilter : UserControl, IFilter
    {
        public TeamFilter()
        {
            InitializeComponent();
        }

        public void Initialize(IFilter previousFilter)
        {
        }

        public event EventHandler ValueChanged;

        public object Value
        {
            get { return teamComboBox.SelectedItem; }
        }

        private void TeamComboBox_LayoutUpdated(object sender, EventArgs e)
        {
            // Layout passes select the first team once the list has items, so Value is non-null
            // whenever teams exist.
            if (teamComboBox.SelectedItem == null && teamComboBox.Items.Count > 0)
                teamComboBox.SelectedIndex = 0;
        }

        private void TeamComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }
    }
}
