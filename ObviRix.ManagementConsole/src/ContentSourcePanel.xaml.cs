/*
 * A WPF user control that shows one ContentSource from its DataContext as an icon, a type label
 * and a detail line, with edit, remove and move up/down actions. The data-context change handler
 * calls Update, which fills the visuals by source type and then calls ShowHideEdit to decide
 * whether the edit link shows. The _readOnly flag is shared state read by ShowHideEdit and applied
 * by ReadOnly to the remove link and the move arrows. User actions are passed on only through the
 * public events, with this control as sender, so the host performs the edit, removal or
 * reordering.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DalviLin.Controls;
using DalviLin.Data;
using Allador.Util;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for ContentSourcePanel.xaml
    /// </summary>
    public partial class ContentSourcePanel : UserControl
    {
        #region Constructors
        public ContentSourcePanel()
        {
            InitializeComponent();
        }
        #endregion
        #region Event Handlers
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Update();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// A null DataContext returns early and leaves the previous icon and texts in place, but
        /// still re-evaluates the edit link. An unlisted SourceType likewise changes no visuals.
        /// </summary>
        public void Update()
        {
            // The direct cast throws InvalidCastException if DataContext is set to a non-null
            // object of another type.
            ContentSource contentSource = ((ContentSource)DataContext);
            if (contentSource == null)
            {
                ShowHideEdit();
                return;
            }
            switch (contentSource.SourceType)
            {
                case ContentSourceType.Url:
                    image1.Source = new BitmapImage(new System.Uri(Properties.Resources.URL_FOLDER_16));
                    textBlock1.Text = Properties.Resources.URL;
                    // An empty Path shows the not-set message instead of the protocol prefix
                    // alone.
                    textBlock2.Text = contentSource.Path.Length > 0 ?
                        Properties.Resources.HTTP_PROTOCOL_PREFIX_NOTSECURE + contentSource.Path : Properties.Resources.HTTP_PATH_NOT_SET;
                    break;
                case ContentSourceType.LocalDisc:
                    image1.Source = new BitmapImage(new System.Uri(Properties.Resources.LOCAL_FOLDER_16));
                    textBlock1.Text = Properties.Resources.LOCAL_DISC;
                    textBlock2.Text = Properties.Resources.PATH_IS_GENERATED_AUTOMATICALLY;
                    break;
                case ContentSourceType.NetworkDisk:
                    image1.Source = new BitmapImage(new System.Uri(Properties.Resources.NETWORK_16));
                    textBlock1.Text = Properties.Resources.UNC_FOLDER_PATH;
                    // The third format argument is the without-account text when the lowercased
                    // Options contains FolderResumeOption, otherwise the with-account text.
                    textBlock2.Text = string.Format(Properties.Resources.UNC_FOLDER_TEXT,
                        contentSource.Network, contentSource.Path, (contentSource.Options.ToLower().Contains(ContentSource.FolderResumeOption) ? Properties.Resources.UNC_WITHOUT_ACCOUNT : Properties.Resources.UNC_WITH_ACCOUNT_OPT));
                    break;
                default: break;
            }
            ShowHideEdit();
        }

        public bool AllowMoveUp
        {
            get { return this.imageUp.Visibility == System.Windows.Visibility.Visible; }
            // Hidden rather than Collapsed keeps the arrow's layout space, so the row does not
            // shift when an arrow is hidden.
            set { this.imageUp.Visibility = (value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden); }
        }
        public bool AllowMoveDown
        {
            get { return this.imageDown.Visibility == System.Windows.Visibility.Visible; }
            set { this.imageDown.Visibility = (value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden); }
        }
        #endregion
        #region Private Methods

        private void ShowHideEdit()
        {
            ContentSource contentSource = (ContentSource)DataContext;
            bool showByContentSource = false;
            if (contentSource != null)
                showByContentSource = contentSource.Options.ToLower().Contains(ContentSource.ChapterDownloadPathOption)
                    && !(DalviLin.Data.User.Current.UserType == UserType.ProPlay);
            // The edit link collapses when read-only, or when Options contains
            // ChapterDownloadPathOption and the current user is not ProPlay. With no DataContext
            // only the read-only test applies.
            this.linkLabelEdit.Visibility = _readOnly || showByContentSource ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }
        #endregion

        #region Public Properties
        private bool _readOnly = false;
        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                ShowHideEdit();
                // Turning read-only on hides both move arrows, but turning it off does not show
                // them again; the host must set AllowMoveUp and AllowMoveDown itself.
                this.linkLabelRemove.Visibility = _readOnly ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                if (_readOnly)
                {
                    AllowMoveUp = false;
                    AllowMoveDown = false;
                }
            }
        }
        #endregion

        #region Events
        public event System.EventHandler EditClick;
        /// <summary>
        /// Raises the event with this control as sender and new EventArgs, not the inner link's
        /// sender.
        /// </summary>
        private void OnEditClick(object sender, System.EventArgs e)
        {
            if (EditClick != null)
                EditClick(this, new System.EventArgs());
        }

        public event System.EventHandler RemoveClick;
        private void OnRemoveClick(object sender, System.EventArgs e)
        {
            if (RemoveClick != null)
                RemoveClick(this, new System.EventArgs());
        }

        public event System.EventHandler MoveUpClick;
        private void OnMoveUpDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse lets the image receive the button release even if the pointer
            // has left it.
            imageUp.CaptureMouse();
        }
        private void OnMoveUpUp(object sender, MouseButtonEventArgs e)
        {
            if (imageUp.IsMouseCaptured)
            {
                imageUp.ReleaseMouseCapture();
                // MoveUpClick fires only if the button is released while still over the image, so
                // dragging off the arrow cancels the click.
                if (imageUp.IsMouseOver && MoveUpClick != null) MoveUpClick(this, new System.EventArgs());
            }
        }

        public event System.EventHandler MoveDownClick;
        private void OnMoveDownDown(object sender, MouseButtonEventArgs e)
        {
            imageDown.CaptureMouse();
        }
        /// <summary>
        /// Uses the same capture-and-release check as the up arrow, for imageDown and
        /// MoveDownClick.
        /// </summary>
        private void OnMoveDownUp(object sender, MouseButtonEventArgs e)
        {
            if (imageDown.IsMouseCaptured)
            {
                imageDown.ReleaseMouseCapture();
                if (imageDown.IsMouseOver && MoveDownClick != null) MoveDownClick(this, new System.EventArgs());
            }
        }
        #endregion
    }
}
