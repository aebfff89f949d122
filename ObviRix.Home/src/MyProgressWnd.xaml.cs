/*
 * Shows one user's learning progress in a window that waits for two asynchronous loads before
 * drawing anything: the product catalogue refresh and a high-priority queued command that returns
 * the user's progress XML. Each completion sets its own piece of state and calls TryRender, and
 * Render runs once, only after both are present. Render fills a course combo box and a
 * certification-group combo box. After that, UpdateCourse and UpdateCert redraw their halves of
 * the view and keep the two selections pointing at matching entries. The updatingCourse and
 * updatingCert flags stop the SelectionChanged events that those updates raise from starting the
 * same update again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Allador.Util;
using GlobalCommon;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;
using MessageBox=System.Windows.Forms.MessageBox;

namespace ObviRix
{
	/// <summary>
	/// Interaction logic for MyProgressWnd.xaml
	/// </summary>
	public partial class MyProgressWnd : Window
	{
		/// <summary>
		/// The user whose ID is sent in the progress request.
		/// </summary>
		internal readonly User currentUser;

		/// <summary>
		/// One half of the render gate, set when the product list finishes refreshing.
		/// </summary>
		internal bool productsLoaded;

		/// <summary>
		/// Both handlers are attached before Refresh and before the command is queued, so a
		/// completion raised during either call still reaches this window.
		/// </summary>
		public MyProgressWnd(User user)
		{
			InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 28, false, null, null, logoImage);
			currentUser = user;
			ContentRetriever.Initialize(User.Current, null);
			// The content stays hidden until Render has filled it.
			contentScroller.Visibility = Visibility.Collapsed;
			OrbisServer.Current.PropertyChanged += this.OrbisServer_PropertyChanged;
			Product.Products.RequestItemsCompleted += this.Products_RequestItemsCompleted;
			Product.Products.Refresh();
			Command cmd = new Command();
			cmd.CommandType = CommandType.GetUserProgress;
			cmd.Priority = CommandPriority.high;
			cmd.SetParamByName("userGuid", currentUser.ID.ToString());
			DataClientQueue.Add(cmd, this.UserProgressReceived);
		}

		/// <summary>
		/// TryRender does nothing until the progress data has also arrived.
		/// </summary>
		private void Products_RequestItemsCompleted(object sender, EventArgs args)
		{
			productsLoaded = true;
			this.TryRender();
		}

		/// <summary>
		/// Closes the window as soon as the server is reported inaccessible, whatever property
		/// changed. The message and the close run through the window's dispatcher.
		/// </summary>
		private void OrbisServer_PropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (OrbisServer.Current.OrbisServerIsAccessible == false)
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
				                                                                  	{
				                                                                  		MessageBox.Show(
				                                                                  			"The My Progress feature is only available when you are connected to the Internet.",
				                                                                  			"LabSim", System.Windows.Forms.MessageBoxButtons.OK,
				                                                                  			System.Windows.Forms.MessageBoxIcon.Asterisk);
				                                                                  		// If Close throws, the handler is detached here so
				                                                                  		// the next property change does not try again; a
				                                                                  		// normal close detaches it in mainWindow_Closed.
				                                                                  		try
				                                                                  		{
				                                                                  			this.Close();
				                                                                  		}
				                                                                  		catch
				                                                                  		{
				                                                                  			OrbisServer.Current.PropertyChanged -=
				                                                                  				this.OrbisServer_PropertyChanged;
				                                                                  		}
				                                                                  	}));
			}
		}

		/// <summary>
		/// On any status other than ok nothing is stored, so the gate never opens and the loading
		/// view stays up.
		/// </summary>
		private void UserProgressReceived(Command command)
		{
			if (command.Status == CommandStatus.ok)
			{
				// The XML is parsed in the callback itself; only the rendering step is moved onto
				// the dispatcher.
				progressData = new ProgressXml(XmlUtil.StringToXml(command.GetParamByName("progressXml")));
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
				                                                                  	{
				                                                                  		this.TryRender();
				                                                                  	}));
			}
		}

		/// <summary>
		/// Keeps Render to a single run even if either completion fires again later.
		/// </summary>
		private bool rendered;

		internal ProgressXml progressData;
		/// <summary>
		/// Render needs both the outlines and the product list, so it waits until both have
		/// arrived.
		/// </summary>
		private void TryRender()
		{
			if (!rendered && progressData != null && productsLoaded)
			{
				rendered = true;
				this.Render();
			}
		}

		/// <summary>
		/// Turns a number of seconds into display text. Hours are rounded down to the nearest
		/// quarter, otherwise whole minutes are shown, and under a minute it shows seconds or an
		/// empty string. For example, 5400 gives "1½ Hours", 3600 gives "1 Hour", 90 gives "1
		/// Minute", and 45 with useWholeSeconds false gives "".
		/// </summary>
		private static string FormatDuration(int secondsInResources, bool useWholeSeconds)
		{
			string ts;
			if (secondsInResources >= 3600)
			{
				string af = "";
				// Seconds past the last whole hour, rounded down to a quarter: 4500 leaves 900,
				// which adds "¼".
				int qtr = secondsInResources % 3600;
				if (qtr >= 2700)
					af = "¾";
				else if (qtr >= 1800)
					af = "½";
				else if (qtr >= 900)
					af = "¼";
				ts = string.Format("{0}{1} Hours", secondsInResources/3600, af);
			}
			else if (secondsInResources >= 60)
				ts = string.Format("{0} Minutes", secondsInResources/60);
			else
			{
				// Passing false makes any time under a minute come back empty, and callers treat
				// that as no time spent.
				if (useWholeSeconds)
					ts = string.Format("{0} Seconds", secondsInResources);
				else
					ts = "";
			}
			// Only a leading count of exactly one followed by a space is made singular, so "1½
			// Hours" stays plural. TrimEnd removes every trailing 's'.
			if (ts.StartsWith("1 "))
				ts = ts.TrimEnd('s');
			return ts;
		}

		/// <summary>
		/// Builds both combo boxes from the progress outlines and the product list, then shows the
		/// first course and its certification group. Both lists are SortedLists, so the combo boxes
		/// show their entries in alphabetical order. Each entry's Index is the list's Count when
		/// the entry was created, so Index follows insertion order, and the prev/next arrows move
		/// through that order.
		/// </summary>
		private void Render()
		{
			timeSpentText.Text = FormatDuration(progressData.SecondsInResources, true);
			SortedList<string, CourseEntry> uniqueProducts = new SortedList<string, CourseEntry>();
			SortedList<string, CourseEntry> certGroups = new SortedList<string, CourseEntry>();
			// First pass: each outline in the progress data is matched to a product by outline
			// file, ignoring case.
			for (int i = 0; i < progressData.Outlines.Count; i++)
			{
			    ProgressOutline po = progressData.Outlines[i];
				string outlineFile = po.OutlineFile;
			    foreach (Product product in Product.Products)
			    {
			        if (string.Compare(product.OutlineFile, outlineFile, true) == 0)
			        {
			            // When two products share a title, the entry with the higher product ID is
			            // kept.
			            CourseEntry n = uniqueProducts.ContainsKey(product.Title) ? uniqueProducts[product.Title] : null;
			            if (n == null || n.CdId < product.ID)
			                uniqueProducts[product.Title] = new CourseEntry(product.Title, product.ID, product.OutlineFile, uniqueProducts.Count);
			            // Only suite products with a non-empty CertGroup create a certification
			            // group, one entry per group name.
			            if (product.Suite && !string.IsNullOrEmpty(product.CertGroup))
			            {
			                if (certGroups.IndexOfKey(product.CertGroup) == -1)
			                    certGroups.Add(product.CertGroup, new CourseEntry(product.CertGroup, certGroups.Count));
			            }
			            // Only the first product matching an outline is used.
			            break;
			        }
			    }
			}
		    // Second pass: suite products that belong to a group are listed even when the progress
		    // data has no outline for them.
		    foreach (Product product in Product.Products)
		    {
		        if (product.Suite && !string.IsNullOrEmpty(product.CertGroup))
		        {
		            if (uniqueProducts.IndexOfKey(product.Title) == -1)
		                uniqueProducts.Add(product.Title, new CourseEntry(product.Title, product.ID, product.OutlineFile, uniqueProducts.Count));
		            if (certGroups.IndexOfKey(product.CertGroup) == -1)
		                certGroups.Add(product.CertGroup, new CourseEntry(product.CertGroup, certGroups.Count));
		        }
		    }
			foreach (CourseEntry n in uniqueProducts.Values)
				this.courseComboBox.Items.Add(n);
			foreach (CourseEntry n in certGroups.Values)
				this.certComboBox.Items.Add(n);

			// The certification section is hidden when no group was found.
			this.certBorder.Visibility = this.certComboBox.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

			// The order matters. UpdateCourse selects the entry with index 0 and syncs the
			// certification combo, and UpdateCert then draws that group. The link updates run last
			// because courseIndex and certIndex start at 0 without going through their setters,
			// which is where the arrows are normally refreshed.
			this.UpdateCourse();
			this.UpdateCert();
			this.UpdateCourseLinks();
			this.UpdateCertLinks();

			// Swaps the loading view for the filled content.
			this.loadingBorder.Visibility = Visibility.Collapsed;
			this.contentScroller.Visibility = Visibility.Visible;
		}

	    /// <summary>
	    /// Holds an entry's Index, not its position in the combo box.
	    /// </summary>
	    private int courseIndex;

		/// <summary>
		/// Every assignment through this property also refreshes the prev/next arrows.
		/// </summary>
		private int CourseIndex
		{
			get { return courseIndex; }
			set
			{
				this.courseIndex = value;
				this.UpdateCourseLinks();
			}
		}

		/// <summary>
		/// Each arrow is hidden at its end of the range, although the click handlers wrap around.
		/// </summary>
		private void UpdateCourseLinks()
		{
			this.prevCourseLink.Visibility = CourseIndex > 0 ? Visibility.Visible : Visibility.Collapsed;
			this.nextCourseLink.Visibility = CourseIndex < this.courseComboBox.Items.Count - 1 ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Used when a certification tile is clicked. It matches by title, sets the backing field
		/// directly and redraws the course view.
		/// </summary>
		private void SelectCourse(Product product)
		{
			foreach (CourseEntry n in this.courseComboBox.Items)
			{
				if (n.Title == product.Title)
				{
					this.courseIndex = n.Index;
					this.UpdateCourse();
					break;
				}
			}
		}

		/// <summary>
		/// Guards against re-entry: setting SelectedItem inside UpdateCourse raises
		/// courseComboBox_SelectionChanged, and syncing the other combo can lead back here.
		/// </summary>
		private bool updatingCourse;

		/// <summary>
		/// Selects the entry whose Index equals CourseIndex. If none matches, for example when the
		/// combo is empty, it returns, and finally clears the flag. Otherwise it syncs the
		/// certification combo, looks up that course's progress outline, and takes the per-type
		/// totals from the first product with the same outline file.
		/// </summary>
		private void UpdateCourse()
		{
			if (updatingCourse)
				return;
			updatingCourse = true;
			try
			{
				foreach (CourseEntry n in this.courseComboBox.Items)
				{
					if (n.Index == CourseIndex)
					{
						this.courseComboBox.SelectedItem = n;
						break;
					}
				}
				if (this.courseComboBox.SelectedItem == null)
					return;
				this.SyncCertToCourse();
				ProgressOutline po = progressData.Outlines[((CourseEntry)this.courseComboBox.SelectedItem).OutlineFile];
				string outlineFile = po.OutlineFile;
			    foreach (Product product in Product.Products)
			    {
			        if (string.Compare(product.OutlineFile, outlineFile, true) == 0)
			        {
			            // Under a minute counts as no time, so 59 seconds shows the "haven't spent
			            // any time" text.
			            string ts = FormatDuration(po.SecondsInResources, false);
			            if (ts.Length == 0)
			            {
			                this.courseTimeText.Text = "You haven't spent any time in this course.";
			            }
			            else if (po.MinResourceDateTime.HasValue && po.MaxResourceDateTime.HasValue)
			            {
			                this.courseTimeText.Text =
			                    string.Format("You've spent {0} in this course from {1:M/d/yyyy} to {2:M/d/yyyy}.",
			                                  ts, po.MinResourceDateTime.Value, po.MaxResourceDateTime.Value);
			            }
			            else
			            {
			                this.courseTimeText.Text = string.Format("You've spent {0} in this course.", ts);
			            }

			            // Each resource section appears only when the product reports at least one
			            // item of that type. For example, 3 passed of 8 gives 0.375, shown as
			            // "37%" because the value is truncated.
			            if (product.SimCount > 0)
			            {
			                this.simGrid.Visibility = Visibility.Visible;
			                double passPercentage = Convert.ToDouble(po.Resources['S'].ResourcesPassed)/Convert.ToDouble(product.SimCount);
			                // The fraction stored in the border's DataContext is what
			                // UpdateProgressBar uses to set the bar's width.
			                this.simBorder.DataContext = passPercentage;
			                this.simPercentText.Text = Math.Truncate(passPercentage*100) + "%";
			                this.simPassedText.Text = string.Format("You have passed {0} of the {1} labs in this course.", po.Resources['S'].ResourcesPassed,
			                                             product.SimCount);
			            }
			            else
			                this.simGrid.Visibility = Visibility.Collapsed;
			            if (product.ExamCount > 0)
			            {
			                this.examGrid.Visibility = Visibility.Visible;
			                double passPercentage = Convert.ToDouble(po.Resources['E'].ResourcesPassed)/Convert.ToDouble(product.ExamCount);
			                this.examBorder.DataContext = passPercentage;
			                this.examPercentText.Text = Math.Truncate(passPercentage*100) + "%";
			                this.examPassedText.Text = string.Format("You have passed {0} of the {1} exams in this course.", po.Resources['E'].ResourcesPassed,
			                                             product.ExamCount);
			            }
			            else
			                this.examGrid.Visibility = Visibility.Collapsed;
			            if (product.VideoCount > 0)
			            {
			                this.videoGrid.Visibility = Visibility.Visible;
			                double passPercentage = Convert.ToDouble(po.Resources['V'].ResourcesPassed)/Convert.ToDouble(product.VideoCount);
			                this.videoBorder.DataContext = passPercentage;
			                this.videoPercentText.Text = Math.Truncate(passPercentage*100) + "%";
			                this.videoViewedText.Text = string.Format("You have viewed {0} of the {1} videos in this course.",
			                                             po.Resources['V'].ResourcesPassed, product.VideoCount);
			            }
			            else
			                this.videoGrid.Visibility = Visibility.Collapsed;
			            if (product.DemoCount > 0)
			            {
                            this.demoGrid.Visibility = Visibility.Visible;
			                double passPercentage = Convert.ToDouble(po.Resources['D'].ResourcesPassed) /
			                                        Convert.ToDouble(product.DemoCount);
			                this.demoBorder.DataContext = passPercentage;
			                this.demoPercentText.Text = Math.Truncate(passPercentage*100) + "%";
			                this.demoViewedText.Text = string.Format("You have viewed {0} of the {1} demos in this course.",
			                                             po.Resources['D'].ResourcesPassed, product.DemoCount);
			            }
			            else
			                this.demoGrid.Visibility = Visibility.Collapsed;
			            // Any outline file whose name contains "csi", in any case, hides the
			            // practice-exam panel.
			            if (po.OutlineFile.ToLower().Contains("csi"))
			                this.certExamPanel.Visibility = Visibility.Collapsed;
			            else
			            {
			                // There are three states: passed, attempted but not yet passed (with
			                // the attempt count, a plural suffix and wording that depends on
			                // ResourcesImproved), and never attempted.
			                ProgressResource rPractice = po.Resources['!'];
			                if (rPractice.ResourcesAttempted > 0)
			                {
			                    if (rPractice.ResourcesPassed > 0)
			                    {
			                        certStatusImage.Source =
			                            new BitmapImage(
			                                new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/16x16/ok.png"));
			                        certStatusText.Text =
			                            "CONGRATULATIONS! You have passed the Certification Practice Exam for this course. This is a good indicator that you are ready to pass the vendor's certification exam.";
			                    }
			                    else
			                    {
			                        certStatusImage.Source =
			                            new BitmapImage(
			                                new Uri(
			                                    "pack://application:,,,/DalviLin.Theme;Component/Images/16x16/information.png"
			                                    ));
			                        certStatusText.Text =
			                            string.Format(
			                                "You've made {0} attempt{1} at passing the Certification Practice exam for this course.  You haven't passed the exam yet{2}. Taking this exam gives you a good indication of how prepared you are for the vendor's certification exam.",
			                                rPractice.ResourcesAttempted, (rPractice.ResourcesAttempted == 1 ? "" : "s"),
			                                (rPractice.ResourcesImproved > 0
			                                     ? ", but your scores are improving"
			                                     : ", but please keep trying"));
			                    }
			                }
			                else
			                {
			                    certStatusImage.Source =
			                        new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/16x16/sign_warning.png"));
			                    certStatusText.Text =
			                        "You have not attemped the Certification Practice Exam for this course which is our best indicator of your preparedness to pass this vendor's certification exam.";
			                }
			                this.certExamPanel.Visibility = Visibility.Visible;
			            }

			            this.courseDetailBorder.Visibility = Visibility.Visible;
			            break;
			        }
			    }
			}
			finally
			{
				updatingCourse = false;
			}
		}

		/// <summary>
		/// Finds the certification group of the first product whose outline matches the selected
		/// course, and selects that group's entry. If no entry has that group, the search moves on
		/// to the next matching product.
		/// </summary>
		private void SyncCertToCourse()
		{
			CourseEntry s = (CourseEntry)this.courseComboBox.SelectedItem;
			if (s != null)
			{
			    foreach (Product product in Product.Products)
			    {
			        if (string.Compare(s.OutlineFile, product.OutlineFile, true) == 0)
			        {
			            string certGroup = product.CertGroup;
			            foreach (CourseEntry n in this.certComboBox.Items)
			            {
			                if (n.Title == certGroup)
			                {
			                    // Assigning only when the entry differs avoids raising
			                    // SelectionChanged for no change.
			                    if (this.certComboBox.SelectedItem != n)
			                        this.certComboBox.SelectedItem = n;
			                    return;
			                }
			            }
			        }
			    }
			}
		}

		/// <summary>
		/// When the window was opened with ShowDialog, setting DialogResult also closes it.
		/// </summary>
		private void bDone_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		/// <summary>
		/// Wraps around, so stepping back from the first entry goes to the last. The setter
		/// refreshes the arrows, and UpdateCourse redraws the view.
		/// </summary>
		private void llPrevCourse_Click(object sender, EventArgs e)
		{
			if (CourseIndex > 0)
				CourseIndex--;
			else CourseIndex = this.courseComboBox.Items.Count - 1;
			this.UpdateCourse();
		}

		/// <summary>
		/// Stepping forward from the last entry wraps around to index 0.
		/// </summary>
		private void llNextCourse_Click(object sender, EventArgs e)
		{
			if (CourseIndex < this.courseComboBox.Items.Count - 1)
				CourseIndex++;
			else CourseIndex = 0;
			this.UpdateCourse();
		}

		/// <summary>
		/// Changes made by UpdateCourse itself are ignored here; only user picks move CourseIndex.
		/// </summary>
		private void courseComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (updatingCourse)
				return;
			if (this.courseComboBox.SelectedItem != null)
			{
				this.CourseIndex = ((CourseEntry)this.courseComboBox.SelectedItem).Index;
				this.UpdateCourse();
			}
		}

		/// <summary>
		/// Same wrap-around stepping as the course links, applied to the certification combo.
		/// </summary>
		private void llPrevCert_Click(object sender, EventArgs e)
		{
			if (CertIndex > 0)
				CertIndex--;
			else CertIndex = this.certComboBox.Items.Count - 1;
			this.UpdateCert();
		}

		/// <summary>
		/// Stepping forward from the last group wraps around to index 0.
		/// </summary>
		private void llNextCert_Click(object sender, EventArgs e)
		{
			if (CertIndex < this.certComboBox.Items.Count - 1)
				CertIndex++;
			else CertIndex = 0;
			this.UpdateCert();
		}

		/// <summary>
		/// Changes made while UpdateCert is running return early.
		/// </summary>
		private void certComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (updatingCert)
				return;
			if (this.certComboBox.SelectedItem != null)
			{
				CertIndex = ((CourseEntry)this.certComboBox.SelectedItem).Index;
				this.UpdateCert();
			}
		}

		private int certIndex;
		/// <summary>
		/// The setter refreshes the certification arrows in the same way CourseIndex does for the
		/// course arrows.
		/// </summary>
		private int CertIndex
		{
			get { return certIndex; }
			set { certIndex = value; this.UpdateCertLinks(); }
		}

		private void UpdateCertLinks()
		{
			this.prevCertLink.Visibility = CertIndex > 0 ? Visibility.Visible : Visibility.Collapsed;
			this.nextCertLink.Visibility = CertIndex < this.certComboBox.Items.Count - 1 ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Re-entry guard for UpdateCert. Selecting a course during SyncCourseToCert can lead back
		/// to a certification selection change.
		/// </summary>
		private bool updatingCert;
		/// <summary>
		/// Rebuilds the tile panel for the selected group. Each non-hidden suite product in the
		/// group gets a bordered tile with a flag icon and a short label. The tiles are keyed and
		/// sorted by that label, and a later product with the same label is skipped.
		/// </summary>
		private void UpdateCert()
		{
			if (updatingCert)
				return;
			updatingCert = true;
			try
			{
				this.certPanel.Children.Clear();
				if (this.certComboBox.Items.Count > 0)
				{
					foreach (CourseEntry n in this.certComboBox.Items)
					{
						if (n.Index == CertIndex)
						{
							this.certComboBox.SelectedItem = n;
							break;
						}
					}
					if (this.certComboBox.SelectedItem == null)
						return;

					SyncCourseToCert();
					string certGroup = ((CourseEntry)this.certComboBox.SelectedItem).Title;
					SortedList<string, Border> workingList = new SortedList<string, Border>();
				    foreach (Product product in Product.Products)
				    {
				        if (product.Hidden)
				            continue;
				        string ts = product.Title;
				        // The label is the first code-like run, such as "AB1-200" in "Guide
				        // AB1-200 Basics". Failing that, it is the first run of two or more
				        // capital letters, such as "XYZ" in "Intro to XYZ". Otherwise the full
				        // title is used.
				        Match m = System.Text.RegularExpressions.Regex.Match(ts, "[A-Z0-9]+-[0-9]+");
				        if (m != null && string.IsNullOrEmpty(m.Value) == false)
				            ts = m.Value;
				        else
				        {
				            m = System.Text.RegularExpressions.Regex.Match(ts, "(?-i)[A-Z][A-Z]+");
				            if (m != null && string.IsNullOrEmpty(m.Value) == false)
				                ts = m.Value;
				        }
				        // Only tiles from the selected group go into workingList, so this check
				        // only skips duplicates within the group.
				        if (workingList.ContainsKey(ts))
				        {
				            continue;
				        }
				        if (product.Suite && product.CertGroup == certGroup)
				        {
				            Border border = new Border();
				            border.BorderBrush = new SolidColorBrush(Color.FromArgb(80 /* alpha */, 0, 0, 0));
				            border.BorderThickness = new Thickness(1, 1, 1, 1);
				            border.CornerRadius = new CornerRadius(5);
				            border.Padding = new Thickness(5, 5, 5, 5);
				            border.Margin = new Thickness(1, 1, 1, 1);
				            // The product is kept on the tile so Border_MouseUp can select the
				            // matching course.
				            border.DataContext = product;
				            border.MouseEnter += Border_MouseEnter;
				            border.MouseLeave += Border_MouseLeave;
				            border.MouseDown += this.Border_MouseDown;
				            border.MouseUp += this.Border_MouseUp;
				            DockPanel dp = new DockPanel();
				            dp.LastChildFill = true;
				            border.Child = dp;
				            // The flag is green when the practice exam was passed, yellow after
				            // more than 60 seconds in the outline, and white otherwise. Every tile
				            // product needs an outline in the progress data.
				            ProgressResource rPractice = progressData.Outlines[product.OutlineFile].Resources['!'];
				            if (rPractice.ResourcesPassed > 0)
				            {
				                Image img = new Image();
				                img.Width = 16;
				                img.Height = 16;
				                img.Margin = new Thickness(0, 0, 3, 0);
				                img.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/16x16/signal_flag_green.png"));
				                dp.Children.Add(img);
				            }
				            else if (progressData.Outlines[product.OutlineFile].SecondsInResources > 60)
				            {
				                Image img = new Image();
				                img.Width = 16;
				                img.Height = 16;
				                img.Margin = new Thickness(0, 0, 3, 0);
				                img.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/16x16/signal_flag_yellow.png"));
				                dp.Children.Add(img);
				            }
				            else
				            {
				                Image img = new Image();
				                img.Width = 16;
				                img.Height = 16;
				                img.Margin = new Thickness(0, 0, 3, 0);
				                img.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/16x16/signal_flag_white.png"));
				                dp.Children.Add(img);
				            }
				            TextBlock textBlock = new TextBlock();
				            textBlock.Text = ts;
				            textBlock.Foreground = Brushes.Black;
				            dp.Children.Add(textBlock);
				            workingList.Add(ts, border);
				        }
				    }
				    foreach (Border border in workingList.Values)
				         this.certPanel.Children.Add(border);
				}
			}
			finally
			{
				updatingCert = false;
			}
		}

		/// <summary>
		/// Gets the CertGroup of the first product whose outline file matches, ignoring case. If no
		/// product matches, it returns an empty string.
		/// </summary>
		private static string GetCertGroup(string outlineFile)
		{
		    foreach (Product product in Product.Products)
		    {
		        if (string.Compare(outlineFile, product.OutlineFile, true) == 0)
		            return product.CertGroup;
		    }
		    return string.Empty;
		}

		private void SyncCourseToCert()
		{
			CourseEntry s = (CourseEntry)this.certComboBox.SelectedItem;
			if (s != null)
			{
				CourseEntry t = (CourseEntry)this.courseComboBox.SelectedItem;
				// User selected a better (i.e. a cert group item that represents a unique course) option, 
				// don't override what they picked from the other combo box
				if (t != null && (string.Compare(s.Title, GetCertGroup(t.OutlineFile), true) == 0))
					return;
				// Among the courses in the selected group, the one with the lowest Index is
				// chosen, that is, the first one inserted.
				CourseEntry i = null;
				foreach (CourseEntry n in this.courseComboBox.Items)
				{
					if (string.Compare(s.Title, GetCertGroup(n.OutlineFile), true) == 0 && (i == null || i.Index > n.Index))
						i = n;
				}
				if (i != null)
					this.courseComboBox.SelectedItem = i;
			}
		}

		/// <summary>
		/// Sets the width of the border's Rectangle child to a share of the border's inner width,
		/// with 4 px held back. The result is clamped to the range 0 to ActualWidth−4. For example,
		/// a width of 104 and a fraction of 0.375 give 37.5. The DataContext must be a double and
		/// the child must be a Rectangle.
		/// </summary>
		private static void UpdateProgressBar(Border border)
		{
			double nw = 0;
			if (border.DataContext != null)
			{
				nw = ((border.ActualWidth - 4)*(double) border.DataContext);
				if (nw > border.ActualWidth - 4)
					nw = border.ActualWidth - 4;
				if (nw < 0)
					nw = 0;
			}
			((Rectangle) border.Child).Width = nw;
		}

		/// <summary>
		/// Recomputes the bar when its fraction changes.
		/// </summary>
		private void progressBorder_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateProgressBar((Border) sender);
		}

		/// <summary>
		/// Recomputes the bar when the border is resized, because ActualWidth is 0 until layout has
		/// run.
		/// </summary>
		private void progressBorder_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateProgressBar((Border) sender);
		}

		/// <summary>
		/// Detaches the server handler so a closed window no longer reacts to connection changes.
		/// </summary>
		private void mainWindow_Closed(object sender, EventArgs e)
		{
			OrbisServer.Current.PropertyChanged -= this.OrbisServer_PropertyChanged;
		}

		/// <summary>
		/// A tile counts as clicked only if the left button was pressed and released over that same
		/// tile.
		/// </summary>
		internal object pressedItem;

		/// <summary>
		/// Hover highlight for a certification tile, removed again on mouse leave.
		/// </summary>
		private static void Border_MouseEnter(object sender, MouseEventArgs e)
		{
			((Border) sender).Background = new SolidColorBrush(Color.FromArgb(125 /* alpha */, 255, 215, 0));
		}

		private static void Border_MouseLeave(object sender, MouseEventArgs e)
		{
			((Border) sender).Background = null;
		}

		private void Border_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
				pressedItem = sender;
		}

		/// <summary>
		/// The tile's DataContext is the Product that was set when UpdateCert built the tile.
		/// </summary>
		private void Border_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (sender == pressedItem && e.LeftButton == MouseButtonState.Released)
			{
				this.SelectCourse((Product) ((Border) sender).DataContext);
			}
		}

		#region Nested type: CourseEntry

		/// <summary>
		/// Used as the item type for both combo boxes, and ToString supplies the text they show.
		/// Group entries use the two-argument constructor, so their OutlineFile is null and CdId is
		/// 0.
		/// </summary>
		private class CourseEntry
		{
			#region Fields

			internal readonly string Title;
			internal readonly string OutlineFile;
			/// <summary>
			/// Insertion order given in Render, which the navigation indexes use.
			/// </summary>
			internal readonly int Index;
			/// <summary>
			/// Product ID, used in Render to choose the higher ID when two products share a title.
			/// </summary>
			internal readonly int CdId;

			#endregion

			#region Constructors (2)

			public CourseEntry(string title, int index)
			{
				Title = title;
				Index = index;
			}

			public CourseEntry(string title, int cdid, string outlineFile, int index)
			{
				Title = title;
				CdId = cdid;
				OutlineFile = outlineFile;
				Index = index;
			}

			#endregion

			#region Methods (1)

			// Public Methods (1) 

			public override string ToString()
			{
				return Title;
			}

			#endregion
		}

		#endregion
	}
}
