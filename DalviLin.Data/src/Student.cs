/*
 * Models a student account whose classes and exam sessions load lazily into managed collections,
 * and which reconciles locally saved exams after a class change. OnClassesChanged refreshes the
 * student's classes and then queues a last-updated query. Its answer, handled by
 * OnLocalSessionsChanged, reassigns matching local UserExams rows to the student and marks them
 * saved. ClearClasses and SaveClassLink clear or write class membership in the local database.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	public class Student : AcademicUser
	{
		#region constructors

		public Student(User student) : base(student)
		{
		}

		#endregion

		#region class attributes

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
						if (!long.TryParse(command.GetParamByName("StudentID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out studentId)
							|| !long.TryParse(data[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out localId))
							continue;
						// Only {0} and {1} appear in the format, so the encoded timestamp is still
						// computed but never written. data[1] is read only when the record has a
						// second field.
						string query = string.Format(CultureInfo.InvariantCulture, "UPDATE UserExams SET StudentID = {0}, Saved = 1 WHERE LocalID = {1}", studentId, localId, data.Length > 1 ? (object)GlobalCommon.TimeStamp.Encode(Convert.ToDateTime(data[1], CultureInfo.GetCultureInfo("en-US")), true) : null);
						LocalDB.Current.ExecuteNonQuery(query);
					}
				}
		}

		/// <summary>
		/// The classes are refreshed before the query is queued. The callback reads a StudentID
		/// parameter from the command it receives.
		/// </summary>
		internal void OnClassesChanged()
		{
			ManagedCollection<Class>.PerformCommand(CommandType.GetClassesForStudent, ID.ToString(), "");
			Command que_command = new Command();
			que_command.CommandType = CommandType.ClassesLastUpdated;
			que_command.SetParamByName("StudentID", ID.ToString());
			DataClientQueue.Add(que_command, OnLocalSessionsChanged);
		}

		ManagedCollection<ExamSession> _examSessions;
		public  ManagedCollection<ExamSession> ExamSessions
		{
			get
			{
				// The collection is created once, on first read, under a lock on this object, so
				// concurrent first reads share one instance.
				lock (this)
				{
					if (_examSessions == null)
						_examSessions = new ManagedCollection<ExamSession>(CommandType.GetExamSessionsForStudent, ID.ToString(), delegate {return ExamSession.LoadExamSessionsByStudent(this);}) {InvalidateCommandType = CommandType.UpdateClasses};
				}
				return _examSessions;
			}
		}

		ManagedCollection<Class> _classes;
		public ManagedCollection<Class> Classes
		{
			get
			{
				lock (this)
				{
					if (_classes == null)
						_classes = new ManagedCollection<Class>(CommandType.GetClassesForStudent, ID.ToString(), delegate { return Class.LoadClassesByStudent(this); });
				}
				return _classes;
			}
		}

		#endregion
	        
		public static void ClearClasses(Guid studentGuid)
		{
			Class.ClearClassesForStudent(studentGuid);
		}

		public static void SaveClassLink(ObjectSet set, Guid studentGuid, Guid classGuid)
		{
			// Both guids are written as quoted strings into a single ClassUsers row.
			string query = string.Format("REPLACE INTO ClassUsers (UserID, ClassID) VALUES ('{0}', '{1}')", studentGuid, classGuid);
			LocalDB.Current.ExecuteNonQuery(query);
		}
		/// <summary>
		/// Does nothing until Classes has been read once, because that collection is created
		/// lazily.
		/// </summary>
		public void InvalidateClasses()
		{
			if (_classes != null)
				_classes.Invalidate();
		}
	}
}
