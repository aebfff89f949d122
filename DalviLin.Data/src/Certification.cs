using System;
using System.Collections.Generic;
using System.Data.SQLite;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// Represents a Certification
	/// </summary>
	public class Certification : GlobalCommon.NotifyClass, ICacheID, IComparable
	{
		internal Guid certificationID;
		internal Guid examFormGuid;
		internal string examTitle = string.Empty;
		internal string examDescription = string.Empty;
		internal bool reportScores;
		internal DateTime modified = DateTime.Now;
		internal ManagedCollection<Product> products;

		/// <summary/>
		public Certification(Guid id)
		{
			this.certificationID = id;
		}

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
			// Null or a non-Certification sorts this instance after it (returns 1). Otherwise only
			// the ID is compared, so two instances with the same ID compare as equal.
			if (obj != null && obj is Certification)
			{
				if ((object)this == obj) return 0;
				// sort by ID, all else is equal
				return this.ID.CompareTo(((Certification)obj).ID);
			}

			return 1;
		}

		/// <summary>
		/// Gets the ID as a globally unique identifier
		/// </summary>
		public Guid ID
		{
			get
			{
				return this.certificationID;
			}
		}

		/// <summary/>
		public Guid EquivalentExamFormGuid
		{
			get
			{
				return this.examFormGuid;
			}
			set
			{
				this.examFormGuid = value;

				this.DoPropertyChanged("EquivalentExamFormGuid");
			}
		}

		/// <summary/>
		public string ExamTitle
		{
			get
			{
				return this.examTitle;
			}
			set
			{
				this.examTitle = value;
				this.DoPropertyChanged("ExamTitle");
			}
		}

		/// <summary/>
		public string ExamDescription
		{
			get
			{
				return this.examDescription;
			}
			set
			{
				this.examDescription = value;
				this.DoPropertyChanged("ExamDescription");
			}
		}

		/// <summary>
		/// Returns true if this certification should report SCORM data such as score, status (passed, failed), etc.
		/// </summary>
		public bool ReportScores
		{
			get
			{
				return reportScores;
			}
			set
			{
				reportScores = value;
				this.DoPropertyChanged("ReportScores");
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

		/// <summary>
		/// Gets the an instance of ManagedCollection&lt;Product&gt; which represents the products to which this certification is linked
		/// </summary>
		public ManagedCollection<Product> Products
		{
			get
			{
				// The lock makes concurrent first reads create a single collection. The collection
				// reads rows through LoadLinkedProducts and requests more from the portal with
				// GetProductCertificationById, keyed by this ID.
				lock (this)
					if (this.products == null)
						this.products = new ManagedCollection<Product>(CommandType.GetProductCertificationById, this.ID.ToString(), new ManagedCollection<Product>.LoadObjectsByQuery(this.LoadLinkedProducts));
				return this.products;
			}
		}

		/// <summary>
		/// Gets all products required in order to Sim this certification. Returns a zero length array if none.
		/// </summary>
		/// <returns></returns>
		public Product[] RequiredSimPackages
		{
			get
			{
				var products = new List<Product>();


				// The database lock is held for the whole read, and Product.LoadById runs inside
				// it. Only links flagged sim_package_required = 1 are returned.
				lock (LocalDB.Current)
				{
					using (var reader = LocalDB.Current.ExecuteReader(
						"SELECT product_id FROM product_certification WHERE certification_id='"
						+ this.ID 
						+ "' AND sim_package_required = 1"))

					while (reader.Read()) products.Add(Product.LoadById(reader.GetInt32(0)));
				}

				return products.ToArray();
			}
		}

		private Product[] LoadLinkedProducts()
		{
			var products = new List<Product>();

			lock (LocalDB.Current)
			{
				using (var reader = LocalDB.Current.ExecuteReader("SELECT product_id FROM product_certification WHERE certification_id='" + this.ID + "'"))
					while (reader.Read())
						products.Add(Product.LoadById(reader.GetInt32(0)));
			}

			return products.ToArray();
		}

		/// <summary>
		/// Saves this object to the portal's local database
		/// </summary>
		public void Save()
		{
			// INSERT OR REPLACE overwrites the existing row for this certification_id, so saving
			// twice updates rather than duplicates. Quotes are doubled for the SQL literal, e.g.
			// O'Brien becomes O''Brien. report_scores is stored as 0 or 1.
			LocalDB.Current.ExecuteNonQuery(String.Format("INSERT OR REPLACE INTO certification (certification_id, equivalent_exam_form_guid, exam_title, exam_description, report_scores, modified) VALUES ('{0}', '{1}', '{2}', '{3}', {4}, '{5}')",
				this.ID,
				this.EquivalentExamFormGuid,
				this.ExamTitle.Replace("'", "''"),
				this.ExamDescription.Replace("'", "''"),
				Convert.ToInt32(this.ReportScores),
				GlobalCommon.TimeStamp.Encode(this.Modified)));
			// Caching after the write makes later LoadById calls return this same instance.
			PortalObjectCache.CacheObject(this);
		}

		/// <summary>
		/// When an instance with the same ID is already cached, the freshly read copy is discarded
		/// and the cached one is returned unchanged. Values just read from the database therefore
		/// never overwrite a live object.
		/// </summary>
		private static Certification TestAndCache(Certification certification)
		{
			// always check cache to ensure all objects share a common reference
			var cachedObject = (Certification)PortalObjectCache.RetrieveObject(typeof(Certification), certification.CacheID);
			if (cachedObject == null) PortalObjectCache.CacheObject(certification);

			return cachedObject ?? certification;
		}

		/// <summary>
		/// Loads the Certification with the specified Guid from the portal's local database. Returns null if no Certification is found.
		/// </summary>
		/// <param name="certificationId"></param>
		/// <returns></returns>
		public static Certification LoadById(Guid certificationId)
		{
			// The cache is consulted first and the database only on a miss. Null is returned when
			// neither has the ID.
			var certification = (Certification)PortalObjectCache.RetrieveObject(typeof(Certification), certificationId.ToString());

			if (certification == null)
			{
				lock (LocalDB.Current)
				using (var reader = LocalDB.Current.ExecuteReader("SELECT * FROM certification WHERE certification_id='" + certificationId + "'"))
					if (reader.Read()) certification = LoadCertificationsFromReader(reader);
			}

			return certification;
		}
		
		/// <summary>
		/// Columns are read by position: 0 id, 1 exam form guid, 2 title, 3 description, 4
		/// report_scores, 5 modified. This is the same order Save writes.
		/// </summary>
		private static Certification LoadCertificationsFromReader(SQLiteDataReader reader)
		{
			var crt = new Certification(new Guid(reader.GetString(0)))
			{
				examFormGuid = new Guid(reader.GetString(1)),
				examTitle = reader.GetString(2),
				examDescription = reader.GetString(3),
				reportScores = reader.GetInt32(4) > 0,
			};

			// A NULL modified column keeps the field's initial DateTime.Now.
			if (!reader.IsDBNull(5)) crt.modified = GlobalCommon.TimeStamp.Decode(reader.GetString(5));

			return TestAndCache(crt);
		}

		/// <summary>
		/// Loads all Certifications linked to the product with the specified D Number from the portal's local database. Returns a zero length array if no Certifications found.
		/// </summary>
		/// <param name="cdid"></param>
		/// <returns></returns>
		public static Certification[] LoadCertificationsByCdId(int cdid)
		{
			var list = new List<Certification>();

			lock (LocalDB.Current)
			using (var reader = LocalDB.Current.ExecuteReader("SELECT certification.* FROM certification INNER JOIN product_certification ON certification.certification_id=product_certification.certification_id WHERE product_certification.product_id=?", cdid))
				while (reader.Read())
					list.Add(LoadCertificationsFromReader(reader));

			return list.ToArray();
		}

		/// <summary>
		/// Saves a link between the D Number and Certification in the portal's local database
		/// </summary>
		/// <param name="set"></param>
		/// <param name="cdid"></param>
		/// <param name="certificationGuid"></param>
		/// <param name="simPackageRequired"></param>
		public static void SaveProductLink(ObjectSet set, int cdid, Guid certificationGuid, int simPackageRequired)
		{
			// A conflicting row is replaced instead of failing, so re-linking updates the
			// sim_package_required value.
			string sql = string.Format("INSERT OR REPLACE INTO product_certification (product_id, certification_id, sim_package_required) VALUES ({0}, '{1}', {2});",
				cdid,
				certificationGuid,
				simPackageRequired);


			LocalDB.Current.ExecuteNonQuery(sql);
		}

		/// <summary>
		/// Returns all certifications currently in the portal's local database
		/// </summary>
		/// <returns></returns>
		public static Certification[] LoadAllCertifications()
		{
			var certificationList = new List<Certification>();

			lock (LocalDB.Current)
			using (var reader = LocalDB.Current.ExecuteReader("SELECT * FROM certification"))
				while (reader.Read())
					certificationList.Add(LoadCertificationsFromReader(reader));

			return certificationList.ToArray();
		}
	}
}
