/*
 * Shows a dialog that lists the current user's bookmarks for one course outline, with an entry at
 * the top for bookmarking the current outline node. The constructor builds that top entry and then
 * binds a CollectionPanel to the user's bookmark collection. Each bookmark panel it creates gets
 * jump and delete handlers. Adding or deleting saves a local Bookmark, queues a critical server
 * command through DataClientQueue, and rebuilds the list. When the collection finishes loading,
 * the top entry is rebuilt on the dispatcher so its add link matches whether the node is now
 * bookmarked.
 */
using System;
using System.Threading;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Viewers;
using DalviLin.Runtime;
using DalviLin.WCF;

namespace DalviLin.Courses
{
    /// <summary>
    /// Interaction logic for BookmarksWindow.xaml
    /// </summary>
    public partial class BookmarksWindow : Window
    {
        /// <summary>
        /// Outline file used to look up the user's bookmarks and stored on each new bookmark.
        /// </summary>
        internal readonly string OutlineFile;
        /// <summary>
        /// Outline document handed to each bookmark panel so it can populate itself.
        /// </summary>
        internal readonly XmlDocument Outline;


      

        public BookmarksWindow(string outlineFile, XmlDocument outline, XmlNode currentNode)
        {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this,28,false,null,null,LogoImage);
            this.OutlineFile = outlineFile;
            this.Outline = outline;

            // The top entry is built first, from the node the dialog was opened on.
            NewMethod(currentNode);
            
            NewMethod();
        }

        private void Bookmarks_RequestItemsCompleted(object sender, EventArgs e)
        {
            // this event will get fired on the updating of the collection, so we have to update 'the new'
            // part of the panel
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(updateResNode));

            
        }

        void updateResNode()
        {
            // Relies on the button's DataContext holding the outline node that the ResourceButton
            // was built from.
            XmlNode node = (XmlNode)AddBookmarkButton.DataContext;
            NewMethod(node);
        }

        private void NewMethod(XmlNode currentNode)
        {
            bool exists = Bookmark.Exists(User.Current, OutlineFile, currentNode);

            // Clearing first keeps a single add entry when this runs again after each load.
            BookmarkList.Children.Clear();

            // Replaces the field with a fresh button, so the handler attached below is never
            // stacked on an old instance.
            AddBookmarkButton = new ResourceButton(currentNode);
            NewMethod(exists);
        }

        private void NewMethod(bool exists) {
            AddBookmarkButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            AddBookmarkButton.Margin = new System.Windows.Thickness(0,0,0,0);
            AddBookmarkButton.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            AddBookmarkButton.Width = double.NaN;
            AddBookmarkButton.Height = double.NaN;
            // The add link is hidden when this node already has a bookmark, which prevents
            // duplicates from this dialog.
            AddBookmarkButton.LinkPanel.Visibility = exists ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            AddBookmarkButton.BrowseLink.Visibility = System.Windows.Visibility.Collapsed;
            AddBookmarkButton.ThirdLink.Visibility = System.Windows.Visibility.Collapsed;
            AddBookmarkButton.ExtraLink.Click += new System.EventHandler(this.llAddBookmark_Click);
            AddBookmarkButton.Clickable = false;
            BookmarkList.Children.Add(AddBookmarkButton);
        }

        void NewMethod()
        {
            // build the list of bookmarks
            ManagedCollection<Bookmark> bookmarks = User.Current.GetBookmarks(this.OutlineFile);

            // Each rebuild fetches a new collection and subscribes to it, so every load refreshes
            // the add entry.
            bookmarks.RequestItemsCompleted += Bookmarks_RequestItemsCompleted;

            ListHost.Child = new CollectionPanel(bookmarks, typeof(ResourceButton), PanelCreationHandler);
        }

        public void PanelCreationHandler(object sender, PanelCreationArgs args)
        {
            ResourceButton bookmarkPanel = (ResourceButton)args.Panel;
            // The Tag links each link back to its panel, so the click handlers can reach the
            // panel's node or bookmark.
            bookmarkPanel.BrowseLink.Tag = bookmarkPanel;
            bookmarkPanel.BrowseLink.Click += new System.EventHandler(llJumpToBookmark_Click);
            bookmarkPanel.ThirdLink.Tag = bookmarkPanel;
            bookmarkPanel.ThirdLink.Click += new System.EventHandler(llDeleteBookmark_Click);
            bookmarkPanel.PopulateBookmark(this.Outline);
        }

        void llJumpToBookmark_Click(object sender, EventArgs e)
        {
            XmlNode node = ((ResourceButton)((DalviLin.Controls.LinkLabel)sender).Tag).ResourceNode;
            if (node != null) CourseBrowserCtl.Browse(node);
            // Setting DialogResult closes the dialog even when the bookmark has no resolvable
            // node.
            this.DialogResult = true;
        }

        void llDeleteBookmark_Click(object sender, EventArgs e)
        {
            Bookmark selectBookmark = ((ResourceButton)((DalviLin.Controls.LinkLabel)sender).Tag).Bookmark;
            DalviLin.WCF.PortalService.Command deleteBookmarkAction = new DalviLin.WCF.PortalService.Command();
            deleteBookmarkAction.CommandType = DalviLin.WCF.PortalService.CommandType.DeleteBookmark;
            deleteBookmarkAction.Priority = DalviLin.WCF.PortalService.CommandPriority.Medium;
            deleteBookmarkAction.Critical = true;
            deleteBookmarkAction.SetParamByName("id", selectBookmark.ID.ToString());
            // The local copy is flagged deleted and saved before the server delete is queued by
            // id.
            selectBookmark.Deleted = true;
            selectBookmark.Save();
            DataClientQueue.Add(deleteBookmarkAction);
            // Rebuilds the list from a freshly fetched collection.
            NewMethod();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with a true result.
            this.DialogResult = true;
           
        }

        void llAddBookmark_Click(object sender, EventArgs e)
        {
            XmlNode currentNode = (XmlNode)AddBookmarkButton.DataContext;

            // Send the bookmark to the server for storage
            DalviLin.WCF.PortalService.Command createBookmarkAction = new DalviLin.WCF.PortalService.Command();
            createBookmarkAction.CommandType = DalviLin.WCF.PortalService.CommandType.InsertBookmark;
            createBookmarkAction.Priority = DalviLin.WCF.PortalService.CommandPriority.Medium;
            createBookmarkAction.Critical = true;

            // Create the local version of the bookmark.
            Bookmark blankBookmark = new Bookmark();
            blankBookmark.UserGuid = DalviLin.Data.User.Current.ID;
            blankBookmark.OutlineFile = this.OutlineFile;
            // Each attribute is copied only if present, so a node with no title leaves Title at
            // its default.
            if (currentNode.Attributes["title"] != null)
                blankBookmark.Title = currentNode.Attributes["title"].Value;
            if (currentNode.Attributes["index"] != null)
                blankBookmark.ResourceIndex = currentNode.Attributes["index"].Value;
            if (currentNode.Attributes["href"] != null)
                blankBookmark.HRef = currentNode.Attributes["href"].Value;
            blankBookmark.Save();

            // Only these five properties go into the server object; other Bookmark fields stay
            // local.
            createBookmarkAction.AddObject(DalviLin.Data.PortalObjectConverter.ToPortalObject(blankBookmark, new string[] { "UserGuid", "OutlineFile", "Title", "ResourceIndex", "HRef" }));
            DataClientQueue.Add(createBookmarkAction);

            // Rebuilding fires the load event again, which hides the add link once the bookmark
            // exists.
            NewMethod(); 
        }



    }
}
