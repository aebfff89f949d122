/*
 * Editor control for one drag element, which is held as the Viewer's DataContext and shown there.
 * The user edits its text in a modal dialog, and the control tells its host about edits and delete
 * requests through events. GenerateElement copies the text, image dock and image file name into a
 * new DragElement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Lorlaria.Data;


namespace Lorlaria.Creator
{
    /// <summary>
    /// Interaction logic for DragRegionCtl.xaml
    /// </summary>
    public partial class DragRegionCtl : UserControl, IQuestionElementEditor
    {
        /// <summary>
        /// Width kept for the handle beside the Viewer, added back after the Viewer is measured.
        /// </summary>
        private const double handleControlWidth = 18;
        private const double minControlWidth = 127;
        private const double minControlHeight = 20;

        public DragRegionCtl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Generiert aus dem geladenen Element ein Element des Typs DragElement
        /// </summary>
        /// <returns>Generiertes Element</returns>
        public ElementBase GenerateElement()
        {
            DragElement retval = new DragElement();

            retval.Text = Element.Text;
            retval.ImageDock = Element.ImageDock;
            retval.ImageFilename = Element.ImageFilename;

            return retval;
        }

        /// <summary>
        /// Lade das Element
        /// </summary>
        public void LoadElement( ElementBase element )
        {
            // A null element is ignored, so the control keeps the element it already shows.
            if (element != null)
                Viewer.DataContext = element;
        }

        public DragElement Element
        {
            get
            {
                // With nothing loaded, an empty DragElement is created here, so GenerateElement
                // never reads a null element.
                if (this.Viewer.DataContext == null)
                    Viewer.DataContext = new DragElement();

                return (DragElement)this.Viewer.DataContext;
            }
        }


        #region IQuestionElementEditor-Member

        public Size GetDesiredSize( double maxWidth )
        {
            // Example: maxWidth 300 measures the Viewer at 282 and adds 18 back. A result narrower
            // than 127 becomes 127, and one lower than 20 becomes 20.
            Size desiredSize = Viewer.GetDesiredSize( maxWidth - handleControlWidth );

            desiredSize.Width += handleControlWidth;
            if (desiredSize.Width < minControlWidth)
                desiredSize.Width = minControlWidth;
            if (desiredSize.Height < minControlHeight)
                desiredSize.Height = minControlHeight;

            return desiredSize;
        }

        public event EventHandler Edited;
                
        public void SetTextMinHeight( double minHeight )
        {
            Viewer.MinHeight = minHeight;
        }

        public event EventHandler Delete;

        #endregion
        

        private void buttonEdit_Click( object sender, RoutedEventArgs e )
        {
            TextEditWnd wndText = new TextEditWnd();
            wndText.DocumentText = Element.Text;
            if (wndText.ShowDialog() == true)
            {
                Element.Text = wndText.DocumentText;
                // Reload makes the Viewer show the new text; only then are listeners told.
                Viewer.Reload();

                if (Edited != null)
                    Edited( this, new EventArgs() );
            }
        }

        /// <summary>
        /// Releasing the left mouse button on the handle image asks the host to delete this
        /// element.
        /// </summary>
        private void imageHandle_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            if (Delete != null)
                Delete( this, new EventArgs() );
        }
    }
}
