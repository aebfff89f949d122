using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Lorlaria.Data;


namespace Lorlaria.Creator
{
    /// <summary>
    /// Interaction logic for DropRegionCtl.xaml
    /// </summary>
    public partial class DropRegionCtl : UserControl, IQuestionElementEditor
    {
        public DropRegionCtl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Generiert aus dem geladenen Element ein Element des Typs DropElement
        /// </summary>
        /// <returns>Generiertes Element</returns>
        public ElementBase GenerateElement()
        {
            DropElement retval = new DropElement();

            retval.CorrectElement = Element.CorrectElement;
            retval.Label = Element.Label;
            retval.Group = Element.Group;

            return retval;
        }

        /// <summary>
        /// Lade das Element
        /// </summary>
        public void LoadElement( ElementBase element )
        {
            // Unlike DragRegionCtl, null is accepted here. Assigning a different object raises
            // DataContextChanged, which runs Reload.
            DataContext = element;
        }

        public DropElement Element
        {
            get
            {
                // Creates an empty DropElement when none is loaded. The assignment also raises
                // DataContextChanged and so Reload.
                if (DataContext == null)
                    DataContext = new DropElement();

                return (DropElement)this.DataContext;
            }
        }

        
        #region IQuestionElementEditor-Member

        /// <summary>
        /// Wird ausgelöst wenn am Element selbst eine änderung vorgenommen wurde, z.B.: Bild/Text geändert
        /// </summary>
        public event EventHandler Edited;
        
        /// <summary>
        /// Fehrt der angezeigten Text neu aus 
        /// </summary>
        /// <remarks>Wird aufgrund von Datenbindung ausgelöst. Nicht manuell aufrufen</remarks>
        private void DataContextChanged_Event( object sender, DependencyPropertyChangedEventArgs e )
        {
            Reload();
        }

        /// <summary>
        /// Fehrt der angezeigten Text neu aus
        /// </summary>
        /// <remarks>Normalerweise das Databinding auszureichen, damit der angezeigte Text neu angezeigt wird. 
        /// Bei einigen Bildformaten geht das allerdings nicht und der Text wird nicht korrekt aktualisiert, 
        /// deshalb ist diese Methode hier zur vefügung gestellt</remarks>
        public void Reload()
        {
            // Casting a null DataContext yields null, which the following checks handle. The
            // viewer shows only the correct answer, not the drop zone itself.
            DropElement element = (DropElement)DataContext;

            Viewer.DataContext = DataContext != null ? element.CorrectElement : null;

            // The label row is collapsed when there is no element or no label, so it takes no
            // space.
            if (element != null && !String.IsNullOrEmpty( element.Label ))
            {
                LabelText.Text = element.Label;
                LabelText.Visibility = System.Windows.Visibility.Visible;
            }
            else
                LabelText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Setze Minimalgröße für kleinstmögliche Höhe des gesamten Elements
        /// </summary>
        /// <param name="minHeight">Minimale Elementhöhe</param>
        public void SetTextMinHeight( double minHeight )
        {
            Viewer.MinHeight = minHeight;
        }

        /// <summary>
        /// Setze feste Breite für Inhalt und Gesamtelement
        /// </summary>
        public void SetFixedWidth( double itemWidth, double zoneWidth )
        {
            // Equal minimum and maximum widths pin the control to the zone width. The label is
            // kept 8 narrower, but not below 0. Example: zone 100 gives label 92; zone 5 gives 0.
            MinWidth = zoneWidth;
            MaxWidth = zoneWidth;

            LabelText.MinWidth = zoneWidth >= 8 ? zoneWidth - 8 : 0;
            LabelText.MaxWidth = zoneWidth >= 8 ? zoneWidth - 8 : 0;
            
            Viewer.MinWidth = itemWidth;
            Viewer.MaxWidth = itemWidth;            
        }

        /// <summary>
        /// Tritt auf, sobald der Lösch button geklickt wird
        /// </summary>
        public event EventHandler Delete;

        #endregion


        private void buttonEdit_Click( object sender, RoutedEventArgs e )
        {
            // Walks up the logical parents to the hosting DragDropEditCtl, whose drag elements the
            // dialog offers as answers. If there is no such host, the click does nothing.
            FrameworkElement parent = (FrameworkElement)Parent;
            while (parent != null && !(parent is DragDropEditCtl))
                parent = (FrameworkElement)parent.Parent;

            if (parent != null && parent is DragDropEditCtl)
            {
                DropEditWnd wnd = new DropEditWnd( Element, ((DragDropEditCtl)parent).DragElements );

                if (wnd.ShowDialog() == true)
                {
                    // Changes are copied back only on OK. The viewer is pointed at the newly
                    // chosen answer before Edited is raised.
                    Element.CorrectElement = wnd.SelectedElement;
                    Element.Label = wnd.Label;
                    Element.Group = wnd.Group;

                    Viewer.DataContext = Element.CorrectElement;

                    if (Edited != null)
                        Edited( this, new EventArgs() );
                }
            }
        }

        private void imageHandle_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            if (Delete != null)
                Delete(this, new EventArgs());
        }       
    }
}
