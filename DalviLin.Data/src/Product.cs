using System;
using System.Collections.Generic;
using System.Data.SQLite;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// A course title of the catalogue, keyed by its CD number, with its outline file and resource
	/// counts.
	/// </summary>
	public class Product : NotifyClass, ICacheID, IComparable
	{
		internal static ManagedCollection<Product> products;
		internal readonly int id;
		internal ManagedCollection<Certification> certifications;

		public Product(int id)
		{
			this.id = id;
			// Strings start empty rather than null, because ToString reads DisplayTitle.Length and
			// Save writes them as they are.
			Title = DisplayTitle = OutlineFile = LegacyOutlineFile = ISBN = CertGroup = HexColor = MinClientVersion = string.Empty;
		}

		public int ID { get { return id; } }
		public string Title { get; set; }
		public string DisplayTitle { get; set; }
		public string OutlineFile { get; set; }
		public string LegacyOutlineFile { get; set; }
		public Guid OutlineGuid { get; set; }
		public string ISBN { get; set; }
		public bool Suite { get; set; }
		public int CDGroupID { get; set; }
		public string CertGroup { get; set; }
		public bool Hidden { get; set; }
		public string HexColor { get; set; }
		public int Priority { get; set; }
		public string MinClientVersion { get; set; }
		/// <summary>
		/// The CD number whose content and results stand for this title; 0 for none.
		/// </summary>
		public int RedirectedCDID { get; set; }
		public int DemoCount { get; set; }
		public int ExamCount { get; set; }
		public int LessonCount { get; set; }
		public int SimCount { get; set; }
		public int VideoCount { get; set; }

		public string CacheID
		{
			get { return ID.ToString(); }
		}

		/// <summary>
		/// The whole catalogue.
		/// </summary>
		public static ManagedCollection<Product> Products
		{
			get
			{
				// The lock makes concurrent first reads share one catalogue collection.
				lock (typeof(Product))
				{
					if (products == null)
						products = new ManagedCollection<Product>(CommandType.RequestProducts, "", LoadAllProducts);
				}
				return products;
			}
		}

		public ManagedCollection<Certification> Certifications
		{
			get
			{
				lock (this)
				{
					if (certifications == null)
						certifications = new ManagedCollection<Certification>(CommandType.GetCertificationsForProduct, ID.ToString(), delegate { return Certification.LoadCertificationsByCdId(ID); });
				}
				return certifications;
			}
		}

		/// <summary>
		/// Asks the portal for the catalogue when the data client starts.
		/// </summary>
		public static void PerformInitCommand()
		{
			ManagedCollection<Product>.PerformCommand(CommandType.RequestProducts, "", null);
		}

		public int GetRedirectedCDID()
		{
			// For example, ID 12 with RedirectedCDID 30 gives 30, and with RedirectedCDID 0 gives
			// 12.
			return RedirectedCDID != 0 ? RedirectedCDID : ID;
		}

		/// <summary>
		/// Counts the title's resources kept here by kind, when any are kept.
		/// </summary>
		public void FixProductResourceCounts()
		{
			// Keyed by the first character of ResourceType. Rows with a null or empty type are
			// skipped.
			Dictionary<char, int> counts = new Dictionary<char, int>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader("SELECT r.ResourceType, COUNT(*) FROM Resources r INNER JOIN OutlineResourceLink l ON l.ResourceGuid = r.ResourceGuid WHERE l.OutlineGuid = ? GROUP BY r.ResourceType", OutlineGuid.ToString()))
					while (reader.Read())
						if (!reader.IsDBNull(0) && reader.GetString(0).Length > 0)
							counts[reader.GetString(0)[0]] = reader.GetInt32(1);
			}
			// When no linked resources are kept locally, the counts already held are left
			// unchanged rather than zeroed.
			if (counts.Count == 0)
				return;
			int count;
			SimCount = counts.TryGetValue('S', out count) ? count : 0;
			ExamCount = counts.TryGetValue('E', out count) ? count : 0;
			LessonCount = counts.TryGetValue('T', out count) ? count : 0;
			VideoCount = counts.TryGetValue('V', out count) ? count : 0;
			// Resource types D and A both count as demos, so 3 D and 2 A give 5. Letters other
			// than S, E, T, V, D and A are not counted.
			DemoCount = (counts.TryGetValue('D', out count) ? count : 0) + (counts.TryGetValue('A', out count) ? count : 0);
		}

		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO Products (ID, Title, DisplayTitle, OutlineFile, LegacyOutlineFile, OutlineGuid, ISBN, Suite, CDGroupID, CertGroup, Hidden, HexColor, Priority, MinClientVersion, RedirectedCDID, DemoCount, ExamCount, LessonCount, SimCount, VideoCount) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
				ID, Title, DisplayTitle, OutlineFile, LegacyOutlineFile, OutlineGuid.ToString(), ISBN, Suite, CDGroupID, CertGroup, Hidden, HexColor, Priority, MinClientVersion, RedirectedCDID, DemoCount, ExamCount, LessonCount, SimCount, VideoCount);
			// Caching after the write makes LoadById return this same instance from now on.
			PortalObjectCache.CacheObject(this);
		}

		public static Product LoadById(int productId)
		{
			// The cache is checked first, so the database is read only for titles not yet kept in
			// memory.
			Product product = (Product)PortalObjectCache.RetrieveObject(typeof(Product), productId.ToString());
			if (product == null)
			{
				Product[] found = Load("SELECT * FROM Products WHERE ID = ?", productId);
				product = found.Length > 0 ? found[0] : null;
			}
			return product;
		}

		public static Product[] LoadAllProducts()
		{
			return Load("SELECT * FROM Products ORDER BY Title");
		}

		internal static Product[] Load(string query, params object[] parameters)
		{
			List<Product> found = new List<Product>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(query, parameters))
				{
					while (reader.Read())
					{
						Product product = new Product(Convert.ToInt32(reader["ID"]));
						Product cached = (Product)PortalObjectCache.RetrieveObject(typeof(Product), product.CacheID);
						// A cached instance wins over the stored row, so callers share one object
						// per ID and in-memory values are not overwritten by the row.
						if (cached != null)
						{
							found.Add(cached);
							continue;
						}
						product.Title = User.Text(reader["Title"]);
						product.DisplayTitle = User.Text(reader["DisplayTitle"]);
						product.OutlineFile = User.Text(reader["OutlineFile"]);
						product.LegacyOutlineFile = User.Text(reader["LegacyOutlineFile"]);
						product.OutlineGuid = User.ToGuid(reader["OutlineGuid"]);
						product.ISBN = User.Text(reader["ISBN"]);
						product.Suite = Convert.ToBoolean(reader["Suite"]);
						product.CDGroupID = Convert.ToInt32(reader["CDGroupID"]);
						product.CertGroup = User.Text(reader["CertGroup"]);
						product.Hidden = Convert.ToBoolean(reader["Hidden"]);
						product.HexColor = User.Text(reader["HexColor"]);
						product.Priority = Convert.ToInt32(reader["Priority"]);
						product.MinClientVersion = User.Text(reader["MinClientVersion"]);
						product.RedirectedCDID = Convert.ToInt32(reader["RedirectedCDID"]);
						product.DemoCount = Convert.ToInt32(reader["DemoCount"]);
						product.ExamCount = Convert.ToInt32(reader["ExamCount"]);
						product.LessonCount = Convert.ToInt32(reader["LessonCount"]);
						product.SimCount = Convert.ToInt32(reader["SimCount"]);
						product.VideoCount = Convert.ToInt32(reader["VideoCount"]);
						PortalObjectCache.CacheObject(product);
						found.Add(product);
					}
				}
			}
			return found.ToArray();
		}

		public int CompareTo(object obj)
		{
			Product other = obj as Product;
			// Anything that is not a Product compares as smaller. Titles compare in the current
			// culture, ignoring case.
			return other == null ? 1 : string.Compare(Title, other.Title, StringComparison.CurrentCultureIgnoreCase);
		}

		public override string ToString()
		{
			return DisplayTitle.Length > 0 ? DisplayTitle : Title;
		}
	}

	/// <summary>
	/// A user's right to a title, possibly a trial and possibly expiring.
	/// </summary>
	public class ProductActivation : NotifyClass, ICacheID
	{
		internal readonly string id;

		public ProductActivation(string id)
		{
			this.id = id;
		}

		public string ID { get { return id; } }
		public Guid UserGuid { get; set; }
		public int CDId { get; set; }
		public DateTime? ExpirationDate { get; set; }
		public bool IsTrial { get; set; }
		/// <summary>
		/// The license the activation was given from; 0 for none.
		/// </summary>
		public int LicenseID { get; set; }

		public string CacheID
		{
			get { return ID; }
		}

		public Product Product
		{
			// Looked up on every read, not kept. Null when the CD number is not in the catalogue.
			get { return Product.LoadById(CDId); }
		}

		public string DisplayTitle
		{
			get
			{
				Product product = Product;
				// Falls back to the bare CD number when the title is unknown.
				return product != null ? product.ToString() : CDId.ToString();
			}
		}

		public int GetRedirectedCDID()
		{
			Product product = Product;
			return product != null ? product.GetRedirectedCDID() : CDId;
		}

		/// <summary>
		/// The title's resources in outline order (the report browser's resource filter lists them).
		/// </summary>
		public Resource[] Resources
		{
			// Uses the redirected CD number, so a redirected title lists the target's resources.
			get { return Resource.LoadResourcesByCDId(GetRedirectedCDID(), new char[0]); }
		}

		public override string ToString()
		{
			return DisplayTitle;
		}

		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO ProductActivations (ID, UserGuid, CDId, ExpirationDate, IsTrial, LicenseID) VALUES (?, ?, ?, ?, ?, ?)",
				ID, UserGuid.ToString(), CDId, User.Encode(ExpirationDate), IsTrial, LicenseID);
			PortalObjectCache.CacheObject(this);
		}

		/// <summary>
		/// Drops the activations stored for a user before the portal sends them anew.
		/// </summary>
		public static void ClearActivations(Guid userGuid)
		{
			// Only the stored rows go; instances already in PortalObjectCache are untouched.
			LocalDB.Current.ExecuteNonQuery("DELETE FROM ProductActivations WHERE UserGuid = ?", userGuid.ToString());
		}

		public static ProductActivation[] LoadByUser(User user)
		{
			List<ProductActivation> activations = new List<ProductActivation>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader("SELECT ID, UserGuid, CDId, ExpirationDate, IsTrial, LicenseID FROM ProductActivations WHERE UserGuid = ?", user.ID.ToString()))
				{
					while (reader.Read())
					{
						// As in Product.Load, an activation already cached is returned instead of
						// one built from the row.
						ProductActivation activation = (ProductActivation)PortalObjectCache.RetrieveObject(typeof(ProductActivation), reader.GetString(0));
						if (activation == null)
						{
							activation = new ProductActivation(reader.GetString(0))
							{
								UserGuid = new Guid(reader.GetString(1)),
								CDId = reader.GetInt32(2),
								ExpirationDate = User.Decode(reader[3]),
								IsTrial = reader.GetBoolean(4),
								LicenseID = reader.GetInt32(5)
							};
							PortalObjectCache.CacheObject(activation);
						}
						activations.Add(activation);
					}
				}
			}
			return activations.ToArray();
		}
	}

	/// <summary>
	/// Seats of some titles given to a school or company; activations made from it take seat
	/// numbers from MinIndex to MaxIndex.
	/// </summary>
	public class License : NotifyClass, ICacheID
	{
		internal readonly int id;
		internal ManagedCollection<User> activatedUsers;

		public License(int id)
		{
			this.id = id;
			Description = CDIDList = string.Empty;
		}

		public int ID { get { return id; } }
		public Guid EntityGuid { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// The titles' CD numbers separated by commas.
		/// </summary>
		public string CDIDList { get; set; }
		public DateTime? ExpirationDate { get; set; }
		public int? ExpirationMonths { get; set; }
		public int MinIndex { get; set; }
		public int MaxIndex { get; set; }
		public int ActivationsUsed { get; set; }
		public bool Deleted { get; set; }

		public string CacheID
		{
			get { return ID.ToString(); }
		}

		public int ActivationsRemaining
		{
			// For example, seats 1 to 10 with 4 used leave 6. The result goes negative when more
			// are used than the range holds.
			get { return MaxIndex - MinIndex + 1 - ActivationsUsed; }
		}

		public Establishment Establishment
		{
			// A school is tried first, then a company. Null when the entity is neither.
			get { return (Establishment)School.LoadById(EntityGuid) ?? Company.LoadById(EntityGuid); }
		}

		public Product[] Titles
		{
			get
			{
				List<Product> titles = new List<Product>();
				// Empty entries are dropped, so "12,,30" gives titles 12 and 30. Numbers not in
				// the catalogue are skipped, and a non-numeric entry makes Convert.ToInt32 throw.
				foreach (string cdid in CDIDList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					Product product = Product.LoadById(Convert.ToInt32(cdid));
					if (product != null)
						titles.Add(product);
				}
				return titles.ToArray();
			}
		}

		public ManagedCollection<User> ActivatedUsers
		{
			get
			{
				lock (this)
				{
					if (activatedUsers == null)
						activatedUsers = new ManagedCollection<User>(CommandType.GetActivationsForLicense, ID.ToString(),
							delegate { return User.LoadUsersByQuery("SELECT DISTINCT Users.* FROM Users INNER JOIN ProductActivations ON ProductActivations.UserGuid = Users.ID WHERE ProductActivations.LicenseID = ?", false, ID); });
				}
				return activatedUsers;
			}
		}

		public PortalObject ToPortalObject(params string[] propertyNames)
		{
			// ObjectType comes from the class name, so "License" must be a PortalObjectType
			// member.
			return PortalObjectConverter.ToPortalObject(this, propertyNames);
		}

		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO Licenses (ID, EntityGuid, Description, CDIDList, ExpirationDate, ExpirationMonths, MinIndex, MaxIndex, ActivationsUsed, Deleted) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
				ID, EntityGuid.ToString(), Description, CDIDList, User.Encode(ExpirationDate), ExpirationMonths, MinIndex, MaxIndex, ActivationsUsed, Deleted);
			PortalObjectCache.CacheObject(this);
		}

		public static License LoadById(int licenseId)
		{
			// Unlike Product.LoadById, this always queries the database. Load still returns the
			// cached instance for the ID when there is one.
			License[] found = Load("SELECT * FROM Licenses WHERE ID = ?", licenseId);
			return found.Length > 0 ? found[0] : null;
		}

		public static License[] LoadByEntity(Guid entityGuid)
		{
			// Licenses marked deleted are left out.
			return Load("SELECT * FROM Licenses WHERE EntityGuid = ? AND Deleted = 0", entityGuid.ToString());
		}

		internal static License[] Load(string query, params object[] parameters)
		{
			List<License> found = new List<License>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(query, parameters))
				{
					while (reader.Read())
					{
						License license = (License)PortalObjectCache.RetrieveObject(typeof(License), reader["ID"].ToString());
						if (license == null)
						{
							license = new License(Convert.ToInt32(reader["ID"]))
							{
								EntityGuid = User.ToGuid(reader["EntityGuid"]),
								Description = User.Text(reader["Description"]),
								CDIDList = User.Text(reader["CDIDList"]),
								ExpirationDate = User.Decode(reader["ExpirationDate"]),
								ExpirationMonths = reader["ExpirationMonths"] is DBNull ? (int?)null : Convert.ToInt32(reader["ExpirationMonths"]),
								MinIndex = Convert.ToInt32(reader["MinIndex"]),
								MaxIndex = Convert.ToInt32(reader["MaxIndex"]),
								ActivationsUsed = Convert.ToInt32(reader["ActivationsUsed"]),
								Deleted = Convert.ToBoolean(reader["Deleted"])
							};
							PortalObjectCache.CacheObject(license);
						}
						found.Add(license);
					}
				}
			}
			return found.ToArray();
		}
	}

	/// <summary>
	/// A license for SCORM packages of a title.
	/// </summary>
	public class SCORMLicense
	{
		public string ID { get; set; }
		public Guid EntityGuid { get; set; }
		public int CDId { get; set; }
		public DateTime? ExpirationDate { get; set; }

		public void Save()
		{
			// SCORM licenses are not put in PortalObjectCache. ToSCORMLicense always builds a new
			// instance.
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO SCORMLicenses (ID, EntityGuid, CDId, ExpirationDate) VALUES (?, ?, ?, ?)",
				ID, EntityGuid.ToString(), CDId, User.Encode(ExpirationDate));
		}

		/// <summary>
		/// Drops an establishment's SCORM licenses before the portal sends them anew.
		/// </summary>
		public static void ClearLicenses(Guid entityGuid)
		{
			LocalDB.Current.ExecuteNonQuery("DELETE FROM SCORMLicenses WHERE EntityGuid = ?", entityGuid.ToString());
		}
	}
}
