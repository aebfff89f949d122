using System;
using System.Collections.Generic;
using System.Data.SQLite;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// Represents an Exam within the context of certification and class. A class may be configured for more than one CertificationExam allowing for different classes to test on the same certification using different certification event IDs.
	/// </summary>
	public class CertificationExam : GlobalCommon.NotifyClass, ICacheID, IComparable
	{
		internal Guid id;
		internal Guid certificationID;
		internal Certification certification;
		internal Guid classGuid;
		internal Class @class;
		internal ManagedCollection<ExamSession> examSessions;
		internal byte allowedRetakes;
		internal bool proctored;
		internal DateTime modified;

		/// <summary/>
		public CertificationExam(Guid id)
		{
			this.id = id;
		}

		/// <summary/>
		private CertificationExam() { }

		/// <summary>
		/// A string that uniquely identifies the object within its type; used for caching such as <see cref="PortalObjectCache"/>
		/// </summary>
		public string CacheID
		{
			get
			{
				return this.ID.ToString();
			}
		}

		/// <seealso cref="System.IComparable"/>
		public int CompareTo(object obj)
		{
			if (obj != null && obj is CertificationExam)
			{
				if ((object)this == obj) return 0;
				// sort by ID, all else is equal
				return this.ID.CompareTo(((CertificationExam)obj).ID);
			}

			return 1;
		}

		/// <summary>
		/// Gets the ID as a globally unique identifier.
		/// </summary>
		public Guid ID
		{
			get
			{
				return this.id;
			}
		}

		/// <summary/>
		public Guid CertificationGuid
		{
			set
			{
				// Clearing the loaded Certification forces the next read to load the new one. Both
				// notifications are raised so bindings on Certification refresh too.
				this.certificationID = value;
				this.certification = null;

				this.DoPropertyChanged("CertificationGuid");
				this.DoPropertyChanged("Certification");
			}
			get
			{
				return this.certificationID;
			}
		}

		/// <summary>
		/// Gets the Certification related to this CertificationExam
		/// </summary>
		public Certification Certification
		{
			get
			{
				lock (this)
				{
					// If LoadById returns null, the field stays null and the load is retried on
					// every read.
					if (this.certification == null) this.certification = Certification.LoadById(this.CertificationGuid);
				}
				
				return this.certification;
			}
		}

		/// <summary/>
		public Guid ClassGuid
		{
			set
			{
				this.classGuid = value;
				this.@class = null;
				this.DoPropertyChanged("ClassGuid");
				this.DoPropertyChanged("Class");
			}
			
			get
			{
				return this.classGuid;
			}
		}

		/// <summary>
		/// Gets the Class related to this CertificationExam
		/// </summary>
		public Class Class
		{
			get
			{
				lock (this)
				{
					if (this.@class == null) this.@class = Class.LoadById(this.ClassGuid);
				}
				
				return this.@class;
			}
		}

		/// <summary>
		/// Gets a ManagedCollection of ExamSession objects related to this CertificationExam
		/// </summary>
		public ManagedCollection<ExamSession> ExamSessions
		{
			get
			{
				// Created once under the lock. Sessions come from the local database by this
				// exam's ID, and the portal is asked with GetExamSessionsForCertificationExam.
				lock (this)
					if (this.examSessions == null)
						this.examSessions = new ManagedCollection<ExamSession>(CommandType.GetExamSessionsForCertificationExam, this.ID.ToString(), new ManagedCollection<ExamSession>.LoadObjectsByQuery(this.LoadExamSessions));
				return this.examSessions;
			}
		}

		/// <summary/>
		public byte AllowedRetakes
		{
			get
			{
				return this.allowedRetakes;
			}
			set
			{
				this.allowedRetakes = value;
				this.DoPropertyChanged("AllowedRetakes");
			}
		}

		/// <summary>
		/// Returns true if the CertificationExam allow proctoring.
		/// </summary>
		public bool Proctored
		{
			get
			{
				return this.proctored;
			}
			set
			{
				this.proctored = value;
				this.DoPropertyChanged("Proctored");
			}
		}

		/// <summary/>
		public DateTime Modified
		{
			get
			{
				return this.modified;
			}
			set
			{
				this.modified = value;
			}
		}

		private ExamSession[] LoadExamSessions()
		{
			return ExamSession.LoadExamSessionsByCertificationExam(ID);
		}

		/// <summary>
		/// Loads all CertificationExams related to the specified Class. Returns a zero length array if none are found.
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static CertificationExam[] LoadExamsByClass(Class c)
		{
			var exams = new List<CertificationExam>();

			lock (LocalDB.Current)
			using (var reader = LocalDB.Current.ExecuteReader(String.Format("SELECT * FROM certification_exams WHERE class_id='{0}'", c.ID)))
				while (reader.Read())
					exams.Add(LoadCertificationExamFromReader(reader));

			return exams.ToArray();
		}

		/// <summary>
		/// The value is quote-escaped but the column name is inserted as is, so callers must pass a
		/// fixed column name.
		/// </summary>
		private static CertificationExam LoadCertificationExamFromReader(string column, string value)
		{
			lock (LocalDB.Current)
			using (var reader = LocalDB.Current.ExecuteReader("SELECT * FROM certification_exams WHERE " + column + "='" + value.Replace("'", "''") + "'"))
				if (reader.Read()) 
					return LoadCertificationExamFromReader(reader);

			return null;
		}

		/// <summary>
		/// Columns are read by position: 0 id, 1 certification id, 2 class id, 3 allowed_retakes, 4
		/// proctored, 5 modified. This matches Save's column order.
		/// </summary>
		private static CertificationExam LoadCertificationExamFromReader(SQLiteDataReader reader)
		{
			var ce = new CertificationExam();
			ce.id = new Guid(reader.GetString(0));
			ce.certificationID = new Guid(reader.GetString(1));
			ce.classGuid = new Guid(reader.GetString(2));
			// Read as a byte, so stored values must lie in 0 to 255, the range of AllowedRetakes.
			ce.allowedRetakes = reader.GetByte(3);
			ce.proctored = Convert.ToBoolean(reader.GetInt32(4));
			// A NULL modified column leaves the DateTime default.
			if (!reader.IsDBNull(5)) ce.modified = GlobalCommon.TimeStamp.Decode(reader.GetString(5));
			
			return TestAndCache(ce);
		}

		/// <summary>
		/// Returns the cached instance when one exists, so every caller shares one object per ID
		/// and freshly read values are dropped.
		/// </summary>
		private static CertificationExam TestAndCache(CertificationExam certificationExam)
		{
			// always check cache to ensure all items share a common reference
			var cachedObject = (CertificationExam)PortalObjectCache.RetrieveObject(typeof(CertificationExam), certificationExam.ID.ToString());
			if (cachedObject == null) PortalObjectCache.CacheObject(certificationExam);
			return cachedObject ?? certificationExam;
		}

		/// <summary>
		/// Loads the CertificationExam with the specified Guid.  Returns null if no CertificationExam is found.
		/// </summary>
		/// <param name="examId"></param>
		/// <returns></returns>
		public static CertificationExam LoadById(Guid examId)
		{
			// The cache is tried first and the database only on a miss; null is returned if
			// neither has the ID.
			var examObject = (CertificationExam)PortalObjectCache.RetrieveObject(typeof (CertificationExam), examId.ToString());

			if (examObject == null) examObject = LoadCertificationExamFromReader("certification_exam_id", examId.ToString());

			return examObject;
		}

		/// <summary>
		/// Save this object to the portal's local database.
		/// </summary>
		public void Save()
		{
			// INSERT OR REPLACE keyed on certification_exam_id. Proctored is stored as 0 or 1.
			LocalDB.Current.ExecuteNonQuery(String.Format("INSERT OR REPLACE INTO certification_exams (certification_exam_id, certification_id, class_id, allowed_retakes, proctored, modified) VALUES ('{0}', '{1}', '{2}', {3}, {4}, '{5}')",
				this.ID,
				this.CertificationGuid,
				this.ClassGuid,
				this.AllowedRetakes,
				Convert.ToInt32(this.Proctored),
				GlobalCommon.TimeStamp.Encode(this.Modified)));
			PortalObjectCache.CacheObject(this);
		}
	}
}
