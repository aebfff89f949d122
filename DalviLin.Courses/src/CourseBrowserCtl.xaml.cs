/*
 * Runs the course browsing screen. Initialize sends two data commands (resources and scores) and,
 * through ContentRetriever, requests the course outline XML. Each reply sets one of three static
 * flags, and only when all three are set does CompleteInitialization browse to the learner's
 * latest resource and then ask for patch information, which can lead to an update or disc-copy
 * prompt. After that, every navigation goes through InternalBrowse, which rebuilds the section
 * cards, breadcrumb, resource list and viewer from CurrentNode, TocNode and SearchResults. Static
 * entry points find the live instance through ClientUI and post their work to its dispatcher, and
 * ContentRetriever events keep the prompt hosts and source panels up to date.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Allador.Util;
using DalviLin.Data;
using DalviLin.Controls;
using DalviLin.Viewers;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using ObviRix.Setup;
using GlobalCommon;

namespace DalviLin.Courses
{
    /// <summary>
    /// Interaction logic for CourseBrowserCtl.xaml
    /// </summary>
    public partial class CourseBrowserCtl : UserControl, IAvailableOffline, IClosableControl, IMinWindowSize, IVisibilityTransition
    {
        /// <summary>
        /// The product shared by every instance. DisplayCourse sets it, and Initialize returns
        /// early while it is null, so nothing loads until DisplayCourse has run at least once.
        /// </summary>
        private static Product _product;

        public CourseBrowserCtl()
        {
            this.InitializeComponent();
            // The tree starts out detached, so standard view is the default. ExpandHierarchy only
            // walks the tree while it is a child of TreeHostPanel, which means tree expansion
            // happens only in outline view.
            this.TreeHostPanel.Children.Remove(this.ResourceTree);
            WindowUtils.LoadImage(this.CloseImage, "close.png");
            // Both property-change sources feed one handler, which filters by property name. The
            // prompt event drives which prompt host is shown in place of the viewer.
            ContentRetriever.PropertyChanged += this.On_ContentRetriever_PropertyChanged;
            ContentRequestQueue.PropertyChanged += this.On_ContentRetriever_PropertyChanged;
            ContentRetriever.OnPrompt += this.PromptHandler;
        }

        /// <summary>
        /// Detaches the same three static handlers that the constructor attached.
        /// </summary>
        ~CourseBrowserCtl()
        {
            ContentRetriever.PropertyChanged -= this.On_ContentRetriever_PropertyChanged;
            ContentRequestQueue.PropertyChanged -= this.On_ContentRetriever_PropertyChanged;
            ContentRetriever.OnPrompt -= this.PromptHandler;
        }

        /// <summary>
        /// The prompt can be raised off the UI thread, so all work is posted to the dispatcher. The
        /// viewer and both prompts are hidden first. If ErrorForPrompt is set, the internet prompt
        /// is shown with that error. Otherwise the disk prompt gets its context, and
        /// OnHandlePropertyChanged decides from the download status whether it appears. The viewer
        /// stays collapsed until OnCancelPrompt or InternalBrowse makes it visible again.
        /// </summary>
        private void PromptHandler(ContentRetriever.ContentPromptArgs args)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                this.ViewerBorder.Visibility = Visibility.Collapsed;
                this.InternetPromptHost.Visibility = Visibility.Collapsed;
                this.DiskPromptHost.Visibility = Visibility.Collapsed;
                if (ContentRetriever.ErrorForPrompt != null)
                {
                    this.InternetPromptHost.SetContext(CourseBrowserCtl._product, args.ContentPath, args.ResourceNode, ContentRetriever.ErrorForPrompt);
                    this.InternetPromptHost.Visibility = Visibility.Visible;
                }
                else
                {
                    this.DiskPromptHost.SetContext(CourseBrowserCtl._product, args.ContentPath, args.ResourceNode);
                    this.OnHandlePropertyChanged();
                }
            }));
        }

        /// <summary>
        /// Re-evaluates the disk prompt on the UI thread whenever the progress display reports a
        /// change.
        /// </summary>
        private void DownloadProgress_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(this.OnHandlePropertyChanged));
        }

        /// <summary>
        /// The disk prompt appears only while a prompt is active, it has no error, and the progress
        /// display is Downloading or None. Any other status collapses it, even during a prompt.
        /// </summary>
        private void OnHandlePropertyChanged()
        {
            // update disk prompt visibility
            this.DiskPromptHost.Visibility = 
                (ContentRetriever.Prompting &&
                ContentRetriever.ErrorForPrompt == null &&
                (this.ProgressDisplay.CurrentStatus == DownloadProgress.DownloadStatus.Downloading ||
                this.ProgressDisplay.CurrentStatus == DownloadProgress.DownloadStatus.None))
                ? Visibility.Visible : Visibility.Collapsed;
        }

        private void On_ContentRetriever_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these four property names cause a refresh; all other notifications are ignored.
            // The names are matched as strings, so renaming a property at its source would quietly
            // stop these updates.
            if (e.PropertyName == "CurrentSource" ||
                e.PropertyName == "Prompting" ||
                e.PropertyName == "ShareAccelerator" ||
                e.PropertyName == "HTTPAccelerator")
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(this.Handle_ContentRetriever_PropertyChanged));
            }
        }

        /// <summary>
        /// Called after patch information is parsed and after every relevant retriever change. It
        /// acts only after initialization, while no content prompt is active, and once per loaded
        /// outline. A null PendingPatches means patch information has not arrived, so nothing
        /// happens. A non-empty list leads to the update offer, and an empty list leads to the
        /// disc-copy offer.
        /// </summary>
        void PromptForUpdates()
        {
            try
            {
                if (this.IsInitialized && !ContentRetriever.Prompting && !this.IsUpdatePromptShown)
                {
                    if (this.PendingPatches != null && this.PendingPatches.Count > 0)
                    {
                        // The flag is set before the source checks, so the early returns below
                        // also count as "shown". The offer is then not retried on later property
                        // changes until LoadOutline clears the flag.
                        this.IsUpdatePromptShown = true;
                        DalviLin.Data.ContentSource source = ContentRetriever.CurrentSource;
                        // Accelerator sources, and disc sources with no alternate path, never get
                        // the update offer.
                        if (source.SourceType == Allador.Util.ContentSourceType.Accelerator ||
                            (source.SourceType == Allador.Util.ContentSourceType.Disc && string.IsNullOrEmpty(source.AlternatePath)))
                            return;
                        // For library sources, students and teachers who are not school admins are
                        // skipped. Only other user types are offered updates there.
                        if (source.SourceType == Allador.Util.ContentSourceType.Library &&
                            (User.Current.UserType == DalviLin.Data.UserType.Student ||
                            (User.Current.UserType == DalviLin.Data.UserType.Teacher && !User.Current.AsTeacher.IsSchoolAdmin)))
                            return;

                        bool resolved;
                        // Resolve fills ResolvedPath, which the library CourseFiles and
                        // IsPatchInstalled read below. The out flag is not examined.
                        source.Resolve(null, true, out resolved);
                        // Library sources check installed patches under the resolved library path.
                        // Every other source uses a default CourseFiles.
                        CourseFiles courseFiles = source.SourceType == Allador.Util.ContentSourceType.Library ? new CourseFiles(source.ResolvedPath) : new CourseFiles();

                        // The loop stops at the first patch that is not installed, so the user
                        // sees at most one question however many patches are missing. If every
                        // patch is installed, no question is asked.
                        foreach (Patch patch in this.PendingPatches)
                        {
                            if (!courseFiles.IsPatchInstalled(patch.PatchGuid, source.ResolvedPath))
                            {
                                if (System.Windows.Forms.MessageBox.Show("Updates are available for this course, would you like to view the updates and have the opportunity to install them?", "LabSim", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    List<Product> products = new List<Product>();
                                    products.Add(_product);
                                    InstallPatchWnd patchWindow = new InstallPatchWnd(source, products);
                                    bool? result = patchWindow.ShowDialog();
                                    // Only an explicit true from the dialog triggers the content
                                    // reset. A false or null result leaves the current content as
                                    // it is.
                                    if (result.HasValue && result.Value)
                                        ResetContentInBackground();
                                }
                                break;
                            }
                        }
                    }
                    else if (this.PendingPatches != null)
                    {
                        if (this.IsDiscPromptPending)
                        {
                            // The flag is cleared before the question appears, so the disc-copy
                            // offer is made at most once per pending request.
                            this.IsDiscPromptPending = false;
                            if (System.Windows.Forms.MessageBox.Show("You are currently viewing the course content from a CD or DVD. Course content can be viewed faster when the content is installed to a local hard drive.\r\n\r\nWould you like to install this course to the hard drive for faster access?", "LabSim", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                            {
                                // Copies the disc content, then resets the retriever in the
                                // background so later requests can be served from the new source.
                                this.CopyDiskHost.DoCopy(false);
                                ResetContentInBackground();
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception marks both prompts as done, so one failure does not re-raise the
                // question on every later property change.
                this.IsUpdatePromptShown = true;
                this.IsDiscPromptPending = false;
            }
        }

        /// <summary>
        /// Runs CancelPrompt on a thread-pool thread through the delegate's asynchronous
        /// BeginInvoke. The delegate itself is passed as the state object so the callback can call
        /// EndInvoke on it.
        /// </summary>
        static void ResetContentInBackground()
        {
            ThreadStart resetContent = CancelPrompt;
            resetContent.BeginInvoke(ResetContentCompleted, resetContent);
        }

        /// <summary>
        /// Completion callback for the background reset. EndInvoke finishes the call and rethrows
        /// any exception from the reset, which the empty catch then discards.
        /// </summary>
        static void ResetContentCompleted(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                try
                {
                    ((ThreadStart)result.AsyncState).EndInvoke(result);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shared callback for both commands sent in Initialize. Any status other than Pending
        /// counts as a reply, whether it succeeded or failed. Parameters are checked against the
        /// current product's redirected ID, so a late reply for a previously shown course does not
        /// set this course's flags.
        /// </summary>
        void CourseDataRetrieved(Command command)
        {
            if (command.Status != CommandStatus.Pending)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    bool matched = false;
                    switch (command.CommandType)
                    {
                        case CommandType.RetrievingCourseProperty:
                            // Matches the course-property request by its key, which Initialize
                            // sets to the redirected ID string.
                            if (command.GetParamByName("key") == CourseBrowserCtl._product.GetRedirectedCDID().ToString())
                            {
                                CourseBrowserCtl.IsResourcesRetrieved = true;
                                matched = true;
                            }
                            break;
                        case CommandType.ResourcesCompletion:
                            // Matches the completion request using the same arguments Initialize
                            // passed: the user ID as the key and the redirected ID as the filter.
                            if (command.GetParamByName("key") == User.Current.ID.ToString() &&
                                command.GetParamByName("filter") == CourseBrowserCtl._product.GetRedirectedCDID().ToString())
                            {
                                CourseBrowserCtl.IsScoresRetrieved = true;
                                matched = true;
                            }
                            break;
                    }

                    // Requiring matched stops unrelated commands from finishing initialization.
                    // CompleteInitialization also checks that the outline is loaded, so finishing
                    // this step alone is not enough.
                    if (matched && CourseBrowserCtl.IsResourcesRetrieved && CourseBrowserCtl.IsScoresRetrieved)
                    {
                        this.LoadingText.Visibility = Visibility.Collapsed;
                        this.CompleteInitialization();
                    }
                }));
            }
        }

        /// <summary>
        /// Plays the MakeVisible storyboard from the control's resources for the visibility
        /// transition.
        /// </summary>
        public void MakeVisible()
        {
            ((Storyboard)this.Resources["MakeVisible"]).Begin(this);
        }

        /// <summary>
        /// Before the fade-out, hides both prompts, stops and scores the current viewer, and resets
        /// the content retriever.
        /// </summary>
        public void MakeInvisible()
        {
            this.InternetPromptHost.Visibility = Visibility.Collapsed;
            this.DiskPromptHost.Visibility = Visibility.Collapsed;
            this.ClearVideo();
            ContentRetriever.Reset(true, true);
            ((Storyboard)this.Resources["MakeInvisible"]).Begin(this);
        }

        /// <summary>
        /// Callback for the outline request. Once an outline is loaded, later replies are ignored
        /// so a duplicate cannot reload it. A completed reply is loaded on the UI thread. Statuses
        /// other than Complete and Failed are ignored.
        /// </summary>
        void Response(ContentHandlerArgs args)
        {
            if (CourseBrowserCtl.IsOutlineLoaded)
                return;

            if (args.RetrievalStatus == RetrievalStatus.Complete)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    this.LoadOutline(args);
                }));
            }
            else if (args.RetrievalStatus == RetrievalStatus.Failed)
            {
                // Failures are counted per Initialize. The first and second failures each send the
                // request again, so three requests are made in total. The third failure makes the
                // count 3, which exceeds 2, so the message is shown and the app returns home.
                this.OutlineRetryCount++;
                if (this.OutlineRetryCount <= 2)
                {
                    this.RetrieveCourseOutline();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("The content for this course could not be found.", "LabSim", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    Workflow.StartActivity(Type.GetType("ObviRix.Home.DisplayHomeActivity, ObviRix.Home"));
                }
            }
        }

        /// <summary>
        /// Clears the patch and prompt state, then loads the outline file. Both redirect paths are
        /// published to RuntimeData, with null when absent so a value from a previous course does
        /// not carry over. The tree is bound to the TOC and its siblings, the outline is marked
        /// loaded, initialization is attempted, and the stored view preference is requested.
        /// </summary>
        void LoadOutline(ContentHandlerArgs args)
        {
            this.PendingPatches = null;
            this.IsUpdatePromptShown = false;
            this.IsDiscPromptPending = false;

            this.OutlineDocument = new XmlDocument();
            // With no resolver, the document load does not fetch external DTDs or entities.
            this.OutlineDocument.XmlResolver = null;
            this.OutlineDocument.Load(args.FullContentPath);

            XmlNode examRedirect = this.OutlineDocument.SelectSingleNode("//ExamExmRedirectPath");
            // The node and its href attribute must both exist; otherwise the runtime value is
            // cleared to null.
            if (examRedirect != null && examRedirect.Attributes["href"] != null)
                RuntimeData.SetData("ExamExmRedirectPath", examRedirect.Attributes["href"].Value);
            else
                RuntimeData.SetData("ExamExmRedirectPath", null);

            XmlNode simRedirect = this.OutlineDocument.SelectSingleNode("//SilverlightSimRedirectPath");
            if (simRedirect != null && simRedirect.Attributes["href"] != null)
                RuntimeData.SetData("SilverlightSimRedirectPath", simRedirect.Attributes["href"].Value);
            else
                RuntimeData.SetData("SilverlightSimRedirectPath", null);

            // Takes the first TOC in document order. The outline must contain one, and it must
            // have a parent, because the binding below dereferences TocNode.ParentNode.
            this.TocNode = this.OutlineDocument.SelectSingleNode("//TOC");
            ResourceTreeItem.ClearCache();
            // Binding to the TOC's parent's children puts the TOC and all its siblings at the root
            // level of the tree.
            this.ResourceTree.ItemsSource = this.TocNode.ParentNode.ChildNodes;

            // Returns null while containers are not generated yet, for example while the tree is
            // detached in standard view. In that case the first item is simply left collapsed.
            DependencyObject firstContainer = this.ResourceTree.ItemContainerGenerator.ContainerFromIndex(0);
            if (firstContainer != null)
            {
                TreeViewItem firstItem = (TreeViewItem)firstContainer;
                firstItem.IsExpanded = true;
            }

            // Must be set before CompleteInitialization, which checks it. If resource or score
            // data is still outstanding, CourseDataRetrieved finishes initialization later.
            CourseBrowserCtl.IsOutlineLoaded = true;
            this.CompleteInitialization();

            // The reply arrives through OnViewPreferenceRetrieved and only takes effect if the
            // user has not already picked a view.
            User.Current.GetUserValueCommand("UserPref.CourseBrowser.View", new Action<string>(this.OnViewPreferenceRetrieved));

            // A legacy course on disc whose content path contains a space or a tilde cannot run
            // from disc. It is installed to a fixed folder under the system drive root, for
            // example the root "C:\" taken from "C:\Windows\System32", and the retriever is then
            // reset in the background.
            if (args.ContentSource.SourceType == Allador.Util.ContentSourceType.Disc &&
                LegacyCourses.IsLegacyCourse(CourseBrowserCtl._product.OutlineFile) &&
                (args.FullContentPath.Contains(" ") || args.FullContentPath.Contains("~")))
            {
                System.Windows.Forms.MessageBox.Show("The course you are using cannot be run from disc but must be installed to your hard drive to work properly.\r\n\r\nLabSim will now proceed to install the course.", "LabSim", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                this.CopyDiskHost.InstallDiscsToSpecificPath(Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "ValroDex"));
                ResetContentInBackground();
            }
        }

        /// <summary>
        /// Only the value "Outline" switches views; any other value, including null, keeps standard
        /// view. The check runs when the reply arrives, so a view button clicked before then wins.
        /// </summary>
        void OnViewPreferenceRetrieved(string view)
        {
            if (!this.IsViewPreferenceChanged)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    if (view == "Outline")
                        this.ShowOutlineView();
                }));
            }
        }

        /// <summary>
        /// Only a Succeeded reply builds the list. On any other status PendingPatches stays null
        /// and PromptForUpdates does nothing.
        /// </summary>
        void PatchInformationRetrieved(Command command)
        {
            if (command.Status == CommandStatus.Succeeded)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    this.PendingPatches = new List<Patch>();
                    foreach (CommandParameter parameter in command.Parameters)
                    {
                        // Each parameter name is expected to be "name|guid|version". For
                        // "Core|<guid>|3" the patch is named Core with version 3, and the
                        // parameter value is the fourth argument. Names that do not have exactly
                        // three parts are skipped, while the guid and version parts must parse.
                        string[] parts = parameter.Name.Split(new char[] { '|' });
                        if (parts.Length == 3)
                        {
                            string patchName = parts[0];
                            Guid patchGuid = new Guid(parts[1]);
                            uint patchVersion = Convert.ToUInt32(parts[2]);
                            this.PendingPatches.Add(new Patch(patchName, patchGuid, patchVersion, parameter.Value));
                        }
                    }
                    // Runs after the list is complete. An empty list takes PromptForUpdates'
                    // disc-copy branch.
                    this.PromptForUpdates();
                }));
            }
        }

        /// <summary>
        /// Enables or disables every navigation control together. Even when enabled, Previous stays
        /// off on the TOC node and Next stays off where GetNextNode finds nothing, matching the
        /// rules InternalBrowse applies.
        /// </summary>
        void SetAvailableInterface(bool available)
        {
            this.GlossaryLink.IsEnabled = available;
            this.ObjectivesLink.IsEnabled = available;
            this.StandardViewButton.IsEnabled = available;
            this.OutlineViewButton.IsEnabled = available;
            this.BookmarksLink.IsEnabled = available;
            this.NotesLink.IsEnabled = available;
            this.SearchPanelBorder.IsEnabled = available;
            this.PreviousButton.IsEnabled = available && this.CurrentNode != null && this.CurrentNode.Name != "TOC";
            this.NextButton.IsEnabled = available && this.CurrentNode != null && this.GetNextNode(this.CurrentNode) != null;
        }

        /// <summary>
        /// Recomputes the source display from ContentRetriever.CurrentSource. Then, if no prompt is
        /// active but a prompt host is still showing or the viewer is empty or collapsed, it
        /// restores the viewer through OnCancelPrompt. Finally it re-checks the update prompt,
        /// because a source change can make it applicable.
        /// </summary>
        void Handle_ContentRetriever_PropertyChanged()
        {
            // The copy-to-disk host appears only for a disc source that has an alternate path, and
            // only while no prompt is active.
            this.CopyDiskHost.Visibility =
                (ContentRetriever.CurrentSource != null &&
                ContentRetriever.CurrentSource.SourceType == Allador.Util.ContentSourceType.Disc &&
                !string.IsNullOrEmpty(ContentRetriever.CurrentSource.AlternatePath) &&
                !ContentRetriever.Prompting)
                ? Visibility.Visible : Visibility.Collapsed;

            // A disc source without an alternate path is labelled as internet or accelerator
            // delivery instead of as a disc.
            this.InternetGrid.Visibility =
                (ContentRetriever.CurrentSource != null &&
                ContentRetriever.CurrentSource.SourceType == Allador.Util.ContentSourceType.Disc &&
                string.IsNullOrEmpty(ContentRetriever.CurrentSource.AlternatePath))
                ? Visibility.Visible : Visibility.Collapsed;

            if (this.InternetGrid.Visibility == Visibility.Visible)
            {
                // An empty HTTPAccelerator shows "Internet"; any value shows "Accelerator".
                ContentSourceText.Text = string.IsNullOrEmpty(ContentRequestQueue.HTTPAccelerator) ?
                    "ContentSource: Internet" : "ContentSource: Accelerator";
            }

            if (ContentRetriever.CurrentSource != null && 
                ContentRetriever.CurrentSource.SourceType == Allador.Util.ContentSourceType.Installed)
            {
                // Falls back to a generic label when the installed source has no path.
                InstallPathText.Text = string.IsNullOrEmpty(ContentRetriever.CurrentSource.Path) ? 
                    "Installation Directory" : ContentRetriever.CurrentSource.Path;
            }

            this.InstallPathPanel.Visibility =
                (ContentRetriever.CurrentSource != null &&
                ContentRetriever.CurrentSource.SourceType == Allador.Util.ContentSourceType.Installed)
                ? Visibility.Visible : Visibility.Collapsed;

            if (ContentRetriever.CurrentSource != null &&
                ContentRetriever.CurrentSource.SourceType == Allador.Util.ContentSourceType.Library)
            {
                // A library source shows its resolved path when one exists, and its configured
                // path otherwise.
                SourcePathText.Text =
                (!string.IsNullOrEmpty(ContentRetriever.CurrentSource.ResolvedPath)) ?
                    ContentRetriever.CurrentSource.ResolvedPath : ContentRetriever.CurrentSource.Path;
            }

            if (ContentRetriever.CurrentSource != null &&
                ContentRetriever.CurrentSource.SourceType == Allador.Util.ContentSourceType.Accelerator)
            {
                SourcePathText.Text = "Accelerator";
            }

            // This panel shows only when ResolvedPath is non-empty. The "Accelerator" label set
            // above is therefore visible only for an accelerator with a resolved path.
            this.ResolvedPathPanel.Visibility =
                (ContentRetriever.CurrentSource != null &&
                (ContentRetriever.CurrentSource.SourceType == Allador.Util.ContentSourceType.Library ||
                ContentRetriever.CurrentSource.SourceType == Allador.Util.ContentSourceType.Accelerator) &&
                !string.IsNullOrEmpty(ContentRetriever.CurrentSource.ResolvedPath))
                ? Visibility.Visible : Visibility.Collapsed;

            // Runs when prompting has ended but the screen still shows a prompt or has no active
            // viewer.
            if (!ContentRetriever.Prompting && 
                (this.InternetPromptHost.Visibility == Visibility.Visible
                || this.DiskPromptHost.Visibility == Visibility.Visible
                || this.ViewerBorder.Child == null
                || this.ViewerBorder.Visibility == Visibility.Collapsed))
            {
                this.OnCancelPrompt();
            }

            this.PromptForUpdates();
        }

        /// <summary>
        /// Counts failed outline replies since the last Initialize, so Response can stop after two
        /// retries.
        /// </summary>
        int OutlineRetryCount = 0;
        /// <summary>
        /// Hides FrameworkElement.IsInitialized. Code using a CourseBrowserCtl reference sees
        /// "CompleteInitialization has finished", while a reference typed as a base class sees the
        /// framework property.
        /// </summary>
        new bool IsInitialized = false;
        /// <summary>
        /// Limits the update prompt to once per loaded outline; LoadOutline resets it.
        /// </summary>
        bool IsUpdatePromptShown = false;
        bool IsDiscPromptPending = false;
        /// <summary>
        /// Set when the user clicks a view button, so a stored preference that arrives later does
        /// not override that choice.
        /// </summary>
        bool IsViewPreferenceChanged = false;
        /// <summary>
        /// Null until patch information arrives for the current outline; LoadOutline clears it
        /// again.
        /// </summary>
        List<Patch> PendingPatches;

        /// <summary>
        /// Body of the background reset started by ResetContentInBackground.
        /// </summary>
        static void CancelPrompt()
        {
            ContentRetriever.Reset(true, true);
        }

        /// <summary>
        /// Completion callback for ContentRetriever.Initialize. It posts the outline request to the
        /// UI thread.
        /// </summary>
        void BeginInitialization()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(this.RetrieveCourseOutline));
        }

        /// <summary>
        /// Static entry for callers without a reference to the control. It only queues the work;
        /// RefreshCourseBrowser finds the instance again when it runs.
        /// </summary>
        public static void Refresh()
        {
            CourseBrowserCtl courseBrowser = ClientUI.FindElement(typeof(CourseBrowserCtl)) as CourseBrowserCtl;
            if (courseBrowser != null)
            {
                courseBrowser.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(RefreshCourseBrowser));
            }
        }

        static void RefreshCourseBrowser()
        {
            CourseBrowserCtl courseBrowser = ClientUI.FindElement(typeof(CourseBrowserCtl)) as CourseBrowserCtl;
            if (courseBrowser != null)
            {
                // Before initialization the outline is requested again. Afterwards the current
                // node is browsed again.
                if (courseBrowser.IsInitialized)
                {
                    XmlNode selectedNode = courseBrowser.CurrentNode;
                    // Clearing CurrentNode makes InternalBrowse treat the call as a fresh visit
                    // instead of a restore, so the viewer is rebuilt.
                    courseBrowser.CurrentNode = null;
                    courseBrowser.InternalBrowse(selectedNode);
                }
                else
                {
                    courseBrowser.RetrieveCourseOutline();
                }
            }
        }

        /// <summary>
        /// The node must not be null, since its name is read before the instance checks anything
        /// else. Browsing to a TOC clears any search and makes that TOC the current section; other
        /// nodes are browsed without changing the search state.
        /// </summary>
        static public void Browse(XmlNode node)
        {
            CourseBrowserCtl contentBrowser = ClientUI.FindElement(typeof(CourseBrowserCtl)) as CourseBrowserCtl;
            if (contentBrowser != null)
            {
                if (node.Name == "TOC")
                {
                    contentBrowser.SearchBox.Text = string.Empty;
                    contentBrowser.IsSearching = false;
                    contentBrowser.TocNode = node;
                }
                contentBrowser.InternalBrowse(node);
            }
        }

        /// <summary>
        /// Holds the path from CurrentNode up to the TOC. Because the current node is pushed first,
        /// the TOC sits on top, and popping walks down the tree one level at a time.
        /// </summary>
        readonly System.Collections.Stack PendingExpansions = new System.Collections.Stack();
        /// <summary>
        /// The tree or tree item whose children are being waited on; GeneratorStatusChanged resumes
        /// the walk only for its generator.
        /// </summary>
        object TreeContainer;

        /// <summary>
        /// Expands the tree along the pending path. If a container's children have not started
        /// generating, it subscribes and resumes later. Otherwise it pops the next node and finds
        /// its item. The current node is selected and scrolled into view, and any other node is
        /// expanded and the walk recurses into it. For example, for Resource under Section under
        /// TOC, the walk expands TOC, then Section, then selects Resource. If an item is not found,
        /// the walk stops.
        /// </summary>
        void BrowseCollectionStatus(Object o)
        {
            if (PendingExpansions.Count == 0)
                return;

            this.TreeContainer = o;
            XmlNode node = (XmlNode)PendingExpansions.Peek();
            if (node != null)
            {
                // this also allows us to test if o is a tree view or a tree view item
                ItemContainerGenerator generator = o is TreeView ? ((TreeView)o).ItemContainerGenerator : ((TreeViewItem)o).ItemContainerGenerator;

                // if the generator hasn't started, wait for it
                if (generator.Status == GeneratorStatus.NotStarted)
                {
                    generator.StatusChanged += this.GeneratorStatusChanged;
                }
                else
                {
                    PendingExpansions.Pop();
                    DependencyObject dependencyObject = generator.ContainerFromItem(node);
                    if (dependencyObject != null)
                    {
                        TreeViewItem item = (TreeViewItem)dependencyObject;
                        if (node == this.CurrentNode)
                        {
                            if (!item.IsSelected)
                                item.IsSelected = true;
                            item.BringIntoView();
                        }
                        else
                        {
                            if (!item.IsExpanded)
                                item.IsExpanded = true;
                            this.BrowseCollectionStatus(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes once containers exist. The walk resumes only if this generator belongs to
        /// the most recent TreeContainer, so a generator from a walk that has been replaced does
        /// nothing.
        /// </summary>
        void GeneratorStatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = (ItemContainerGenerator)sender;

            if(generator.Status == GeneratorStatus.ContainersGenerated)
            {
                generator.StatusChanged -= this.GeneratorStatusChanged;
                if (this.TreeContainer != null)
                {
                    ItemContainerGenerator root = this.TreeContainer is TreeView ? ((TreeView)this.TreeContainer).ItemContainerGenerator : ((TreeViewItem)this.TreeContainer).ItemContainerGenerator;
                    if (generator == root)
                        this.BrowseCollectionStatus(this.TreeContainer);
                }
            }
        }

        /// <summary>
        /// Disconnects the video bar. Any IViewer is stopped and then scored before being detached,
        /// so leaving a resource records its result.
        /// </summary>
        void ClearVideo()
        {
            this.VideoControlBar.Visibility = Visibility.Collapsed;
            this.VideoControlBar.Disconnect();
            if (this.ViewerBorder.Child != null && this.ViewerBorder.Child is IViewer)
            {
                ((IViewer)this.ViewerBorder.Child).Stop();
                ((IViewer)this.ViewerBorder.Child).Score();
            }
            this.ViewerBorder.Child = null;
        }

        /// <summary>
        /// Hides both prompts and shows the viewer again. If a prompt is still active on a disc
        /// source, it cancels the download, resets the source, clears prompting and refreshes the
        /// browser so the content is requested again. For other sources it only clears prompting.
        /// CurrentSource must be non-null while prompting.
        /// </summary>
        void OnCancelPrompt()
        {
            this.InternetPromptHost.Visibility = Visibility.Collapsed;
            this.DiskPromptHost.Visibility = Visibility.Collapsed;
            this.ViewerBorder.Visibility = Visibility.Visible;
            if (ContentRetriever.Prompting)
            {
                if (ContentRetriever.CurrentSource.SourceType == Allador.Util.ContentSourceType.Disc)
                {
                    ContentRequestQueue.CancelCurrentDownload();
                    ContentRetriever.CurrentSource.Reset();
                    ContentRetriever.Prompting = false;
                    Refresh();
                }
                else
                {
                    ContentRetriever.Prompting = false;
                }
            }
        }

        void ExpandHierarchy()
        {
            // Runs only while the tree is attached, which happens in outline view.
            if ((this.ResourceTree.Parent == this.TreeHostPanel) && CurrentNode != null)
            {
                PendingExpansions.Clear();
                for (XmlNode node = CurrentNode; node != null; node = node.ParentNode)
                {
                    PendingExpansions.Push(node);
                    if (node.Name == "TOC")
                    {
                        break;
                    }
                }
                this.BrowseCollectionStatus(this.ResourceTree);
            }
        }

        /// <summary>
        /// Static, so it is shared across instances. Initialize clears it and LoadOutline sets it;
        /// Response and CompleteInitialization both read it.
        /// </summary>
        static bool IsOutlineLoaded = false;

        /// <summary>
        /// Central navigation routine. Browsing the same non-null node again counts as a restore
        /// and keeps the current viewer. Otherwise it rebuilds the section cards, applies any
        /// search, creates a viewer, fills the breadcrumb and resource list, positions the scroll,
        /// updates Previous/Next and preloads the following resources. The wait cursor is always
        /// restored in the finally block.
        /// </summary>
        void InternalBrowse(XmlNode node)
        {
            bool restoring = this.CurrentNode == node && this.CurrentNode != null;

            ContentRetriever.Reset(false, false);

            XmlNode root = node;
            // Climbs to the nearest TOC ancestor, or stops at the node itself if it is a TOC. For
            // example, Resource goes to Section and then to TOC. If there is no TOC ancestor,
            // TocNode is left unchanged.
            while (root != null && root.Name != "TOC")
                root = root.ParentNode;
            if (root != null)
                this.TocNode = root;

            this.Cursor = Cursors.Wait;
            try
            {
                Logger.Log("CourseBrowserCtl.InternalBrowse");

                if (!restoring) this.ClearVideo();
                this.InternetPromptHost.Visibility = Visibility.Collapsed;
                this.DiskPromptHost.Visibility = Visibility.Collapsed;
                this.ViewerBorder.Visibility = Visibility.Visible;

                // A prompt still active from the previous resource is cancelled before the new
                // node becomes current.
                if (ContentRetriever.Prompting) ContentRetriever.CancelPrompt();
                this.CurrentNode = node;
                this.ExpandHierarchy();
                this.SectionListPanel.Children.Clear();
                this.SubsectionListPanel.Children.Clear();

                // Rewinds to the first sibling of the TOC, then builds one card per sibling. Cards
                // up to and including the TOC go into the section panel, and later ones go into
                // the subsection panel. For siblings [A, TOC, B], A and TOC are sections and B is
                // a subsection.
                XmlNode node1 = this.TocNode;
                while (node1 != null && node1.PreviousSibling != null)
                    node1 = node1.PreviousSibling;
                StackPanel outline = this.SectionListPanel;
                bool first = true;

                for (; node1 != null; node1 = node1.NextSibling)
                {
                    Border outlineItem = new Border();
                    outlineItem.Background = new SolidColorBrush(Color.FromRgb(50, 50, 50));
                    outlineItem.BorderThickness = new Thickness(2, 2, 2, 2);
                    outlineItem.BorderBrush = new LinearGradientBrush(Color.FromRgb(203, 203, 203),
                                                                 Color.FromRgb(143, 143, 143),
                                                                 new Point(0, .5),
                                                                 new Point(1, .5));
                    outlineItem.CornerRadius = new CornerRadius(10, 10, 10, 10);
                    outlineItem.Padding = new Thickness(2, 2, 2, 2);
                    // NaN width and height let the card size to its content.
                    outlineItem.Width = double.NaN;
                    outlineItem.Height = double.NaN;
                    outlineItem.HorizontalAlignment = HorizontalAlignment.Stretch;
                    outlineItem.VerticalAlignment = VerticalAlignment.Stretch;

                    StackPanel stackPanel = new StackPanel();
                    stackPanel.Width = double.NaN;
                    stackPanel.Height = double.NaN;
                    stackPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                    stackPanel.VerticalAlignment = VerticalAlignment.Stretch;

                    outlineItem.Child = stackPanel;
                    // Only the first card gets the image header; every later card gets a text
                    // header.
                    if (first)
                    {
                        Image image = new Image();
                        
                        image.HorizontalAlignment = HorizontalAlignment.Left;
                        image.VerticalAlignment = VerticalAlignment.Top;
                        image.Margin = new Thickness(8, 4, 2, 4);
                        image.Width = 47;
                        image.Height = 15;
                        image.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/Custom/LabSimTitle.png"));
                        stackPanel.Children.Add(image);
                    }
                    else
                    {
                        TextBlock textBlock = new TextBlock();
                        textBlock.Margin = new Thickness(8, 0, 2, 4);
                        textBlock.Width = double.NaN;
                        textBlock.Height = double.NaN;
                        textBlock.HorizontalAlignment = HorizontalAlignment.Left;
                        textBlock.VerticalAlignment = VerticalAlignment.Top;
                        textBlock.FontWeight = this.SelectedSectionText.FontWeight;
                        textBlock.Foreground = new SolidColorBrush(Colors.White);
                        textBlock.TextWrapping = TextWrapping.Wrap;
                        textBlock.Text = "ValroDex";

                        stackPanel.Children.Add(textBlock);
                    }
                    first = false;

                    ResourceButton resourceButton = new ResourceButton(node1);
                    // Compared by reference, so only the exact current node shows as selected.
                    if (this.CurrentNode == node1)
                        resourceButton.ShowSelected();
                    stackPanel.Children.Add(resourceButton);

                    outline.Children.Add(outlineItem);
                    if (node1 == this.TocNode)
                        outline = this.SubsectionListPanel;
                }

                // The TOC must carry a title attribute, because its value is read without a null
                // check.
                this.SelectedSectionText.Text = string.Format("Selected Section in {0}", this.TocNode.Attributes["title"].Value);

                #region search

                bool foundNode;
                if (this.IsSearching)
                {
                    // A new search runs only when the trimmed text has changed. Otherwise
                    // SearchResults keeps the earlier results, so navigating within results does
                    // not search again.
                    if (this.LastSearchText != this.SearchBox.Text.Trim())
                    {
                        //perform a new search
                        if (this.SearchBox.Text.Trim().Length > 0)
                        {
                            //show search result stuff
                            if (this.ResourceTree.Parent == this.TreeHostPanel)
                                this.TreeHostPanel.Children.Remove(this.ResourceTree);

                            if (this.TreeDockPanel.Parent != this.TreeHostPanel)
                                this.TreeHostPanel.Children.Add(this.TreeDockPanel);

                            this.SearchResults = this.SearchForNodes(out foundNode);

                            // If the node being browsed is not among the matches, the first match,
                            // or null when there are none, becomes current.
                            if (!foundNode)
                                this.CurrentNode = this.SearchResults.Length > 0 ? this.SearchResults[0] : null;
                        }
                        else
                        {
                            this.SearchResults = null;
                            // Clearing the text with no node to show falls back to the TOC.
                            if (node == null)
                            {
                                node = this.TocNode;
                                this.CurrentNode = this.TocNode;
                            }
                        }
                        // Recorded so that browsing again with unchanged text reuses the results.
                        this.LastSearchText = this.SearchBox.Text.Trim();
                    }
                }
                else
                {
                    this.SearchResults = null;
                }

                #endregion

                ResourceButton select = null;

                this.ProgressDisplay.Visibility = Visibility.Collapsed;

                // The viewer is rebuilt only on a fresh visit. ViewerFactory picks the control for
                // the node, a video viewer gets the control bar, and Print is offered only when
                // the viewer supports printing.
                if (!restoring)
                {
                    this.ClearVideo();
                    if (this.CurrentNode != null)
                    {
                        if (this.ViewerBorder.Child == null ||
                            ((FrameworkElement)ViewerBorder.Child).DataContext != this.CurrentNode)
                        {
                            FrameworkElement viewerControl = ViewerFactory.GenerateViewer(this.CurrentNode);
                            if (viewerControl is VideoViewer)
                            {
                                this.VideoControlBar.Visibility = Visibility.Visible;
                                this.VideoControlBar.Connect((VideoViewer)viewerControl);
                            }
                            ViewerBorder.Child = viewerControl;
                            this.PrintLink.Visibility = viewerControl is IPrint ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        ViewerBorder.Child = null;
                        this.PrintLink.Visibility = Visibility.Collapsed;
                    }
                }

                if (this.CurrentNode != null)
                {
                    string nodeName = this.CurrentNode.Name;
                    // A Section with no children is treated as a resource. Its parent then
                    // supplies the breadcrumb and the list, so the resource appears among its
                    // siblings.
                    if (this.CurrentNode.Name == "Section" && this.CurrentNode.ChildNodes.Count == 0)
                        nodeName = "Resource";

                    if (nodeName == "Resource")
                        node = this.CurrentNode.ParentNode;
                }

                if (this.SearchResults == null)
                {
                    if (node != null)
                    {
                        // Builds the header from the optional index and the required title; Trim
                        // removes the leading space left when there is no index. A title of
                        // exactly "ExamSim" becomes "Exams", and other titles replace "ExamSim"
                        // with "Exam", so "ExamSim Practice" becomes "Exam Practice".
                        this.ResourcesHeaderText.Text = string.Format("Resources in {0} {1}",
                            node.Attributes["index"] != null ? node.Attributes["index"].Value : "",
                            node.Attributes["title"].Value).Trim();
                        if (this.ResourcesHeaderText.Text == "ExamSim")
                            this.ResourcesHeaderText.Text = "Exams";
                        this.ResourcesHeaderText.Text = this.ResourcesHeaderText.Text.Replace("ExamSim", "Exam");

                        // Walks up from the node, stopping before the TOC, and inserts each
                        // ancestor at the front, so the outermost ancestor ends up first. The
                        // deepest button, inserted while the panel is empty, gets the up arrow.
                        // For Section 2.1 under Chapter 2, the result is [Chapter 2, 2.1↑].
                        this.ResourceButtonsPanel.Children.Clear();
                        XmlNode node2 = node;
                        while (node2 != null)
                        {
                            if (node2.Name == "TOC") break;
                            ResourceButton resourceButton = new ResourceButton();
                            resourceButton.DataContext = node2;
                            ResourceButton resourceButton1 = resourceButton;

                            if (this.ResourceButtonsPanel.Children.Count == 0)
                                resourceButton1.ShowUpArrow();

                            this.ResourceButtonsPanel.Children.Insert(0, resourceButton1);

                            if (node2 == this.CurrentNode)
                                select = resourceButton1;

                            node2 = node2.ParentNode;
                        }
                    }
                }
                else
                {
                    this.ResourcesHeaderText.Text = "Search Results";
                }


                // While searching with text, the section panels are hidden. The breadcrumb area is
                // also hidden when it has no buttons, for example when the node is the TOC.
                this.SectionListPanel.Visibility = (this.IsSearching && SearchBox.Text.Length != 0) ? Visibility.Collapsed : Visibility.Visible;
                this.SubsectionListPanel.Visibility = (this.IsSearching && SearchBox.Text.Length != 0) ? Visibility.Collapsed : Visibility.Visible;
                this.NavigationGrid.Visibility 
                    = (this.IsSearching && SearchBox.Text.Length != 0) || ResourceButtonsPanel.Children.Count <= 0
                    ? Visibility.Collapsed : Visibility.Visible;

                this.ResourceListPanel.Children.Clear();
                double topOffset = 0;

                // The list shows the search results when present, otherwise the children of the
                // node, and otherwise nothing.
                System.Collections.IEnumerable childNodes = this.SearchResults == null ? (node == null ? null : node.ChildNodes) : this.SearchResults;
                bool scrollPositioned = false;
                if (childNodes != null)
                {
                    foreach (XmlNode childNode in childNodes)
                    {
                        ResourceButton resourceButton = new ResourceButton();
                        resourceButton.DataContext = childNode;
                        this.ResourceListPanel.Children.Add(resourceButton);
                        // Each button is measured right away so its height can be added into
                        // topOffset, the running position of the next button.
                        resourceButton.Measure(new Size(this.ResourceListPanel.ActualWidth, double.PositiveInfinity));

                        if (childNode == this.CurrentNode)
                        {
                            scrollPositioned = true;
                            select = resourceButton;
                            // Scrolls only when the selected button is above the viewport or its
                            // bottom reaches into the last 40 units. For example, with offset 100
                            // and height 300, a button at 380 with total height 30 ends at 410,
                            // which is more than 360, so the view scrolls to 380.
                            if (topOffset < this.ResourceScroller.VerticalOffset ||
                                topOffset + resourceButton.DesiredSize.Height + resourceButton.Margin.Top + resourceButton.Margin.Bottom >
                                this.ResourceScroller.VerticalOffset + this.ResourceScroller.ActualHeight - 40)
                            {
                                this.ResourceScroller.ScrollToVerticalOffset(topOffset);
                            }
                        }
                        topOffset += resourceButton.DesiredSize.Height + resourceButton.Margin.Top + resourceButton.Margin.Bottom;
                    }
                }

                // With no current item in the list, the list goes back to the top.
                if (!scrollPositioned)
                    this.ResourceScroller.ScrollToVerticalOffset(0);

                // A match in the list is assigned after any breadcrumb match, so the list button
                // wins the selection highlight.
                if (select != null)
                    select.ShowSelected();

                #region previous/next

                if (this.CurrentNode != null)
                {
                    // Preloads the resources that Next would reach, then sets Previous/Next by the
                    // same rules SetAvailableInterface uses.
                    this.CacheAroundResource(this.CurrentNode);

                    PreviousButton.IsEnabled = (this.CurrentNode.Name != "TOC");
                    NextButton.IsEnabled = (GetNextNode(this.CurrentNode) != null);
                }
                #endregion
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Trims and lowercases the search text. If the text is wrapped in quotes, it must equal an
        /// index or title exactly; otherwise it only has to appear within "index title". For
        /// example, 2.1 matches index 2.1.3, but "2.1" in quotes matches only index 2.1. The search
        /// covers the TOC and all its siblings, and results come back in document order.
        /// </summary>
        XmlNode[] SearchForNodes(out bool foundNode)
        {
            foundNode = false;
            List<XmlNode> searchResults = new List<XmlNode>();
            string searchText = this.SearchBox.Text.Trim().ToLower();
            bool exactMatch = false;

            if (searchText.StartsWith("\"") && searchText.EndsWith("\""))
            {
                // All leading and trailing quote characters are removed, so a lone quote leaves an
                // empty search text with exact matching turned on.
                searchText = searchText.TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
                exactMatch = true;
            }

            this.SearchForNodes(searchText, exactMatch, this.TocNode.ParentNode, searchResults, ref foundNode);

            return searchResults.ToArray();
        }

        /// <summary>
        /// Depth-first over the children, adding each match before searching its descendants, so
        /// parents come before children in the results. foundNode records whether the current node
        /// matched.
        /// </summary>
        void SearchForNodes(string searchText, bool exactMatch, XmlNode containerNode, ICollection<XmlNode> searchResults, ref bool foundNode)
        {
            foreach (XmlNode childNode in containerNode.ChildNodes)
            {
                string indexString = "";
                string titleString = "";
                XmlAttribute attribute = childNode.Attributes["index"];
                if (attribute != null)
                    indexString = attribute.Value.ToLower();
                attribute = childNode.Attributes["title"];
                if (attribute != null)
                    titleString = attribute.Value.ToLower();

                bool matched;
                if (exactMatch)
                    matched = indexString == searchText || titleString == searchText;
                else
                    matched = (indexString + " " + titleString).Trim().Contains(searchText);

                if (matched)
                {
                    if (childNode == this.CurrentNode)
                        foundNode = true;

                    searchResults.Add(childNode);
                }
                this.SearchForNodes(searchText, exactMatch, childNode, searchResults, ref foundNode);
            }
        }

        /// <summary>
        /// True once a search has been submitted. ResetSearch and ClearSearchButton_Click turn it
        /// off, and InternalBrowse only runs its search block while it is on.
        /// </summary>
        bool IsSearching = false;
        /// <summary>
        /// The trimmed text of the last search; null forces the next browse to search again.
        /// </summary>
        string LastSearchText;
        /// <summary>
        /// The node being shown. Clearing it before InternalBrowse forces a fresh visit instead of
        /// a restore.
        /// </summary>
        XmlNode CurrentNode;
        /// <summary>
        /// The TOC the current node belongs to, which anchors the section cards and the search
        /// root.
        /// </summary>
        XmlNode TocNode;
        /// <summary>
        /// Null during normal tree navigation. When set, Previous/Next and the resource list move
        /// through these results instead.
        /// </summary>
        XmlNode[] SearchResults;

        XmlDocument OutlineDocument;

        /// <summary>
        /// Check if this is the Windows XP environment in which the XPS view is bugged
        /// </summary>
        /// <returns></returns>
        private static bool XPSViewBuggedEnvironment()
        {
            OperatingSystem osInfo = Environment.OSVersion;

            // Determine the platform.
            switch (osInfo.Platform)
            {
                // Platform is Windows 95, Windows 98, 
                // Windows 98 Second Edition, or Windows Me.
                case PlatformID.Win32Windows:
                    // NA
                    break;
                case PlatformID.Win32NT:
                    switch (osInfo.Version.Major)
                    {
                            // for win32 - if version is 5.x, then opensystem is XP, which is the bugged environment with odt
                        case 5:
                            if (osInfo.Version.Minor > 0)
                            {
                                return true;
                            }
                            break;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// The product and runtime data must be set before Initialize, which reads them. If an
        /// instance already exists it is reinitialized here; otherwise its Loaded handler
        /// initializes it once it is created.
        /// </summary>
        public static void DisplayCourse(Product product)
        {
            Logger.Log("CourseBrowserCtl.DisplayCourse");
            CourseBrowserCtl._product = product;
            RuntimeData.SetData("CURRENT_PRODUCT", product);

            // we need to set current outline file to handle which prerequisites to display
            RuntimeData.SetData("CURRENT_OUTLINEFILE", product.OutlineFile);
            
            // Outline names containing "_itt", in any case, on the matched OS use a fixed cache
            // root; everything else uses the default root.
            if (product.OutlineFile.ToLower().Contains("_itt") && XPSViewBuggedEnvironment())
                WebCache.Root = @"c:\valrodex\webcache";
            else
                Allador.Util.WebCache.ResetRoot();

            User.Current.SetUserValueCommand("MruProduct", product.OutlineFile);

            CourseBrowserCtl courseBrowser = ClientUI.FindElement(typeof(CourseBrowserCtl)) as CourseBrowserCtl;
            if (courseBrowser != null)
                courseBrowser.Initialize();
            ClientUI.SetContentControl(typeof(CourseBrowserCtl));
        }

        /// <summary>
        /// Makes this control's progress display the one ViewerFactory reports to, then starts
        /// initialization.
        /// </summary>
        private void CourseBrowserCtl_Loaded(object sender, RoutedEventArgs args)
        {
            // since we want to set this static property to globally value to the course browser control
            ViewerFactory.DownloadProgressControl = this.ProgressDisplay;
            this.Initialize();
        }

        /// <summary>
        /// Resets every navigation, search and load flag. It then sends the resource and score
        /// requests and starts the outline retrieval; CompleteInitialization runs once all three
        /// replies have arrived.
        /// </summary>
        private void Initialize()
        {
            if (CourseBrowserCtl._product == null)
                return;

            // Copying to the hard drive may be prevented only when the product has no legacy
            // outline file.
            this.CopyDiskHost.AllowPreventCopyToHD(string.IsNullOrEmpty(CourseBrowserCtl._product.LegacyOutlineFile));

            Logger.Log("CourseBrowserCtl.Initialize");

            // Stops the previous course's download before the state is cleared.
            ContentRequestQueue.CancelCurrentDownload();
            
            this.CurrentNode = null;
            this.DiskPromptHost.ClearContext();

            this.SetAvailableInterface(false);

            this.OutlineRetryCount = 0;

            this.IsInitialized = false;

            CourseBrowserCtl.IsOutlineLoaded = false;
            CourseBrowserCtl.IsResourcesRetrieved = false;
            CourseBrowserCtl.IsScoresRetrieved = false;

            this.SectionListPanel.Children.Clear();
            this.SubsectionListPanel.Children.Clear();
            this.ResourceButtonsPanel.Children.Clear();
            this.ResourceListPanel.Children.Clear();

            IsSearching = false;
            LastSearchText = null;
            this.SearchBox.Text = string.Empty;
            this.SelectedSectionText.Text = "Selected Section";
            this.ResourcesHeaderText.Text = "Resources in this Section";

            this.LoadingText.Visibility = Visibility.Visible;
            // With no signed-in user, both data flags are set at once, so only the outline gates
            // initialization.
            if (User.Current != null)
            {
                ManagedCollection<DalviLin.Data.Resource>.PerformCommand(CommandType.RetrievingCourseProperty, CourseBrowserCtl._product.GetRedirectedCDID().ToString(), null, null, this.CourseDataRetrieved);
                ManagedCollection<DalviLin.Data.ResourceResult>.PerformCommand(CommandType.ResourcesCompletion, User.Current.ID.ToString(), CourseBrowserCtl._product.GetRedirectedCDID().ToString(), null, this.CourseDataRetrieved);
            }
            else
            {
                CourseBrowserCtl.IsResourcesRetrieved = true;
                CourseBrowserCtl.IsScoresRetrieved = true;
            }

            this.BeginRetrieveCourseOutline();
        }

        /// <summary>
        /// Static gates for CompleteInitialization, set by CourseDataRetrieved and cleared in
        /// Initialize.
        /// </summary>
        static bool IsResourcesRetrieved = false;
        static bool IsScoresRetrieved = false;

        /// <summary>
        /// The accelerator is applied before the retriever is initialized so the outline request
        /// can use it. Initialize's callback leads through BeginInitialization to
        /// RetrieveCourseOutline.
        /// </summary>
        void BeginRetrieveCourseOutline()
        {
            // check for accelerator
            Accelerator.ApplyAcceleratorToContentRequestQueue(CourseBrowserCtl._product.OutlineFile);

            ContentRetriever.Initialize(User.Current, this.BeginInitialization);
        }

        /// <summary>
        /// Make outline request.
        /// </summary>
        void RetrieveCourseOutline()
        {
            // The path is relative to the content source; for example, OutlineFile course.xml
            // becomes outlines\course.xml. Response handles the result and retries.
            string strOutrequest = "outlines\\" + CourseBrowserCtl._product.OutlineFile;

            ContentRetriever.RequestContent(null, strOutrequest, null, "Course Outline", null, this.Response, ContentRequestPriority.COURSE_DATA, false, false, true);
        }

        /// <summary>
        /// Runs once per Initialize, since IsInitialized guards it. It is called from the outline
        /// and data callbacks and acts only when all three flags are set.
        /// </summary>
        void CompleteInitialization()
        {
            if (this.IsInitialized)
                return;

            Logger.Log(string.Format("CourseBrowserCtl.CompleteInitialization OutlineLoaded: {0} ResourcesRetrieved: {1} ScoresRetrieved: {2}", CourseBrowserCtl.IsOutlineLoaded, CourseBrowserCtl.IsResourcesRetrieved, CourseBrowserCtl.IsScoresRetrieved));
            if (CourseBrowserCtl.IsOutlineLoaded && CourseBrowserCtl.IsResourcesRetrieved && CourseBrowserCtl.IsScoresRetrieved)
            {
                this.IsInitialized = true;

                string latestResource = null;
                if (User.Current != null)
                    latestResource = Scores.Initialize(CourseBrowserCtl._product.OutlineFile);
                else
                    this.LoadingText.Visibility = Visibility.Collapsed;

                XmlNode latestNode = null;
                if (latestResource != null)
                {
                    // Looks up the node whose href is "..\" followed by the reference; for
                    // example, res\a.htm finds href='..\res\a.htm'. If that node is a TOC, it also
                    // becomes the current section.
                    latestNode = this.OutlineDocument.SelectSingleNode(string.Format("//*[@href='..\\{0}']", latestResource));
                    if (latestNode != null && latestNode.Name == "TOC")
                        this.TocNode = latestNode;
                }

                try
                {
                    // If browsing the latest resource fails, it falls back to the TOC. A failure
                    // there is also discarded, so the interface is still enabled and patches are
                    // still checked.
                    try
                    {
                        this.InternalBrowse(latestNode ?? this.TocNode);
                    }
                    catch
                    {
                        this.InternalBrowse(this.TocNode);
                    }
                }
                catch
                {
                }

                this.SetAvailableInterface(true);

                Prerequisites.Verify(this.OutlineDocument);

                // The reply goes to PatchInformationRetrieved, which builds PendingPatches and may
                // offer an update.
                Command command = new Command();
                command.CommandType = CommandType.GetPatchesInformation;
                command.Priority = CommandPriority.ResourceData;
                command.SetParamByName("outlineFiles", _product.OutlineFile);

                DataClientQueue.Add(command, PatchInformationRetrieved);
            }
        }

        /// <summary>
        /// Disables the tree grid while ContentRetriever rebuilds its sources. The completion
        /// callback posts back to the dispatcher to re-enable it, because Initialize's callback may
        /// run on another thread.
        /// </summary>
        public static void RebuildContentSources()
        {
            CourseBrowserCtl courseBrowser = ClientUI.FindElement(typeof(CourseBrowserCtl)) as CourseBrowserCtl;
            if (courseBrowser != null)
            {
                courseBrowser.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                    {
                        courseBrowser.TreeGrid.IsEnabled = false;
                        ContentRetriever.Initialize(User.Current, new ThreadStart(delegate()
                        {
                            courseBrowser.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                                {
                                    courseBrowser.TreeGrid.IsEnabled = true;
                                }
                            ));

                        }));
                    }
                ));
            }
        }

        /// <summary>
        /// In search mode this moves to the previous result. If the node is not among the results,
        /// IndexOf gives -1 and index becomes -2; at the first result index becomes -1. In both
        /// cases the node comes back unchanged and the caller ignores it. In tree mode it moves to
        /// the deepest last descendant of the previous sibling, or to the parent, which reverses
        /// GetNextNode. For [S1[R1, R2], S2], moving back from S2 lands on R2.
        /// </summary>
        XmlNode GetPreviousNode(XmlNode node)
        {
            if (this.SearchResults != null)
            {
                int index = Array.IndexOf(this.SearchResults, node);
                index--;

                if (index >= 0 && index <= this.SearchResults.Length)
                    node = this.SearchResults[index];
            }
            else
            {
                if (node.PreviousSibling != null)
                {
                    node = node.PreviousSibling;
                    while (node != null && node.HasChildNodes)
                        node = node.LastChild;
                }
                else
                {
                    node = node.ParentNode;
                }
            }
            return node;
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentNode != null)
            {
                XmlNode node = this.GetPreviousNode(this.CurrentNode);
                // Ignores an unchanged node and stops before reaching an element named Outline.
                if (node != null && node != this.CurrentNode && node.Name != "Outline")
                    Browse(node);
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentNode != null)
            {
                XmlNode node = this.GetNextNode(this.CurrentNode);
                if (node != null && node != this.CurrentNode)
                    Browse(node);
            }
        }

        /// <summary>
        /// Walks the tree in pre-order: first child, otherwise the next sibling of the nearest
        /// ancestor that has one, and null past the end. In search mode it takes the next result. A
        /// node that is not among the results gives IndexOf -1, so index 0 selects the first
        /// result. At the last result the node comes back unchanged.
        /// </summary>
        XmlNode GetNextNode(XmlNode node)
        {
            if (this.SearchResults != null)
            {
                int index = Array.IndexOf(this.SearchResults, node);
                index++;

                if (index > -1 && index < this.SearchResults.Length)
                    node = this.SearchResults[index];
            }
            else
            {
                if (node.HasChildNodes)
                {
                    node = node.FirstChild;
                }
                else
                {
                    while (node != null && node.NextSibling == null)
                        node = node.ParentNode;
                    if (node != null)
                        node = node.NextSibling;
                }
            }
            return node;
        }
        
        /// <summary>
        /// Collects up to five nodes following the given one in GetNextNode order, stopping early
        /// at the end, and passes them to ViewerFactory for preloading.
        /// </summary>
        void CacheAroundResource(XmlNode node)
        {
            List<XmlNode> cacheNodes = new List<XmlNode>();
            for (int n = 1; n <= 5; ++n)
            {
                node = this.GetNextNode(node);
                if (node == null)
                    break;
                cacheNodes.Add(node);
            }

            ViewerFactory.Preload(cacheNodes, this.preloadHandler);
        }

        /// <summary>
        /// Preload progress is shown in the small text only while the main progress display is
        /// hidden. The handler below clears that text when the main display appears, so the two
        /// never show together.
        /// </summary>
        void preloadHandler(ContentHandlerArgs args)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                if (!this.ProgressDisplay.IsVisible)
                    this.DownloadProgressText.Text = DownloadProgress.GenerateDownloadProgressString(args);
            }));
        }

        private void ProgressDisplay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.ProgressDisplay.IsVisible)
                this.DownloadProgressText.Text = "";
        }

        /// <summary>
        /// Cleanup errors are discarded and true is always returned, so closing is never blocked.
        /// </summary>
        public bool Close()
        {
            try
            {
                this.ClearVideo();
                ContentRequestQueue.CancelCurrentDownload();
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Returns 1024×738, reduced to the working area of the screen under the main window's
        /// top-left corner. For example, a 1280×720 working area gives 1024×720.
        /// </summary>
        public Size GetMinWindowSize()
        {
            int width = 1024;
            int height = 738;
            Window mainWindow = Application.Current.MainWindow;
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle(
                mainWindow != null ? (int)mainWindow.Left : 0,
                mainWindow != null ? (int)mainWindow.Top : 0,
                (int)this.Width,
                (int)this.Height));
            if (screen.WorkingArea.Width < width)
                width = screen.WorkingArea.Width;
            if (screen.WorkingArea.Height < height)
                height = screen.WorkingArea.Height;
            return new Size(width, height);
        }

        private void CloseImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing on press and checking on release means navigation happens only if both the
            // press and the release are on the image.
            this.CloseImage.CaptureMouse();
        }

        private void CloseImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.CloseImage.IsMouseCaptured)
            {
                Mouse.Capture(null);
                if (this.CloseImage.IsMouseDirectlyOver)
                    Workflow.StartActivity(Type.GetType("ObviRix.Home.DisplayHomeActivity, ObviRix.Home"));
            }
        }

        void ResetSearch()
        {
            this.IsSearching = false;
            this.LastSearchText = null;
        }

        private void ResourceTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only reacts while the tree is visible. When BrowseCollectionStatus selects
            // CurrentNode, this fires with that same node, and InternalBrowse treats it as a
            // restore that keeps the viewer.
            if (this.ResourceTree.IsVisible && this.ResourceTree.SelectedItem != null)
                this.InternalBrowse((XmlNode)this.ResourceTree.SelectedItem);
        }

        private void PrintLink_Click(object sender, EventArgs e)
        {
            if (this.ViewerBorder.Child != null && this.ViewerBorder.Child is IPrint)
                ((IPrint)this.ViewerBorder.Child).Print();
        }

        private void ObjectivesLink_Click(object sender, EventArgs e)
        {
            // The href is converted to a path relative to the Outlines folder. The element must
            // carry an href attribute.
            XmlNode objectivesNode = this.OutlineDocument.SelectSingleNode("//Objectives");
            if (objectivesNode != null)
            {
                string href = objectivesNode.Attributes["href"].Value;
                string path = Paths.ExtractRelativePath("Outlines", href);
                HtmlWindow window = new HtmlWindow(path);
                window.ShowDialog();
            }
        }

        private void GlossaryLink_Click(object sender, EventArgs e)
        {
            // Resolved the same way as Objectives, but opened in the glossary window.
            XmlNode glossaryNode = this.OutlineDocument.SelectSingleNode("//Glossary");
            if (glossaryNode != null)
            {
                string href = glossaryNode.Attributes["href"].Value;
                string path = Paths.ExtractRelativePath("Outlines", href);
                GlossaryWindow window = new GlossaryWindow(path);
                window.ShowDialog();
            }
        }

        private void BookmarksLink_Click(object sender, EventArgs e)
        {
            // Bookmarks need a signed-in user; without one, nothing opens.
            if (User.Current == null)
                return;
            BookmarksWindow window = new BookmarksWindow(_product.OutlineFile, this.OutlineDocument, this.CurrentNode);
            window.ShowDialog();
        }

        private void NotesLink_Click(object sender, EventArgs e)
        {
            // Notes also need a signed-in user and are tied to the product's outline file and the
            // current node.
            if (User.Current == null)
                return;
            NotesWindow window = new NotesWindow(_product.OutlineFile, this.CurrentNode);
            window.ShowDialog();
        }

        private void diskPrompt_PromptCompleted(object sender, EventArgs e)
        {
            // Once the disk prompt completes, the prompt hosts are hidden and the viewer is shown
            // again through the same path as a cancel.
            this.OnCancelPrompt();
        }

        void PerformSearch()
        {
            // Text that is empty or only whitespace does nothing, so the current view and search
            // stay as they are.
            if (this.SearchBox.Text.Trim().Length > 0)
            {
                this.IsSearching = true;
                XmlNode node = this.CurrentNode;
                // CurrentNode is cleared so the first InternalBrowse is not treated as a restore;
                // the search block there picks the first result when the previous node did not
                // match, and the second call browses that node again, keeping its viewer.
                this.CurrentNode = null;
                this.InternalBrowse(node);
                // With no matches, CurrentNode stays null and the viewer is emptied.
                this.InternalBrowse(this.CurrentNode);
            }
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            // In WPF, Key.Enter and Key.Return share one value, so both tests match the same key.
            if (e.Key == Key.Enter || e.Key == Key.Return)
                this.PerformSearch();
        }

        private void StandardViewButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.StandardViewButton.CaptureMouse();
        }

        private void StandardViewButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.StandardViewButton.IsMouseCaptured)
            {
                // The view changes only if the pointer is still over the button when released. The
                // choice is saved as the user's preference and overrides any stored value arriving
                // later.
                this.StandardViewButton.ReleaseMouseCapture();
                if (this.StandardViewButton.IsMouseOver)
                {
                    this.IsViewPreferenceChanged = true;
                    User.Current.SetUserValueCommand("UserPref.CourseBrowser.View", "Standard");
                    this.ShowStandardView();
                }
            }
        }

        /// <summary>
        /// Detaches the tree and shows the panel layout, ending any search. CurrentNode is cleared
        /// before browsing again because ClearVideo has emptied the viewer and a restore would
        /// leave it empty.
        /// </summary>
        void ShowStandardView()
        {
            this.ClearVideo();
            this.ResetSearch();
            if (this.ResourceTree.Parent == this.TreeHostPanel)
                this.TreeHostPanel.Children.Remove(this.ResourceTree);
            if (this.TreeDockPanel.Parent != this.TreeHostPanel)
                this.TreeHostPanel.Children.Add(this.TreeDockPanel);
            if (this.CurrentNode != null)
            {
                XmlNode node = this.CurrentNode;
                this.CurrentNode = null;
                this.InternalBrowse(node);
            }
        }

        private void OutlineViewButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OutlineViewButton.CaptureMouse();
        }

        private void OutlineViewButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OutlineViewButton.IsMouseCaptured)
            {
                this.OutlineViewButton.ReleaseMouseCapture();
                if (this.OutlineViewButton.IsMouseOver)
                {
                    // Like the standard button, this stores "Outline" as the preference and marks
                    // the view as chosen by the user.
                    this.IsViewPreferenceChanged = true;
                    User.Current.SetUserValueCommand("UserPref.CourseBrowser.View", "Outline");
                    this.ShowOutlineView();
                }
            }
        }

        /// <summary>
        /// Swaps the panel layout for the tree and clears any search. It then browses again to the
        /// current node as a fresh visit, so the viewer is rebuilt and ExpandHierarchy can expand
        /// the newly attached tree.
        /// </summary>
        void ShowOutlineView()
        {
            this.ClearVideo();
            this.ResetSearch();
            if (this.OutlineViewButton.Parent != this.TreeHostPanel)
            {
                if (this.TreeDockPanel.Parent == this.TreeHostPanel)
                    this.TreeHostPanel.Children.Remove(this.TreeDockPanel);
                if (this.ResourceTree.Parent != this.TreeHostPanel)
                    this.TreeHostPanel.Children.Add(this.ResourceTree);
                if (this.CurrentNode != null)
                {
                    XmlNode node = this.CurrentNode;
                    this.CurrentNode = null;
                    this.InternalBrowse(node);
                }
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            this.PerformSearch();
        }

        private void ClearSearchButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends the search and browses again as a fresh visit to the current node, or to the
            // TOC when there is none.
            this.IsSearching = false;
            this.LastSearchText = null;
            this.SearchBox.Text = string.Empty;
            XmlNode node = this.CurrentNode;
            this.CurrentNode = null;
            this.InternalBrowse(node ?? this.TocNode);
        }

        /// <summary>
        /// Re-runs the prerequisite check against the loaded outline on the instance's UI thread.
        /// </summary>
        public static void InvokePrerequisites()
        {
            CourseBrowserCtl courseBrowser = ClientUI.FindElement(typeof(CourseBrowserCtl)) as CourseBrowserCtl;
            if (courseBrowser != null)
            {
                courseBrowser.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    Prerequisites.Verify(courseBrowser.OutlineDocument);
                }));
            }
        }
    }
}
