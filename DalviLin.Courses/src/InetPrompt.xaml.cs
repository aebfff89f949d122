namespace DalviLin.Courses {
   using System;
   using System.Windows.Controls;
   using System.Xml;
   using DalviLin.Data;

   /// <summary>
   /// Shown in place of the viewer when the content of a node could not be downloaded. Retry ends
   /// the prompt and browses the node again.
   /// </summary>
   public partial class InetPrompt : UserControl {

      public InetPrompt() {
         InitializeComponent();
      }

      public void SetContext(Product product, string contentPath, XmlNode resourceNode, Exception error) {
         this.PromptText.Text = string.Format("The content of \"{0}\" could not be downloaded. Please check the Internet connection, then click Retry.", product != null ? product.Title : "");
         this.ErrorText.Text = error.Message;
      }

      private void RetryLink_Click(object sender, EventArgs e) {
         ContentRetriever.Prompting = false;
         CourseBrowserCtl.Refresh();
      }
   }
}
