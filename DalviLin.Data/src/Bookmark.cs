/*
 * Represents a user's bookmark into an outline file, stored as a row of the local SQLite Bookmarks
 * table and shared through PortalObjectCache. Save writes a row and caches the object. Load reads
 * the rows for a user and outline and returns the already-cached instance for any known ID, so
 * callers see one object per bookmark. The resource index is stored in a fixed-width hex form and
 * converted back to decimal when read.
 */
using System;
using System.Data;
using System.Collections;
using System.Xml;
using System.Data.SQLite;
using System.Text;

using GlobalCommon;

namespace DalviLin.Data
{
	public class Bookmark : NotifyClass, ICacheID, ISearchMatch, IComparable
	{
		#region Private members

		Guid _id = Guid.NewGuid();
		Guid _userGuid;
		string _outlineFile = string.Empty;
		string _title = string.Empty;
		string _resourceIndex = string.Empty;
		string _href = string.Empty;
		bool _deleted;

		#endregion

		public Bookmark()
		{
		}

		public Guid ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public Guid UserGuid
		{
			get { return _userGuid; }
			set { _userGuid = value; DoPropertyChanged("UserGuid"); }
		}

		public string OutlineFile
		{
			get { return _outlineFile; }
			// Stored in lowercase and never null, so the saved outline name does not depend on
			// letter case.
			set { _outlineFile = value == null ? "" : value.ToLower(); DoPropertyChanged("OutlineFile"); }
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; DoPropertyChanged("Title"); }
		}
		
		public string ResourceIndex
		{
			get { return _resourceIndex; }
			set { _resourceIndex = value; DoPropertyChanged("ResourceIndex"); }
		}
		
		public string HRef
		{
			get { return _href; }
			set { _href = value; DoPropertyChanged("HRef"); }
		}
		
		public bool Deleted
		{
			get { return _deleted; }
			set { _deleted = value; DoPropertyChanged("Deleted"); }
		}

		/// <summary>
		/// The column order here must match FillObject's indexes. Quotes in text values are doubled
		/// to escape them inside the SQL literals. INSERT OR REPLACE overwrites an existing row
		/// that has the same key.
		/// </summary>
		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery(string.Format("INSERT OR REPLACE INTO Bookmarks VALUES('{0}','{1}','{2}','{3}','{4}','{5}',{6})",
				ID,
				UserGuid,
				OutlineFile.Replace("'","''"),
				Title.Replace("'","''"),
				FixResourceIndex(ResourceIndex),
				HRef.Replace("'","''"),
				Convert.ToInt32(Deleted)));

			PortalObjectCache.CacheObject(this);
		}

		/// <summary>
		/// Fills the object through the property setters, so each field raises PropertyChanged as
		/// it is set.
		/// </summary>
		static void FillObject(Bookmark t, IDataRecord record)
		{
			t.ID = new Guid(record.GetString(0));
			t.UserGuid = new Guid(record.GetString(1));
			t.OutlineFile = record.GetString(2);
			t.Title = record.GetString(3);
			t.ResourceIndex = ReverseResourceIndex(record.GetString(4));
			t.HRef = record.GetString(5);
			t.Deleted = Convert.ToBoolean(record.GetInt32(6));
		}

		/// <summary>
		/// Returns the already-cached bookmark with the same ID and discards the freshly read one,
		/// so callers get the instance that holds any edits made so far.
		/// </summary>
		static Bookmark AddCache(Bookmark bookmark)
		{
			Bookmark cached = (Bookmark)PortalObjectCache.RetrieveObject(typeof(Bookmark), bookmark.CacheID);
			
			if (cached == null)
				PortalObjectCache.CacheObject(bookmark);

			return cached ?? bookmark;
	
		}

		public static Bookmark[] Load(User user, string outlineFile)
		{
			ArrayList bookmarks = new ArrayList();
			lock (LocalDB.Current)
			{
				string selectStatement = string.Format("SELECT * FROM Bookmarks WHERE UserGuid='{0}' AND OutlineFile='{1}'",
					user.ID, outlineFile == null ? outlineFile : outlineFile.Replace("'","''"));

				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(selectStatement))
				{
					while (reader.Read())
					{
						Bookmark t = new Bookmark();
						FillObject(t, reader);
						bookmarks.Add(AddCache(t));
					}
				}
			}
			return (Bookmark[])bookmarks.ToArray(typeof(Bookmark));
		}

		/// <summary>
		/// Writes each dotted section as four uppercase hex digits; for example, 1.10.255 becomes
		/// 0001.000A.00FF. Empty input gives empty output, and a section that is not a number
		/// throws FormatException.
		/// </summary>
		internal static string FixResourceIndex(string resourceIndex)
		{
			string fixedResIndex = string.Empty;
			if (resourceIndex.Length > 0)
			{
				string[] sections = resourceIndex.Split('.');
				foreach (string s in sections)
					fixedResIndex += Convert.ToInt32(s).ToString("X4") + ".";
			}
			return fixedResIndex.TrimEnd('.');
		}

		/// <summary>
		/// Reverses FixResourceIndex: 0001.000A.00FF becomes 1.10.255.
		/// </summary>
		static string ReverseResourceIndex(string resourceIndex)
		{
			string ReverseResIndex = string.Empty;
			if (resourceIndex.Length > 0)
			{
				string[] sections = resourceIndex.Split('.');
				foreach (string s in sections)
					ReverseResIndex += Convert.ToInt32(s, 16) + ".";
			}
			return ReverseResIndex.TrimEnd('.');
		}


		#region ISearchMatch Members

		/// <summary>
		/// The title is lowercased before the test, so only a lowercase searchString can match it.
		/// The resource index test is case-sensitive.
		/// </summary>
		public bool IsMatch(string searchString)
		{
			return ResourceIndex.Contains(searchString) ||
				Title.ToLower().Contains(searchString);
		}

		#endregion

		/// <summary>
		/// Reads the outline, resourceIndex and guid attributes from the node, each defaulting to
		/// empty. Returns true when a row for this user and outline has the same resource index or
		/// the same ID.
		/// </summary>
		public static bool Exists(User user, string outlineFile, XmlNode node)
		{
			string outline = node.Attributes["outline"] != null ? node.Attributes["outline"].Value : "";
			string resourceIndex = node.Attributes["resourceIndex"] != null ? node.Attributes["resourceIndex"].Value : "";
			string guid = node.Attributes["guid"] != null ? node.Attributes["guid"].Value : "";
		
			string selectStatement = string.Format("SELECT * FROM Bookmarks WHERE UserGuid='{0}' AND OutlineFile='{1}' AND (ResourceIndex='{2}' OR ID='{3}' OR (ResourceIndex='{2}' AND HRef='{4}'))",
				user.ID, outlineFile == null ? outlineFile : outlineFile.Replace("'","''"), FixResourceIndex(resourceIndex), guid.Replace("'","''"), outline.Replace("'","''"));

			lock (LocalDB.Current)
			{
				using (IDataReader reader = LocalDB.Current.ExecuteReader(selectStatement))
					return reader.Read();
			}
		}

		#region ICacheID Members

		public string CacheID
		{
			get { return ID.ToString(); }
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Orders by resource index text, then title, then ID, so two bookmarks compare as equal
		/// only when they share an ID. obj must be a Bookmark or the cast throws.
		/// </summary>
		public int CompareTo(object obj)
		{
			int sort = ResourceIndex.CompareTo(((Bookmark)obj).ResourceIndex);
	
			if (sort == 0)
				sort = Title.CompareTo(((Bookmark)obj).Title);

			if (sort == 0)
				sort = CacheID.CompareTo(((Bookmark)obj).CacheID);

			return sort;
		}
		#endregion
	}
}
