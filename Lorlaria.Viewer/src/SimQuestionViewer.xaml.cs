/*
 * Question viewer that runs an external simulation through a SimViewer, which is created lazily
 * from a generated XML container element on the first launch or review and then reused. When the
 * simulation finishes, AfterLaunch stores the result as one ¯-separated string of score, response
 * details and elapsed seconds. That string sets the status text and the report buttons'
 * visibility, and the review button parses it again to replay the last report. Whether a finished
 * question may be relaunched depends on the current exam's AllowReview.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

using Allador.Util;

using DalviLin.Data;
using DalviLin.Viewers;

using XSimDb;
using Lorlaria.Data;

namespace Lorlaria.Viewer
{
	/// <summary>
	/// Interaction logic for SimQuestionViewer.xaml
	/// </summary>
	public partial class SimQuestionViewer : UserControl, IQuestionViewer
	{
		/// <summary>
		/// Set just before each launch; simViewer_AfterLaunch measures the duration from it.
		/// </summary>
		private DateTime AnswerStartTime;
		/// <summary>
		/// Null until LoadSimViewer succeeds, and also when there is no sim file or creation
		/// failed.
		/// </summary>
		private SimViewer SimulationViewer;

		public SimQuestionViewer()
		{
			this.InitializeComponent();
		}

		private bool CorrectAnswerShown;
		public bool ShowCorrectAnswer
		{
			get { return this.CorrectAnswerShown; }
			set
			{
				this.CorrectAnswerShown = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the launch button is disabled.
		/// </summary>
		public bool PreventLaunch
		{
			get { return !this.LaunchButton.IsEnabled; }
			set
			{
				this.LaunchButton.IsEnabled = !value;
			}
		}

		#region IElementViewer Members

		private string StoredAnswer;
		public string CurrentAnswer
		{
			get { return this.StoredAnswer; }
			set
			{
				this.StoredAnswer = value;
				// A non-empty answer means the simulation has run; both report buttons share one
				// visibility.
				this.StatusText.Text = string.IsNullOrEmpty(value) ? Resource.RunQuestion : Resource.ToLaunchQuestion;
				this.ShowReportButton.Visibility = !string.IsNullOrEmpty(this.StoredAnswer) ? Visibility.Visible : Visibility.Collapsed;
				this.ShowReportSecondaryButton.Visibility = this.ShowReportButton.Visibility;
			}
		}

		private void SimQuestionViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			SimQuestion sim = (SimQuestion)this.DataContext;
			// With no instructions element, a plain TextElement is built from the Instructions
			// text.
			this.ContentViewer.DataContext = sim.InstructionsElement != null ? sim.InstructionsElement : new TextElement { Text = sim.Instructions, Owner = sim };
			this.StatusText.Visibility = Exam.Current.AllowReview ? Visibility.Collapsed : Visibility.Visible;
		}

		private void simViewer_AfterLaunch(object sender, EventArgs e)
		{
			// Seconds are truncated: started at 10:00:00 and finished at 10:02:05.7 gives 125.
			int duration = (int)DateTime.Now.Subtract(AnswerStartTime).TotalSeconds;
			// For example "8¯details¯125"; reviewButton_Click splits on the same character and
			// reads the fields in this order.
			this.CurrentAnswer = string.Format("{0}¯{1}¯{2}", SimViewer.CurrentScore, SimViewer.CurrentResponseDetails, duration);
		}

		private bool RandomizeAllowed;
		public bool AllowRandomized
		{
			get { return this.RandomizeAllowed; }
			set { this.RandomizeAllowed = value; }
		}

		#endregion

		#region Gut

		private string GetSimFilename()
		{
			SimQuestion current = (SimQuestion)this.DataContext;
			string simFilename = current.SimFile;
			// A relative sim path is combined with the directory of the question's database, or of
			// the exam file when no database is set.
			if (!Path.IsPathRooted(simFilename))
			{
				string path = current.Database != null ? Path.GetDirectoryName(Exam.GetPathFromDB(current.Database)) : Path.GetDirectoryName(Exam.Current.Filename);
				if (path != null)
					simFilename = Paths.ExtractRelativePath(path, simFilename);
			}
			return simFilename;
		}

		private void launchButton_Click(object sender, RoutedEventArgs e)
		{
			// An existing answer means the simulation already ran: with review allowed the user
			// must confirm a relaunch, and without it only a notice is shown.
			if (this.CurrentAnswer != null)
			{
				if (Exam.Current.AllowReview && System.Windows.Forms.MessageBox.Show(Resource.ConfirmRelaunch, Resource.Title, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.Yes)
					return;

				if (!Exam.Current.AllowReview)
				{
					System.Windows.Forms.MessageBox.Show(Resource.SimulationComplete, Resource.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
					return;
				}
			}

			// The timer starts before LoadSimViewer, so the first launch's duration includes
			// building the viewer.
			this.AnswerStartTime = DateTime.Now;
			this.LoadSimViewer();
			if (this.SimulationViewer == null)
				return;

			SimulationViewer.DoLaunch();
		}

		private void LoadSimViewer()
		{
			if (this.SimulationViewer != null) return;

			SimQuestion sim = (SimQuestion)this.DataContext;
			if (!string.IsNullOrEmpty(sim.SimFile))
			{
				try
				{
					string simFilename = GetSimFilename();
					string path = Path.GetDirectoryName(simFilename);

					XmlDocument container = new XmlDocument();
					// Escaping keeps quotes or ampersands in the filename from breaking the
					// attribute.
					container.LoadXml(string.Format("<container path=\"{0}\" layout=\"0\"/>", System.Security.SecurityElement.Escape(simFilename)));
					ContentRetriever.InitializeStaticContentSource(path);

					// create a sim viewer to show in this container
					this.SimulationViewer = (SimViewer)ViewerFactory.GenerateViewer(container.DocumentElement);
					this.SimulationViewer.ScoreAsPoints = Exam.Current.ScoreMethod == ScoreMethod.Points;
					this.SimulationViewer.AllowMinimize = false;
					this.SimulationViewer.SuppressScorePosting = true;			// don't post the score to the database
					this.SimulationViewer.SuppressShowResults = true;			// don't show the score however the sim wants to
					this.SimulationViewer.HideTitleControls();		// hide title controls at all times

					this.SimulationViewer.Width = 300;	// arbitrary
					this.SimulationViewer.Height = 150;// arbitrary
					// The viewer's minimum size follows this control's MinWidth and MinHeight
					// through bindings.
					this.SimulationViewer.SetBinding(SimViewer.MinWidthProperty, new Binding("MinWidth") { Source = this });
					this.SimulationViewer.SetBinding(SimViewer.MinHeightProperty, new Binding("MinHeight") { Source = this });
					this.SimulationViewer.HorizontalAlignment = HorizontalAlignment.Stretch;
					this.SimulationViewer.VerticalAlignment = VerticalAlignment.Top;
					this.SimulationViewer.AfterLaunch += this.simViewer_AfterLaunch;
					// Copied once at creation; later PreventLaunch changes only affect
					// LaunchButton.
					this.SimulationViewer.PreventLaunch = this.PreventLaunch;
				}
				catch (Exception ex)
				{
					// After a failure the field stays null, so callers return early and the next
					// click tries again.
					this.SimulationViewer = null;
					System.Windows.Forms.MessageBox.Show(ex.Message, Resource.Title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				}
			}
		}

		public void UpdateViewerLayout(double ctlWidth)
		{
			this.ContentViewer.UpdateImageLayout(ctlWidth);
		}

		public bool IsWaitingForImages
		{
			get { return this.ContentViewer.IsWaitingForImages; }
		}

		public void ShowComparison(bool isCorrect)
		{
			// Only makes a border visible; nothing here hides either border again.
			if (isCorrect)
				this.CorrectBorder.Visibility = Visibility.Visible;
			else
				this.IncorrectBorder.Visibility = Visibility.Visible;
		}

		private void reviewButton_Click(object sender, RoutedEventArgs e)
		{
			this.LoadSimViewer();
			if (this.SimulationViewer == null)
				return;
			// Needs the three-field answer from simViewer_AfterLaunch; the report buttons are
			// visible only when an answer is non-empty.
			var split = this.CurrentAnswer.Split('¯');
			this.SimulationViewer.UpdateLastReport(1, Convert.ToSingle(split[0]), split[1], Convert.ToInt32(split[2]));
			this.SimulationViewer.ShowLastReport();
		}

		#endregion
	}
}
