/*
 * Builds a filterable product list whose entries are checkbox panels, and keeps each product's
 * tick state when its panel is created again. CreateCtl seeds a hidden ProductCollectionCtl with
 * the pre-selected IDs. It attaches that instance as the Tag of the returned CollectionPanel and
 * registers panelCreation as the creation callback. Each new panel takes its tick from the
 * previous panel for that product, or else from the seed set, and is then recorded.
 * IsProductSelected reads the same Tag state, so it expects a control returned by CreateCtl.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Controls;
using DalviLin.Data;

namespace ObviRix.ManagementConsole
{
    public class ProductCollectionCtl
    {
        private ProductCollectionCtl()
        {
        }

        /// <summary>
        /// Product IDs ticked when the control was created; only the keys are consulted, and every
        /// stored value is true.
        /// </summary>
        internal readonly Dictionary<int, bool> m_PreviouslySelected = new Dictionary<int, bool>();
        /// <summary>
        /// Newest panel created for each product ID, overwritten on each creation so selection
        /// reads come from the panel currently in use.
        /// </summary>
        internal readonly Dictionary<int, FrameworkElement> m_CtlGenerations = new Dictionary<int, FrameworkElement>();

        public static FrameworkElement CreateCtl(IEnumerable<Product> preSelectedProducts)
        {
            var toReturn = new ProductCollectionCtl();

            if (preSelectedProducts != null)
                foreach (var preSelectedProduct in preSelectedProducts)
                    toReturn.m_PreviouslySelected[preSelectedProduct.ID] = true;

            // The state instance is stored as Tag so IsProductSelected can recover it from the
            // returned element alone.
            return new CollectionPanel(Product.Products, typeof(ProductSelectPanel), toReturn.panelCreation,
                new Filter("ALL", true, filterAll),
                new Filter("Book", false, filterBooks),
                new Filter("Outline", false, filterOutlines),
                new Filter("Outline_New", false, filterNewOutlines),
                new Filter("Outline_Old", false, filterOldOutlines))
                {Tag = toReturn};
        }

        private void panelCreation(object sender, PanelCreationArgs args)
        {
            var ctlId = ((Product) args.Panel.DataContext).ID;

            FrameworkElement previousPanel;
            // A recreated panel inherits the tick of the panel it replaces, so a user's choice
            // survives the list rebuilding it; only a product never shown before falls back to the
            // seed set.
            if ((m_CtlGenerations.TryGetValue(ctlId, out previousPanel)) && (previousPanel != null))
                ((ISelectPanel) args.Panel).Selected = ((ISelectPanel) previousPanel).Selected;
            else
                ((ISelectPanel) args.Panel).Selected = m_PreviouslySelected.ContainsKey(ctlId);

            m_CtlGenerations[ctlId] = args.Panel;
        }

        public static bool IsProductSelected(FrameworkElement ctl, Product p)
        {
            var toReturn = (ProductCollectionCtl) ctl.Tag;

            // A product that never got a panel reports its seed state, e.g. pre-selected ID 7 not
            // yet displayed returns true.
            return toReturn.m_CtlGenerations.ContainsKey(p.ID)
                ? ((ProductSelectPanel) toReturn.m_CtlGenerations[p.ID]).Selected
                : toReturn.m_PreviouslySelected.ContainsKey(p.ID);
        }
        private static bool filterAll(object p)
        {
            return true;
        }

        private static bool filterBooks(object p)
        {
            return ((Product) p).ISBN.Contains("ISBN");
        }

        private static bool filterOutlines(object p)
        {
            // Matches a ".od" file, or a title containing "outline" whose file is neither ".cd"
            // nor ".desk"; lowercasing makes ".OD" or "Outline" match too.
            return ((((Product) p).OutlineFile.ToLower().EndsWith(".od"))
                || ((((Product) p).Title.ToLower().Contains("outline")) 
                    && (!((Product) p).OutlineFile.ToLower().EndsWith(".cd"))
                    && (!((Product) p).OutlineFile.ToLower().EndsWith(".desk"))
                   ));
        }

        private static bool filterNewOutlines(object p)
        {
            // Passes exactly what neither filterOutlines nor filterOldOutlines passes, e.g. a
            // ".pdf" file titled "Guide".
            return ((!((Product) p).OutlineFile.ToLower().EndsWith(".od"))
                && (!((Product) p).Title.ToLower().Contains("outline"))
                && (!((Product) p).OutlineFile.ToLower().EndsWith(".cd"))
                && (!((Product) p).OutlineFile.ToLower().EndsWith(".desk")));
        }

        private static bool filterOldOutlines(object p)
        {
            return ((((Product) p).OutlineFile.ToLower().EndsWith(".cd"))
                    || (((Product) p).OutlineFile.ToLower().EndsWith(".desk")));
        }
    }

    /// <summary>
    /// Interaction logic for ProductSelectPanel.xaml
    /// </summary>
    public partial class ProductSelectPanel : ISelectPanel
    {
        public ProductSelectPanel(Product p, params Allador.Util.Action[] actions)
        {
            InitializeComponent();
            DataContext = p;
        }

        public ProductSelectPanel(ProductActivation p, params Allador.Util.Action[] actions)
        {
            InitializeComponent();
            DataContext = p.Product;
        }

        public bool Selected
        {
            // The indeterminate (null) checkbox state counts as not selected.
            get { return Value.IsChecked.HasValue && Value.IsChecked.Value; }
            set { Value.IsChecked = value; }
        }

        public event EventHandler SelectedChanged;
        public AllowSelectionHandler AllowSelectionHandler
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Forwards every checkbox state change as SelectedChanged, with no data beyond the sender.
        /// </summary>
        private void CheckBoxCheckedStateChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedChanged != null)
                SelectedChanged(this, new EventArgs());
        }
    }
}
