/*
 * Builds the home screen for the signed-in user: the account and join/enroll panels, the student
 * class list with its exam tiles, and the library of product tiles. Nearly every rebuild is posted
 * to the Dispatcher, because it can be triggered by background completions: collection loads,
 * service command replies, user-value reads, property changes and a one-minute timer.
 * _SetupViewUI, _SetupClassUI and _SetupProductOwner each clear and recreate their part of the
 * visual tree from User.Current, so calling them again is how the screen refreshes. Handlers on
 * the student's collections are removed before they are added again, and MakeInvisible stops the
 * timer and detaches them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.Xml;
using Allador.Util;
using GlobalCommon;
using DalviLin.WCF;
using PortalService = DalviLin.WCF.PortalService;
using DalviLin.Data;
using DalviLin.Viewers;
using DalviLin.Net;
using DalviLin.Controls;
using DalviLin.Courses;
using ObviRix.ManagementConsole;
using DalviLin.Runtime;
using DraleVo;

namespace ObviRix.Home
{
    /// <summary>
    /// Interaction logic for HomeClientCtl.xaml
    /// </summary>
    public partial class HomeClientCtl : UserControl, IAvailableOffline, IClosableControl, IVisibilityTransition
    {
        public HomeClientCtl()
        {
            this.InitializeComponent();
            BrowserChat.PropertyChanged += new PropertyChangedEventHandler(BrowserChat_PropertyChanged);
        }

        #region event handlers

        /// <summary>
        /// Runs whenever the chat object reports a property change and re-evaluates the chat link
        /// on the UI thread; any exception from posting the work is swallowed.
        /// </summary>
        void BrowserChat_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    UpdateBlackboardUI();

                }));
            }
            catch { }
        }

        /// <summary>
        /// Becomes true once the user clicks a sort radio button; from then on the sort stored on
        /// the server is no longer applied over the user's choice.
        /// </summary>
        bool SortSetByUser = false;

        /// <summary>
        /// Binds the control to the current user, subscribes to product and user changes, and for
        /// students also hooks their class and exam collections and requests all certifications. It
        /// then builds the view panels, asks for the most recently used product and the saved sort,
        /// and draws the library once straight away.
        /// </summary>
        void HomeClientCtl_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = User.Current;

            Product.Products.RequestItemsCompleted += new EventHandler(Products_RequestItemsCompleted);
            User.Current.Products.RequestItemsCompleted += new EventHandler(Products_RequestItemsCompleted);
            User.Current.PropertyChanged += new PropertyChangedEventHandler(Current_PropertyChanged);

            if (User.Current.UserType == UserType.Student)
            {
                SetupAcademicUser();
                User.Current.AsStudent.ExamSessions.Invalidate();
                PortalService.Command q = new PortalService.Command
                {
                    CommandType = PortalService.CommandType.GetAllCertifications
                };

                DataClientQueue.Add(q, new CommandHandler(AllCertificationsCommandHandler));
            }

            _SetupViewUI();
            SetupMRUProduct();
            SetupListSort();
            _SetupProductOwner();
        }

        /// <summary>
        /// On a successful reply, refreshes the product list of every loaded certification and
        /// rebuilds the library and class list once, after the last refresh completes.
        /// </summary>
        void AllCertificationsCommandHandler(PortalService.Command command)
        {
            if (command.Status == PortalService.CommandStatus.Successful)
            {
                // If no certifications are returned, count stays at 0 and no callback is queued,
                // so the library is not rebuilt from this path.
                Certification[] acerts = Certification.LoadAllCertifications();
                int count = acerts.Length;

                foreach (Certification cert in acerts)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                    {
                        cert.Products.InvokeOnRequestItemsCompleted(Dispatcher, new EventHandler(delegate(object sender, EventArgs e)
                        {
                            // count is one variable shared by every completion delegate. With 3
                            // certifications, the third completion takes it from 1 to 0, and only
                            // that call runs the rebuild.
                            count--;

                            if (count == 0)
                            {
                                _SetupProductOwner();
                                _SetupClassUI();
                            }
                        }));
                        cert.Products.Refresh();

                    }));
                }
            }
        }

        /// <summary>
        /// Shared by the global product list and the user's own product list; either finishing a
        /// load redraws the library on the UI thread.
        /// </summary>
        void Products_RequestItemsCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(_SetupProductOwner));
        }

        void Current_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these four user properties affect which view panels are visible; a change to
            // Classes also rebuilds the class list below.
            if (e.PropertyName == "UserType" || e.PropertyName == "OwnerGuid" || e.PropertyName == "Classes" || e.PropertyName == "Email")
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(_SetupViewUI));

            if (e.PropertyName == "Classes")
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(_SetupClassUI));
        }

        /// <summary>
        /// Calls Prepare on the collection that raised Invalidated, which is the student's exam
        /// sessions collection hooked in SetupAcademicUser.
        /// </summary>
        void ExamSessions_Invalidated(object sender, EventArgs e)
        {
            ((ManagedCollection<ExamSession>)sender).Prepare();
        }

        #endregion

        #region ui management

        /// <summary>
        /// Sets panel visibility from the user's type, owner and admin flags. It returns early if
        /// no user is current, and it starts the asynchronous check for the gradebook grid.
        /// </summary>
        void _SetupViewUI()
        {
            if (User.Current == null) return;

            SetupAdminUI();

            // The account panel is shown to every user type except Professional.
            AccountPanel.Visibility = User.Current.UserType != UserType.Professional ? Visibility.Visible : Visibility.Collapsed;
            JoinSchoolLink.Visibility = User.Current.UserType == UserType.Student && User.Current.Owner is School ? Visibility.Visible : Visibility.Collapsed;

            if(User.Current.UserType == UserType.Student && User.Current.Owner is School)
                JoinSchoolLink.Text = "Join a different " + (User.Current.AsStudent.School.HigherEd ? "campus" : "school");

            // Join is offered to non-professional users with no owner (OwnerGuid is Guid.Empty),
            // unless they are an academic org admin.
            JoinBorder.Visibility = User.Current.UserType != UserType.Professional && User.Current.OwnerGuid == Guid.Empty && !(User.Current.IsAcademicUser && User.Current.AsAcademicUser.IsOrgAdmin) ? Visibility.Visible : Visibility.Collapsed;
            // Enroll appears only for students and only while Join is hidden. A student with an
            // owner therefore sees Enroll, and one without an owner sees Join.
            EnrollBorder.Visibility = JoinBorder.Visibility == Visibility.Collapsed && User.Current.UserType == UserType.Student ? Visibility.Visible : Visibility.Collapsed;

            // Manage appears for non-professional users who are a school admin or org admin. The
            // company-admin test is ANDed with the non-professional check, so it can never make
            // the panel visible here.
            ManageBorder.Visibility = User.Current.UserType != UserType.Professional && (  User.Current.IsAcademicUser && User.Current.AsAcademicUser.IsSchoolAdmin || User.Current.IsAcademicUser && User.Current.AsAcademicUser.IsOrgAdmin || User.Current.IsProfessionalUser && User.Current.AsProfessionalUser.IsCompanyAdmin ) ? Visibility.Visible : Visibility.Collapsed;

            // The warning is shown whenever the stored email fails DataStrings.IsValidEmail,
            // including when it is empty.
            EmailWarningPanel.Visibility =  !DataStrings.IsValidEmail(User.Current.Email) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Hides BlackboardGrid first, so it stays hidden unless a later policy reply turns it on.
        /// Only instructors owned by a School send the "bbEnabled" policy query.
        /// </summary>
        void SetupAdminUI()
        {
            BlackboardGrid.Visibility = Visibility.Collapsed;

            if (User.Current.Owner != null && User.Current.Owner is School && User.Current.UserType == UserType.Instructor)
            {
                PortalService.Command svcCommand = new PortalService.Command
                {
                    CommandType = PortalService.CommandType.GetPolicy
                };

                svcCommand.SetParamByName("userGuid", User.Current.ID.ToString());
                svcCommand.SetParamByName("name", "bbEnabled");

                DataClientQueue.Add(svcCommand, new CommandHandler(SetupAdminUICommandHandler));
            }
        }

        void SetupAdminUICommandHandler(PortalService.Command command)
        {
            // A failed command, or one that returns no objects, leaves the grid in the hidden
            // state that SetupAdminUI already set.
            if (command.Status == PortalService.CommandStatus.Successful && command.Objects.Length > 0)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    // The reply is checked against the current user's ID, so a reply for a
                    // different user leaves the grid hidden; AValue must convert to true to show
                    // it.
                    if (command.GetParamByName("userGuid") == User.Current.ID.ToString() && Convert.ToBoolean(command.Objects[0].GetProperty("AValue")))
                        BlackboardGrid.Visibility = Visibility.Visible;
                    else
                        BlackboardGrid.Visibility = Visibility.Collapsed;
                }));
            }
        }

        /// <summary>
        /// Set once the school's teacher list has been refreshed, so this control never requests it
        /// more than once.
        /// </summary>
        bool TeachersRequested = false;

        /// <summary>
        /// Removes the three student collection handlers before adding them. _SetupClassUI calls
        /// this on every rebuild, and without the removal each call would add another subscription.
        /// </summary>
        void SetupAcademicUser()
        {
            if (User.Current.UserType == UserType.Student)
            {
                RemoveAcademicUser();

                User.Current.AsStudent.ExamSessions.Invalidated += new EventHandler(ExamSessions_Invalidated);
                User.Current.AsStudent.Classes.RequestItemsCompleted += new EventHandler(Classes_RequestItemsCompleted);
                User.Current.AsStudent.ExamSessions.RequestItemsCompleted += new EventHandler(ExamSessions_RequestItemsCompleted);
            }
        }

        /// <summary>
        /// Detaching works with new delegates because delegate removal matches on target and
        /// method. Non-student users are skipped because AsStudent is only used for students.
        /// </summary>
        void RemoveAcademicUser()
        {
            if (User.Current.UserType == UserType.Student)
            {
                User.Current.AsStudent.ExamSessions.Invalidated -= new EventHandler(ExamSessions_Invalidated);
                User.Current.AsStudent.Classes.RequestItemsCompleted -= new EventHandler(Classes_RequestItemsCompleted);
                User.Current.AsStudent.ExamSessions.RequestItemsCompleted -= new EventHandler(ExamSessions_RequestItemsCompleted);
            }
        }

        /// <summary>
        /// Rebuilds the student class area. Students with classes get a text line, a ClassPanel and
        /// certification tiles per class; students without classes get the "no classes" panel;
        /// every other user type has both areas hidden.
        /// </summary>
        void _SetupClassUI()
        {
            bool needsTeacherRefresh;

            if (User.Current.UserType == UserType.Student)
            {
                SetupAcademicUser();

                if (User.Current.AsStudent.Classes.Count > 0)
                {
                    needsTeacherRefresh = false;

                    if(!TeachersRequested)
                        foreach (Class c in User.Current.AsStudent.Classes)
                        {
                            // A teacher counts as missing when the Teacher, its User, or a name
                            // that trims to just "," is absent. A refresh is only worth starting
                            // when the class has a TeacherGuid and the school's teacher list is
                            // uninitialized or empty.
                            if ((c.Teacher == null || c.Teacher.User == null || c.Teacher.User.FullName.Trim() == ",") && c.TeacherGuid != Guid.Empty && User.Current.AsStudent.School != null && (!User.Current.AsStudent.School.TeachersInitialized || User.Current.AsStudent.School.Teachers.Count == 0))
                            {
                                needsTeacherRefresh = true;
                                break;
                            }
                        }

                    if (needsTeacherRefresh && !TeachersRequested)
                    {
                        TeachersRequested = true;

                        // The completion handler is registered with this control's Dispatcher, so
                        // Teachers_RequestItemsCompleted calls _SetupClassUI directly instead of
                        // posting it as the other handlers do.
                        User.Current.AsStudent.School.Teachers.InvokeOnRequestItemsCompleted(Dispatcher, new EventHandler(Teachers_RequestItemsCompleted));
                        User.Current.AsStudent.School.Teachers.Refresh();
                    }

                    NoClassesPanel.Visibility = Visibility.Collapsed;
                    ClassesGrid.Visibility = Visibility.Visible;

                    // Each class gets its page link (ClassPanel) and its exams' tiles (CertificationPanel).
                    Close();
                    // Close disposes the existing class and certification panels before the
                    // children are cleared and recreated below.
                    ClassPanelHost.Children.Clear();
                    ClassListPanel.Children.Clear();

                    foreach (Class c in User.Current.AsStudent.Classes)
                    {
                        // The teacher's name and the class name are passed through
                        // SecurityElement.Escape because they are spliced into XAML markup. A name
                        // containing '<' or '&' would otherwise make XamlReader.Load fail.
                        string InstructorName = (c.Teacher != null && c.Teacher.User != null && c.Teacher.User.FullName.Trim() != ",") ? " taught by " + SecurityElement.Escape(c.Teacher.User.FullName) : "";
                        string RTF =
                            "<TextBlock xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Foreground=\"{DynamicResource contentForeground}\" TextWrapping=\"Wrap\" Width=\"Auto\" Height=\"Auto\"><Run FontWeight=\"Bold\">" +
                            SecurityElement.Escape(c.Name) +
                            "</Run>" +
                            InstructorName +
                            "</TextBlock>";
                        StringReader stringReader = new StringReader(RTF);
                        XmlTextReader xmlReader = new XmlTextReader(stringReader);
                        // Parses the markup into a TextBlock whose bold Run holds the class name,
                        // followed by the optional "taught by" text, styled by the
                        // contentForeground resource.
                        TextBlock tb = (TextBlock)XamlReader.Load(xmlReader);
                        ClassListPanel.Children.Add(tb);
                        ClassPanelHost.Children.Add(new ClassPanel(c));
                        foreach (CertificationExam exam in c.CertificationExams)
                            if (exam.Certification != null) ClassListPanel.Children.Add(new CertificationPanel(DownloadIndicator) { DataContext = exam.Certification });
                    }
                }
                else
                {
                    NoClassesPanel.Visibility = Visibility.Visible;
                    ClassesGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Non-students see neither the class grid nor the "no classes" message.
                NoClassesPanel.Visibility = Visibility.Collapsed;
                ClassesGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fires after the one-time teacher refresh, so the class list is redrawn with the loaded
        /// teacher names.
        /// </summary>
        void Teachers_RequestItemsCompleted(object sender, EventArgs e)
        {
            _SetupClassUI();
        }

        void ExamSessions_RequestItemsCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                _SetupClassUI();
            }));
        }

        void Classes_RequestItemsCompleted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(_SetupClassUI));
        }

        /// <summary>
        /// Rebuilds the library. It picks a default sort if none is chosen, drops activations that
        /// are expired or expire today, and optionally adds a recently-used group. It then lays
        /// tiles out alphabetically or under colored group headers, and finally decides whether to
        /// show the empty-library or trial message.
        /// </summary>
        void _SetupProductOwner()
        {
            // The message is hidden first and shown again at the end only if it still applies; the
            // chat link depends on its visibility.
            EmptyLibraryText.Visibility = Visibility.Collapsed;

            UpdateBlackboardUI();

            bool sortAlreadyChosen = false;

            if (GroupRadio.IsChecked == true || AlphaRadio.IsChecked == true)
                sortAlreadyChosen = true;

            if (!sortAlreadyChosen)
            {
                // The Checked handlers are detached while the default is set in code. Otherwise
                // they would mark the sort as user-chosen, save it, and start a nested rebuild.
                AlphaRadio.Checked -= new RoutedEventHandler(rdoAlpha_Checked);
                GroupRadio.Checked -= new RoutedEventHandler(rdoGrouped_Checked);

                if(User.Current.IsAcademicUser)
                    AlphaRadio.IsChecked = true;
                else
                    GroupRadio.IsChecked = true;

                AlphaRadio.Checked += new RoutedEventHandler(rdoAlpha_Checked);
                GroupRadio.Checked += new RoutedEventHandler(rdoGrouped_Checked);
            }

            // Old tiles are disposed before the panel is cleared so they release their resources.
            DependencyObjectHelper.DisposeChildren(ProductsPanel);
            ProductsPanel.Children.Clear();

            Product[] allProducts = Product.LoadAllProducts();
            List<ProductActivation> userProducts = new List<ProductActivation>();

            foreach (ProductActivation pMap in User.Current.Products)
            {
                // An activation is kept only if it has no expiration date or expires after today.
                // For example, an ExpirationDate of today is less than tomorrow's date and is
                // skipped.
                if (pMap.ExpirationDate != null && pMap.ExpirationDate < DateTime.Now.Date.AddDays(1))
                    continue;

                userProducts.Add(pMap);
            }

            // The recently-used group is added only when more than 8 activations remain.
            // MakeGroupHeader adds it as the first entry of ProductsPanel.
            if (User.Current.MruProduct != null && userProducts.Count > 8)
            {
                Border mb = MakeGroupHeader("Recently Used Product", "D8FFD700");
                MruCoursePanel = new CoursePanel(User.Current.MruProduct.IsTrial);
                MruCoursePanel.DataContext = User.Current.MruProduct.Product;
                MruCoursePanel.Margin = new Thickness(2, 0, 2, 0);
                ((StackPanel)mb.Child).Children.Add(MruCoursePanel);
            }


            if (GroupRadio.IsChecked == true)
            {
                // Activations are keyed by their product's CDGroupID and then looked up by each
                // catalog product's ID. If two activations share a key, the later one wins.
                Hashtable myCourses = new Hashtable();

                foreach (ProductActivation pMap in userProducts)
                    myCourses[pMap.Product.CDGroupID] = pMap;

                // Sorting the full catalog fixes the order of the groups and of the tiles within
                // them.
                Array.Sort(allProducts, delegate(Product p1, Product p2) { return _CompareProducts(p1, p2); });

                Border gridCertGroup = null;
                string lastCertGroup = null;

                foreach (Product p in allProducts)
                {
                    ProductActivation pMap;

                    pMap = (ProductActivation)myCourses[p.ID];

                    if (pMap != null)
                    {
                        // A new header starts whenever CertGroup differs from the last shown
                        // product's group. Products of one CertGroup that are separated by other
                        // groups in the sort order therefore get more than one header.
                        if (gridCertGroup == null || lastCertGroup != p.CertGroup)
                        {
                            lastCertGroup = p.CertGroup;
                            gridCertGroup = MakeGroupHeader(lastCertGroup, p.HexColor);
                        }

                        CoursePanel coursepanel1 = new CoursePanel(pMap.IsTrial);
                        coursepanel1.DataContext = p;
                        coursepanel1.Margin = new Thickness(2, 0, 2, 0);
                        ((StackPanel)gridCertGroup.Child).Children.Add(coursepanel1);
                    }
                }
            }
            else
            {
                // Alphabetical mode simply lists the active products in the order the user's
                // collection returns them, with no headers.
                foreach (ProductActivation pMap in userProducts)
                {
                    CoursePanel coursepanel2 = new CoursePanel(pMap.IsTrial);
                    coursepanel2.DataContext = pMap.Product;
                    ProductsPanel.Children.Add(coursepanel2);
                }
            }

            // The empty-library and trial messages apply only when the catalog has products, the
            // user's product list is valid, and the user is not Professional.
            if (allProducts.Length > 0 && User.Current.Products.IsValid && User.Current.UserType != UserType.Professional)
            {

                if (ProductsPanel.Children.Count == 0)
                {
                    if (User.Current.Products.IsValid)
                    {
                        // The default contact text is used only for users whose Country is "USA";
                        // others start with an empty string. An owner replaces it with a
                        // school/campus or company admin hint.
                        string orgContact = User.Current.Country == "USA" ? "Please contact ValroDex at 1-800-555-0100 to purchase product activations." : "";

                        if (User.Current.Owner != null)
                        {
                            if (User.Current.Owner is DalviLin.Data.School)
                                orgContact = string.Format("Your {0} may have purchased licenses that can be activated on your account by a {0} administrator.", ((School)User.Current.Owner).HigherEd ? "Campus" : "School");
                            else if (User.Current.Owner is Company)
                                orgContact = "Your company may have purchased licenses that can be activated on your account by a company administrator.";
                        }

                        // Trim removes the trailing blank lines when the contact text is empty.
                        EmptyLibraryText.Text = ("Your LabSim Library is empty.  This is either because you have not purchased any products or all of your activations have expired.\r\n\r\n" + orgContact).Trim();
                        EmptyLibraryText.Visibility = Visibility.Visible;

                        UpdateBlackboardUI();
                    }
                }
                else
                {
                    try
                    {
                        // userAllTrials stays null when the user has no products, becomes true
                        // while every activation seen is a trial, and turns false at the first
                        // paid one.
                        bool? userAllTrials = null;
                        foreach (ProductActivation pMap in User.Current.Products)
                        {
                            if (pMap.IsTrial)
                                userAllTrials = true;
                            else
                            {
                                userAllTrials = false;
                                break;
                            }
                        }

                        if (userAllTrials.HasValue && userAllTrials.Value && User.Current.Country == "USA")
                        {
                            EmptyLibraryText.Text = "You are using a LabSim free trial, please contact ValroDex at 1-800-555-0100 to purchase a product activation.";
                            EmptyLibraryText.Visibility = Visibility.Visible;
                            UpdateBlackboardUI();
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Creates a rounded header box with a colored title band, appends it to ProductsPanel, and
        /// returns it; callers add tiles to the StackPanel that is its Child.
        /// </summary>
        Border MakeGroupHeader(string groupName, string hexCertColor)
        {
            Color headerColor;

            try
            {
                // The string is read as four hex byte pairs in alpha, red, green, blue order. A
                // string shorter than eight characters or with bad digits throws, and the catch
                // uses the same gray as an empty string.
                if (!String.IsNullOrEmpty(hexCertColor))
                    headerColor = Color.FromArgb(Convert.ToByte(hexCertColor.Substring(0, 2), 16),
                                                     Convert.ToByte(hexCertColor.Substring(2, 2), 16),
                                                     Convert.ToByte(hexCertColor.Substring(4, 2), 16),
                                                     Convert.ToByte(hexCertColor.Substring(6, 2), 16));
                else
                    headerColor = Color.FromArgb(216, 130, 130, 130);
            }
            catch
            {
                headerColor = Color.FromArgb(216, 130, 130, 130);
            }

            // Every header after the first gets 9 units of top spacing to separate it from the
            // group above.
            Thickness margin = (ProductsPanel.Children.Count > 0) ? new Thickness(0, 9, 0, 0) : new Thickness(0, 0, 0, 0);

            Border outerBorder = new Border
            {
                Margin = margin,
                Width = double.NaN,
                Height = double.NaN,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                CornerRadius = new CornerRadius(10, 10, 10, 10),
                BorderThickness = new Thickness(1, 1, 1, 1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(89, 255, 255, 255))
            };

            ProductsPanel.Children.Add(outerBorder);

            StackPanel groupContent = new StackPanel
            {
                Width = double.NaN,
                Height = double.NaN,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch
            };

            outerBorder.Child = groupContent;

            Border groupBackground = new Border
            {
                Width = double.NaN,
                Height = double.NaN,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                CornerRadius = new CornerRadius(10, 10, 0, 0),
                Background = new SolidColorBrush(headerColor),
                Padding = new Thickness(10, 4, 4, 4),
                Margin = new Thickness(0, 0, 0, 2)
            };

            groupContent.Children.Add(groupBackground);

            TextBlock groupLabel = new TextBlock
            {
                Text = groupName,
                Foreground = new SolidColorBrush(Colors.White),
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.Bold,
                Width = double.NaN,
                Height = double.NaN,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            groupBackground.Child = groupLabel;

            return outerBorder;
        }

        /// <summary>
        /// Orders products by Priority, then CertGroup, Title, ISBN and OutlineFile, stopping at
        /// the first field that differs.
        /// </summary>
        static int _CompareProducts(Product a, Product b)
        {
            int c = a.Priority.CompareTo(b.Priority);

            if (c == 0)
                c = a.CertGroup.CompareTo(b.CertGroup);
            if (c == 0)
                c = a.Title.CompareTo(b.Title);
            if (c == 0)
                c = a.ISBN.CompareTo(b.ISBN);
            if (c == 0)
                c = a.OutlineFile.CompareTo(b.OutlineFile);

            return c;
        }

        #endregion

        #region IAvailableOffline Members
        /// <summary>
        /// Created on a thread-pool timer when a student's screen becomes visible; each tick posts
        /// a class-list rebuild to the UI thread.
        /// </summary>
        System.Threading.Timer RefreshTimer;
        /// <summary>
        /// Tile for the recently used product; it stays null until a library rebuild adds the
        /// recently-used group.
        /// </summary>
        CoursePanel MruCoursePanel;

        /// <summary>
        /// Starts the per-minute refresh timer for students (first tick at once), rebuilds classes,
        /// plays the show animation and invalidates the product list. It then requests content
        /// sources, whose callback redraws the library, and updates or builds the recently-used
        /// tile.
        /// </summary>
        public void MakeVisible()
        {
            if (RefreshTimer == null && User.Current.UserType == UserType.Student)
                RefreshTimer = new System.Threading.Timer(new TimerCallback(Timer_Tick), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));

            _SetupClassUI();

            ((Storyboard)Resources["MakeVisible"]).Begin(this);

            // Invalidating the user's products leads to a new load, whose completion redraws the
            // library through Products_RequestItemsCompleted.
            User.Current.Products.Invalidate();

            ContentSource.GetContentSources(User.Current.ID, new ContentSourcesCallback(SetupContentSourcesUI));

            if (User.Current.MruProduct != null)
            {
                if (MruCoursePanel == null)
                    _SetupProductOwner();
                else
                    MruCoursePanel.DataContext = User.Current.MruProduct.Product;
            }
        }

        void SetupMRUProduct()
        {
            // Reads the stored recently used product asynchronously; the callback ignores the
            // returned string and uses User.Current.MruProduct.
            User.Current.GetUserValueCommand("MruProduct", new Action<string>(_SetupMruProduct));
        }

        void _SetupMruProduct(string value)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                // With no tile yet, a full rebuild decides whether the group should appear;
                // otherwise only the existing tile's product is swapped.
                if (MruCoursePanel == null && User.Current.MruProduct != null)
                    _SetupProductOwner();
                else if (MruCoursePanel != null && User.Current.MruProduct != null)
                    MruCoursePanel.DataContext = User.Current.MruProduct.Product;
            }));
        }

        void SetupListSort()
        {
            User.Current.GetUserValueCommand("UserPref.Library.Sort", new Action<string>(_SetupListSort));
        }

        /// <summary>
        /// Applies the saved sort unless the user has already clicked a sort. Values other than
        /// "Alpha" or "Group" leave the radios as they are, and the library is rebuilt only if the
        /// checked button actually changed.
        /// </summary>
        void _SetupListSort(string value)
        {
            if (SortSetByUser)
                return;

            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
            {
                bool sortChanged = false;

                // Handlers are detached for the same reason as in _SetupProductOwner: setting the
                // value in code must not count as a user choice.
                AlphaRadio.Checked -= new RoutedEventHandler(rdoAlpha_Checked);
                GroupRadio.Checked -= new RoutedEventHandler(rdoGrouped_Checked);

                if (value == "Alpha")
                {
                    if (AlphaRadio.IsChecked != true)
                        sortChanged = true;
                    AlphaRadio.IsChecked = true;
                }
                else if (value == "Group")
                {
                    if (GroupRadio.IsChecked != true)
                        sortChanged = true;
                    GroupRadio.IsChecked = true;
                }

                AlphaRadio.Checked += new RoutedEventHandler(rdoAlpha_Checked);
                GroupRadio.Checked += new RoutedEventHandler(rdoGrouped_Checked);

                if (sortChanged)
                    _SetupProductOwner();
            }));
        }

        /// <summary>
        /// Both arguments are ignored; any reply from GetContentSources just redraws the library.
        /// </summary>
        void SetupContentSourcesUI(IEnumerable<ContentSource> contentSources, bool error)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(_SetupProductOwner));
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the rebuild is posted to the Dispatcher rather than
        /// touching controls here.
        /// </summary>
        void Timer_Tick(object o)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(_SetupClassUI));
        }

        /// <summary>
        /// Stops and releases the timer, detaches the student collection handlers and plays the
        /// hide animation; MakeVisible recreates the timer later.
        /// </summary>
        public void MakeInvisible()
        {
            if (RefreshTimer != null)
            {
                RefreshTimer.Dispose();
                RefreshTimer = null;
            }

            RemoveAcademicUser();

            ((Storyboard)Resources["MakeInvisible"]).Begin(this);
        }

        #endregion

        /// <summary>
        /// The library is redrawn only when the activation dialog returns true; cancel or close
        /// leaves it untouched.
        /// </summary>
        void bAddCourse_Click(object sender, RoutedEventArgs e)
        {
           ActivateProductWindow win = new ActivateProductWindow();

           bool? res = win.ShowDialog();
           if (res != null && res.Value)
           {
               _SetupProductOwner();
           }
        }

        void bJoin_Click(object sender, RoutedEventArgs e)
        {
            JoinToOwner win = new JoinToOwner((User) DataContext, true);
            win.ShowDialog();
        }

        void bEnroll_Click(object sender, RoutedEventArgs e)
        {
            EnrollTool win = new EnrollTool((User) DataContext);
            bool? result = win.ShowDialog();
            // After a successful enrollment the class list is invalidated so it reloads, and both
            // the view panels and class area are rebuilt right away.
            if (result != null && result.Value)
            {
                User.Current.AsStudent.Classes.Invalidate();
                _SetupViewUI();
                _SetupClassUI();
            }
        }

        void bLicenses_Click(object sender, RoutedEventArgs e)
        {
            ObviRix.ManagementConsole.ManagementConsole.Display(DataContext, "Licenses");
        }

        void bSources_Click(object sender, RoutedEventArgs e)
        {
            ObviRix.ManagementConsole.ManagementConsole.Display(DataContext, "Content Sources");
        }

        /// <summary>
        /// A click records that the user chose the sort, saves "Alpha" to the server and redraws
        /// the library.
        /// </summary>
        void rdoAlpha_Checked(object sender, RoutedEventArgs e)
        {
            SortSetByUser = true;
            User.Current.SetUserValueCommand("UserPref.Library.Sort", "Alpha");
            _SetupProductOwner();
        }

        void rdoGrouped_Checked(object sender, RoutedEventArgs e)
        {
            SortSetByUser = true;
            User.Current.SetUserValueCommand("UserPref.Library.Sort", "Group");
            _SetupProductOwner();
        }

        void UpdateBlackboardUI()
        {
            // The chat link is shown only for users whose Country is "USA", while the empty or
            // trial message is visible and the chat reports itself available.
            ChatLink.Visibility = (User.Current.Country == "USA" && EmptyLibraryText.Visibility == Visibility.Visible && BrowserChat.IsAvailable) ? Visibility.Visible : Visibility.Collapsed;
		}

        void llChat_Click(object sender, EventArgs e)
        {
            BrowserChat.StartChat();
        }

        void llEmail_Click(object sender, EventArgs e)
        {
            // Resolves the account-management activity by assembly-qualified type name and hands
            // it to Workflow.StartActivity.
            Type t = Type.GetType("ObviRix.ManagementConsole.DisplayManageMyAccount, ObviRix.ManagementConsole");
            Workflow.StartActivity(t);
        }

        /// <summary>
        /// Disposes every ClassPanel and every CertificationPanel tile, but leaves them in the
        /// tree; _SetupClassUI clears them afterwards. It always returns true.
        /// </summary>
        public bool Close()
        {
            foreach (ClassPanel classPanel in ClassPanelHost.Children)
                classPanel.Dispose();
            foreach (UIElement panel in ClassListPanel.Children)
                if (panel is CertificationPanel) ((CertificationPanel)panel).Dispose();

            return true;
        }

        void llJoinSchool_Click(object sender, EventArgs e)
        {
            JoinToOwner win = new JoinToOwner((User)DataContext, true);

            bool? joinRes = win.ShowDialog();

            // A successful join shows a notice and logs the user out, since the new school's data
            // is only loaded at the next login.
            if (joinRes != null && joinRes.Value)
            {
                System.Windows.Forms.MessageBox.Show("You have successfully joined the new school.\r\n\r\nYou will now be logged out of your account. You will see the new school information the next time you login.", "LabSim", System.Windows.Forms.MessageBoxButtons.OK);

                Logout.DoLogout();
            }
        }

        void llBlackboard_Click(object sender, EventArgs e)
        {
            BbGradebookWizard win = new BbGradebookWizard();
            win.ShowDialog();
        }
    }
}
