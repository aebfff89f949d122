/*
 * Lets the user match the class bound as this control's DataContext to one of a list of
 * BbInterop.Course items, then passes itself to the BbGradebookWizard for exporting.
 * ApplyBBCourses fills the combo first. The export click handler only calls SetCourseForExporting
 * once a real course is chosen, and SelectedCourse exposes that choice.
 */
using System;
using System.Windows.Controls;

namespace DraleVo
{
	/// <summary>
	/// Interaction logic for ClassPanel.xaml
	/// </summary>
	public partial class ClassPanel : UserControl
	{
		BbGradebookWizard _wiz;

		public ClassPanel(BbGradebookWizard wiz)
		{
			InitializeComponent();
			_wiz = wiz;
		}

		public void ApplyBBCourses(BbInterop.Course[] bbCourses)
		{
			// Assumes DataContext is a DalviLin.Data.Class; the comparisons below dereference it.
			DalviLin.Data.Class oClass = (DataContext as DalviLin.Data.Class);
			
			// populate the course combo
			cbCourse.Items.Clear();
			// The placeholder string at index 0 stays selected when no course matches.
			cbCourse.Items.Add("None Selected");
			cbCourse.SelectedIndex = 0;

			foreach (BbInterop.Course bbCourse in bbCourses)
			{
				cbCourse.Items.Add(bbCourse);
				// An Id match always takes the selection, even over an earlier one. A Name match
				// counts only while the placeholder is still selected. Example: a name match at
				// index 1 and an Id match at index 3 select index 3.
				if (string.Compare(oClass.BbCourseId, bbCourse.Id) == 0)
					cbCourse.SelectedIndex = cbCourse.Items.Count - 1;
				else if (cbCourse.SelectedIndex == 0 && string.Compare(bbCourse.Name, oClass.Name) == 0)
					cbCourse.SelectedIndex = cbCourse.Items.Count - 1;
			}
		}
		
		// export for a section
		private void llExportForClass_Click(object sender, EventArgs e)
		{
			// The placeholder is a string, not a Course, so the type check rejects it.
			if (cbCourse.SelectedItem == null || !(cbCourse.SelectedItem is BbInterop.Course))
			{
				System.Windows.Forms.MessageBox.Show("You must select the equivalent course in Blackboard before exporting scores for this class.", "LabSim", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
				return;		// a bb course must be selected
			}
			
			_wiz.SetCourseForExporting(this);
		}

		public BbInterop.Course SelectedCourse
		{
			// Null while the placeholder is selected.
			get { return cbCourse.SelectedItem as BbInterop.Course; }
		}
	}
}
