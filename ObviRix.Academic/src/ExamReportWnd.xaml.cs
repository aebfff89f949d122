using System;
using System.Linq;
using System.Windows;
using DalviLin.Data;

namespace ObviRix.Academic
{
	/// <summary>
	/// The report of a class exam: each scheduled session with its student, times and result.
	/// </summary>
	public partial class ExamReportWnd : Window
	{
		internal readonly CertificationExam certificationExam;

		public ExamReportWnd(CertificationExam exam)
		{
			InitializeComponent();
			certificationExam = exam;
			classNameText.Text = exam.Class != null ? exam.Class.Name : "";
			examTitleText.Text = exam.Certification != null ? exam.Certification.ExamTitle : "";
			// The handler is attached before Refresh so it is in place when the load completes,
			// and it gets the window's Dispatcher because it sets controls.
			exam.ExamSessions.InvokeOnRequestItemsCompleted(Dispatcher, OnExamSessionsLoaded);
			exam.ExamSessions.Refresh();
		}

		void OnExamSessionsLoaded(Object sender, EventArgs e)
		{
			// Rows are ordered by scheduled start. Completed and Time stay null when the session
			// has no value, and TotalTime counts seconds, so 5400 shows as 01:30:00.
			sessionList.ItemsSource = certificationExam.ExamSessions.OrderBy(s => s.ScheduledStartDateUtc).Select(s => new
			{
				Student = s.Student != null ? s.Student.User.DisplayName : "",
				Start = s.ScheduledStartDateUtc.ToLocalTime(),
				End = s.ScheduledEndDateUtc.ToLocalTime(),
				Completed = s.DateCompletedUtc.HasValue ? s.DateCompletedUtc.Value.ToLocalTime() : (DateTime?)null,
				Score = s.FinalScore,
				PassingScore = s.PassingScore,
				Time = s.TotalTime.HasValue ? TimeSpan.FromSeconds(s.TotalTime.Value) : (TimeSpan?)null
			}).ToList();
			// The loading status is hidden only once the list is bound.
			statusText.Visibility = Visibility.Collapsed;
		}
	}
}
