using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DalviLin.Data;
using DalviLin.Runtime;
using Lorlaria.Data;

namespace Lorlaria.Creator
{
	/// <summary>
	/// The exam creator's start: a new exam, an exam file to open, the recently edited exams (one
	/// ExamMRUCtl row each) and the export of a folder of exams. An exam opens in ExamEditor, which
	/// comes back here.
	/// </summary>
	public partial class ExamSelector : UserControl, IAvailableOffline
	{
		/// <summary>
		/// The recent exam files, newest first, split by '|'.
		/// </summary>
		const string RecentExamsSetting = "Lorlaria_Recent_Exams";
		const int RecentExamCount = 10;

		public ExamSelector()
		{
			InitializeComponent();
		}

		private void ExamSelector_Loaded(object sender, RoutedEventArgs e)
		{
			recentPanel.Children.Clear();
			foreach (string filename in RecentExams.Where(File.Exists))
			{
				ExamMRUCtl row = new ExamMRUCtl(filename);
				row.Edit += delegate { OpenExam(row.Filename); };
				recentPanel.Children.Add(row);
			}
		}

		static string[] RecentExams
		{
			get { return (LocalDB.Current.GetSetting(RecentExamsSetting) ?? "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries); }
		}

		private void newLink_Click(object sender, EventArgs e)
		{
			using (System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog { Filter = "Exams|*.exam", InitialDirectory = LocalDB.Current.GetSetting("Lorlaria_Exams_Folder") })
				// A file that is not there yet opens as an empty exam; saving creates it.
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					OpenExam(dlg.FileName);
		}

		private void openLink_Click(object sender, EventArgs e)
		{
			using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog { Filter = "Exams|*.exam", InitialDirectory = LocalDB.Current.GetSetting("Lorlaria_Exams_Folder") })
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					OpenExam(dlg.FileName);
		}

		private void exportLink_Click(object sender, EventArgs e)
		{
			new ExportExamsWnd { Owner = Window.GetWindow(this) }.ShowDialog();
		}

		/// <summary>
		/// Takes the exam's lock for this user (ExamEditor releases it), makes it the current exam
		/// and puts it first in the recent exams.
		/// </summary>
		void OpenExam(string filename)
		{
			string modifiedBy = User.Current.DisplayName;
			if (!Exam.Lock(filename, ref modifiedBy))
			{
				System.Windows.Forms.MessageBox.Show(string.Format("{0} is being edited by {1}.", filename, modifiedBy), Dialog.Caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				return;
			}
			LocalDB.Current.SetSetting(RecentExamsSetting, string.Join("|", new[] { filename }.Concat(RecentExams.Where(f => string.Compare(f, filename, StringComparison.OrdinalIgnoreCase) != 0)).Take(RecentExamCount).ToArray()));
			Exam.Current = Exam.Load(filename, false);
			ClientUI.SetContentControl(typeof(ExamEditor));
		}
	}
}
