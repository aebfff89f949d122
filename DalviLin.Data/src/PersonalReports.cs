/*
 * Builds the data and column definitions for a set of per-user and per-school reports. Each method
 * fills the BuildReportArgs it is given: Columns, optional paint and to-string delegates per
 * column, and ReportData as an array of row arrays. It reports progress through
 * args.ProgressChangeHandler and checks args.CancelEvent between loading steps. Scores and usage
 * data come from ManagedCollection loads run synchronously. Registration and account lists are
 * fetched by queuing a Command on DataClientQueue and blocking on a ManualResetEvent until the
 * callback signals or a 30-second timeout passes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using GlobalCommon;
using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
    /// <summary>
    /// Holds no state. Every builder keeps its working data in locals and in the closures it hands
    /// to the report, so separate calls share nothing.
    /// </summary>
    public static class PersonalReports
    {
        /// <summary>
        /// Produces one row per resource of the activation's redirected CD. Each row holds the
        /// resource name, a result carrying the summed time in resource, the latest, best and worst
        /// results, a synthetic averaged result, and the attempt count. Rows are created from the
        /// resource list first, and results are then folded into them through a map keyed by
        /// resource ID.
        /// </summary>
        public static void BuildScoresReport(BuildReportArgs args)
        {
            float prevProgress = 0;
            int redirectedCDId;
            DateRange dateRange;
            bool activationDataSource;
            char[] resourceTypes;
            User selectedUser;
            ProductActivation activation;
            // The filter layout depends on the first value. When it is a Class or Team, the user
            // is taken from FilterValues[1] and the rest shift by one. Otherwise the user comes
            // from DataContext and the activation is at index 0. The casts throw if the caller
            // supplies a different order.
            if ((args.FilterValues[0] is Class) || (args.FilterValues[0] is Team))
            {
                selectedUser = (User)args.FilterValues[1];
                activation = (ProductActivation)args.FilterValues[2];
                resourceTypes = (char[])args.FilterValues[3];
                dateRange = (DateRange)args.FilterValues[4];
                activationDataSource = (bool)args.FilterValues[5];
            }
            else
            {
                selectedUser = (User)args.DataContext;
                activation = (ProductActivation)args.FilterValues[0];
                resourceTypes = (char[])args.FilterValues[1];
                dateRange = (DateRange)args.FilterValues[2];
                activationDataSource = (bool)args.FilterValues[3];
            }
            // This CD ID is used for both the resource load and the result load, so results and
            // rows refer to the same resource set.
            redirectedCDId = activation.GetRedirectedCDID();

            List<object[]> reportData = new List<object[]>();

            // Every row array built below has seven slots that line up with these columns. The
            // paint and to-string delegates index into rows through e.ColIndex, so column order
            // and row slot order must change together.
            args.Columns = new ReportColumn[7];
            args.Columns[0] = new ReportColumn("Resource", 150, false, StringAlignment.Near, true);
            args.Columns[1] = new ReportColumn("Latest Score", 150, false);
            args.Columns[2] = new ReportColumn("Latest Attempt", 100, false);
            args.Columns[3] = new ReportColumn("Best Score", 100, false);
            args.Columns[4] = new ReportColumn("Worst Score", 100, false);
            args.Columns[5] = new ReportColumn("Avg Score", 100, false);
            args.Columns[6] = new ReportColumn("Attempts", 100, false, StringAlignment.Near);

            // Column 1 is painted as the accumulated SecondsInResource formatted as time. Text is
            // drawn from a 2-pixel inset, and the rectangle shrinks by the same inset so it stays
            // inside the cell. Empty cells (null) draw nothing.
            args.Columns[1].CustomPaintHandler = delegate(object s, ReportCellCustomPaintArgs e)
            {
                ResourceResult result = (ResourceResult)e.Report.ReportData[e.RowIndex][e.ColIndex];

                if (result != null)
                {
                    int x = e.CellBounds.Left + 2;
                    int y = e.CellBounds.Top + 2;

                    StringFormat format = StringFormat.GenericDefault;
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center;
                    format.FormatFlags = StringFormatFlags.NoWrap;

                    e.Graphics.DrawString(Allador.Util.Format.SecondsToTimeString(result.SecondsInResource),
                        ((DataGridView)s).Font, Brushes.Black,
                        new Rectangle(x, y,
                            e.CellBounds.Width - (x - e.CellBounds.Left),
                            e.CellBounds.Height - (y - e.CellBounds.Top)),
                        format);
                }
            };

            // Columns 2 to 5 (latest, best, worst, average) share one painter. The delegate does
            // not read i, so each column gets an equivalent handler.
            for (int i = 2; i < 6; i++)
            {
                args.Columns[i].CustomPaintHandler = delegate(object s, ReportCellCustomPaintArgs e)
                {
                    ResourceResult result = (ResourceResult)e.Report.ReportData[e.RowIndex][e.ColIndex];

                    if (result != null)
                    {
                        int x = e.CellBounds.Left + 2;
                        int y = e.CellBounds.Top + 2;
                        int padding = 4;

                        StringFormat format = StringFormat.GenericDefault;
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Center;
                        format.FormatFlags = StringFormatFlags.NoWrap;

                        Brush brush;
                        string scoreString;

                        // Only resources of type 'S' or 'E' show a score. Any other type in these
                        // columns draws a grey "n/a".
                        if (result.Resource.ResourceType == 'S' || result.Resource.ResourceType == 'E') // Exam/Survey
                        {
                            // A score below the resource's RequiredScore is drawn in red, and one
                            // at or above it in black.
                            brush = (result.Score >= result.Resource.RequiredScore) ? Brushes.Black : Brushes.Red;

                            string scoreS;
                            // With activationDataSource set and PossPoints present, the score is
                            // scaled to points and floored. For example, a Score of 0.85 with
                            // PossPoints 20 gives floor(17.0) = 17. Otherwise the result's own
                            // ScoreString is shown.
                            if (activationDataSource &&
                                ((result.Resource.ResourceType == 'E') || (result.Resource.ResourceType == 'S')) &&
                                result.Resource.PossPoints.HasValue)
                                scoreS = Convert.ToInt32(Math.Floor(result.Score * Convert.ToSingle(result.Resource.PossPoints.Value))).ToString();
                            else
                                scoreS = result.ScoreString;

                            scoreString = scoreS;
                            e.Graphics.DrawString(scoreS,
                                ((DataGridView)s).Font, brush,
                                new Rectangle(x, y,
                                    e.CellBounds.Width - (x - e.CellBounds.Left),
                                    e.CellBounds.Height - (y - e.CellBounds.Top)),
                                format);

                            // Moves x past the drawn score plus 4 pixels of padding, so that the
                            // date is drawn right after the score on the same line.
                            x += (int)e.Graphics.MeasureString(scoreString, ((DataGridView)s).Font).Width + padding;

                            // The date is drawn only when the result has a real timestamp. The
                            // synthetic average result in column 5 is created with
                            // DateTime.MinValue, so it never shows a date.
                            if (result.ResultDateTime > DateTime.MinValue)
                            {
                                brush = Brushes.Silver;
                                string dateString = string.Format("({0:g})", result.ResultDateTime);
                                e.Graphics.DrawString(dateString,
                                    ((DataGridView)s).Font, brush,
                                    new Rectangle(x, y,
                                        e.CellBounds.Width - (x - e.CellBounds.Left),
                                        e.CellBounds.Height - (y - e.CellBounds.Top)),
                                    format);
                            }
                        }
                        else // Anything else
                        {
                            // Draws "n/a" in grey for resource types other than 'S' and 'E'.
                            e.Graphics.DrawString("n/a", ((DataGridView)s).Font, Brushes.Silver,
								new Rectangle(x, y,
								    e.CellBounds.Width - (x - e.CellBounds.Left),
								    e.CellBounds.Height - (y - e.CellBounds.Top)),
								format);
                        }
                    }
                };
            }

            // Text form of column 1. For 'E' or 'S' resources with PossPoints, when
            // activationDataSource is set, it gives floored points, the same way as the painter in
            // columns 2 to 5. In every other case it gives the formatted time in resource. A null
            // cell yields an empty string.
            args.Columns[1].DataToStringMethod = delegate(object d)
            {
                if (d != null)
                {
                    string resultString;

                    if (activationDataSource &&
                        (((ResourceResult)d).Resource.ResourceType == 'E' ||
                         ((ResourceResult)d).Resource.ResourceType == 'S') &&
                        ((ResourceResult)d).Resource.PossPoints.HasValue)
                        resultString = Convert.ToInt32(Math.Floor(((ResourceResult)d).Score *
                                                                  Convert.ToSingle(((ResourceResult)d).Resource.PossPoints.Value))).ToString();
                    else
                        resultString = Allador.Util.Format.SecondsToTimeString(((ResourceResult)d).SecondsInResource);

                    return resultString;
                }

                return "";
            };

            // Text form of columns 2 to 5. 'S' and 'E' results always use ScoreString, with the
            // timestamp appended when it is set. Other types give "n/a", and null cells give "".
            for (int i = 2; i < 6; i++)
                args.Columns[i].DataToStringMethod = delegate(object d)
                                                         {
                                                             string s = "";
                                                             ResourceResult r = (ResourceResult)d;

                                                             if (r != null)
                                                             {
                                                                 if (r.Resource.ResourceType == 'S' || r.Resource.ResourceType == 'E') // Exam/Survey
                                                                 {
                                                                     if (r.ResultDateTime > DateTime.MinValue)
                                                                         s = string.Format("{0} ({1:g})", r.ScoreString, r.ResultDateTime);
                                                                     else
                                                                         s = r.ScoreString;
                                                                 }
                                                                 else // Anything else
                                                                 {
                                                                     s = "n/a";
                                                                 }
                                                             }

                                                             return s;
                                                         };

            // Polls the cancel event without blocking. Returning here leaves Columns set but
            // ReportData unassigned.
            if (args.CancelEvent.WaitOne(0, false))
                return;

            // Maps resource ID to its row array. This lets each loaded result find its row
            // directly. Rows stay in reportData in resource load order, and that order is the
            // display order.
            Hashtable resourceDataRows = new Hashtable();
            using (ManagedCollection<Resource> resources = new ManagedCollection<Resource>(CommandType.LoadResourcesByCDId,
                                                                                  redirectedCDId.ToString(),
                                                                                  delegate
                                                                                      {
                                                                                          return Resource.LoadResourcesByCDId(redirectedCDId, resourceTypes);
                                                                                      },
                                                                                  ThreadingStyle.Syncronous,
                                                                                  delegate(object d, ProgressArgs pargs)
                                                                                      {
                                                                                          // The resource load fills the first 10% of overall
                                                                                          // progress. For example, an UpdateProgress of 0.5 is
                                                                                          // reported as 0.05.
                                                                                          prevProgress = pargs.UpdateProgress * 0.1f;
                                                                                          if (args.ProgressChangeHandler != null)
                                                                                              args.ProgressChangeHandler(d, new ProgressArgs(prevProgress, "Loading Resources"));
                                                                                      }))
            {
                foreach (Resource resource in resources)
                {
                    string resourceName = resource.ToString();

                    // With activationDataSource set, 'E' and 'S' resource names get a points
                    // suffix. A missing PossPoints counts as 1. For example, 1 gives " (1 point
                    // poss)" and 5 gives " (5 points poss)".
                    if (activationDataSource && ((resource.ResourceType == 'E') || (resource.ResourceType == 'S')))
                        resourceName += string.Format(" ({0} point{1} poss)",
                                                      resource.PossPoints.HasValue
                                                          ? resource.PossPoints.Value
                                                          : 1,
                                                      ((resource.PossPoints.HasValue
                                                            ? resource.PossPoints.Value
                                                            : 1) == 1)
                                                          ? "" : "s");

                    // Only the name slot is filled now. Slots 1 to 6 stay null until a result for
                    // this resource arrives. A resource with no results keeps null cells, and
                    // these paint as blank.
                    object[] resourceDataRow = new object[7];
                    resourceDataRow[0] = resourceName;
                    reportData.Add(resourceDataRow);
                    resourceDataRows[resource.ID] = resourceDataRow;
                }
            }

            if (args.CancelEvent.WaitOne(0, false))
                return;

            // If a result's resource Guid changes while results load, the new ID is added to the
            // map as an alias for the row of the original ID. An ID already in the map is left
            // alone. This lets later results with the new ID still find their row.
            ResourceGuidChangeHandler subHandler = delegate(Guid originalId, Guid newId)
                                                                           {
                                                                               if (!resourceDataRows.ContainsKey(newId))
                                                                                   resourceDataRows[newId] =
                                                                                       resourceDataRows[originalId];
                                                                           };
            ResourceResult.ResourceGuidChanged += subHandler;

            // Counts results per resource ID as boxed floats, so the count can divide the summed
            // score directly in the averaging pass.
            Hashtable resultsCount = new Hashtable();

            using (ManagedCollection<ResourceResult> resourceResults
                = new ManagedCollection<ResourceResult>(CommandType.LoadUserResults,
                                              selectedUser.ID.ToString(),
                                              delegate
                                                  {
                                                      return Resource.LoadResourceResultsByCDId(selectedUser.ID, redirectedCDId, dateRange, false, resourceTypes);
                                                  }, redirectedCDId.ToString(),
                                              ThreadingStyle.Syncronous,
                                              delegate(object d, ProgressArgs pargs)
                                                  {
                                                      // The result load fills the remaining 90% of
                                                      // progress. For example, an UpdateProgress of 0.5 is
                                                      // reported as 0.1 + 0.45 = 0.55.
                                                      prevProgress = 0.1f + pargs.UpdateProgress * 0.9f;
                                                      if (args.ProgressChangeHandler != null)
                                                          args.ProgressChangeHandler(d, new ProgressArgs(prevProgress, "Loading Scores"));
                                                  }))
            {
                foreach (ResourceResult result in resourceResults)
                {
                    // Results whose resource ID has no row are skipped, and they are not counted.
                    object[] resourceDataRow = (object[])resourceDataRows[result.ResourceId];

                    if (resourceDataRow != null)
                    {
                        object resultCount = resultsCount[result.ResourceId];
                        if (resultCount == null)
                            resultsCount[result.ResourceId] = 1f;
                        else
                            resultsCount[result.ResourceId] = (float)resultCount + 1f;

                        ResourceResult resultTotal = (ResourceResult)resourceDataRow[1];
                        ResourceResult latestAttempt = (ResourceResult)resourceDataRow[2];
                        ResourceResult bestScore = (ResourceResult)resourceDataRow[3];
                        ResourceResult worstScore = (ResourceResult)resourceDataRow[4];
                        ResourceResult avgScore = (ResourceResult)resourceDataRow[5];

                        // The first result seen for a resource becomes the column-1 cell. The
                        // SecondsInResource of each later result is added onto that same object,
                        // so the cell ends up holding the total time. The object is modified in
                        // place, and it can also be the same instance stored in columns 2 to 4.
                        if (resultTotal == null)
                            resourceDataRow[1] = result;
                        else
                            resultTotal.SecondsInResource += result.SecondsInResource;
                        // The comparison is strict. When two results have the same timestamp, the
                        // one seen first stays as the latest.
                        if ((latestAttempt == null) || (latestAttempt.ResultDateTime < result.ResultDateTime))
                            resourceDataRow[2] = result;
                        // Best and worst also use strict comparisons, so ties keep the earlier
                        // result. A single result becomes latest, best and worst at once.
                        if ((bestScore == null) || (bestScore.Score < result.Score))
                            resourceDataRow[3] = result;
                        if ((worstScore == null) || (worstScore.Score > result.Score))
                            resourceDataRow[4] = result;

                        // The average cell is a new ResourceResult, so summing scores does not
                        // change any real result. Its Score holds the running sum until the
                        // averaging pass below.
                        if (avgScore == null)
                        {
                            resourceDataRow[5] = new ResourceResult(result.UserId, result.ResourceId, DateTime.MinValue);
                            ((ResourceResult)resourceDataRow[5]).Score = result.Score;
                        }
                        else
                        {
                            avgScore.Score += result.Score;
                        }
                    }
                }
            }
            // Unsubscribes the alias handler once results are loaded. The static event would
            // otherwise keep this report's map alive and keep updating it.
            ResourceResult.ResourceGuidChanged -= subHandler;

            // Average the scores of the resource results
            foreach (object[] resourceDataRow in reportData)
            {
                // Turns each summed score into an average. For example, scores 0.8 and 0.6 sum to
                // 1.4, and with a count of 2 this gives 0.7. Rows with no results have a null slot
                // 5 and are skipped. Those rows also keep a null attempt count.
                if (resourceDataRow[5] != null)
                {
                    object resultCount = resultsCount[((ResourceResult)resourceDataRow[5]).ResourceId];

                    if (resultCount != null)
                        ((ResourceResult)resourceDataRow[5]).Score = ((ResourceResult)resourceDataRow[5]).Score / (float)resultCount;

                    // Slot 6 (Attempts) receives the per-resource result count, converted from
                    // float to int.
                    resourceDataRow[6] = Convert.ToInt32(resultCount);
                }
            }

            args.ReportData = reportData.ToArray();

            // Reports completion (1.0) only on the path that was not cancelled.
            if (args.ProgressChangeHandler != null)
                args.ProgressChangeHandler(typeof(PersonalReports), new ProgressArgs(1.0f));
        }

		/// <summary>
		/// Sums time in resource into four fixed category rows. Each row is a two-slot array: the
		/// title, then a ResourceResult whose SecondsInResource accumulates the total for that
		/// category.
		/// </summary>
		public static void BuildProductUsageReport(BuildReportArgs args)
		{
			float prevProgress = 0;
			User selectedUser = (User) args.DataContext;
			ProductActivation activation = (ProductActivation)args.FilterValues[0];
			int redirectedCDId = activation.GetRedirectedCDID();
			DateRange dateRange = (DateRange)args.FilterValues[1];

			// The row order here (Reading, Testing, Surveys, Events) fixes the indexes 0 to 3 that
			// the switch below uses.
			List<object[]> reportData = new List<object[]>();

			// new object[] { Title, ResourceResult };
			reportData.Add(new object[] { "Reading", null });
			reportData.Add(new object[] { "Testing", null });
			reportData.Add(new object[] { "Surveys", null });
			reportData.Add(new object[] { "Events", null });

			args.Columns = new ReportColumn[2];
			args.Columns[0] = new ReportColumn("Resource Context", 150, false, StringAlignment.Near, true);
			args.Columns[1] = new ReportColumn("Time in Resources", 150, false);

			// Paints the total time. When the formatter returns an empty string, as it can for no
			// recorded time, "n/a" is shown in grey instead. A null cell (a category with no
			// results) draws nothing.
			args.Columns[1].CustomPaintHandler = delegate(object s, ReportCellCustomPaintArgs e)
			                                         {
			                                         	object d = e.Report.ReportData[e.RowIndex][e.ColIndex];

			                                         	if (d != null)
			                                         	{
			                                         		Brush brush = Brushes.Black;
			                                         		string timeInResource = Allador.Util.Format.SecondsToTimeString(((ResourceResult) d).SecondsInResource);

			                                         		if (timeInResource.Length == 0)
			                                         		{
			                                         			timeInResource = "n/a";
			                                         			brush = Brushes.Silver;
			                                         		}

			                                         		StringFormat format = StringFormat.GenericDefault;
			                                         		format.Alignment = StringAlignment.Near;
			                                         		format.LineAlignment = StringAlignment.Center;

			                                         		e.Graphics.DrawString(timeInResource,
			                                         		                      ((DataGridView) s).Font, brush,
			                                         		                      (RectangleF) e.CellBounds,
			                                         		                      format);
			                                         	}
			                                         };

			// Text form with the same empty-to-"n/a" rule as the painter. A null cell gives "".
			args.Columns[1].DataToStringMethod = delegate(object d)
			                                         	{
			                                         		string s = "";

			                                         		if (d != null)
			                                         		{
			                                         			s = Allador.Util.Format.SecondsToTimeString(((ResourceResult) d).SecondsInResource);

			                                         			if (s.Length == 0)
			                                         				s = "n/a";
			                                         		}

			                                         		return s;
			                                         	};

			// Polls the cancel event without blocking. An early return leaves ReportData
			// unassigned.
			if (args.CancelEvent.WaitOne(0, false))
				return;

			// The resource load takes the first 10% of progress and is filtered to the same six
			// type codes as the result load below.
			using (ManagedCollection<Resource> resources = new ManagedCollection<Resource>(CommandType.LoadResourcesByCDId,
			                                                                               redirectedCDId.ToString(),
			                                                                               delegate
			                                                                               	{
			                                                                               		return Resource.LoadResourcesByCDId(redirectedCDId,
			                                                                               		                                    new char[] { 'S', 'E', 'V', 'D', 'A', 'T' });
			                                                                               	},
			                                                                               ThreadingStyle.Syncronous,
			                                                                               delegate(object d, ProgressArgs pargs)
			                                                                               	{
			                                                                               		prevProgress = pargs.UpdateProgress * 0.1f;
			                                                                               		if (args.ProgressChangeHandler != null)
			                                                                               			args.ProgressChangeHandler(d, new ProgressArgs(prevProgress, "Loading Resources"));
			                                                                               	}))
			{
			}

			if (args.CancelEvent.WaitOne(0, false))
				return;

			// The result load reports 10% to 100%, for example 0.5 becomes 0.55. It requests the
			// same six type codes.
			using (ManagedCollection<ResourceResult> resourceResults
			       	= new ManagedCollection<ResourceResult>(CommandType.LoadUserResults,
			       	                                        selectedUser.ID.ToString(),
			       	                                        delegate
			       	                                        	{
			       	                                        		return Resource.LoadResourceResultsByCDId(selectedUser.ID,
			       	                                        		                                          redirectedCDId,
			       	                                        		                                          dateRange,
			       	                                        		                                          true,
			       	                                        		                                          new char[] { 'S', 'E', 'V', 'D', 'A', 'T' });
			       	                                        	},
			       	                                        redirectedCDId.ToString(),
			       	                                        ThreadingStyle.Syncronous,
			       	                                        delegate(object d, ProgressArgs pargs)
			       	                                        	{
			       	                                        		prevProgress = 0.1f + pargs.UpdateProgress * 0.9f;
			       	                                        		if (args.ProgressChangeHandler != null)
			       	                                        			args.ProgressChangeHandler(d, new ProgressArgs(prevProgress, "Loading Usage"));
			       	                                        	}))
			{
				foreach (ResourceResult result in resourceResults)
				{
					int resourceDataRowIndex = -1;

					// Maps a resource type code to a category row. 'V', 'D' and 'A' map to
					// Reading, 'T' to Testing, 'S' to Surveys and 'E' to Events. 'B', 'C', 'U' and
					// any unlisted code leave the index at -1.
					switch(result.Resource.ResourceType)
					{
                        case 'V':
						case 'D':
						case 'A':
							resourceDataRowIndex = 0;
							break;
						case 'T':
							resourceDataRowIndex = 1;
							break;
						case 'S':
							resourceDataRowIndex = 2;
							break;
						case 'E':
							resourceDataRowIndex = 3;
							break;
						case 'B':
						case 'C':
						case 'U':
							break;
					}

					// Results whose type has no category are skipped.
					if (resourceDataRowIndex == -1)
						continue;

					// The first result in a category is stored as the row's cell, and later
					// results add their seconds onto that same object, changing it in place.
					if (reportData[resourceDataRowIndex][1] == null)
						reportData[resourceDataRowIndex][1] = result;
					else
						((ResourceResult) reportData[resourceDataRowIndex][1]).SecondsInResource += result.SecondsInResource;
				}
			}

			args.ReportData = reportData.ToArray();

			if (args.ProgressChangeHandler != null)
				args.ProgressChangeHandler(typeof (PersonalReports), new ProgressArgs(1.0f));
		}

		/// <summary>
		/// Lists the user's product activations, one per row, with an expiration note. The
		/// showExpired filter decides how far back expired activations are kept. Activations with
		/// no ExpirationDate are always listed.
		/// </summary>
		public static void BuildProductActivationsReport(BuildReportArgs args)
		{
			User selectedUser = (User) args.DataContext;
			bool showExpired = (bool) args.FilterValues[0];

			List<object[]> reportData = new List<object[]>();

			using (ManagedCollection<ProductActivation> activations = selectedUser.GetActivationsSynchronous(delegate(object d, ProgressArgs pargs)
			                                                                                                 	{
			                                                                                                 		if (args.ProgressChangeHandler != null)
			                                                                                                 			args.ProgressChangeHandler(d, new ProgressArgs(pargs.UpdateProgress, "Loading Data"));
			                                                                                                 	}))
			{
				foreach (ProductActivation activation in activations)
				{
					// With showExpired set, only activations that expired more than 365 days
					// before now are dropped.
					if (showExpired)
					{
						if (activation.ExpirationDate.HasValue && (activation.ExpirationDate.Value < DateTime.Now.Subtract(TimeSpan.FromDays(365))))
							continue;
					}
					else
					{
						// Without showExpired, an activation is dropped if it expires before the
						// start of tomorrow. This means one expiring at any time today is treated
						// as expired too.
						if (activation.ExpirationDate.HasValue && (activation.ExpirationDate.Value < DateTime.Now.Date.AddDays(1)))
							continue;
					}

					// Each row has a single slot holding the ProductActivation itself. Both
					// delegates cast the cell back to that type.
					reportData.Add(new object[] { activation });
				}
			}

			args.ReportData = reportData.ToArray();

			args.Columns = new ReportColumn[1];
			args.Columns[0] = new ReportColumn("Activation", 400, false, StringAlignment.Near);

			// Draws the title in black and then, if there is an expiration, a grey
			// "Expired:"/"Expires:" note after it on the same line. This painter uses
			// args.ReportFont rather than the grid's font.
			args.Columns[0].CustomPaintHandler = delegate(object s, ReportCellCustomPaintArgs e)
			                                     	{
			                                     		int x = e.CellBounds.Left + 2;
			                                     		int y = e.CellBounds.Top;

			                                     		ProductActivation pa = (ProductActivation)
			                                     		                       e.Report.ReportData[e.RowIndex][e.ColIndex];

			                                     		StringFormat format = StringFormat.GenericDefault;
			                                     		format.FormatFlags = StringFormatFlags.NoWrap;
			                                     		format.Alignment = StringAlignment.Near;
			                                     		format.LineAlignment = StringAlignment.Center;

			                                     		e.Graphics.DrawString(pa.DisplayTitle,
			                                     		                      args.ReportFont, Brushes.Black,
			                                     		                      new Rectangle(x, y,
			                                     		                                    e.CellBounds.Width - 4,
			                                     		                                    e.CellBounds.Height - (y - e.CellBounds.Top)),
			                                     		                      format);

			                                     		if (pa.ExpirationDate.HasValue)
			                                     		{
			                                     			// The date text starts 6 pixels past the measured
			                                     			// width of the title.
			                                     			int dateX = x + (int) e.Graphics.MeasureString(pa.DisplayTitle, args.ReportFont).Width + 6;

			                                     			// Uses the same before-tomorrow cutoff as the
			                                     			// filter. A date of today shows "Expired:", and a
			                                     			// later date shows "Expires:".
			                                     			string expiredString = (pa.ExpirationDate.Value < DateTime.Now.Date.AddDays(1))
			                                     			                       	? "Expired:  "
			                                     			                       	: "Expires:  ";

			                                     			e.Graphics.DrawString(expiredString + pa.ExpirationDate.Value.ToString("M/d/yy"),
			                                     			                      args.ReportFont, Brushes.Silver,
			                                     			                      new Rectangle(dateX, y,
			                                     			                                    e.CellBounds.Width - (dateX - e.CellBounds.Left) - 2,
			                                     			                                    e.CellBounds.Height - (y - e.CellBounds.Top)),
			                                     			                      format);
			                                     		}
			                                     	};

			// Text form: the title, then four spaces and the expiration note when there is one.
			args.Columns[0].DataToStringMethod = delegate(object d)
			                                     	{
			                                     		string s = "";
			                                     		ProductActivation pa = (ProductActivation) d;

			                                     		s += pa.DisplayTitle;

			                                     		if (pa.ExpirationDate.HasValue)
			                                     		{
			                                     			string expiredString = (pa.ExpirationDate.Value < DateTime.Now.Date.AddDays(1))
			                                     			                       	? "Expired:  "
			                                     			                       	: "Expires:  ";

			                                     			s += "    " + expiredString + pa.ExpirationDate.Value.ToString("M/d/yy");
			                                     		}

			                                     		// Trims the result, so an activation with an empty
			                                     		// title and no date gives "".
			                                     		return s.Trim();
			                                     	};

			if (args.ProgressChangeHandler != null)
				args.ProgressChangeHandler(typeof(PersonalReports), new ProgressArgs(1.0f));
		}

        /// <summary>
        /// Counts new registrations at the user's school per day, month or year. The counts come
        /// from a SchoolRegistrations command whose response parameters pair a date (the name) with
        /// a count (the value). The whole body runs inside a catch that logs any exception, so a
        /// failure leaves args partly filled rather than propagating.
        /// </summary>
        public static void BuildSchoolProductActivationsReport(BuildReportArgs args)
        {
            try
            {
                User selectedUser = (User)args.DataContext;
                // Users without an academic role or school get no columns and no data.
                if (selectedUser.AsAcademicUser != null && selectedUser.AsAcademicUser.School !=null)
                {

                    DateRange dateRange = (DateRange)args.FilterValues[0];
                    string granularity = args.FilterValues[1].ToString();
                    string dateFormat;
                    // Picks how dates are displayed from the granularity filter value. "Month" and
                    // "Year" have their own formats, and any other value shows full dates.
                    if (granularity == "Month")
                        dateFormat = "MMM yyyy";
                    else if (granularity == "Year")
                        dateFormat = "yyyy";
                    else
                        dateFormat = "M/d/yy";

                    args.Columns = new ReportColumn[2];
                    args.Columns[0] = new ReportColumn("Date", 150);
                    args.Columns[1] = new ReportColumn("New Registrations", 150);
                    List<object[]> reportData = new List<object[]>();

                    var dates = new List<DateTime>();
                    var dateNums = new Hashtable();
                    var eventSignal = new System.Threading.ManualResetEvent(false);
                    // The school ID is passed as the CollectionId parameter. The callback skips
                    // that same name when it reads the response.
                    Command c = new Command();
                    c.CommandType = CommandType.SchoolRegistrations;
                    Command command = c;
                    command.SetParamByName("CollectionId", selectedUser.AsAcademicUser.School.ID.ToString());

                    // The callback fills dates and dateNums, then sets eventSignal. The thread
                    // below blocks on that signal before building rows from these collections.
                    DataClientQueue.Add(command, delegate(Command com)
                    {
                        if (com.Status == CommandStatus.Ok)
                        {
                            // Parameters that fail date or integer parsing are ignored without any
                            // message.
                            foreach (var cp in com.Parameters)
                                if (cp.Name != "CollectionId")
                                {
                                    DateTime dt;
                                    int num;
                                    if (DateTime.TryParse(cp.Name, out dt) && Int32.TryParse(cp.Value, out num))
                                    {
                                        // The range is applied only when both ends are set, and
                                        // both ends are inclusive by calendar date. If either end
                                        // is missing, every date is kept.
                                        if (dateRange.StartDate.HasValue && dateRange.EndDate.HasValue)
                                            if (dt.Date < dateRange.StartDate.Value.Date
                                                || dt.Date > dateRange.EndDate.Value.Date)
                                                continue;

                                        // Groups counts into buckets. Year keys are 1 January of
                                        // that year and Month keys are the first of that month, so
                                        // different days fall into one key. For example, counts of
                                        // 4 and 2 on two days of one month give a Month row of 6.
                                        switch (granularity)
                                        {
                                            case "Year":
                                                var yearFormattedDate = new DateTime(dt.Year, 1, 1);
                                                // Membership is checked in the dates list, and
                                                // dateNums holds the running total under the same
                                                // key.
                                                if (dates.Contains(yearFormattedDate))
                                                    dateNums[yearFormattedDate] = (int)dateNums[yearFormattedDate] + num;
                                                else
                                                {
                                                    dateNums.Add(yearFormattedDate, num);
                                                    dates.Add(yearFormattedDate);
                                                }
                                                break;
                                            case "Month":
                                                var monthFormattedDate = new DateTime(dt.Year, dt.Month, 1);
                                                // A null lookup means the bucket is new. Otherwise
                                                // the count is added to the stored int.
                                                if (dateNums[monthFormattedDate] != null)
                                                    dateNums[monthFormattedDate] = (int)dateNums[monthFormattedDate] + num;
                                                else
                                                {
                                                    dateNums.Add(monthFormattedDate, num);
                                                    dates.Add(monthFormattedDate);
                                                }
                                                break;
                                            default:
                                                // Without grouping, each parsed date is its own key.
                                                // Hashtable.Add throws ArgumentException if the same
                                                // exact timestamp appears twice, and Set is then not
                                                // reached.
                                                dateNums.Add(dt, num);
                                                dates.Add(dt);
                                                break;
                                        }
                                    }
                                }
                            // Set is reached only when the command's status is Ok. On any other
                            // status the wait below runs out its full 30 seconds.
                            eventSignal.Set();
                        }
                    });
                    // Blocks for up to 30 seconds. After a timeout the report is built from
                    // whatever the collections hold, which may be nothing.
                    eventSignal.WaitOne(TimeSpan.FromSeconds(30.0), false);
                    // Column 0 cells hold DateTime values and are drawn with the format chosen
                    // from the granularity.
                    args.Columns[0].CustomPaintHandler = delegate(object s, ReportCellCustomPaintArgs e)
                    {
                        int x = e.CellBounds.Left + 2;
                        int y = e.CellBounds.Top;

                        StringFormat format = StringFormat.GenericDefault;
                        format.FormatFlags = StringFormatFlags.NoWrap;
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Center;

                        e.Graphics.DrawString(((DateTime)(e.Report.ReportData[e.RowIndex][e.ColIndex])).ToString(dateFormat),
                                              args.ReportFont, Brushes.Black,
                                              new Rectangle(x, y,
                                                            e.CellBounds.Width - 4,
                                                            e.CellBounds.Height - (y - e.CellBounds.Top)),
                                                            format);
                    };
                    // Column 1 cells hold the bucketed int count and are drawn as plain numbers.
                    args.Columns[1].CustomPaintHandler = delegate(object s, ReportCellCustomPaintArgs e)
                    {
                        int x = e.CellBounds.Left + 2;
                        int y = e.CellBounds.Top;

                        StringFormat format = StringFormat.GenericDefault;
                        format.FormatFlags = StringFormatFlags.NoWrap;
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Center;

                        e.Graphics.DrawString(((int)(e.Report.ReportData[e.RowIndex][e.ColIndex])).ToString(),
                                              args.ReportFont, Brushes.Black,
                                              new Rectangle(x, y,
                                                            e.CellBounds.Width - 4,
                                                            e.CellBounds.Height - (y - e.CellBounds.Top)),
                                                            format);
                    };

                    // Sorting gives chronological rows, because the response order is not relied
                    // on.
                    dates.Sort();
                    foreach (DateTime date in dates)
                        reportData.Add(new object[] { date, dateNums[date] });

                    args.ReportData = reportData.ToArray();

                    if (args.ProgressChangeHandler != null)
                        args.ProgressChangeHandler(typeof(PersonalReports), new ProgressArgs(1.0f));
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
            }
        }

        /// <summary>
        /// Lists the name and login of each user the server returns for the selected product at the
        /// user's school. The current-only flag and the date range are passed to the server as
        /// command parameters. Errors are logged rather than rethrown.
        /// </summary>
        public static void BuildAccountsByProductReport(BuildReportArgs args)
        {
            try
            {
                User user = (User)args.DataContext;

                // Non-academic users get an early return with no columns or data set.
                if (user.AsAcademicUser == null)
                    return;

                List<object[]> rowData = new List<object[]>();

                var pa = (ProductActivation)args.FilterValues[0];
                var productCDID = pa.GetRedirectedCDID();
                var range = (DateRange)args.FilterValues[1];
                var showCurrentOnly = (bool)args.FilterValues[2];

                args.Columns = new ReportColumn[2];
                args.Columns[0] = new ReportColumn("Name", 150);
                args.Columns[1] = new ReportColumn("Username", 150);

                // Both columns use the same painter, which draws the cell's ToString in black with
                // no wrapping.
                for (int i = 0; i < args.Columns.Length; i++)
                    args.Columns[i].CustomPaintHandler = delegate(object s, ReportCellCustomPaintArgs e)
                    {
                        int x = e.CellBounds.Left + 2;
                        int y = e.CellBounds.Top;

                        StringFormat format = StringFormat.GenericDefault;
                        format.FormatFlags = StringFormatFlags.NoWrap;
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Center;

                        e.Graphics.DrawString(e.Report.ReportData[e.RowIndex][e.ColIndex].ToString(),
                                              args.ReportFont,
                                              Brushes.Black,
                                              new Rectangle(x, y,
                                                            e.CellBounds.Width - 4,
                                                            e.CellBounds.Height - (y - e.CellBounds.Top)),
                                                            format);
                    };

                // Progress is reported at 0 before the blocking fetch. Nothing is reported in
                // between, and it goes straight to 1.0 at the end.
                if (args.ProgressChangeHandler != null)
                    args.ProgressChangeHandler(typeof(PersonalReports), new ProgressArgs(0.0f, "Getting User Personal Data"));

                // A missing start defaults to 20 years ago. The end is moved one day later, so the
                // whole end date is covered, and a missing end defaults to tomorrow.
                DateTime startDate = range.StartDate.HasValue ? range.StartDate.Value : DateTime.Now.AddYears(-20);
                DateTime endDate = range.EndDate.HasValue ? range.EndDate.Value.AddDays(1) : DateTime.Now.AddDays(1);

                var eventSignal = new System.Threading.ManualResetEvent(false);
                Command c = new Command();
                c.CommandType = CommandType.ManagerProductUserList;
                c.SetParamByName("CollectionId", user.AsAcademicUser.School.ID.ToString());
                c.SetParamByName("FolderId", productCDID.ToString());
                c.SetParamByName("Current", showCurrentOnly.ToString());
                // The dates are formatted with en-US culture, so the text sent does not depend on
                // the machine's regional settings.
                c.SetParamByName("Start", startDate.ToString(CultureInfo.GetCultureInfo("en-US")));
                c.SetParamByName("End", endDate.ToString(CultureInfo.GetCultureInfo("en-US")));

                // Only PortalObjects of type User become rows. Set is reached only when the status
                // is Ok, and otherwise the wait times out after 30 seconds.
                DataClientQueue.Add(c, delegate(Command com)
                {
                    if (com.Status == CommandStatus.Ok)
                    {
                        // Each row holds first name, a space and last name, then the login with
                        // any leading '?' characters removed.
                        foreach (PortalObject o in com.Objects)
                            if (o.ObjectType == PortalObjectType.User)
                                rowData.Add(new object[] { o.GetProperty(Resources.FirstName) + @" " + o.GetProperty(Resources.LastName),
                                                           o.GetProperty(Resources.Login).TrimStart(@"?".ToCharArray()) });
                        eventSignal.Set();
                    }
                });
                // Waits up to 30 seconds. On timeout, the rows gathered so far (possibly none) are
                // used.
                eventSignal.WaitOne(TimeSpan.FromSeconds(30.0), false);

                args.ReportData = rowData.ToArray();

                if (args.ProgressChangeHandler != null)
                    args.ProgressChangeHandler(typeof(PersonalReports), new ProgressArgs(1.0f));
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
            }
		}

		/// <summary>
		/// Lists the students of the user's school, optionally limited by registration date, with
		/// their login, full name, registration date and enabled or deleted state. Errors are
		/// logged rather than rethrown.
		/// </summary>
		public static void BuildUniqueRegistrationsReport(BuildReportArgs args)
		{
			try
			{
                var user = (User)args.DataContext;

				if (user.AsAcademicUser != null && user.AsAcademicUser.School != null)
				{
				    var range = (DateRange) args.FilterValues[0];

				    args.Columns = new ReportColumn[4];
				    args.Columns[0] = new ReportColumn("Username", 100);
				    args.Columns[1] = new ReportColumn("Name", 150);
				    args.Columns[2] = new ReportColumn("Registration Date", 150);
				    args.Columns[3] = new ReportColumn("Enabled", 150);

				    var reportData = new List<object[]>();
                    using (ManagedCollection<User> users = new ManagedCollection<User>(CommandType.LoadUsersBySchoolId,
						                                                                user.AsAcademicUser.School.ID.
							                                                                ToString(),
						                                                                delegate
						                                                                	{
						                                                                		// Builds an extra WHERE fragment from the range.
						                                                                		// Each set end adds an inclusive comparison on
						                                                                		// RegistrationDate using TimeStamp.Encode, and with
						                                                                		// neither end set the fragment stays empty.
						                                                                		string dateFilter = string.Empty;
						                                                                		if (range.StartDate.HasValue)
						                                                                			dateFilter += String.Format(" AND RegistrationDate >= '{0}'",
						                                                                			                            TimeStamp.Encode(range.StartDate.Value));
						                                                                		if (range.EndDate.HasValue)
						                                                                			dateFilter += String.Format(" AND RegistrationDate <= '{0}'",
						                                                                			                            TimeStamp.Encode(range.EndDate.Value));

						                                                                		// The fragment is spliced into the query text from
						                                                                		// Resources, together with the school ID and
						                                                                		// UserType.Student, and the whole query goes to
						                                                                		// User.LoadUsersByQuery.
						                                                                		User[] o =
						                                                                			User.LoadUsersByQuery(
						                                                                				String.Format(Resources.
						                                                                				             	AddActivationStudentsQuery,
							                                                                         user.AsAcademicUser.School.ID,
							                                                                         UserType.Student,
							                                                                         dateFilter),
						                                                                				true);
						                                                                		return o;
						                                                                	}, ThreadingStyle.Syncronous,
						                                                                delegate(object d,
						                                                                         ProgressArgs e)
						                                                                	{
						                                                                		// The load reports progress only over the first 10%.
						                                                                		// The next report is the final 1.0.
						                                                                		if (
						                                                                			args.
						                                                                				ProgressChangeHandler !=
						                                                                			null)
						                                                                			args.ProgressChangeHandler(d,
						                                                                			                           new
						                                                                			                           	ProgressArgs(
						                                                                			                           	e.
						                                                                			                           		UpdateProgress*
						                                                                			                           	0.1f,
						                                                                			                           	"Getting User Personal Data"));
						                                                                	}))
					{
					    // Logins lose any leading '?'. A missing registration date becomes an
					    // empty string. Deleted users show the Deleted resource string, and all
					    // others show Enabled.
					    foreach (User u in users)
					        reportData.Add(new object[]
					                           {
					                               u.Login.TrimStart('?'),
					                               u.FullName,
					                               u.RegistrationDate.HasValue
					                                   ? u.RegistrationDate.Value.ToString("M/d/yy")
					                                   : "",
					                               u.Deleted
					                                   ? DalviLin.Resources.Deleted
					                                   : DalviLin.Resources.Enabled
					                           });
					}

				    // All four columns share one painter that draws each cell's ToString, so every
				    // cell must be non-null. The row builder guarantees this except where a login
				    // or name is itself null.
				    for (int i = 0; i < args.Columns.Length; i++)
				        args.Columns[i].CustomPaintHandler = delegate(object s, ReportCellCustomPaintArgs e)
				                                                 {
				                                                     int x = e.CellBounds.Left + 2;
				                                                     int y = e.CellBounds.Top;

				                                                     StringFormat format = StringFormat.GenericDefault;
				                                                     format.FormatFlags = StringFormatFlags.NoWrap;
				                                                     format.Alignment = StringAlignment.Near;
				                                                     format.LineAlignment = StringAlignment.Center;

				                                                     e.Graphics.DrawString(e.Report.ReportData[e.RowIndex][e.ColIndex].ToString(),
				                                                                           args.ReportFont,
				                                                                           Brushes.Black,
				                                                                           new Rectangle(x, y,
				                                                                                         e.CellBounds.Width - 4,
				                                                                                         e.CellBounds.Height - (y - e.CellBounds.Top)),
				                                                                           format);
				                                                 };

				    args.ReportData = reportData.ToArray();

				    // Completion is reported only for users with a school, because the other path
				    // sets nothing.
				    if (args.ProgressChangeHandler != null)
				        args.ProgressChangeHandler(typeof (PersonalReports), new ProgressArgs(1.0f));
				}
			}
			catch (Exception e)
			{
				Logger.Log(e.ToString());
			}
		}
	}
}
