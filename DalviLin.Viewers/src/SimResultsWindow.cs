/*
 * Shows results HTML in a modal WPF window with an embedded browser, and handles clicks on its
 * links. In-page anchors are allowed. A print link opens a print dialog with a built title, a
 * launch link closes the window and reports ViewCorrect, and any other link opens in an
 * HtmlWindow. ShowResults builds the HTML from a viewer response or takes it ready-made, and
 * returns the chosen action.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Xml;

using DalviLin.Controls;
using DalviLin.Printing;
using DalviLin.Runtime;
using ValroDex.Resources;

namespace DalviLin.Viewers
{
    /// <summary>
    /// Interaction logic for SimResultsWindow.xaml
    /// </summary>
    public partial class SimResultsWindow : Window
    {
        public enum ResultsAction
        {
            None,
            ViewCorrect
        }

        private XmlNode _node;
        private bool _viewCorrect;
        /// <summary>
        /// Lets through the first navigation, which comes from setting DocumentText, and cancels or
        /// handles the later ones.
        /// </summary>
        private bool _blockFirstNav = true;

        public SimResultsWindow()
        {
            this.InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, true, null, null, this.imgTitle);

            htmlViewer.Visibility = Visibility.Visible;
            htmlViewer.Browser.Navigating += browser_Navigating;
        }

        public static ResultsAction ShowResults(Resource resource, Context context, ViewerResponse response, string cssFilename, XmlNode node)
        {
            Hashtable headers = new Hashtable();
            // The correct-answer link is added for every resource except SilverSimResource. Its
            // "navigator/launch" href is caught in browser_Navigating.
            if (!(resource is Viewers.SimTasks.SilverSimResource))
                headers["Correct Answer"] = "To view the correct answer, <a href=\"http://navigator/launch\">click here</a>.";
            string html = ResponseHtml.GenerateHtml(resource, context, response, cssFilename, headers);

            return ShowResults(html, node);
        }

        public static ResultsAction ShowResults(string html, XmlNode node)
        {
            SimResultsWindow sr = new SimResultsWindow();
            sr._node = node;
            sr.htmlViewer.Browser.DocumentText = html;
            _ = sr.ShowDialog();

            // ViewCorrect only when the launch link closed the window. The close button and other
            // closes give None.
            return sr._viewCorrect ? ResultsAction.ViewCorrect : ResultsAction.None;
        }

        private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (_blockFirstNav)
            {
                _blockFirstNav = false;
            }
            else
            {
                // Links to an anchor in the same page scroll normally instead of being handled
                // here.
                if (e.Url.Fragment != null && e.Url.Fragment.StartsWith("#"))
                    return;

                e.Cancel = true;

                if (e.Url.ToString().ToLower().IndexOf("navigator/printwindow") > -1)
                {
                    string title = string.Empty, index = string.Empty;
                    // Title and index come from the outline node when it has them, and are empty
                    // strings otherwise.
                    if (_node != null && _node.Attributes != null)
                    {
                        title = _node.Attributes["title"] != null ? _node.Attributes["title"].Value : string.Empty;
                        index = _node.Attributes["index"] != null ? _node.Attributes["index"].Value : string.Empty;
                    }

                    // The product title becomes the last part of the print title. It is empty when
                    // no current product is set.
                    DalviLin.Data.Product p = RuntimeData.GetData("CURRENT_PRODUCT") as DalviLin.Data.Product;
                    string lessonTitle = p == null ? "" : p.Title;

                    ((WebBrowserEx)sender).ShowPrintDialog("", string.Format("LabSim - {0:d} - {1} {2} - {3}", DateTime.Now, index, title, lessonTitle));
                }
                else if (e.Url.ToString().ToLower().IndexOf("navigator/launch") > -1)
                {
                    _viewCorrect = true;
                    // Setting DialogResult closes the window, and ShowResults then reports
                    // ViewCorrect.
                    this.DialogResult = true;
                }
                else
                {
                    // Any other link opens in its own modal HtmlWindow, and the results window
                    // stays open.
                    HtmlWindow dialog = new HtmlWindow(e.Url.ToString());
                    _ = dialog.ShowDialog();
                }
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window without setting _viewCorrect, so ShowResults returns None.
            this.DialogResult = true;
        }
    }
}
