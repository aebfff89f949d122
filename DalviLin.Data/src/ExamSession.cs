using System;
using System.Collections.Generic;
using System.Data.SQLite;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// A student's scheduled sitting of a certification exam and, once taken, its result. Times are
	/// UTC.
	/// </summary>
	public class ExamSession : NotifyClass, ICacheID, IComparable
	{
		internal readonly Guid id;

		public ExamSession(Guid id)
		{
			this.id = id;
		}

		public Guid ID { get { return id; } }
		public Guid StudentGuid { get; set; }
		public Guid CertificationExamGuid { get; set; }
		public DateTime ScheduledStartDateUtc { get; set; }
		public DateTime ScheduledEndDateUtc { get; set; }
		public DateTime? DateCompletedUtc { get; set; }
		public float? FinalScore { get; set; }
		public float? PassingScore { get; set; }
		/// <summary>
		/// Seconds spent in the exam.
		/// </summary>
		public int? TotalTime { get; set; }
		public bool Deleted { get; set; }

		public string CacheID
		{
			get { return ID.ToString(); }
		}

		/// <summary>
		/// By scheduled start, then ID (the teacher's list of scheduled sessions).
		/// </summary>
		public int CompareTo(object obj)
		{
			ExamSession other = (ExamSession)obj;
			int result = ScheduledStartDateUtc.CompareTo(other.ScheduledStartDateUtc);
			return result != 0 ? result : ID.CompareTo(other.ID);
		}

		public Student Student
		{
			get
			{
				User user = User.LoadById(StudentGuid);
				return user != null ? user.AsStudent : null;
			}
		}

		public CertificationExam CertificationExam
		{
			get { return CertificationExam.LoadById(CertificationExamGuid); }
		}

		/// <summary>
		/// The form of the exam's certification.
		/// </summary>
		public ExamForm ExamForm
		{
			get
			{
				CertificationExam exam = CertificationExam;
				return exam != null && exam.Certification != null ? ExamForm.LoadById(exam.Certification.EquivalentExamFormGuid) : null;
			}
		}

		/// <summary>
		/// Asks the portal whether the session may be taken now; the callback gets the answer, or the
		/// scheduled window checked here when the portal gave none.
		/// </summary>
		public void IsDuringScheduledTime(Action<bool> callback)
		{
			Command command = new Command { CommandType = CommandType.GetExamSessionIsDuringScheduledTime };
			command.SetParamByName("ID", ID.ToString());
			DataClientQueue.Add(command, delegate(Command answer)
			{
				bool result;
				if (answer.Status != CommandStatus.OK || !bool.TryParse(answer.GetParamByName("Result"), out result))
					result = DateTime.UtcNow >= ScheduledStartDateUtc && DateTime.UtcNow <= ScheduledEndDateUtc;
				callback(result);
			});
		}

		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO ExamSessions (ID, StudentGuid, CertificationExamGuid, ScheduledStartDateUtc, ScheduledEndDateUtc, DateCompletedUtc, FinalScore, PassingScore, TotalTime, Deleted) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
				ID.ToString(), StudentGuid.ToString(), CertificationExamGuid.ToString(), TimeStamp.Encode(ScheduledStartDateUtc), TimeStamp.Encode(ScheduledEndDateUtc),
				User.Encode(DateCompletedUtc), FinalScore, PassingScore, TotalTime, Deleted);
			PortalObjectCache.CacheObject(this);
		}

		public static ExamSession[] LoadExamSessionsByStudent(Student student)
		{
			return Load("SELECT * FROM ExamSessions WHERE StudentGuid = ? AND Deleted = 0", student.ID.ToString());
		}

		public static ExamSession[] LoadExamSessionsByCertificationExam(Guid certificationExamGuid)
		{
			return Load("SELECT * FROM ExamSessions WHERE CertificationExamGuid = ? AND Deleted = 0", certificationExamGuid.ToString());
		}

		internal static ExamSession[] Load(string query, params object[] parameters)
		{
			List<ExamSession> sessions = new List<ExamSession>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(query, parameters))
				{
					while (reader.Read())
					{
						ExamSession session = (ExamSession)PortalObjectCache.RetrieveObject(typeof(ExamSession), (string)reader["ID"]);
						if (session == null)
						{
							session = new ExamSession(new Guid((string)reader["ID"]))
							{
								StudentGuid = User.ToGuid(reader["StudentGuid"]),
								CertificationExamGuid = User.ToGuid(reader["CertificationExamGuid"]),
								ScheduledStartDateUtc = TimeStamp.Decode((string)reader["ScheduledStartDateUtc"]),
								ScheduledEndDateUtc = TimeStamp.Decode((string)reader["ScheduledEndDateUtc"]),
								DateCompletedUtc = User.Decode(reader["DateCompletedUtc"]),
								FinalScore = reader["FinalScore"] is DBNull ? (float?)null : Convert.ToSingle(reader["FinalScore"]),
								PassingScore = reader["PassingScore"] is DBNull ? (float?)null : Convert.ToSingle(reader["PassingScore"]),
								TotalTime = reader["TotalTime"] is DBNull ? (int?)null : Convert.ToInt32(reader["TotalTime"])
							};
							PortalObjectCache.CacheObject(session);
						}
						sessions.Add(session);
					}
				}
			}
			return sessions.ToArray();
		}
	}

	/// <summary>
	/// The exam file a certification is sat with.
	/// </summary>
	public class ExamForm
	{
		public Guid ID { get; set; }
		/// <summary>
		/// Path of the exam file relative to the content root.
		/// </summary>
		public string ExamName { get; set; }

		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO ExamForms (ID, ExamName) VALUES (?, ?)", ID.ToString(), ExamName);
		}

		public static ExamForm LoadById(Guid examFormGuid)
		{
			object examName = LocalDB.Current.ExecuteScalar("SELECT ExamName FROM ExamForms WHERE ID = ?", examFormGuid.ToString());
			return examName != null ? new ExamForm { ID = examFormGuid, ExamName = examName as string } : null;
		}
	}

	/// <summary>
	/// Where a student stands with a certification exam: the sessions, attempts and whether it
	/// can be taken now.
	/// </summary>
	public class ExamResults
	{
		internal readonly CertificationExam exam;
		internal readonly Student student;
		internal readonly List<ExamSession> sessions = new List<ExamSession>();
		internal readonly bool hasRequiredActivation;

		/// <summary>
		/// Reads the student's sessions of the exam; checkActivations tells whether the student must
		/// hold an activation of one of the certification's titles.
		/// </summary>
		public ExamResults(CertificationExam exam, Student student, bool checkActivations)
		{
			this.exam = exam;
			this.student = student;
			foreach (ExamSession session in ExamSession.LoadExamSessionsByStudent(student))
				if (session.CertificationExamGuid == exam.ID)
					sessions.Add(session);
			sessions.Sort((a, b) => a.ScheduledStartDateUtc.CompareTo(b.ScheduledStartDateUtc));
			hasRequiredActivation = !checkActivations || exam.Certification == null;
			if (!hasRequiredActivation)
			{
				List<int> titles = new List<int>();
				foreach (Product product in exam.Certification.Products)
					if (product != null)
						titles.Add(product.ID);
				foreach (ProductActivation activation in ProductActivation.LoadByUser(student.User))
					if ((!activation.ExpirationDate.HasValue || activation.ExpirationDate.Value >= DateTime.Now.Date) && titles.Contains(activation.CDId))
						hasRequiredActivation = true;
			}
		}

		public CertificationExam Exam { get { return exam; } }
		public Guid StudentGuid { get { return student.ID; } }
		public List<ExamSession> Sessions { get { return sessions; } }
		public bool HasRequiredActivation { get { return hasRequiredActivation; } }

		public ExamSession LastSession
		{
			get { return sessions.Count > 0 ? sessions[sessions.Count - 1] : null; }
		}

		public int Attempts
		{
			get { return sessions.FindAll(s => s.DateCompletedUtc.HasValue).Count; }
		}

		/// <summary>
		/// An attempt reached its passing score, or no retake is left.
		/// </summary>
		public bool IsCompleted
		{
			get { return Attempts > 0 && Attempts > exam.AllowedRetakes || sessions.Exists(s => s.DateCompletedUtc.HasValue && s.FinalScore >= s.PassingScore); }
		}

		public bool InScheduledTime
		{
			get { return LastSession != null && DateTime.UtcNow >= LastSession.ScheduledStartDateUtc && DateTime.UtcNow <= LastSession.ScheduledEndDateUtc; }
		}

		public bool IsAvailable
		{
			get { return !IsCompleted && InScheduledTime && HasRequiredActivation; }
		}

		public bool IsNew
		{
			get { return IsAvailable && Attempts == 0; }
		}

		public string Status
		{
			get
			{
				if (IsCompleted)
					return LastSession.FinalScore.HasValue ? string.Format("{0}, score {1:0%}", LastSession.FinalScore >= LastSession.PassingScore ? "Passed" : "Failed", LastSession.FinalScore.Value) : "Completed";
				if (IsAvailable)
					return "Available";
				return LastSession != null ? string.Format("Scheduled {0:g}", LastSession.ScheduledStartDateUtc.ToLocalTime()) : "Not scheduled";
			}
		}

		public string LaunchText
		{
			get { return Attempts > 0 ? "Retake Exam" : "Take Exam"; }
		}

		/// <summary>
		/// Image file name for the state.
		/// </summary>
		public string Icon
		{
			get { return IsCompleted ? "exam_completed.png" : IsAvailable ? "exam_available.png" : "exam.png"; }
		}
	}
}
