/*
 * Edits a simulation question made of a sim file path, instructions and a partial-score flag.
 * LoadQuestion fills the controls from a SimQuestion, and GenerateQuestion builds a new one from
 * them. Validate only requires a sim file. Choosing a file stores it relative to the exam's folder
 * and remembers the folder, and may replace the instructions with the scenario's HTML converted to
 * XAML. Edits raise PropertyChanged with "QuestionRequired" so the host can react.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Viewers;
using Allador.Util;
using Lorlaria.Data;
using Directory=System.IO.Directory;
using XSimDb;

namespace Lorlaria.Creator
{
	/// <summary>
	/// TS question editor
	/// </summary>
	public partial class SimQuestionEditCtl : System.Windows.Controls.UserControl, IQuestionEditor, INotifyPropertyChanged
	{
		public SimQuestionEditCtl()
		{
			InitializeComponent();
		}

		#region IQuestionEditor Members

		SimQuestionOptionsCtl OptionsControl = null;
		/// <summary>
		/// Created on first request and reused afterwards; the options control receives this
		/// editor.
		/// </summary>
		public UIElement GetOptionsControl()
		{
			if (OptionsControl == null) OptionsControl = new SimQuestionOptionsCtl(this);
			return OptionsControl;
		}
		/// <summary>
		/// Questions of any other type are ignored and leave the controls unchanged.
		/// </summary>
		public void LoadQuestion(QuestionBase question)
		{
			if (question is SimQuestion)
			{
				SimFileTextBox.Text = ((SimQuestion)question).SimFile;
				// An instructions element is preferred, and the plain Instructions string is used
				// only when it is absent.
				if (((SimQuestion)question).InstructionsElement != null)
					InstructionsRegion.LoadElement(((SimQuestion)question).InstructionsElement);
				else
					InstructionsRegion.Text = ((SimQuestion)question).Instructions;
				AllowPartial = ((SimQuestion)question).AllowPartialScore;
			}
		}
		/// <summary>
		/// Instructions are always written as an element with an empty string, so a reloaded
		/// question takes the element branch of LoadQuestion.
		/// </summary>
		public QuestionBase GenerateQuestion()
		{
			SimQuestion question = new SimQuestion
			{
				SimFile = SimFileTextBox.Text,
				InstructionsElement = InstructionsRegion.GenerateElement(),
				Instructions = string.Empty,
				AllowPartialScore = AllowPartial
			};
			// Links the generated instructions element back to the question that holds it.
			question.InstructionsElement.Owner = question;
			return question;
		}

		public bool AllowPartial
		{
			get { return PartialAllowed; }
			set { PartialAllowed = value; OnPropertyChanged("AllowExhibit"); }
		}

		/// <summary>
		/// Shows a warning and returns false when no sim file is set; the instructions are not
		/// checked.
		/// </summary>
		public bool Validate()
		{
			if (string.IsNullOrEmpty(SimFileTextBox.Text))
			{
				System.Windows.Forms.MessageBox.Show("Please select a SimFile.", "!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			return true;
		}
		public bool AllowExhibit { get { return false; } }

		#endregion

		#region Global variables
		private bool PartialAllowed = false;
		string LastDirectory = null;
		#endregion

		#region event handlers
		/// <summary>
		/// The start folder comes first from the current file, resolved against the exam's folder.
		/// If the text box is empty and no folder is remembered yet, it comes from the saved
		/// setting, and if that is missing too, from the exam's filename.
		/// </summary>
		private void SelectFile_Click(object sender, RoutedEventArgs e)
		{
			if (SimFileTextBox.Text.Length > 0)
				LastDirectory = Path.GetDirectoryName(Paths.ExpandRelativePath(null,
					Path.GetDirectoryName(Exam.Current.Filename), SimFileTextBox.Text));
			else if (LastDirectory == null)
				LastDirectory = DalviLin.Data.LocalDB.Current.GetSetting("lastTGFolder");
			if (LastDirectory == null) LastDirectory = Exam.Current.Filename;
			using (OpenFileDialog o = new OpenFileDialog())
			{
				o.InitialDirectory = LastDirectory;
				o.Title = "Select SimFile";
				o.Filter = "SimFile (*.sim)|*.sim";
				o.Multiselect = false;
				if (o.ShowDialog() == DialogResult.OK)
				{
					DalviLin.Data.LocalDB.Current.SetSetting("lastTGFolder", Path.GetDirectoryName(o.FileName));
					// make this a relative path to the exam folder
					SimFileTextBox.Text = Paths.ExtractRelativePath(Path.GetDirectoryName(Exam.Current.Filename), o.FileName);
					// The scenario's HTML is loaded only when a scenario file name is returned and
					// that file exists. It then replaces any instructions already typed.
					string instructionsFile = SimViewer.GetScenarioFilename(o.FileName);
					if (!string.IsNullOrEmpty(instructionsFile) && File.Exists(instructionsFile))
					{
						string html;
						using (StreamReader sr = new StreamReader(instructionsFile))
						{
							html = sr.ReadToEnd();
						}
						string xaml = HTMLConverter.HtmlToXamlConverter.ConvertHtmlToXaml(html, true);
						InstructionsRegion.Text = xaml;
					}
					OnPropertyChanged("QuestionRequired");
				}
			}
		}

		private void ClearFile_Click(object sender, RoutedEventArgs e)
		{
			SimFileTextBox.Text = string.Empty;
			OnPropertyChanged("QuestionRequired");
		}

		#region Test Locally
		private void TestLocally_Click(object sender, RoutedEventArgs e)
		{
			// A relative sim path is resolved against the folder of the current exam file.
			string path = !Path.IsPathRooted(SimFileTextBox.Text) ? Path.Combine(Path.GetDirectoryName(Exam.Current.Filename), SimFileTextBox.Text) : SimFileTextBox.Text;
			string folderPath = Path.GetDirectoryName(path);
			// this will be our path to the SIM files

			ContentRetriever.InitializeStaticContentSource(folderPath);

			XmlDocument doc = new XmlDocument();
			// Builds a one-question XML description so the viewer factory can create a SimViewer;
			// the path is escaped before it is placed in the attribute.
			doc.LoadXml(string.Format(@"<simquestion show='0' simfile='{0}' allowpartial='0' number='1'></simquestion>", System.Security.SecurityElement.Escape(path)));
			SimViewer viewer;

			viewer = (SimViewer)ViewerFactory.GenerateViewer(doc.DocumentElement);
			// Runs the simulation without posting a score or showing results.
			viewer.SuppressScorePosting = true;
			viewer.SuppressShowResults = true;
			viewer.DoLaunch();
		}
		
		#endregion
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string prop)
		{
			if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}

		private void textInstructions_Edited(object sender, EventArgs e)
		{
			OnPropertyChanged("QuestionRequired");
		}

		private void OnPartialChecked(object sender, RoutedEventArgs e)
		{
			OnPropertyChanged("QuestionRequired");
		}

		#endregion
	}
}
