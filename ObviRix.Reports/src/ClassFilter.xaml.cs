/*
 * Report filter control that exposes the class chosen in a combo box as its Value and raises
 * ValueChanged whenever the selection changes; it takes nothing from a preceding filter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObviRix
{
    public partial class ClassFilter : UserControl, Reports.IFilter
    {
        public ClassFilter()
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
                return ClassComboBox.SelectedItem;
            }
        }

        #endregion

        /// <summary>
        /// Runs after each layout pass, so as soon as the list has items and none is chosen, the
        /// first becomes selected and a SelectionChanged follows.
        /// </summary>
        private void cmbClasseReceptrice_LayoutUpdated(object sender, EventArgs e)
        {
            if (ClassComboBox.SelectedItem == null && ClassComboBox.Items.Count > 0)
            {
                ClassComboBox.SelectedIndex = 0;
            }
        }

        private void cmbClasseReceptrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }
    }
}
