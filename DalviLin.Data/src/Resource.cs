using System;
using System.Collections.Generic;
using System.Data.SQLite;

using GlobalCommon;

namespace DalviLin.Data
{
	/// <summary>
	/// A lesson, video, sim, exam ... of a course outline, known by its type letter and name.
	/// Scores are fractions of 1.
	/// </summary>
	public class Resource : ICacheID
	{
		internal readonly Guid id;

		public Resource(Guid id)
		{
			this.id = id;
			// Empty rather than null, so ToString and the outline link can read the lengths and
			// values without checks.
			Name = Title = SectionIndex = string.Empty;
		}

		public Guid ID { get { return id; } }
		public string Name { get; set; }
		public string Title { get; set; }
		public char ResourceType { get; set; }
		public float RequiredScore { get; set; }
		public int? PossPoints { get; set; }
		public string SectionIndex { get; set; }

		public string CacheID
		{
			get { return ID.ToString(); }
		}

		public string RequiredScoreString
		{
			// A fraction of 1 shown as a percent: 0.75 gives 75%.
			get { return RequiredScore.ToString("0%"); }
		}

		public override string ToString()
		{
			// Falls back to Name when the outline gave no title.
			return Title.Length > 0 ? Title : Name;
		}

		/// <summary>
		/// A section index such as 1.2.10 in a form that sorts as text.
		/// </summary>
		public static string FormatSectionIndex(string sectionIndex)
		{
			return Bookmark.FixResourceIndex(sectionIndex);
		}

		/// <summary>
		/// A resource kept here under another ID (one this client made up for a score) takes the
		/// portal's ID, with its results and links.
		/// </summary>
		public void Save()
		{
			// The lock keeps the move of results, links and row from interleaving with other
			// database use.
			lock (LocalDB.Current)
			{
				// A row with the same type and name under a different GUID is the one this client
				// made up.
				object localId = LocalDB.Current.ExecuteScalar("SELECT ResourceGuid FROM Resources WHERE ResourceType = ? AND ResourceName = ? AND ResourceGuid <> ?", ResourceType.ToString(), Name, ID.ToString());
				if (localId != null)
				{
					// OR REPLACE lets a moved row replace one that already holds the portal ID
					// instead of making the update fail.
					LocalDB.Current.ExecuteNonQuery("UPDATE OR REPLACE ResourceResults SET ResourceGuid = ? WHERE ResourceGuid = ?", ID.ToString(), localId);
					LocalDB.Current.ExecuteNonQuery("UPDATE OR REPLACE OutlineResourceLink SET ResourceGuid = ? WHERE ResourceGuid = ?", ID.ToString(), localId);
					LocalDB.Current.ExecuteNonQuery("DELETE FROM Resources WHERE ResourceGuid = ?", localId);
				}
				LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO Resources (ResourceGuid, ResourceType, ResourceName, RequiredScore, PossPoints) VALUES (?, ?, ?, ?, ?)",
					ID.ToString(), ResourceType.ToString(), Name, RequiredScore, PossPoints);
				// Raised only after the rows have moved, and still inside the lock, so handlers
				// run holding the database lock.
				if (localId != null)
					ResourceResult.OnResourceGuidChanged(new Guid((string)localId), ID);
			}
			PortalObjectCache.CacheObject(this);
		}

		/// <summary>
		/// Places the resource in the outline of the title with that CD number.
		/// </summary>
		public void SaveOutlineLink(int outlineId, Guid resourceId, Guid outlineResourceGuid, string action, string outlineActivationDepthPerc)
		{
			Product product = Product.LoadById(outlineId);
			// An unknown title number links the resource to an empty outline GUID. The index is
			// formatted so ORDER BY SectionIndex follows outline order.
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO OutlineResourceLink (OutlineGuid, ResourceGuid, Title, SectionIndex, OutlineResourceGuid, Action, OutlineActivationDepthPerc) VALUES (?, ?, ?, ?, ?, ?, ?)",
				(product != null ? product.OutlineGuid : Guid.Empty).ToString(), resourceId.ToString(), Title, FormatSectionIndex(SectionIndex), outlineResourceGuid.ToString(), action, outlineActivationDepthPerc);
		}

		public static Resource LoadById(Guid resourceId)
		{
			// The LEFT JOIN finds a resource with no outline link too, with empty title and
			// section index; no types given means no type filter. If several outlines link it, the
			// first row wins.
			Resource[] found = Load("SELECT r.*, l.Title, l.SectionIndex FROM Resources r LEFT JOIN OutlineResourceLink l ON l.ResourceGuid = r.ResourceGuid WHERE r.ResourceGuid = ?", new char[0], resourceId.ToString());
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>
		/// The title's resources of the given types (all for none) in outline order.
		/// </summary>
		public static Resource[] LoadResourcesByCDId(int cdid, char[] resourceTypes)
		{
			// Only resources linked into this title's outline are returned, sorted by the
			// formatted index text.
			return Load("SELECT r.*, l.Title, l.SectionIndex FROM Resources r INNER JOIN OutlineResourceLink l ON l.ResourceGuid = r.ResourceGuid INNER JOIN Products p ON p.OutlineGuid = l.OutlineGuid WHERE p.ID = ? ORDER BY l.SectionIndex", resourceTypes, cdid);
		}

		/// <summary>
		/// The user's results on the title's resources of the given types within the dates, oldest
		/// first. Summarized gives one result per resource: the best score of its attempts, with their
		/// total time and the latest date.
		/// </summary>
		public static ResourceResult[] LoadResourceResultsByCDId(Guid userId, int cdid, DateRange dateRange, bool summarize, char[] resourceTypes)
		{
			ResourceResult[] results = LoadResults("SELECT rr.*, r.ResourceType FROM ResourceResults rr INNER JOIN Resources r ON r.ResourceGuid = rr.ResourceGuid INNER JOIN OutlineResourceLink l ON l.ResourceGuid = rr.ResourceGuid INNER JOIN Products p ON p.OutlineGuid = l.OutlineGuid WHERE rr.UserGuid = ? AND p.ID = ? ORDER BY rr.ResultDateTime",
				dateRange, resourceTypes, userId.ToString(), cdid);
			if (!summarize)
				return results;
			Dictionary<Guid, ResourceResult> latest = new Dictionary<Guid, ResourceResult>();
			List<ResourceResult> summaries = new List<ResourceResult>();
			foreach (ResourceResult result in results)
			{
				ResourceResult summary;
				// LoadResults builds new objects on every call, so the first result of each
				// resource can be changed in place as its summary.
				if (latest.TryGetValue(result.ResourceId, out summary))
				{
					summary.Score = Math.Max(summary.Score, result.Score);
					// Rows come oldest first, so the last attempt seen sets the date. Scores 0.6
					// then 0.8 with 120 s and 90 s give 0.8, 210 s and the second attempt's date.
					summary.resultDateTime = result.ResultDateTime;
					summary.SecondsInResource += result.SecondsInResource;
				}
				else
				{
					latest[result.ResourceId] = result;
					// Summaries keep the order of each resource's first attempt.
					summaries.Add(result);
				}
			}
			return summaries.ToArray();
		}

		public static ResourceResult[] LoadResourceResultsByResourceId(Guid userId, Guid resourceId, DateRange dateRange, char[] resourceTypes)
		{
			return LoadResults("SELECT rr.*, r.ResourceType FROM ResourceResults rr INNER JOIN Resources r ON r.ResourceGuid = rr.ResourceGuid WHERE rr.UserGuid = ? AND rr.ResourceGuid = ? ORDER BY rr.ResultDateTime",
				dateRange, resourceTypes, userId.ToString(), resourceId.ToString());
		}

		internal static Resource[] Load(string query, char[] resourceTypes, params object[] parameters)
		{
			List<Resource> resources = new List<Resource>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(query, parameters))
				{
					while (reader.Read())
					{
						// A missing or empty type becomes a space, which passes only when no types
						// are asked for or a space is among them.
						char resourceType = User.Text(reader["ResourceType"]).Length > 0 ? ((string)reader["ResourceType"])[0] : ' ';
						if (resourceTypes.Length > 0 && Array.IndexOf(resourceTypes, resourceType) < 0)
							continue;
						// A cached resource is reused as it is, so its title and section index may
						// come from an earlier query rather than this row.
						Resource resource = (Resource)PortalObjectCache.RetrieveObject(typeof(Resource), (string)reader["ResourceGuid"]);
						if (resource == null)
						{
							resource = new Resource(new Guid((string)reader["ResourceGuid"]))
							{
								ResourceType = resourceType,
								Name = User.Text(reader["ResourceName"]),
								Title = User.Text(reader["Title"]),
								SectionIndex = User.Text(reader["SectionIndex"]),
								RequiredScore = reader["RequiredScore"] is DBNull ? 0f : Convert.ToSingle(reader["RequiredScore"]),
								PossPoints = reader["PossPoints"] is DBNull ? (int?)null : Convert.ToInt32(reader["PossPoints"])
							};
							PortalObjectCache.CacheObject(resource);
						}
						resources.Add(resource);
					}
				}
			}
			return resources.ToArray();
		}

		internal static ResourceResult[] LoadResults(string query, DateRange dateRange, char[] resourceTypes, params object[] parameters)
		{
			List<ResourceResult> results = new List<ResourceResult>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader(query, parameters))
				{
					while (reader.Read())
					{
						ResourceResult result = new ResourceResult(new Guid((string)reader["UserGuid"]), new Guid((string)reader["ResourceGuid"]), TimeStamp.Decode((string)reader["ResultDateTime"]))
						{
							Score = Convert.ToSingle(reader["Score"]),
							SecondsInResource = Convert.ToInt32(reader["SecondsInResource"])
						};
						string resourceType = User.Text(reader["ResourceType"]);
						// Dates and types are filtered here after reading all of the user's rows;
						// a null range sets no date limit, and a row with no type is dropped
						// whenever types are asked for.
						if ((dateRange == null || dateRange.Contains(result.ResultDateTime)) && (resourceTypes.Length == 0 || (resourceType.Length > 0 && Array.IndexOf(resourceTypes, resourceType[0]) >= 0)))
							results.Add(result);
					}
				}
			}
			return results.ToArray();
		}
	}

	/// <summary>
	/// One attempt of a user at a resource.
	/// </summary>
	public class ResourceResult
	{
		/// <summary>
		/// A resource took the portal's ID in place of the one kept here.
		/// </summary>
		public static event ResourceGuidChangeHandler ResourceGuidChanged;

		internal readonly Guid userId;
		internal Guid resourceId;
		internal DateTime resultDateTime;

		public ResourceResult(Guid userId, Guid resourceId, DateTime resultDateTime)
		{
			this.userId = userId;
			this.resourceId = resourceId;
			this.resultDateTime = resultDateTime;
		}

		public Guid UserId { get { return userId; } }
		public Guid ResourceId { get { return resourceId; } }
		public DateTime ResultDateTime { get { return resultDateTime; } }
		public float Score { get; set; }
		public int SecondsInResource { get; set; }
		public string ResponseDetails { get; set; }

		public Resource Resource
		{
			get { return Resource.LoadById(resourceId); }
		}

		public string ScoreString
		{
			get { return Score.ToString("0%"); }
		}

		internal static void OnResourceGuidChanged(Guid oldGuid, Guid newGuid)
		{
			// Copied first so an unsubscribe on another thread between the test and the call
			// cannot leave it null.
			ResourceGuidChangeHandler handler = ResourceGuidChanged;
			if (handler != null)
				handler(oldGuid, newGuid);
		}

		public void Save()
		{
			// The date goes through TimeStamp.Encode, the form LoadResults decodes.
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO ResourceResults (UserGuid, ResourceGuid, Score, SecondsInResource, ResultDateTime, ResponseDetails) VALUES (?, ?, ?, ?, ?, ?)",
				userId.ToString(), resourceId.ToString(), Score, SecondsInResource, TimeStamp.Encode(resultDateTime), ResponseDetails);
		}
	}

	/// <summary>
	/// The portal's summary of a user's attempts at a resource.
	/// </summary>
	public class ResourceScoreSummary
	{
		public Guid UserGuid { get; set; }
		public Guid ResourceGuid { get; set; }
		public float Score { get; set; }
		public int SecondsInResource { get; set; }
		public DateTime ResultDateTime { get; set; }

		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO ResourceScoreSummaries (UserGuid, ResourceGuid, Score, SecondsInResource, ResultDateTime) VALUES (?, ?, ?, ?, ?)",
				UserGuid.ToString(), ResourceGuid.ToString(), Score, SecondsInResource, TimeStamp.Encode(ResultDateTime));
		}
	}
}
