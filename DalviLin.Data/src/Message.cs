using System;
using System.Collections.Generic;
using System.Data.SQLite;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// A message between users of the portal.
	/// </summary>
	public class Message : NotifyClass, ICacheID
	{
		internal readonly Guid id;
		internal bool opened;

		public Message(Guid id)
		{
			this.id = id;
			// Empty rather than null, so Save never writes null for subject or text.
			Subject = Text = string.Empty;
		}

		public Guid ID { get { return id; } }
		public Guid FromUserGuid { get; set; }
		public Guid ToUserGuid { get; set; }
		public string Subject { get; set; }
		public string Text { get; set; }
		public DateTime SendDate { get; set; }

		public string CacheID
		{
			get { return ID.ToString(); }
		}

		public bool Opened
		{
			get { return opened; }
			set { opened = value; DoPropertyChanged("Opened"); }
		}

		public User FromUser
		{
			get { return User.LoadById(FromUserGuid); }
			// A null user stores Guid.Empty.
			set { FromUserGuid = value != null ? value.ID : Guid.Empty; }
		}

		public User ToUser
		{
			get { return User.LoadById(ToUserGuid); }
			set { ToUserGuid = value != null ? value.ID : Guid.Empty; }
		}

		public string SendDateString
		{
			get { return SendDate.ToString("g"); }
		}

		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO Messages (ID, FromUserGuid, ToUserGuid, Subject, Text, SendDate, Opened) VALUES (?, ?, ?, ?, ?, ?, ?)",
				ID.ToString(), FromUserGuid.ToString(), ToUserGuid.ToString(), Subject, Text, TimeStamp.Encode(SendDate), Opened);
			// Caching the instance makes LoadMessages return this object for the ID instead of
			// building a new one.
			PortalObjectCache.CacheObject(this);
		}

		/// <summary>
		/// Files the message in the sender's sent items and the recipient's inbox.
		/// </summary>
		public void SaveMessageLink()
		{
			// UserMessages has ON CONFLICT IGNORE on its key, so linking the same message twice
			// adds no duplicate rows.
			LocalDB.Current.ExecuteNonQuery("INSERT INTO UserMessages (UserGuid, MessageID, Sent) VALUES (?, ?, 1)", FromUserGuid.ToString(), ID.ToString());
			LocalDB.Current.ExecuteNonQuery("INSERT INTO UserMessages (UserGuid, MessageID, Sent) VALUES (?, ?, 0)", ToUserGuid.ToString(), ID.ToString());
		}

		/// <summary>
		/// Sends the message from the current user to each recipient object.
		/// </summary>
		public static void SendMessage(string subject, string text, PortalObject[] recipients)
		{
			Command command = new Command { CommandType = CommandType.SendMessage, Critical = true };
			command.SetParamByName("Subject", subject);
			command.SetParamByName("Text", text);
			foreach (PortalObject recipient in recipients)
				command.AddObject(recipient);
			DataClientQueue.Add(command);
		}

		/// <summary>
		/// The user's inbox, or sent items, newest first.
		/// </summary>
		public static Message[] LoadMessages(User user, bool sent)
		{
			List<Message> messages = new List<Message>();
			// Held for the whole read, since ExecuteReader releases the lock as soon as it
			// returns.
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader("SELECT m.ID, m.FromUserGuid, m.ToUserGuid, m.Subject, m.Text, m.SendDate, m.Opened FROM Messages m INNER JOIN UserMessages um ON um.MessageID = m.ID WHERE um.UserGuid = ? AND um.Sent = ? ORDER BY m.SendDate DESC", user.ID.ToString(), sent))
				{
					while (reader.Read())
					{
						// A cached message wins over the row, so there is one object per ID and
						// the row's values do not overwrite it.
						Message message = (Message)PortalObjectCache.RetrieveObject(typeof(Message), reader.GetString(0));
						if (message == null)
						{
							message = new Message(new Guid(reader.GetString(0)))
							{
								FromUserGuid = User.ToGuid(reader[1]),
								ToUserGuid = User.ToGuid(reader[2]),
								Subject = User.Text(reader[3]),
								Text = User.Text(reader[4]),
								SendDate = TimeStamp.Decode(reader.GetString(5)),
								opened = reader.GetBoolean(6)
							};
							PortalObjectCache.CacheObject(message);
						}
						messages.Add(message);
					}
				}
			}
			return messages.ToArray();
		}
	}
}
