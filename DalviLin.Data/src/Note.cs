/*
 * Stores one user's note for one href in the local SQLite Note table and shares loaded notes
 * through PortalObjectCache under a key built from the user and the href. Save writes the row and
 * caches the instance. Load reads a row and returns any instance already cached for that key in
 * place of the new one. Delete marks the row deleted with a fresh timestamp instead of removing
 * it.
 */
using System;
using System.Data;
using System.Data.SQLite;

using Allador.Util;

using DalviLin.WCF.PortalService;
using GlobalCommon;

namespace DalviLin.Data
{
	public class Note : NotifyClass, ICacheID
	{
		internal Guid m_UserGuid = Guid.Empty;
		internal string m_HRef = string.Empty;
		internal string m_NoteText = string.Empty;
		/// <summary>
		/// A new note starts with the local time at which it was constructed.
		/// </summary>
		internal DateTime m_Modified = DateTime.Now;
		internal bool m_Deleted = false;


		public Note()
		{
		}

		public System.Guid UserGuid
		{
			get
			{
				return m_UserGuid;
			}
			set
			{
				m_UserGuid = value;
			}
		}
		public string HRef
		{
			get
			{
				return m_HRef;
			}
			set
			{
				m_HRef = value;
			}
		}
		public string NoteText
		{
			get
			{
				return m_NoteText;
			}
			set
			{
				m_NoteText = value;
				this.DoPropertyChanged("NoteText");
			}
		}
		public System.DateTime Modified
		{
			get
			{
				return m_Modified;
			}
			set
			{
				m_Modified = value;
			}
		}
		public bool Deleted
		{
			get
			{
				return m_Deleted;
			}
			set
			{
				m_Deleted = value;
				this.DoPropertyChanged("Deleted");
			}
		}

		public void Save()
		{
			// Modified is written with TimeStamp.Encode and Deleted as 0 or 1, the same forms
			// RecordCache reads back.
			LocalDB.Current.ExecuteNonQuery(
				string.Format("INSERT OR REPLACE INTO Note (UserGuid,HRef,NoteText,Modified,Deleted) VALUES ('{0}','{1}','{2}','{3}',{4})",
				this.UserGuid, this.HRef.Replace(Strings.ApostropheString, Strings.EscapedApostropheString), this.NoteText.Replace(Strings.ApostropheString, Strings.EscapedApostropheString), TimeStamp.Encode(this.Modified), Convert.ToInt32(this.Deleted)));
			PortalObjectCache.CacheObject(this);
		}

		public static void Delete(User current, string href)
		{
			// The encoded current time is passed to ExecuteNonQuery as a separate argument for the
			// ? placeholder.
			LocalDB.Current.ExecuteNonQuery(
				string.Format("UPDATE Note SET Modified=?,Deleted='1' WHERE UserGuid='{0}' AND HRef='{1}'",
				User.Current.ID, href.Replace(Strings.ApostropheString, Strings.EscapedApostropheString)), TimeStamp.Encode(DateTime.Now));
		}

		private static Note RecordCache(Note obj)
		{
			Note cached = (Note)PortalObjectCache.RetrieveObject(typeof(Note), obj.CacheID);
			if (cached == null) PortalObjectCache.CacheObject(obj);
			// If a note with the same CacheID is already cached, that instance is returned and obj
			// is discarded.
			return cached ?? obj;
		}

		public static Note Load(User user, string href)
		{
			// Locking LocalDB.Current keeps out other code that locks the same object while the
			// reader is open.
			lock (LocalDB.Current)
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(
														 string.Format("SELECT UserGuid,HRef,NoteText,Modified,Deleted FROM Note WHERE UserGuid='{0}' AND HRef='{1}'",
														 user.ID, href.Replace(Strings.ApostropheString, Strings.EscapedApostropheString))))
				{
					if (reader.Read())
					{
						Note note = new Note();
						RecordCache(note, reader);
						return RecordCache(note);
					}
				}
			return null;
		}

		/// <summary>
		/// Column indexes follow the SELECT order in Load, so the two must change together.
		/// </summary>
		private static void RecordCache(Note note, IDataRecord record)
		{
			note.UserGuid = new Guid(record.GetString(0));
			note.HRef = record.GetString(1);
			note.NoteText = record.GetString(2);
			note.Modified = TimeStamp.Decode(record.GetString(3));
			note.Deleted = Convert.ToBoolean(record.GetInt32(4));
		}
		

		private static string CacheIDFor(Guid userGuid, string href)
		{
			// For a user guid G and href intro, the key is G\intro.
			return userGuid + "\\" + href;
		}

		#region ICacheID Members

		public string CacheID
		{
			get
			{
				return CacheIDFor(UserGuid, HRef);
			}
		}
		#endregion
	}
}
