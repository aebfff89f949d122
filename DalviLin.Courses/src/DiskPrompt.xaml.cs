namespace DalviLin.Courses {
   using System;
   using System.Windows.Controls;
   using System.Xml;
   using DalviLin.Data;

   /// <summary>
   /// Shown in place of the viewer while the content of a node is not on the current disc or in
   /// its folder: asks for the course's disc. Continue raises PromptCompleted, and the browser then
   /// looks for the content again.
   /// </summary>
   public partial class DiskPrompt : UserControl {

      public event EventHandler PromptCompleted;

      public DiskPrompt() {
         InitializeComponent();
      }

      public void SetContext(Product product, string contentPath, XmlNode resourceNode) {
         this.PromptText.Text = string.Format("Please insert the disc for \"{0}\", then click Continue.", product != null ? product.Title : "");
         this.ContentPathText.Text = contentPath;
      }

      public void ClearContext() {
         this.PromptText.Text = this.ContentPathText.Text = string.Empty;
      }

      private void ContinueLink_Click(object sender, EventArgs e) {
         if (this.PromptCompleted != null)
            this.PromptCompleted(this, EventArgs.Empty);
      }
   }
}
