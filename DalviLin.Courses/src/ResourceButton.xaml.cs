namespace DalviLin.Courses {
   using System;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;
   using System.Windows.Media;
   using System.Xml;
   using DalviLin.Data;

   /// <summary>
   /// One outline node (its DataContext), or one bookmark of the bookmark list, as a line of the
   /// course browser and its windows. A click browses the course to the node while Clickable.
   /// LinkPanel holds the bookmark links, hidden unless a window shows them.
   /// </summary>
   public partial class ResourceButton : UserControl {

      XmlNode bookmarkNode;

      public ResourceButton() {
         InitializeComponent();
         this.Clickable = true;
         this.DataContextChanged += delegate { this.UpdateTitle(); };
      }

      public ResourceButton(XmlNode node) : this() {
         this.DataContext = node;
      }

      /// <summary>
      /// The constructor CollectionPanel uses for the items of a list; this panel offers no actions.
      /// </summary>
      public ResourceButton(object dataItem, Allador.Util.Action[] actions) : this() {
         this.DataContext = dataItem;
      }

      public bool Clickable { get; set; }

      /// <summary>
      /// The bookmark shown, when the panel stands for one.
      /// </summary>
      public Bookmark Bookmark {
         get { return this.DataContext as Bookmark; }
      }

      /// <summary>
      /// The outline node shown, or the one the bookmark points to; null for a bookmark whose
      /// page is not in the outline.
      /// </summary>
      public XmlNode ResourceNode {
         get { return this.bookmarkNode ?? this.DataContext as XmlNode; }
      }

      /// <summary>
      /// Finds the bookmark's page in the outline by its href and index and shows the bookmark
      /// links.
      /// </summary>
      public void PopulateBookmark(XmlDocument outline) {
         Bookmark bookmark = this.Bookmark;
         this.bookmarkNode = null;
         if (bookmark != null && outline != null) {
            foreach (XmlNode node in outline.SelectNodes("//*[@href]")) {
               XmlAttribute index = node.Attributes["index"];
               if (node.Attributes["href"].Value == bookmark.HRef && (index == null || index.Value == bookmark.ResourceIndex)) {
                  this.bookmarkNode = node;
                  break;
               }
            }
         }
         this.ExtraLink.Visibility = Visibility.Collapsed;
         this.LinkPanel.Visibility = Visibility.Visible;
         this.UpdateTitle();
      }

      public void ShowSelected() {
         this.SelectionBorder.Background = new SolidColorBrush(Color.FromArgb(0x60, 0x80, 0x80, 0x80));
         this.TitleText.FontWeight = FontWeights.Bold;
      }

      public void ShowUpArrow() {
         this.UpArrow.Visibility = Visibility.Visible;
      }

      void UpdateTitle() {
         if (this.ResourceNode != null)
            this.TitleText.Text = ResourceTreeItem.GetTitle(this.ResourceNode);
         else if (this.Bookmark != null)
            this.TitleText.Text = (this.Bookmark.ResourceIndex + " " + this.Bookmark.Title).Trim();
         else
            this.TitleText.Text = string.Empty;
      }

      private void ResourceButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
         // Clicks on the links are theirs.
         if (this.Clickable && this.ResourceNode != null && !this.LinkPanel.IsMouseOver)
            CourseBrowserCtl.Browse(this.ResourceNode);
      }
   }
}
