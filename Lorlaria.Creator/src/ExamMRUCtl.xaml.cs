/*
 * Entry in a recent-exams list. It shows an exam file's path and the title read by briefly loading
 * that file, and raises Edit when its edit link is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DalviLin.Controls;
using Lorlaria.Data;

using DalviLin;

namespace Lorlaria.Creator
{
	/// <summary>
	/// Interaction logic for ExamMRUCtl.xaml
	/// </summary>
	public partial class ExamMRUCtl : UserControl
	{
		public ExamMRUCtl(string filename)
		{
			InitializeComponent();
			Filename = filename;
			filenameBlock.Text = filename;
			// The exam is loaded only to read its title and is disposed straight afterwards by the
			// using block.
			using (Exam exam = Exam.Load(filename, false))
			{
				titleBlock.Text = exam.Title;
			}
		}

		public string Filename { get; private set; }

		public event EventHandler Edit;

		private void _lblEdit_Click(object sender, EventArgs e)
		{
			// The null check skips raising Edit when nothing has subscribed.
			if (Edit != null) Edit(this, new EventArgs());
		}
	}
}
