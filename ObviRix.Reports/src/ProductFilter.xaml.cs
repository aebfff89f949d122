/*
 * Report filter control offering products for the Value of the preceding filter and exposing the
 * selected product as its own Value. The preceding Value is copied into DataContext at Initialize
 * and again whenever that filter raises ValueChanged, while this control raises ValueChanged on
 * each selection change so later filters can follow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DalviLin.Data;

namespace ObviRix
{
    public partial class ProductFilter : UserControl, Reports.IFilter
    {
        public ProductFilter()
        {
            this.InitializeComponent();
        }

        #region IFilter Members

        private Reports.IFilter PreviousFilter;

        /// <summary>
        /// Removes the handler from the old previous filter before swapping it, avoiding double
        /// subscriptions when Initialize is called more than once.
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
            // Any exception from reading the previous Value is caught and ignored; DataContext
            // then keeps its old value.
            try
            {
                if (PreviousFilter != null) this.DataContext = PreviousFilter.Value;
            }
            catch { }
        }

        public event EventHandler ValueChanged;

        public object Value
        {
            get
            {
                return ProductComboBox.SelectedItem;
            }
        }

        #endregion

        private void cmbProducts_LayoutUpdated(object sender, EventArgs e)
        {
            if (ProductComboBox.SelectedItem == null && ProductComboBox.Items.Count > 0)
            {
                ProductComboBox.SelectedIndex = 0;
            }
            // Checked after the fallback to the first item so a product given to SetInitialValue
            // overrides it; it is cleared once applied.
            if (ProductComboBox.Items.Count > 0 && InitialProduct != null)
            {
                ProductComboBox.SelectedItem = InitialProduct;
                InitialProduct = null;
            }
        }

        private void cmbProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WatermarkText.Opacity = (this.DataContext == null) ? 0 : 100;
        }

        #region --  Set initial value  --
        private ProductActivation InitialProduct;

        public void SetInitialValue(ProductActivation initialProduct)
        {
            InitialProduct = initialProduct;
        }
        #endregion
    }
}
