/*
 * Report filter control that exposes the member chosen in a combo box as its Value. Initialize
 * chains it to a previous filter, whose Value becomes the DataContext and is reapplied on each of
 * that filter's ValueChanged events; its own selection changes raise ValueChanged in turn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObviRix
{
    public partial class MemberFilter : UserControl, Reports.IFilter
    {

        public MemberFilter()
        {
            this.InitializeComponent();
        }

        #region IFilter Members

        private Reports.IFilter PreviousFilter;

        /// <summary>
        /// Unsubscribes from any earlier previous filter first, so repeated calls keep one handler;
        /// a null argument only removes the link.
        /// </summary>
        public void Initialize(Reports.IFilter previousFilter)
        {
            if (PreviousFilter != null)
                PreviousFilter.ValueChanged -= new EventHandler(previousFilter_ValueChanged);
            PreviousFilter = previousFilter;

            if (PreviousFilter != null)
            {
                PreviousFilter.ValueChanged += new EventHandler(previousFilter_ValueChanged);
                this.DataContext = PreviousFilter.Value;
            }
        }

        private void previousFilter_ValueChanged(object sender, EventArgs e)
        {
            if (PreviousFilter != null) this.DataContext = PreviousFilter.Value;
        }

        public event EventHandler ValueChanged;

        public object Value
        {
            get
            {
                return MemberComboBox.SelectedItem;
            }
        }

        #endregion

        /// <summary>
        /// After each layout pass, selects the first item if the list has items but no selection.
        /// </summary>
        private void cmbMembers_LayoutUpdated(object sender, EventArgs e)
        {
            if (MemberComboBox.SelectedItem == null && MemberComboBox.Items.Count > 0)
            {
                MemberComboBox.SelectedIndex = 0;
            }
        }

        private void cmbMembers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }
    }
}
