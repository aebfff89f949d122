/*
 * Modal-style window that shows a FlowDocument given as XAML text, parsed from its UTF-8 bytes,
 * and closes from its OK button.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.IO;

namespace Lorlaria.Viewer
{
    /// <summary>
    /// Interaction logic for TextWindow.xaml
    /// </summary>
    public partial class TextWindow : Window
    {
        public TextWindow(string flowDocumentText)
        {
            InitializeComponent();
            DalviLin.Controls.WindowUtils.FixBorderlessWindow(this, 28, true, null, null, LogoImage);

            UTF8Encoding encoding = new UTF8Encoding();
            byte[] bytes = encoding.GetBytes(flowDocumentText);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                ContentView.Document = (FlowDocument)XamlReader.Load(ms);
            }
        }

        /// <summary>
        /// Setting DialogResult throws InvalidOperationException when the window was not opened
        /// with ShowDialog, so the catch closes it directly instead.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
            }
            catch
            {
                Close();
            }
        }
    }
}
