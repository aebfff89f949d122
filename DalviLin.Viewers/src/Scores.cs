/*
 * Records and reads one user's scores for outline nodes. PostScore passes its values to an
 * optional alternate handler, then builds a high-priority HandleScore_v2 command, writes the same
 * values to the local SQLite database through SetData and queues the command. SetData and
 * Initialize fill a shared cache of per-resource totals, keyed by the lower-cased resource key.
 * GetScoreInfo reads that cache and builds section totals from the children of a node. SetData
 * marks the cache entries of every ancestor as invalidated, so section totals are rebuilt on their
 * next read. Initialize clears and reloads the cache for one outline file, so it should run before
 * scores for that outline are read.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using GlobalCommon;

using Allador.Util;

using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;

namespace DalviLin.Viewers
{
    public static class Scores
    {
        /// <summary>
        /// Maps lower-cased resource keys to ScoreInfoBase entries: ResourceScoreInfo totals from
        /// the database and SectionScoreInfo totals built by GetScoreInfo. An entry flagged
        /// Invalidated is rebuilt only when its node has child nodes.
        /// </summary>
        internal static readonly Hashtable cache = new Hashtable();

        /// <summary>
        /// Without a maxViews attribute this returns false and leaves maxViews at int.MaxValue.
        /// With maxViews="3" and three recorded attempts it returns true. A value that is not
        /// numeric makes Convert.ToInt32 throw.
        /// </summary>
        public static bool MaxViewsExceeded(XmlNode node, out int maxViews)
        {
            maxViews = int.MaxValue;

            XmlAttribute a = node.Attributes["maxViews"];
            if (a != null && a.Value != null)
            {
                maxViews = Convert.ToInt32(a.Value);

                // A node with children yields a SectionScoreInfo, so the cast gives null and the
                // limit is never reached for sections.
                ResourceScoreInfo info = GetScoreInfo(User.Current, node) as ResourceScoreInfo;
                if (info != null)
                {
                    if (info.Attempts >= maxViews)
                        return true;
                }
            }

            return false;
        }

        public static void PostScore(XmlNode outlineNode, float requiredScore, float score, uint secondsInResource)
        {
            PostScore(outlineNode, requiredScore, score, secondsInResource, null);
        }

        /// <summary>
        /// Reads the newest result row (by ResultDateTime) for the current user and the node's
        /// resource name. It returns false, with all outputs at zero or null, when there is no user
        /// or no row.
        /// </summary>
        public static bool GetLastResponseDetails(XmlNode outlineNode, out float requiredScore, out float actualScore,
            out string responseDetails, out int secondsInResource)
        {
            requiredScore = 0;
            actualScore = 0;
            responseDetails = null;
            secondsInResource = 0;

            if (User.Current == null)
                return false;

            string resource = GetNodeResource(outlineNode);

            // Taking the LocalDB.Current lock keeps this read from interleaving with the writes in
            // SetData and the loads in Initialize.
            lock (LocalDB.Current)
                using (IDataReader reader = LocalDB.Current.ExecuteReader(
                    string.Format(@"select rr.ResponseDetails, r.RequiredScore, rr.Score, rr.SecondsInResource
from Resources r join ResourceResults rr on r.ResourceGuid = rr.ResourceGuid
where r.ResourceName = '{0}' and rr.UserGuid = '{1}' order by ResultDateTime desc",
                        resource.Replace("'", "''"), User.Current.ID)))
                    if (reader.Read())
                    {
                        // A NULL ResponseDetails column comes back as an empty string, never null,
                        // once a row exists.
                        responseDetails = !reader.IsDBNull(0) ? reader.GetString(0) : string.Empty;
                        requiredScore = reader.GetFloat(1);
                        actualScore = reader.GetFloat(2);
                        secondsInResource = reader.GetInt32(3);
                        return true;
                    }

            return false;
        }

        public static void PostScore(XmlNode outlineNode, float requiredScore, float score, uint secondsInResource, string responseDetails)
        {
            PostScore(outlineNode, requiredScore, score, secondsInResource, responseDetails, DateTime.Now);
        }

        public delegate void PostScoreMethod(XmlNode outlineNode, float requiredScore, float score, uint secondsInResource, string responseDetails, DateTime responseDateTime);

        private static PostScoreMethod altPostScoreMethod;
        /// <summary>
        /// When set, this handler gets every PostScore call before the normal posting, and the
        /// normal posting still happens after it.
        /// </summary>
        public static PostScoreMethod AlternatePostScoreMethod
        {
            get { return altPostScoreMethod; }
            set { altPostScoreMethod = value; }
        }

        public static void PostScore(XmlNode outlineNode, float requiredScore, float score, uint secondsInResource, string responseDetails, DateTime responseDateTime)
        {
            // The hook runs even when there is no current user, in which case nothing else is
            // recorded.
            if (AlternatePostScoreMethod != null)
                AlternatePostScoreMethod(outlineNode, requiredScore, score, secondsInResource, responseDetails, responseDateTime);

            if (User.Current == null)
                return;

            string outlineFile = RuntimeData.GetData("CURRENT_OUTLINEFILE") as String;
            string resourceType = OutlineUtil.GetResourceType(outlineNode);
            string resourceName = GetNodeResource(outlineNode);
            string resourceTitle = outlineNode.Attributes["title"] != null ? outlineNode.Attributes["title"].Value : string.Empty;
            string sectionIndex = outlineNode.Attributes["index"] != null ? outlineNode.Attributes["index"].Value : string.Empty;

            string stResponseDateTime = TimeStamp.Encode(responseDateTime, true);

            // Critical and high priority, handed to DataClientQueue once the local copy has been
            // written.
            Command cmd = new Command() { Critical = true, Priority = CommandPriority.High, CommandType = DalviLin.WCF.PortalService.CommandType.HandleScore_v2 };

            cmd.SetParamByName("userGuid", User.Current.ID.ToString());
            cmd.SetParamByName("outlineFile", outlineFile);

            cmd.SetParamByName("resourceType", resourceType);
            cmd.SetParamByName("resourceName", resourceName);
            cmd.SetParamByName("resourceTitle", resourceTitle);
            cmd.SetParamByName("sectionIndex", sectionIndex);

            // Scores are formatted with "F4" in en-US, so 0.8 becomes "0.8000" with a dot whatever
            // the machine culture is. SetData parses them back with the same culture.
            cmd.SetParamByName("requiredScore", requiredScore.ToString("F4", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
            cmd.SetParamByName("score", score.ToString("F4", System.Globalization.CultureInfo.GetCultureInfo("en-US")));
            cmd.SetParamByName("secondsInResource", secondsInResource.ToString());
            cmd.SetParamByName("resultDateTime", stResponseDateTime);

            // The responseDetails parameter is left off the command when the details are null or
            // empty.
            if (!string.IsNullOrEmpty(responseDetails))
                cmd.SetParamByName("responseDetails", responseDetails);

            // SetData runs before the command is queued, so the local database and the cache show
            // the score as soon as PostScore returns.
            SetData(outlineNode, cmd);

            DataClientQueue.Add(cmd);
        }

        /// <summary>
        /// A resource key is the href, which is relative to Outlines, as a content path, plus
        /// "?element" when present. For example, "..\Sims\b.rdx" with element "3" gives
        /// "Sims\b.rdx?3". GetScoreInfo and SetData build the same key inline.
        /// </summary>
        private static string GetNodeResource(XmlNode node)
        {
            string resource = node.Attributes["href"] != null ? Paths.ExtractRelativePath("Outlines", node.Attributes["href"].Value) : string.Empty;
            if (node.Attributes["element"] != null)
                resource += "?" + node.Attributes["element"].Value;
            return resource;
        }

        #region Duplicated Methods
        /// <summary>
        /// Takes every value from the command's parameters rather than from the PostScore
        /// arguments, so the local rows hold what the command carries. It writes the three tables
        /// in one transaction, recomputes this resource's totals, caches them, flags the cache
        /// entries of the ancestors, and raises ScoresInvalidated.
        /// </summary>
        private static void SetData(XmlNode node, Command cmd)
        {
            string outlineFile = cmd.GetParamByName("outlineFile");

            string resourceType = cmd.GetParamByName("resourceType");
            string resourceName = cmd.GetParamByName("resourceName");
            string resourceTitle = cmd.GetParamByName("resourceTitle");
            string sectionIndex = cmd.GetParamByName("sectionIndex");

            float requiredScore = Convert.ToSingle(cmd.GetParamByName("requiredScore"), System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            float score = Convert.ToSingle(cmd.GetParamByName("score"), System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            uint secondsInResource = Convert.ToUInt32(cmd.GetParamByName("secondsInResource"));

            DateTime resultDateTime = TimeStamp.Decode(cmd.GetParamByName("resultDateTime"));

            string responseDetails = cmd.GetParamByName("responseDetails");

            ResourceScoreInfo info = null;

            // update local db

            lock (LocalDB.Current)
            {
                // Any failure in the three writes rolls all of them back, and the exception is
                // swallowed. The aggregate read and the invalidation below still run.
                System.Data.SQLite.SQLiteTransaction transaction = LocalDB.Current.BeginTransaction();
                try
                {
                    object outlineGuid = LocalDB.Current.ExecuteScalar(string.Format(
                        "select OutlineGuid from Outlines where OutlineFile = '{0}'", outlineFile != null ? outlineFile.Replace("'", "''") : null));
                    // An outline file that is not in Outlines gives Guid.Empty, and the
                    // OutlineResourceLink row is then skipped.
                    Guid outline = outlineGuid != null ? new Guid((string)outlineGuid) : Guid.Empty;

                    // An existing ResourceGuid for this type and name is reused, so the "replace
                    // into" updates that row instead of adding a second resource. A new Guid is
                    // made only when none is found.
                    object resourceGuid = LocalDB.Current.ExecuteScalar(string.Format(
                        "select ResourceGuid from Resources where ResourceType = '{0}' and ResourceName = '{1}'",
                        resourceType != null ? resourceType.Replace("'", "''") : null, resourceName != null ? resourceName.Replace("'", "''") : null))
                        ?? Guid.NewGuid();

                    // The en-US format provider makes {3:F4} write RequiredScore with a dot, for
                    // example 0.8000.
                    LocalDB.Current.ExecuteNonQuery(string.Format(System.Globalization.CultureInfo.GetCultureInfo("en-US"), @"replace into Resources
(ResourceGuid, ResourceType, ResourceName, RequiredScore)
values
('{0}', '{1}', '{2}', {3:F4})",
                        resourceGuid, resourceType != null ? resourceType.Replace("'", "''") : null, resourceName != null ? resourceName.Replace("'", "''") : null, requiredScore));

                    if (outline != Guid.Empty)
                        LocalDB.Current.ExecuteNonQuery(string.Format(@"replace into OutlineResourceLink
(OutlineGuid, ResourceGuid, Title, SectionIndex)
values
('{0}', '{1}', '{2}', '{3}')",
                            outline, resourceGuid, resourceTitle.Replace("'", "''"), Resource.FormatSectionIndex(sectionIndex).Replace("'", "''")));

                    // ResponseDetails is written as a quoted string with its quotes doubled, or as
                    // SQL null.
                    LocalDB.Current.ExecuteNonQuery(string.Format(System.Globalization.CultureInfo.GetCultureInfo("en-US"), @"replace into ResourceResults
(UserGuid, ResourceGuid, Score, SecondsInResource, ResultDateTime, ResponseDetails)
values
('{0}', '{1}', {2}, {3}, '{4}', {5})",
                        User.Current.ID, resourceGuid, score, secondsInResource, TimeStamp.Encode(resultDateTime), responseDetails != null ? "'" + responseDetails.Replace("'", "''") + "'" : "null"));

                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                }
            }

            lock (LocalDB.Current)
            {
                // Takes the totals over every result of this user for the resource. For example,
                // scores 0.6 and 0.9 against a required 0.8 give count 2, passed 1, min 0.6, max
                // 0.9 and avg 0.75.
                using (IDataReader reader = LocalDB.Current.ExecuteReader(string.Format(System.Globalization.CultureInfo.GetCultureInfo("en-US"), @"select max(r.RequiredScore), count(rr.Score),
count(case when rr.Score >= r.RequiredScore then 1 else null end),
min(rr.Score), max(rr.Score), avg(rr.Score)
from Resources r join ResourceResults rr on r.ResourceGuid = rr.ResourceGuid
where r.ResourceName = '{0}' and rr.UserGuid = '{1}'", resourceName.Replace("'", "''"), User.Current.ID)))
                    if (reader.Read())
                        if (reader.GetInt32(1) > 0) // sanity check to see if there are any results, bail if there are none, which shouldn't happen
                            info = new ResourceScoreInfo(resourceName, reader.GetFloat(0), reader.GetInt32(1), reader.GetInt32(2),
                                reader.GetFloat(3), reader.GetFloat(4), reader.GetFloat(5));
            }

            // With no rows the old cache entry, if any, is left as it was.
            if (info != null)
                cache[resourceName.ToLower()] = info;

            // Walks up to the document node, whose Attributes is null. Each ancestor with an href
            // gets its cached entry flagged, so GetScoreInfo rebuilds its section totals with the
            // new score.
            XmlNode parent = node.ParentNode;
            while (parent != null)
            {
                if (parent.Attributes == null)
                    break; // must be root of document

                if (parent.Attributes["href"] != null)
                {
                    resourceName = Paths.ExtractRelativePath("Outlines", parent.Attributes["href"].Value);
                    if (parent.Attributes["element"] != null)
                        resourceName += "?" + parent.Attributes["element"].Value;

                    ScoreInfoBase sb = cache[resourceName.ToLower()] as ScoreInfoBase;
                    if (sb != null) sb.Invalidated = true;
                }

                parent = parent.ParentNode;
            }

            // Raised on every SetData call, with typeof(Scores) as the sender.
            if (ScoresInvalidated != null)
                ScoresInvalidated(typeof(Scores), new EventArgs());
        }
        #endregion Duplicated Methods

        public static event EventHandler ScoresInvalidated;

        /// <summary>
        /// Returns null for a node without an href. A cached entry is returned as it is unless it
        /// is missing or invalidated and the node has children. In that case every child is scored
        /// recursively and a new SectionScoreInfo replaces the entry. A leaf with no entry returns
        /// null and its key is removed.
        /// </summary>
        public static ScoreInfoBase GetScoreInfo(User user, XmlNode node)
        {
            if (node.Attributes == null || node.Attributes["href"] == null)
                return null;

            string resourceName = Paths.ExtractRelativePath("Outlines", node.Attributes["href"].Value);
            if (node.Attributes["element"] != null)
                resourceName += "?" + node.Attributes["element"].Value;

            Logger.Log("Scores.GetScoreInfo href: " + resourceName);

            ScoreInfoBase sb;
            // The cache is read and written under the typeof(ScoreInfoBase) lock, the same lock
            // Initialize holds while it reloads.
            lock (typeof(ScoreInfoBase))
                sb = cache[resourceName.ToLower()] as ScoreInfoBase;

            if (sb == null || sb.Invalidated)
            {
                // can be a lesson structure or section

                if (node.HasChildNodes)
                {
                    int children = 0;
                    int childrenPassed = 0;
                    int childrenAttempted = 0;

                    int nestedChildren = 0;
                    int nestedChildrenPassed = 0;
                    int nestedChildrenAttempted = 0;

                    // Every child node counts in children. A child that returns null adds one
                    // unattempted nested child. For example, three leaves where one passed, one
                    // failed and one has no score give children 3, attempted 2, passed 1, and
                    // nested 3/2/1.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        children += 1;

                        ScoreInfoBase csb = GetScoreInfo(user, child);
                        if (csb != null)
                        {
                            if (csb is SectionScoreInfo)
                            {
                                if (csb.Passed.HasValue)
                                {
                                    childrenAttempted += 1;
                                    if (csb.Passed.Value)
                                        childrenPassed += 1;
                                }

                                // A child section adds its own nested totals, so the nested counts
                                // are the leaves of the whole subtree.
                                nestedChildren += ((SectionScoreInfo)csb).NestedChildren;
                                nestedChildrenAttempted += ((SectionScoreInfo)csb).NestedChildrenAttempted;
                                nestedChildrenPassed += ((SectionScoreInfo)csb).NestedChildrenPassed;
                            }
                            else if (csb.Passed.HasValue) // must be placeholder
                            {
                                childrenAttempted += 1;
                                nestedChildren += 1;
                                nestedChildrenAttempted += 1;
                                if (csb.Passed.Value)
                                {
                                    childrenPassed += 1;
                                    nestedChildrenPassed += 1;
                                }
                            }
                        }
                        else
                            nestedChildren += 1;
                    }

                    sb = new SectionScoreInfo(resourceName, children, childrenPassed, childrenAttempted, nestedChildren, nestedChildrenPassed, nestedChildrenAttempted);
                }
            }

            // A null result removes the key, so a leaf that has lost its entry is looked up again
            // next time.
            if (sb != null)
                lock (typeof(ScoreInfoBase))
                    cache[resourceName.ToLower()] = sb;
            else
                cache.Remove(resourceName.ToLower());

            return sb;
        }

        /// <summary>
        /// Returns null when there is no user or the outline file is unknown, and in that last case
        /// the cache is left empty. Otherwise it returns the ResourceName of the first row read as
        /// lessonTitle.
        /// </summary>
        public static string Initialize(string outlineFile)
        {
            if (User.Current == null)
                return null;

            string lessonTitle = null;

            // Both locks are taken, database first and then cache, so no reader sees the cache
            // half-loaded.
            lock (LocalDB.Current)
            {
                lock (typeof(ScoreInfoBase))
                {
                    cache.Clear();

                    object outlineGuid = LocalDB.Current.ExecuteScalar(string.Format(
                        "select OutlineGuid from Outlines where OutlineFile = '{0}'", outlineFile != null ? outlineFile.Replace("'", "''") : null));

                    if (outlineGuid == null)
                        return lessonTitle;

                    // Loads one row of totals per resource that OutlineResourceLink ties to this
                    // outline, for the current user only.
                    using (IDataReader reader = LocalDB.Current.ExecuteReader(string.Format(
                        @"select r.ResourceName, max(r.RequiredScore), count(rr.Score), 
count(case when rr.Score >= r.RequiredScore then 1 else null end),
min(rr.Score), max(rr.Score), avg(rr.Score), max(rr.ResultDateTime)
from 
    ResourceResults rr
    join Resources r on rr.ResourceGuid = r.ResourceGuid
where 
    rr.UserGuid = '{0}' and
    rr.ResourceGuid in 
            (
                select distinct ResourceGuid from OutlineResourceLink orl where OutlineGuid = '{1}'
            )
group by r.ResourceName order by rr.ResultDateTime desc", User.Current.ID, outlineGuid)))
                    {
                        while (reader.Read())
                        {
                            if (lessonTitle == null)
                                lessonTitle = reader.GetString(0);

                            ResourceScoreInfo info = new ResourceScoreInfo(reader.GetString(0),
                                    reader.GetFloat(1), reader.GetInt32(2), reader.GetInt32(3),
                                    reader.GetFloat(4), reader.GetFloat(5), reader.GetFloat(6));

                            cache[info.ResourceName.ToLower()] = info;
                        }
                    }
                }
            }

            return lessonTitle;
        }
    }
}
