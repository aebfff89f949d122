namespace DalviLin.Courses {
   using System.Windows;
   using DalviLin.Controls;

   /// <summary>
   /// The course's glossary page, named by the outline's Glossary node.
   /// </summary>
   public partial class GlossaryWindow : Window {

      public GlossaryWindow(string glossaryPath) {
         InitializeComponent();
         WindowUtils.FixBorderlessWindow(this, 28, true, null, null, this.LogoImage);
         // The page is fetched once the viewer gets its path, so the progress display is set first.
         this.GlossaryViewer.DownloadProgressControl = this.ProgressDisplay;
         this.GlossaryViewer.DataContext = glossaryPath;
      }

      private void CloseButton_Click(object sender, RoutedEventArgs e) {
         this.DialogResult = true;
      }
   }
}
