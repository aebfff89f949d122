/*
 * A student picker fed by an upstream filter. Initialize, and each later upstream ValueChanged,
 * set DataContext to the upstream Value and refresh the opacity of loadingTextBlock. The selected
 * student is exposed as Value, and each selection change is raised again as ValueChanged for
 * downstream filters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObviRix.Reports;

namespace ObviRix
{
    public partial class StudentFilter : UserControl, IFilter
    {
        private IFilter sourceFilter;

        public StudentFilter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any earlier source is detached first, so only one upstream filter drives DataContext.
        /// </summary>
        public void Initialize(IFilter previousFilter)
        {
            if (sourceFilter != null)
                sourceFilter.ValueChanged -= _previousFilter_ValueChanged;

            sourceFilter = previousFilter;

            if (sourceFilter != null)
            {
                sourceFilter.ValueChanged += _previousFilter_ValueChanged;
                DataContext = sourceFilter.Value;
            }

            UpdateStudentLoadingOpacity();
        }

        /// <summary>
        /// loadingTextBlock is shown only while an upstream filter exists and its Value is
        /// non-null; otherwise opacity 0 hides it. This runs after every DataContext update so the
        /// two stay in step.
        /// </summary>
        public void UpdateStudentLoadingOpacity()
        {
            loadingTextBlock.Opacity =
                sourceFilter != null && sourceFilter.Value != null ? 100 : 0;
        }

        void _previousFilter_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (sourceFilter != null)
                    DataContext = sourceFilter.Value;

                UpdateStudentLoadingOpacity();
            }
            catch
            {
            }
        }

        public event EventHandler ValueChanged;

        public object Value
        {
            get { return studentComboBox.SelectedItem; }
        }

        private void StudentComboBox_LayoutUpdated(object sender, EventArgs e)
        {
            // The first student is selected once items exist; an existing selection is left as it
            // is.
            if (studentComboBox.SelectedItem == null && studentComboBox.Items.Count > 0)
                studentComboBox.SelectedIndex = 0;
        }

        private void StudentComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }
    }
}
