/*
 * Shows the account home: a welcome line, a connection status link, a messages link and a task
 * menu filtered by role from an embedded XML resource. The constructor stores itself in the static
 * Instance, binds to the current user and subscribes to server and user property changes. Those
 * handlers hop onto the UI dispatcher, which then queues UpdateConnectionLink or UpdateUserLinks;
 * UpdateUserLinks also rebuilds the task menu. The static ShowTaskMenu and HideTaskMenu animate
 * whichever control was built last, sharing the TaskMenuHidden flag. Close unhooks the two
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;

using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Xml;
using System.Reflection;


namespace ObviRix
{
    /// <summary>
    /// Interaction logic for AccountHomeCtrl.xaml
    /// </summary>
    public partial class AccountHomeCtrl : UserControl, DalviLin.Runtime.IAvailableOffline, DalviLin.Runtime.IClosableControl
    {
        /// <summary>
        /// The most recently constructed control; a new construction replaces it, and the static
        /// show/hide methods act only on this one.
        /// </summary>
        internal static AccountHomeCtrl Instance;
        /// <summary>
        /// Limits the lost-connection message to once per drop: UpdateConnectionLink clears it when
        /// it shows the message and sets it again when the server is reachable.
        /// </summary>
        internal bool WasServerAccessible = true;

        /// <summary>
        /// Shared by ShowTaskMenu and HideTaskMenu and set before their storyboards start, so a
        /// repeat call while an animation runs does nothing.
        /// </summary>
        internal static bool TaskMenuHidden = false;


        public AccountHomeCtrl()
        {
            this.InitializeComponent();
            //This class is now a singleton
            Instance = this;
            // The flag is static, so a previous instance may have left it true; a new control
            // starts with the menu treated as shown.
            TaskMenuHidden = false;

            DataContext = DalviLin.Data.User.Current;

            //Mini only shows just welcome message, no
            //other links
            HelpLink.Visibility = DalviLin.Runtime.ClientUI.IsOrbisMini ? 
                           Visibility.Collapsed : Visibility.Visible;

            DalviLin.WCF.OrbisServer.Current.PropertyChanged += new PropertyChangedEventHandler(HandlePropertyChanged);
            // Called once right after subscribing so the connection link is filled in now rather
            // than at the first server property change.
            HandlePropertyChanged();

            DalviLin.Data.User.Current.PropertyChanged += new PropertyChangedEventHandler(HandleUserPropertyChanged);
            // The initial call fills the welcome and messages links and, through UpdateUserLinks,
            // builds the task menu.
            HandleUserPropertyChanged();
            
            ((Storyboard)Resources["HideTaskMenu"]).Completed += new EventHandler(AccountHomeCtrl_Completed);
        }

        /// <summary>
        /// When server connection properties change we need to update the connection status 
        /// link on the account home.
        /// </summary>
        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Change notifications may arrive on any thread, so this queues the parameterless
                // overload on the UI dispatcher, which queues the real update in turn. Any
                // exception from queuing is swallowed.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(HandlePropertyChanged));
            }
            catch
            {
                //WCF exceptions can occur if the window is closed in another thread.
            }
        }

        private void HandleUserPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(HandleUserPropertyChanged));
            }
            catch
            {
                //WCF exceptions can occur if the window is closed in another thread.
            }
        }

        private void HandlePropertyChanged()
        {
            // Queued rather than called directly, so the link update runs as its own dispatcher
            // item after the current one finishes.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(UpdateConnectionLink));
        }

        private void HandleUserPropertyChanged()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(UpdateUserLinks));
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateTaskMenu();
        }

        /// <summary>
        /// Reloads the embedded menu document on every call, so removals from an earlier call don't
        /// carry over. It keeps the menu elements whose role attribute matches the user's role,
        /// prunes their sections and items, and binds the result to TaskMenuList.
        /// </summary>
        private void UpdateTaskMenu()
        {
            if (DalviLin.Runtime.ClientUI.IsOrbisMini)
            {
                return;
            }

            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ObviRix.Home.menu.xml"))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(stream);

                // Role mapping, for example: a user type of "ValroDexAdmin" becomes
                // "Administrator", and a professional user who is a company admin becomes
                // "CompanyAdmin" whatever the user type string says.
                string role = DalviLin.Data.User.Current.UserTypeString;
                if (role == "ValroDexAdmin")
                    role = "Administrator";
                if (DalviLin.Data.User.Current.IsProfessionalUser)
                {
                    if (DalviLin.Data.User.Current.AsProfessionalUser.IsCompanyAdmin)
                    {
                        role = "CompanyAdmin";
                    }
                }

                // An empty or null country counts as USA, so USA-only entries stay for users with
                // no country set.
                bool bUSACountry = DalviLin.Data.User.Current.Country == "USA" ||
                                   string.IsNullOrEmpty(DalviLin.Data.User.Current.Country);

                // Users with no CustomerId see the onlyInternal entries.
                bool bShowInternalItems = string.IsNullOrEmpty(DalviLin.Data.User.Current.CustomerId);
                bool bUseMessages = DalviLin.Data.User.Current.UseMessages;
                bool bScheduleCoursework = false;
                // Only the "Teacher" role can keep the Certification Exams item; for every other
                // role the flag stays false.
                if (role == "Teacher")
                    bScheduleCoursework = DalviLin.Data.User.Current.AsTeacher.CanScheduleCoursework;
                List<XmlNode> validMenus = new List<XmlNode>();
                // If no menu element has a matching role attribute, validMenus stays empty and the
                // task list shows nothing.
                foreach (XmlNode nodeMenu in doc.SelectNodes(string.Format("/menus/menu[@role='{0}']", role)))
                {
                    //Remove any USA sections (and associate menu items) 
                    //from non-USA menus
                    if (!bUSACountry)
                    {
                        // Each filter first drops whole flagged sections and then flagged items
                        // inside the remaining sections; only items exactly one level below a
                        // section are matched.
                        foreach (XmlNode sectionUSA in nodeMenu.SelectNodes("section[@onlyUSA='true']"))
                        {
                            sectionUSA.ParentNode.RemoveChild(sectionUSA);
                        }
                        foreach (XmlNode menuItemUSA in nodeMenu.SelectNodes("section/menuItem[@onlyUSA='true']"))
                        {
                            menuItemUSA.ParentNode.RemoveChild(menuItemUSA);
                        }
                    }
                    //Remove internal items from external menus
                    if (!bShowInternalItems)
                    {
                        foreach (XmlNode section in nodeMenu.SelectNodes("section[@onlyInternal='true']"))
                        {
                            section.ParentNode.RemoveChild(section);
                        }
                        foreach (XmlNode menuItem in nodeMenu.SelectNodes("section/menuItem[@onlyInternal='true']"))
                        {
                            menuItem.ParentNode.RemoveChild(menuItem);
                        }
                    }

                    //Remove beta items from non-beta menus unless the debugger is attached
                    if (!Debugger.IsAttached)
                    {
                        foreach (XmlNode sectionBeta in nodeMenu.SelectNodes("section[@beta='true']"))
                        {
                            sectionBeta.ParentNode.RemoveChild(sectionBeta);
                        }
                        foreach (XmlNode menuItemBeta in nodeMenu.SelectNodes("section/menuItem[@beta='true']"))
                        {
                            menuItemBeta.ParentNode.RemoveChild(menuItemBeta);
                        }
                    }

                    //Remove menu items this user doesn't own from menu
                    if (DalviLin.Data.User.Current.OwnerGuid == Guid.Empty)
                        {
                        foreach (XmlNode sectionBeta in nodeMenu.SelectNodes("section[@owned='true']"))
                        {
                            sectionBeta.ParentNode.RemoveChild(sectionBeta);
                        }
                        foreach (XmlNode menuItemBeta in nodeMenu.SelectNodes("section/menuItem[@owned='true']"))
                        {
                            menuItemBeta.ParentNode.RemoveChild(menuItemBeta);
                        }
                    }



                    //Remove messages from non-message accounts
                    if (!bUseMessages)
                    {
                        // Matches on the title attribute text, and only the first such item in
                        // this menu is removed.
                        XmlNode nodeToRemove = nodeMenu.SelectSingleNode("section/menuItem[@title='Messages']");
                        if (nodeToRemove != null)
                            nodeToRemove.ParentNode.RemoveChild(nodeToRemove);
                    }

                    //Remove community from non-higher ed users
                    if (!(bUseMessages &&
                        (!DalviLin.Data.User.Current.IsAcademicUser ||
                            DalviLin.Data.User.Current.AsAcademicUser.School == null ||
                            DalviLin.Data.User.Current.AsAcademicUser.School.HigherEd) &&
                        (!DalviLin.Data.User.Current.IsAcademicUser ||
                            DalviLin.Data.User.Current.AsAcademicUser.Organization == null ||
                            DalviLin.Data.User.Current.AsAcademicUser.Organization.HigherEd)))
                    {
                        //Remove the community section.
                        XmlNode nodeToRemove = nodeMenu.SelectSingleNode("section[@title='Community']");

                        if (nodeToRemove != null)
                            nodeToRemove.ParentNode.RemoveChild(nodeToRemove);
                    }

                    //Remove certification exam from non-exam providers
                    if (!bScheduleCoursework)
                    {
                        XmlNode nodeToRemove = nodeMenu.SelectSingleNode("section/menuItem[@title='Certification Exams']");
                        if (nodeToRemove != null)
                            nodeToRemove.ParentNode.RemoveChild(nodeToRemove);
                    }

                    // The pruned XmlNode itself becomes the list item, so the item template works
                    // against its attributes.
                    validMenus.Add(nodeMenu);
                }

                TaskMenuList.ItemsSource = validMenus;

            }
        }

        private void bTaskMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the menuItem element it was built from; an item without
            // an activity attribute does nothing when clicked.
            XmlElement elementButton = (XmlElement)((Button)sender).DataContext;

            if (elementButton.Attributes["activity"] != null)
            {
                //Start a new activity
                Type t = Type.GetType(elementButton.Attributes["activity"].Value);
                DalviLin.Runtime.Workflow.StartActivity(t);
            }
        }

        public static void ShowTaskMenu()
        {
            // Does nothing when there is no instance, when the menu is already shown, or when
            // SuppressContent holds. The grid is made visible before the fade-in so the animation
            // can be seen.
            if (Instance != null && TaskMenuHidden && !SuppressContent)
            {
                TaskMenuHidden = false;

                //SHOW and then fade in
                Instance.TaskMenuGrid.Visibility = Visibility.Visible;
                ((Storyboard)Instance.Resources["ShowTaskMenu"]).Begin(Instance);
            }
        }

        public static void HideTaskMenu()
        {
            // Only the flag and the storyboard are handled here; when the storyboard completes,
            // the handler hooked in the constructor raises HideTaskMenuCompleted.
            if (Instance != null && !TaskMenuHidden)
            {
                TaskMenuHidden = true;

                //FADE OUT and then HIDE
                ((Storyboard)Instance.Resources["HideTaskMenu"]).Begin(Instance);
            }
        }

        public static event EventHandler HideTaskMenuCompleted;

        /// <summary>
        /// Raised with the control as sender after the HideTaskMenu storyboard of this instance
        /// completes.
        /// </summary>
        private void AccountHomeCtrl_Completed(object sender, EventArgs e)
        {
            if (HideTaskMenuCompleted != null)
                HideTaskMenuCompleted(this, new EventArgs());
        }

        private void Logout_Click(object sender, EventArgs e)
        {
            // When IsOrbisMini is true, logging out closes the main window instead of running the
            // logout.
            if (DalviLin.Runtime.ClientUI.IsOrbisMini)
            {
                DalviLin.Runtime.ClientUI.MainWindow.Close();
                return;
            }

            // The logout popup is shown before DoLogout runs.
            PopupWnd.ShowPopup("logout");

            Home.Logout.DoLogout();
        }

        /// <summary>
        /// Open the product page.
        /// </summary>
        private void llHome_Click(object sender, EventArgs e)
        {
            if (DalviLin.Runtime.ClientUI.IsOrbisMini)
                return;

            DalviLin.Runtime.Workflow.StartActivity(Type.GetType("ObviRix.Home.DisplayHomeActivity, ObviRix.Home"));
        }

        private void llMessages_Click(object sender, EventArgs e)
        {
            // The task menu is brought back before the messages activity starts.
            ShowTaskMenu();
            DalviLin.Runtime.Workflow.StartActivity(Type.GetType("ObviRix.Messages.DisplayMessagesActivity, ObviRix.Messages"));
        }

        private void llConnection_Click(object sender, EventArgs e)
        {
            DalviLin.Net.ConnectionConfig cfg = new DalviLin.Net.ConnectionConfig();
            cfg.ShowDialog();
        }

        private void llHelp_Click(object sender, EventArgs e)
        {
            // The help file is looked for in the folder of the executing assembly. Shell execute
            // opens it with whatever program is registered for that file type.
            ProcessStartInfo ps = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(
                                Assembly.GetExecutingAssembly().Location), "DalviLinHelp.chm"));
            ps.UseShellExecute = true;
            ps.Verb = "Open";
            Process.Start(ps);
        }

        #region IClosableControl Members

        /// <summary>
        /// Any exception from unhooking is swallowed, and true is returned in every case, so
        /// closing is never blocked.
        /// </summary>
        public bool Close()
        {
            try
            {
                RealClose();
            }
            catch
            {
            }

            return true;
        }

        private void RealClose()
        {
            //We must unhook event handlers or the client never closes due to leaking handles
            DalviLin.WCF.OrbisServer.Current.PropertyChanged -= new PropertyChangedEventHandler(HandlePropertyChanged);
            DalviLin.Data.User.Current.PropertyChanged -= new PropertyChangedEventHandler(HandleUserPropertyChanged);
        }

        #endregion

        #region IAvailableOffline Members

        private void AccountHomeCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // With content suppressed, the menu is hidden without animation. ShowTaskMenu also
            // checks SuppressContent, so the menu stays hidden.
            if (SuppressContent)
            {
                //Hide the task bar when in training mode since it isn't needed and  
                //interferes with the products user interface
                TaskMenuHidden = true;
                TaskMenuGrid.Visibility = Visibility.Hidden;
                return;
            }

            //Play the startup animation
            ((Storyboard)this.Resources["Initialize"]).Begin(this);
            // The home client content is set as soon as the startup animation has begun.
            DalviLin.Runtime.ClientUI.SetContentControl(typeof(Home.HomeClientCtl));
        }

        #endregion

        private void bProgress_Click(object sender, EventArgs e)
        {
            Home.DisplayMyProgress dmp = new Home.DisplayMyProgress();
            dmp.Execute(null);
        }

        /// <summary>
        /// Trace: while the server is reachable, the flag stays true. On the first report of a lost
        /// connection, if the current content is not available offline and there is content, the
        /// warning shows, the flag is cleared and the home content is restored. Later reports stay
        /// quiet until the server is reachable again. Exceptions are swallowed.
        /// </summary>
        private void UpdateConnectionLink()
        {
            try
            {
                ConnectionLink.Text = DalviLin.WCF.OrbisServer.Current.ConnectionDescription;

                if (DalviLin.WCF.OrbisServer.Current.OrbisServerIsAccessible)
                    ConnectionLink.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/32x32/connected.png"));
                else
                    ConnectionLink.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/32x32/dis_connected.png"));

                if (DalviLin.WCF.OrbisServer.Current.OrbisServerIsAccessible)
                    WasServerAccessible = true;

                if (!DalviLin.WCF.OrbisServer.Current.OrbisServerIsAccessible && WasServerAccessible &&
                    !DalviLin.Runtime.ClientUI.ContentControlAvailableOffline &&
                    DalviLin.Runtime.ClientUI.HasContentControl)
                {
                    WasServerAccessible = false;
                    System.Windows.Forms.MessageBox.Show("Your connection to the data server over the Internet has been lost.\r\n\r\n" +
                        "Some features of LabSim are only available while you are connected. You will now be returned to your " +
                        "account home.", "LabSim", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    DalviLin.Runtime.ClientUI.SetContentControl(typeof(Home.HomeClientCtl));
                }
            }
            catch
            {
                //WCF exceptions can occur if this account home is cached in the background.
            }
        }

        private void UpdateUserLinks()
        {
            //
            //Update the account welcome link
            //
            if (DalviLin.Runtime.ClientUI.IsOrbisMini)
            {
                WelcomeLink.Text = "Welcome " + DalviLin.Data.User.Current.FirstName;
            }
            else
            {
                // Picks the possessive form: "James" gives "James' Account Home" and "Anna" gives
                // "Anna's Account Home". Lowercasing makes "JAMES" take the apostrophe-only form
                // too.
                if (DalviLin.Data.User.Current.FirstName.ToLower().EndsWith("s"))
                {
                    WelcomeLink.Text = string.Format("{0}' Account Home", DalviLin.Data.User.Current.FirstName);
                }
                else
                {
                    WelcomeLink.Text = string.Format("{0}'s Account Home", DalviLin.Data.User.Current.FirstName);
                }
            }

            //Update link for messages
            if (DalviLin.Data.User.Current.UseMessages)
            {
                // A full mailbox icon means at least one unread message; a count of zero shows the
                // empty one.
                MessagesLink.ImageSource = DalviLin.Data.User.Current.UnreadMessageCount > 0 ?
                    new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/32x32/mailbox_full.png")) :
                    new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/32x32/mailbox_empty.png"));

                MessagesLink.Text = DalviLin.Data.User.Current.MessageCountDescription;
                // When IsOrbisMini is true, the link stays collapsed even for users with messages.
                MessagesLink.Visibility = DalviLin.Runtime.ClientUI.IsOrbisMini ?
                             Visibility.Collapsed : Visibility.Visible;
            }
            else
                MessagesLink.Visibility = Visibility.Hidden;  //When switching user types

                    //Update role-based menus
            UpdateTaskMenu();
        }

        /// <summary>
        /// True when runtime data holds a "Launch_Outline" entry or when IsOrbisMini is true; it
        /// hides the task menu on load and blocks ShowTaskMenu.
        /// </summary>
        public static bool SuppressContent
        {
            get
            {
                return DalviLin.Runtime.RuntimeData.GetData("Launch_Outline") != null ||
                       DalviLin.Runtime.ClientUI.IsOrbisMini;
            }
        }
    }
}
