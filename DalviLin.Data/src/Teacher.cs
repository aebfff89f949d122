/*
 * Models a teacher account: a lazily built collection of the teacher's classes, a cached flag
 * telling whether the teacher can schedule coursework, and the group reports offered over the
 * teacher's classes. The flag and the cleared-progress check both queue a command on
 * DataClientQueue and update state in its callback. OnClassesChanged resets the flag, refreshes
 * the classes and then queues the cleared-progress check. The answer to that check reassigns local
 * UserExams rows to students and marks them saved.
 */
using DalviLin.WCF.PortalService;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace DalviLin.Data
{
	public class Teacher : AcademicUser
	{
		#region constructors

		public Teacher(User teacher) : base(teacher)
		{
		}

		#endregion

		#region internals

		internal void OnClassesChanged()
		{
			// Clearing the cache makes the next read of CanScheduleCoursework queue a fresh check.
			_canScheduleCoursework = null;
			ManagedCollection<Class>.PerformCommand(CommandType.GetClassesForTeacher, ID.ToString(), null);
			CheckForClearedProgress();
		}

		#endregion

		#region class attributes

		private ManagedCollection<Class> _classes;
		public ManagedCollection<Class> Classes
		{
			get
			{
				lock (this)
				{
					// The collection is built once, on first read, under a lock on this object.
					if (_classes == null)
						_classes = new ManagedCollection<Class>(CommandType.GetClassesForTeacher, ID.ToString(), delegate { return LoadClassesByTeacher(); });
				}
				return _classes;
			}
		}
		/// <summary>
		/// Does nothing until Classes has been read once.
		/// </summary>
		public void InvalidateClasses()
		{
			if (_classes != null)
				_classes.Invalidate();
		}

		bool? _canScheduleCoursework;
		public bool CanScheduleCoursework
		{
			get
			{
				// On the first read the flag is set to false before the check is queued. Callers
				// see false until the answer arrives, and reads while the check is pending do not
				// queue another command.
				if (_canScheduleCoursework == null)
				{
					_canScheduleCoursework = false;
					Command que_command = new Command();
					que_command.CommandType = CommandType.CheckTeacherHasSchedules;
					que_command.SetParamByName("TeacherID", ID.ToString());
					DataClientQueue.Add(que_command, HandleCanScheduleCourseworkResponse);
				}
				return _canScheduleCoursework.GetValueOrDefault();
			}
		}
		#endregion

		#region reports

		/// <summary>
		/// The base reports come first, and the group reports are appended only for
		/// ReportType.Group.
		/// </summary>
		public override void BuildReportsCollection(System.Collections.Generic.ICollection<Report> reports, ReportType reportType)
		{
			base.BuildReportsCollection(reports, reportType);
			if (reportType == ReportType.Group)
				AddGroupReports(reports, "Class", "Student");
		}

		/// <summary>
		/// The reports over a group: a teacher's classes, or a manager's teams (group "Team", member
		/// "Member"). Each filter names the report browser's filter control (ClassFilter ...) in the
		/// order the builder reads the values; "Bool:" gives the check box its title.
		/// </summary>
		internal static void AddGroupReports(System.Collections.Generic.ICollection<Report> reports, string group, string member)
		{
			// This report prints best in landscape.
			Report report = new Report("Scoresheet", "Displays room-by-room results from course exams", GroupReports.BuildScoreSheetReport, group, "Product", "ResourceType", "DateRange", "Bool:Show possible points", "Bool:Hide resources without scores");
			report.BestPrintOrientationIsLandcape = true;
			reports.Add(report);
			// Every report here takes the group filter first. Only Personal Exam Scores also
			// filters by member.
			reports.Add(new Report("Resource Usage", "Displays a listing of practice and review count for each student and topic in a course. One page is produced for each section in the selected course. If no section is selected in the reporting options, all sections will be printed.", GroupReports.BuildResourceReport, group, "Product", "Resource", "DateRange", "Bool:Show possible points"));
			reports.Add(new Report("Personal Exam Scores", "Displays all exam scores of the students within a section of the course", PersonalReports.BuildScoresReport, group, member, "Product", "ResourceType", "DateRange", "Bool:Show possible points"));
			reports.Add(new Report("Typical Exam", "Displays the exams for the course grouped by those typical of this course", GroupReports.BuildTypicalExamReport, group, "Product", "DateRange", "Bool:Show possible points"));
			reports.Add(new Report("Group roster", "Shows a listing of students in your course.", GroupReports.BuildGroupRosterReport, group));
			reports.Add(new Report("Product activations", "Shows obfuscated product activation numbers for students.", GroupReports.BuildProductActivationsReport, group, "Bool:Show expired"));
			reports.Add(new Report("Product usage", "Shows an analysis on the use of the product.", GroupReports.BuildProductUsageReport, group, "Product", "DateRange"));
			reports.Add(new Report("Progress by percent", "Shows the student's current and previous progress levels.", GroupReports.BuildProgressByPercentReport, group, "ResourceType"));
			reports.Add(new Report("Progress by time", "Shows the student's current and previous progress levels.", GroupReports.BuildProgressByTimeReport, group, "ResourceType"));
		}
		#endregion

		/// <summary>
		/// Handles the answer to the cleared-progress check. Each ';'-separated record carries the
		/// student ID in its first field and the local exam ID in its second, and records that fail
		/// to parse are skipped. For example, Info "7,12;8" sets StudentID 7 on the row with
		/// LocalID 12 and skips "8".
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void OnLocalSessionsChanged(Command command)
	{
	if (command.Status == CommandStatus.Success)
		if (command.GetParamByName("Info") != "")
		{
			string results = command.GetParamByName("Info");
			string[] values = results.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string value in values)
			{
				string[] data = value.Split(',');
				long studentId, localId;
				// The length test sits between the two parses, so data[1] is read only after a
				// second field is known to exist.
				if (!long.TryParse(data[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out studentId)
					|| data.Length < 2
					|| !long.TryParse(data[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out localId))
					continue;
				// data[2] is read only when the record has a third field. The timestamp argument is
				// not referenced by the format string.
				string query = string.Format(CultureInfo.InvariantCulture, "UPDATE UserExams SET StudentID = {0}, Saved = 1 WHERE LocalID = {1}", studentId, localId, data.Length > 2 ? (object)GlobalCommon.TimeStamp.Encode(Convert.ToDateTime(data[2], CultureInfo.GetCultureInfo("en-US")), true) : null);
				LocalDB.Current.ExecuteNonQuery(query);
			}
		}
	}

		/// <summary>
		/// The answer is handled by OnLocalSessionsChanged.
		/// </summary>
		public void CheckForClearedProgress()
		{
			Command que_command = new Command();
			que_command.CommandType = CommandType.CheckedCleanedProgress;
			que_command.SetParamByName("TeacherID", ID.ToString());
			DataClientQueue.Add(que_command, OnLocalSessionsChanged);
		}

		/// <summary>
		/// This is the loader delegate for the Classes collection.
		/// </summary>
		private Class[] LoadClassesByTeacher()
		{
			return Class.LoadClassesByTeacher(this);
		}

		private void HandleCanScheduleCourseworkResponse(Command command)
		{
			// Convert.ToBoolean accepts only "True" or "False", in any case. Any other non-empty
			// result throws.
			if (command.Status == CommandStatus.Success && command.GetParamByName("Result") != "")
			{
				_canScheduleCoursework = Convert.ToBoolean(command.GetParamByName("Result"));
				// A change is raised only for true, because readers were already shown false while
				// the check was pending.
				if ((bool)_canScheduleCoursework)
					User.DoPropertyChanged("CanScheduleCoursework");
			}
			else
				_canScheduleCoursework = null;
		}
}
}
