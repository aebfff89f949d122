using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;
using ObviRix.Setup;
using DalviLin.Runtime;
using DalviLin.Data;
using DalviLin.Controls;
using System.Reflection;
using Allador.Util;

namespace ObviRix.Setup 
{
    /// <summary>
    /// Interaction logic for AddRemoveContent.xaml
    /// </summary>
    public partial class AddRemoveContent : UserControl, IAvailableOffline, IDataControl, IVisibilityTransition 
    {
        public AddRemoveContent()
        {
            InitializeComponent();

            // Both windows are reset each time a new screen is built.
            CourseInstallWnd.Reset();
            CourseUninstallWnd.Reset();

            // Only publishers see the patch button.
            PublishPatchButton.Visibility = User.Current.UserType == UserType.Publisher
                ? Visibility.Visible : Visibility.Collapsed;
        }
        #region IVisibilityTransition members

        /// <summary>
        /// Animate AddRemoveContent control into view
        /// </summary>
        public void MakeVisible()
        {
            (Resources["storyboard_OpenSetup"] as Storyboard).Begin(this);
        }

        /// <summary>
        /// Animate AddRemoveContent control out of view
        /// </summary>

        public void MakeInvisible() 
        {
            (Resources["storyboard_CloseSetup"] as Storyboard).Begin(this);
        }

        #endregion

        #region IAvailableOffline Members

        /// <summary>
        /// Static, so it is shared by every instance of this control and cleared by each Refresh.
        /// </summary>
        readonly static List<ContentSource> AllSources = new List<ContentSource>();

        public void Refresh() { Refresh(null); }

        public void Refresh(object scrollIntoViewItem)
        {
            // Cleared before the queries start, because each callback appends to this list.
            AllSources.Clear();

            // Obtain public content sources offline.
            ContentSource.GetContentSources(Guid.Empty, retrieveSources);

            // Obtain "myPublishing" content sources offline.
            ContentSource.GetContentSources(User.Current.ID, retrieveSources);

            if (User.Current.IsAcademicUser) 
            {
                // If school admin participate in the resolution of "mySchool" content sources.
                if (User.Current.AsAcademicUser.IsSchoolAdmin) ContentSource.GetContentSources(User.Current.OwnerGuid, retrieveSources);

                // If organization admin participate in the resolution of "myOrganization" content sources.
                if (User.Current.AsAcademicUser.IsOrgAdmin) ContentSource.GetContentSources(User.Current.OrganizationGuid, retrieveSources);
            }
            else if (User.Current.IsProfessionalUser)
            {
                // If company admin participate in the resolution of "myCompany" content sources.
                if (User.Current.AsProfessionalUser.IsCompanyAdmin) ContentSource.GetContentSources(User.Current.OwnerGuid, retrieveSources);
            }
        }

        /// <summary>
        /// Called once per query, possibly more than once per query if results come in parts. The
        /// complete flag is not used.
        /// </summary>
        void retrieveSources(IEnumerable<ContentSource> list, bool complete)
        {
            // This code is necessary because the callback does not always happen
            // on the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                orderContentSources(list);
            }));
        }

        #endregion

        /// <summary>
        /// Appends sources of one type, skipping any that IsEquivalent to one already added and any
        /// that permitOffline rejects. This keeps sources returned by more than one query to a
        /// single panel.
        /// </summary>
        static void addToList(ICollection<ContentSource> container, IEnumerable<ContentSource> availableSources, ContentSourceType ofInterest)
        {
            foreach (ContentSource currentSource in availableSources)
            {
                if (currentSource.SourceType == ofInterest)
                {
                    bool alreadyPresent = false;
                    foreach (ContentSource element in container)
                    {
                        alreadyPresent = element.IsEquivalent(currentSource);

                        if (alreadyPresent)
                            break;
                    }

                    if (!alreadyPresent && permitOffline(currentSource))
                        container.Add(currentSource);
                }
            }
        }

        void createHeading()
        {
            LocalSourcePromptPanel promptPanel = new LocalSourcePromptPanel();
            SourcesPanel.Children.Add(promptPanel);
        }

        /// <summary>
        /// Rejects Local sources and sources whose Options contain "product" (case-insensitive),
        /// unless the user is a publisher whose login contains "demo". Every other source passes.
        /// </summary>
        static bool permitOffline(IContentSource contentSource)
        {
            if ((contentSource.SourceType == ContentSourceType.Local 
                || contentSource.Options.ToLower().Contains("product")) 
                    && (User.Current.UserType != UserType.Publisher || !User.Current.Login.ToLower().Contains("demo")))
                return false;

            return true;
        }
         /// <summary>
         /// Runs on the UI thread for each callback batch, so AllSources grows with every source
         /// query. The whole panel list is rebuilt each time from everything gathered so far. Order
         /// is Media, then Network, then Local, the last only for publishers.
         /// </summary>
         void orderContentSources(IEnumerable<ContentSource> list)
        {
            foreach (ContentSource currentSource in list)
            {
                if (permitOffline(currentSource))
                    AllSources.Add(currentSource);
            }

           

            List<ContentSource> revisedContentSources = new List<ContentSource>();

            // Finally add the ordered list to our activation panel.
            addToList(revisedContentSources, AllSources, ContentSourceType.Media);
            addToList(revisedContentSources, AllSources, ContentSourceType.Network);

            if (User.Current.UserType == UserType.Publisher)
                addToList(revisedContentSources, AllSources, ContentSourceType.Local);

            // Get a hash of the panels currently displayed in the control.
            Hashtable hashedPanels = new Hashtable();

            // Existing panels are keyed by their source, so a source that is still present keeps
            // its panel instance across refreshes. This lookup relies on the source's own equality
            // and hashing.
            foreach (FrameworkElement child in SourcesPanel.Children)
                if (child is ContentSourcePanel)
                    hashedPanels[child.DataContext] = child;

            // Do the display cleanup.
            SourcesPanel.Children.Clear();

            // Place the prompt control at the bottom. The prompt control serves as a heading
            // when network activation is around. Network activation offers an inconvenient GUI
            // at first blush. This heading should help clarify the interface.
            bool networkSourcesEncountered = false;

            // Display the content sources from the revised list.
            foreach (ContentSource currentSource in revisedContentSources)
            {
                // If this is a network source, and the network source has not yet been encountered,
                // put in a heading to explain the intent.
                if (currentSource.SourceType == ContentSourceType.Network && !networkSourcesEncountered)
                {
                    // The prompt goes just above the first network panel, and only once.
                    createHeading();

                    networkSourcesEncountered = true;
                }

                // Initialize the control.
                ContentSourcePanel contentSource = (ContentSourcePanel)hashedPanels[currentSource] ?? new ContentSourcePanel { DataContext = currentSource };

                // Place the control in the window
                SourcesPanel.Children.Add(contentSource);
            }

            // With no network sources the prompt still appears, placed after all panels.
            if (!networkSourcesEncountered)
                createHeading();
        }

        void LinkLabel_Click(object sender, RoutedEventArgs e)
        {
            Refresh(null);
        }

        void menuitem_SelectTitle_Click(object sender, System.EventArgs e)
        {
            // Admins of a school, organisation or company get the single-user overload of
            // SelectTitle. Everyone else gets the array overload.
            bool isContentManagementSession = (User.Current.IsAcademicUser && (User.Current.AsAcademicUser.IsOrgAdmin ||
                                      User.Current.AsAcademicUser.IsSchoolAdmin)) ||
                                     (User.Current.IsProfessionalUser && User.Current.AsProfessionalUser.IsCompanyAdmin);

            // Resolved by name at run time. Type.GetType returns null if the type cannot be found
            // in this assembly or mscorlib, and t.GetMethods would then throw.
            Type t = Type.GetType("ObviRix.MediaViewers.MediaSelect");

            MethodInfo[] methodLib = t.GetMethods(BindingFlags.Static | BindingFlags.Public);

            // Among the public static SelectTitle overloads, the first two-parameter one whose
            // first parameter matches the session kind is invoked. If none match, nothing happens.
            foreach (MethodInfo methodLast in methodLib)
            {
                if (methodLast.Name == "SelectTitle")
                {
                    ParameterInfo[] paramInfo = methodLast.GetParameters();

                    if (isContentManagementSession)
                    {
                        if (paramInfo.Length == 2 && !paramInfo[0].ParameterType.IsArray)
                        {
                            methodLast.Invoke(null, new object[] { User.Current, "Select Course Content" });
                            break;
                        }
                    }
                    else if (paramInfo.Length == 2 && paramInfo[0].ParameterType.IsArray)
                    {
                        methodLast.Invoke(null, new object[] { new object[] { User.Current }, "Select Course Content" });
                        break;
                    }
                }
            }
        }

		void btnPublish_Click(object sender, RoutedEventArgs e)
		{
            PublishPatchWnd patchWnd = new PublishPatchWnd();
            patchWnd.ShowDialog();
		}
    }
}
