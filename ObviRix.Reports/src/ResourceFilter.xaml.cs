/*
 * A WPF filter control whose options depend on an upstream filter. Initialize subscribes to that
 * filter's ValueChanged and sets DataContext to its Value, and later upstream changes reset
 * DataContext the same way. The selected item is exposed as Value, and each selection change
 * raises this control's own ValueChanged so a later filter can chain onto it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObviRix.Reports;

namespace ObviRix
{
    public partial class ResourceFilter : UserControl, IFilter
    {
        /// <summary>
        /// The upstream filter this control listens to; it is null until Initialize receives one.
        /// </summary>
        private IFilter sourceFilter;

        public ResourceFilter()
        {
            InitializeComponent();
        }

        public void Initialize(IFilter previousFilter)
        {
            // The old source is unhooked first, so calling Initialize again, or with null, leaves
            // no earlier filter still resetting DataContext.
            if (sourceFilter != null)
                sourceFilter.ValueChanged -= _previousFilter_ValueChanged;

            sourceFilter = previousFilter;

            if (sourceFilter != null)
            {
                sourceFilter.ValueChanged += _previousFilter_ValueChanged;
                // DataContext is seeded at once because ValueChanged only reports later changes.
                DataContext = sourceFilter.Value;
            }
        }

        void _previousFilter_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (sourceFilter != null)
                    DataContext = sourceFilter.Value;
            }
            catch
            {
            }
        }

        public event EventHandler ValueChanged;

        public object Value
        {
            get { return resourceComboBox.SelectedItem; }
        }

        private void ResourceComboBox_LayoutUpdated(object sender, EventArgs e)
        {
            // Index 0 is selected once items arrive, so Value gets a non-null default; the null
            // check leaves a user's choice alone.
            if (resourceComboBox.SelectedItem == null && resourceComboBox.Items.Count > 0)
                resourceComboBox.SelectedIndex = 0;
        }

        private void ResourceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }
    }
}
