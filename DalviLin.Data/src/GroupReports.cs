/*
 * Builds the rows and columns for a set of group reports, with one public static builder per
 * report. Each builder takes a BuildReportArgs whose FilterValues array holds that report's inputs
 * in a fixed order. A builder loads the group's members and, for each member, their results,
 * activations or progress, and fills one object[] row whose cell 0 is the User. It then writes
 * args.ReportData and args.Columns, plus RowHeights for activations, and attaches paint and
 * to-string delegates to columns whose cells hold objects rather than text. Most builders poll
 * args.CancelEvent between steps, report progress through args.ProgressChangeHandler and finish at
 * 1.0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Allador;
using Allador.Util;
using DalviLin.WCF.PortalService;
using Font=System.Drawing.Font;
using Resource=DalviLin.Data.Resource;

namespace DalviLin.Data
{
    /// <summary>
    /// Holds no fields. Each builder keeps its working state in locals and in the lambdas that
    /// capture them, so separate report builds share nothing through this class.
    /// </summary>
    public static class GroupReports
    {
        #region Score Sheet Report
        /// <summary>
        /// Builds one row per group member and one column per resource of the product. Each
        /// resource cell holds that member's ResourceResult for the column's resource, or null.
        /// FilterValues must be, in order: the group, the product activation, the resource type
        /// codes, the date range, whether exam and sim scores are shown as points, and whether
        /// columns start hidden until some member has a result for them.
        /// </summary>
        public static void BuildScoreSheetReport(BuildReportArgs args)
        {
            // Get the parameters for this report from the array.
            IUserGroup ug = (IUserGroup)args.FilterValues[0];
            // The activation is used only to get the redirected product ID, and every resource and
            // result load below uses that ID.
            ProductActivation pa = (ProductActivation)args.FilterValues[1];
            // The same type array filters both the resource load and each member's result load, so
            // the columns and the results cover the same resource types.
            char[] ResourceTypes = (char[])args.FilterValues[2];
            DateRange Dates = (DateRange)args.FilterValues[3];
            bool includePossPoints = (bool)args.FilterValues[4];
            bool excludeScoreResults = (bool)args.FilterValues[5];

            // Get the product redirect ID.
            int CDID = pa.GetRedirectedCDID();

            // Populate the array.
            List<object[]> reportData = new List<object[]>();

            // Create the array of columns.
            List<ReportColumn> columns = new List<ReportColumn>();
            // Column 0 holds the User object for each row and is titled with the group's
            // MemberTypeName. Resource columns are appended after it, so every resource column
            // index is at least 1.
            columns.Add(new ReportColumn(ug.MemberTypeName, 150, false, StringAlignment.Near, true));

            // Stop right here if the process has been canceled.
            if (args.CancelEvent.WaitOne(0, false)) return;


            // Load all the resources we will need for this product.  This
            // will also call the initial state of the Progress event which
            // will make the status indicator visible.
            float progress = 0.0f;

            // Store a list of Resource ID's with the index of the column
            // in our array where their score will be listed.
            Hashtable columnIndexes = new Hashtable();

            // Progress is split into stages. Resource loading is scaled by 0.1, member loading
            // fills 0.1 to 0.2, and the member result loads share the remaining 0.8 equally.
            using (ManagedCollection<Resource> resources = new ManagedCollection<Resource>(
                CommandType.LoadResources, CDID.ToString(),
                () => Resource.LoadResourcesByCDId(CDID, ResourceTypes),
                ThreadingStyle.EachCollectionInNewThread,
                delegate(object o, ProgressArgs a)
                {
                    // For an UpdateProgress of 0.5, this reports 0.05 overall.
                    progress = a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, "Loading product resources..."));
                }
            ))
            {
                // Add columns for entries where the test will be listed.
                foreach (Resource res in resources)
                {
                    // When points are shown, exam and sim headers get the possible points
                    // appended. A missing PossPoints counts as 1, giving '(1 point)', while a
                    // PossPoints of 5 gives '(5 points)'.
                    string shortName = res.Name;
                    if ((includePossPoints) && ((res.ResourceType == 'E') || (res.ResourceType == 'S')))
                        shortName += string.Format(" ({0} point{1})",
                                                   (res.PossPoints.HasValue ? res.PossPoints.Value : 1),
                                                   ((res.PossPoints.HasValue ? res.PossPoints.Value : 1) == 1 ? "" : "s"));

                    // Columns for types 'V', 'D', 'A' and 'T' get width 63, and all other types
                    // get width 37.
                    ReportColumn rc = new ReportColumn(shortName,
                        ((res.ResourceType == 'V') || (res.ResourceType == 'D') || (res.ResourceType == 'A') || (res.ResourceType == 'T')) ? 63 : 37,
                        true, StringAlignment.Center);
                    // With excludeScoreResults set, every resource column starts hidden. The
                    // member loop unhides a column as soon as any member has a result for it, so
                    // only resources with at least one result stay visible.
                    if (excludeScoreResults)
                        rc.Hidden = true;

                    columns.Add(rc);
                    // The paint handler reads the ResourceResult straight from the report data at
                    // the cell's row and column, so the cell stores the result object, not text.
                    // The lambda captures this iteration's rc, so each column draws with its own
                    // alignment.
                    rc.CustomPaintHandler = new ReportCellCustomPaintHandler((o, a) =>
                    {
                        DataGridView grid = (DataGridView)o;
                        // A null cell means the member has no result for this resource, and
                        // nothing is painted.
                        ResourceResult resultscore = (ResourceResult)a.Report.ReportData[a.RowIndex][a.ColIndex];
                        if (resultscore != null)
                        {
                            StringFormat format = StringFormat.GenericDefault;
                            format.Alignment = rc.Alignment;
                            format.LineAlignment = rc.VerticalAlignment;
                            // NoWrap keeps the score on one line inside the narrow column.
                            format.FormatFlags = format.FormatFlags | StringFormatFlags.NoWrap;

                            Brush brush = Brushes.Black;
                            // Scores below the resource's RequiredScore are drawn in red, and all
                            // others in black.
                            if (resultscore.Score < resultscore.Resource.RequiredScore)
                                brush = Brushes.Red;

                            // When points are shown, an exam or sim score that has PossPoints is
                            // scaled and floored: a Score of 0.85 with PossPoints 20 draws 17.
                            // Otherwise the result's ScoreString is drawn.
                            if ((includePossPoints) && ((resultscore.Resource.ResourceType == 'E') || (resultscore.Resource.ResourceType == 'S')) && (resultscore.Resource.PossPoints.HasValue))
                                a.Graphics.DrawString(Convert.ToInt32(Math.Floor(resultscore.Score * Convert.ToSingle(resultscore.Resource.PossPoints.Value))).ToString(), grid.Font, brush, a.CellBounds, format);
                            else
                            {
                                // A null ScoreString leaves the cell blank.
                                if (resultscore.ScoreString != null)
                                    a.Graphics.DrawString(resultscore.ScoreString, grid.Font, brush, a.CellBounds, format);
                            }
                        }
                    });

                    // Builds the text form of the cell with the same points rule as the paint
                    // handler, so both show the same value. A null cell yields an empty string.
                    rc.DataToStringMethod = new ReportColumn.DataToStringHandler((o) =>
                    {
                        if (o != null)
                        {
                            ResourceResult r = (ResourceResult)o;

                            if ((includePossPoints) && ((r.Resource.ResourceType == 'E') || (r.Resource.ResourceType == 'S')) && (r.Resource.PossPoints.HasValue))
                                return Convert.ToInt32(Math.Floor(r.Score * Convert.ToSingle(r.Resource.PossPoints.Value))).ToString();
                            else return r.ScoreString;
                        }

                        return string.Empty;
                    });

                    // Maps the resource ID to the column just added. The member loop uses this map
                    // to place each result in its column.
                    columnIndexes[res.ID] = columns.Count - 1;
                }
            }


            // Keep reacting to changes to test scores until the report is created.
            ResourceGuidChangeHandler resourceGuidChangeHandler = new ResourceGuidChangeHandler((g1, g2) =>
            {
                // When a result's resource identifier changes from g1 to g2, g2 is pointed at g1's
                // column so results reported under the new ID still land there. An existing entry
                // for g2 is kept. If g1 has no entry, g2 gets a null value, which the lookup in
                // the member loop treats as having no column.
                if (!columnIndexes.ContainsKey(g2))
                    columnIndexes[g2] = columnIndexes[g1];
            });
            // This is a static event, so the handler must be removed on every exit after this
            // point. That is why each cancel return and the normal finish unsubscribe.
            ResourceResult.ResourceGuidChanged += resourceGuidChangeHandler;


            // Stop right here if the process has been canceled.
            if (args.CancelEvent.WaitOne(0, false))
            {
                // Unsubscribing before returning stops the static event from holding this handler
                // and the column map it captures.
                ResourceResult.ResourceGuidChanged -= resourceGuidChangeHandler;
                return;
            }


            // Now go through each member of the user group and retrieve
            // their grades for this product.
            using (ManagedCollection<User> members = ug.GetMembersSynchronous(
                delegate(object o, ProgressArgs a)
                {
                    // Member loading fills the 0.1 to 0.2 band of progress.
                    progress = 0.1f + a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o,
                        new ProgressArgs(progress, string.Format("Loading members for {0}...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));
                }
            ))
            {
                // memberCount sets each member's share of the last 0.8 of progress. When it is
                // zero the loop body never runs, so the divisions by it are never evaluated.
                int memberCount = members.Count;
                int count = 0;
                foreach (User u in members)
                {
                    // Cancellation is polled without blocking before each member. On cancel, the
                    // rows built so far are dropped and neither ReportData nor Columns is set.
                    if (args.CancelEvent.WaitOne(0, false))
                    {
                        ResourceResult.ResourceGuidChanged -= resourceGuidChangeHandler;
                        return;
                    }

                    // The row length equals the final column count because all resource columns
                    // were added above. Slots with no matching result stay null.
                    object[] rowdata = new object[columns.Count];
                    rowdata[0] = u;

                    // Load all the resource results for this member and product.
                    using (ManagedCollection<ResourceResult> results = new ManagedCollection<ResourceResult>(
                        CommandType.LoadResourceResults, u.ID.ToString(),
                        () => Resource.LoadResourceResultsByCDId(u.ID, CDID, Dates, true, ResourceTypes),
                        CDID.ToString(),
                        ThreadingStyle.EachCollectionInNewThread,
                        delegate(object o, ProgressArgs a)
                        {
                            // Each member owns a slice of 0.8 / memberCount after the first 0.2.
                            // With 4 members, the third member (count 2) at UpdateProgress 0.5
                            // reports 0.2 + 0.4 + 0.1 = 0.7.
                            progress = 0.2f + count * (0.8f / memberCount) + a.UpdateProgress * (0.8f / memberCount);
                            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, string.Format("Retrieving scores for {0}...", u.DisplayName)));
                        }
                    ))
                    {
                        foreach (ResourceResult r in results)
                        {
                            // Results are placed by resource ID. A result whose resource has no
                            // column is skipped.
                            object col = columnIndexes[r.ResourceId];
                            if (col != null)
                            {
                                rowdata[(int)col] = r;
                                // Placing any result makes its column visible, which undoes the
                                // initial hide from excludeScoreResults.
                                columns[(int)col].Hidden = false;
                            }
                        }
                    }

                    // Add all the member info to the the report.
                    reportData.Add(rowdata);
                    // count advances only after the row is added, which the progress slice formula
                    // depends on.
                    count++;
                }
            }

            // Unsubscribes on the normal path before the results are published.
            ResourceResult.ResourceGuidChanged -= resourceGuidChangeHandler;

            // Add the columns and data to the args.
            args.ReportData = reportData.ToArray();
            // The row arrays were sized from this same list, so every row length matches the
            // published column count.
            args.Columns = columns.ToArray();

            // Finish the process.
            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(typeof(GroupReports), new ProgressArgs(1.0f));
        }
        #endregion

        #region Single Resource Report
        /// <summary>
        /// Builds one row per member for a single resource, holding that member's first, last and
        /// lowest results and a computed average result. FilterValues order: group, product
        /// activation, resource, date range, and whether exam and sim scores are shown as points.
        /// </summary>
        public static void BuildResourceReport(BuildReportArgs args)
        {
            // Get the parameters for this report from the array.
            IUserGroup ug = (IUserGroup)args.FilterValues[0];
            ProductActivation pa = (ProductActivation)args.FilterValues[1];
            // This redirected product ID is passed with each member's result load.
            int redirectedProductID = pa.GetRedirectedCDID();
            Resource res = (Resource)args.FilterValues[2];
            DateRange Dates = (DateRange)args.FilterValues[3];
            bool includePossPoints = (bool)args.FilterValues[4];

            // Populate the array.
            List<object[]> reportData = new List<object[]>();

            // Create the report columns.
            args.Columns = new ReportColumn[5];
            // The columns are assigned to args before any data loads, so a cancelled build still
            // leaves these five columns set.
            args.Columns[0] = new ReportColumn(ug.MemberTypeName, 150, false, StringAlignment.Near, true);
            args.Columns[1] = new ReportColumn("First Score", 150, false);
            args.Columns[2] = new ReportColumn("Last Score", 150, false);
            args.Columns[3] = new ReportColumn("Low Score", 150, false);
            args.Columns[4] = new ReportColumn("Average Score", 150, false);

            // Now make sure all the columns can paint and display their bits correctly.
            for (int i = 1; i <= 4; i++)
            {
                // All four score columns share the same kind of paint and text handlers, and each
                // of their cells holds a ResourceResult or null.
                args.Columns[i].CustomPaintHandler = new ReportCellCustomPaintHandler((o, a) =>
                {
                    DataGridView grid = (DataGridView)o;
                    ResourceResult score = (ResourceResult)a.Report.ReportData[a.RowIndex][a.ColIndex];
                    if (score != null)
                    {
                        // Text starts 2 inside the cell's left and top edges. The draw rectangle
                        // shrinks by the same offsets so it stays inside the cell.
                        int iLeft = a.CellBounds.Left + 2;
                        int iTop = a.CellBounds.Top + 2;
                        StringFormat format = StringFormat.GenericDefault;
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Center;
                        format.FormatFlags = format.FormatFlags | StringFormatFlags.NoWrap;

                        // The score is black when it meets RequiredScore and red when below.
                        Brush brush = score.Score >= score.Resource.RequiredScore ? Brushes.Black : Brushes.Red;
                        string outputText;
                        // Points rule: for an exam or sim with PossPoints and points enabled, the
                        // cell draws floor(Score × PossPoints), so 0.6 × 15 gives 9. Otherwise it
                        // draws ScoreString.
                        if ((includePossPoints) && ((score.Resource.ResourceType == 'E') || (score.Resource.ResourceType == 'S')) && (score.Resource.PossPoints.HasValue))
                            outputText = Convert.ToInt32(Math.Floor(score.Score * Convert.ToSingle(score.Resource.PossPoints.Value))).ToString();
                        else
                            outputText = score.ScoreString;

                        a.Graphics.DrawString(outputText, grid.Font, brush, new Rectangle(iLeft, iTop, a.CellBounds.Width - (iLeft - a.CellBounds.Left), a.CellBounds.Height - (iTop - a.CellBounds.Top)), format);
                        // Moves the x position right by the measured width of ScoreString plus 4,
                        // which is where the date is drawn next.
                        iLeft += (int)a.Graphics.MeasureString(score.ScoreString, grid.Font).Width + 4;

                        // A ResultDateTime of DateTime.MinValue means no date, as on the computed
                        // average result. Only real results get a silver date after the score.
                        if (score.ResultDateTime > DateTime.MinValue)
                        {
                            brush = Brushes.Silver;
                            outputText = string.Format("{0}", score.ResultDateTime);
                            a.Graphics.DrawString(outputText, grid.Font, brush, new Rectangle(iLeft, iTop, a.CellBounds.Width - (iLeft - a.CellBounds.Left), a.CellBounds.Height - (iTop - a.CellBounds.Top)), format);
                        }
                    }
                });

                // The text form is the score followed by ' on ' and the date when one is set. A
                // null cell gives an empty string.
                args.Columns[i].DataToStringMethod = new ReportColumn.DataToStringHandler((o) =>
                {
                    string s = "";
                    ResourceResult r = (ResourceResult)o;
                    if (r != null)
                    {
                        string outputText;
                        if ((includePossPoints) && ((r.Resource.ResourceType == 'E') || (r.Resource.ResourceType == 'S')) && (r.Resource.PossPoints.HasValue))
                            outputText = Convert.ToInt32(Math.Floor(r.Score * Convert.ToSingle(r.Resource.PossPoints.Value))).ToString();
                        else
                            outputText = r.ScoreString;

                        s = r.ResultDateTime > DateTime.MinValue
                            ? string.Format("{0} on {1}", outputText, r.ResultDateTime)
                            : string.Format("{0}", outputText);
                    }

                    return s;
                });
            }

            // Stop right here if the process has been canceled.
            if (args.CancelEvent.WaitOne(0, false)) return;


            // Now step through the report and generate entries.
            float progress = 0.0f;
            // This report has no resource-loading stage, so member loading still uses the 0.1 to
            // 0.2 band and progress starts there.
            using (ManagedCollection<User> members = ug.GetMembersSynchronous(
                delegate(object o, ProgressArgs a)
                {
                    progress = 0.1f + a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o,
                        new ProgressArgs(progress, string.Format("Loading members for {0}...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));
                }
            ))
            {
                int memberCount = members.Count;
                int count = 0;
                foreach (User u in members)
                {
                    // On cancel, the method returns without setting ReportData, but the columns
                    // already assigned remain.
                    if (args.CancelEvent.WaitOne(0, false)) return;

                    // The five slots are the member, then the first, last, lowest and average
                    // results.
                    object[] rowdata = new object[5];
                    rowdata[0] = u;

                    // Load the results.
                    using (ManagedCollection<ResourceResult> results = new ManagedCollection<ResourceResult>(
                        CommandType.LoadResourceResults, u.ID.ToString(),
                        () => Resource.LoadResourceResultsByResourceId(u.ID, res.ID, Dates, new char[0]),
                        redirectedProductID.ToString(),
                        ThreadingStyle.EachCollectionInNewThread,
                        delegate(object o, ProgressArgs a)
                        {
                            progress = 0.2f + count * (0.8f / memberCount) + a.UpdateProgress * (0.8f / memberCount);
                            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, string.Format("Loading resource scores for {0}...", u.DisplayName)));
                        }
                    ))
                    {
                        // A single pass finds first as the earliest ResultDateTime, last as the
                        // latest and low as the smallest Score. The comparisons are strict, so on
                        // a tie the result seen first is kept.
                        ResourceResult low = null, first = null, last = null;
                        float average = 0.0f;
                        foreach (ResourceResult r in results)
                        {
                            // average holds a running sum here and is divided by the result count
                            // only when the row is filled.
                            average += r.Score;

                            if ((first == null) || (first.ResultDateTime > r.ResultDateTime)) first = r;
                            if ((last == null) || (last.ResultDateTime < r.ResultDateTime)) last = r;
                            if ((low == null) || (low.Score > r.Score)) low = r;
                        }

                        // With no results, all three stay null and their cells paint nothing.
                        rowdata[1] = first;
                        rowdata[2] = last;
                        rowdata[3] = low;

                        // The average is a new ResourceResult for this member and resource dated
                        // DateTime.MinValue, so it shows a score but no date. Scores of 0.5, 0.7
                        // and 0.9 average to 0.7. An empty result set leaves the cell null instead
                        // of dividing by zero.
                        if (results.Count > 0)
                            rowdata[4] = new ResourceResult(u.ID, res.ID, DateTime.MinValue) { Score = average / results.Count };
                        else
                            rowdata[4] = null;

                        // The row is added only after its results are summarized inside the using
                        // block.
                        reportData.Add(rowdata);
                        count++;
                    }
                }
            }

            // Add the columns and data to the args.
            args.ReportData = reportData.ToArray();

            // Finish the process.
            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(typeof(GroupReports), new ProgressArgs(1.0f));
        }
        #endregion

        #region Typical Exam Report
        /// <summary>
        /// Finds the product's first exam whose name mentions a typical test or exam, then lists
        /// all of each member's results for it in one wide cell. FilterValues order: group, product
        /// activation, date range, and a flag that switches exam and sim scores to points here. The
        /// columns are built after the data because the score column's width depends on the largest
        /// result count.
        /// </summary>
        public static void BuildTypicalExamReport(BuildReportArgs args)
        {
            // Get the parameters for this report from the array.
            IUserGroup ug = (IUserGroup)args.FilterValues[0];
            ProductActivation pa = (ProductActivation)args.FilterValues[1];
            int redirectedProductID = pa.GetRedirectedCDID();
            DateRange Dates = (DateRange)args.FilterValues[2];
            bool excludeScoreResults = (bool)args.FilterValues[3];

            // Create the array.
            float progress = 0.0f;
            // typicalExam stays null when no exam matches. The method then returns without setting
            // ReportData, Columns or the final progress.
            Resource typicalExam = null;
            using (ManagedCollection<Resource> resources = new ManagedCollection<Resource>(
                CommandType.LoadResources, redirectedProductID.ToString(),
                () => Resource.LoadResourcesByCDId(redirectedProductID, new char[] { 'E' }),
                ThreadingStyle.EachCollectionInNewThread,
                delegate(object o, ProgressArgs a)
                {
                    progress = a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, "Loading product resources..."));
                }
            ))
            {
                foreach (Resource r in resources)
                {
                    // Matching is case-insensitive through ToLower, and the first match in load
                    // order wins.
                    if ((r.Name.ToLower().Contains("typical test")) ||
                        (r.Name.ToLower().Contains("typical exam")))
                    {
                        typicalExam = r;
                        break;
                    }
                }
            }

            // If we didn't find a typical exam, get out of here.
            if (typicalExam == null) return;

            // Populate the array.
            List<object[]> reportData = new List<object[]>();

            // Stop right here if the process has been canceled.
            if (args.CancelEvent.WaitOne(0, false)) return;

            // Tracks the largest number of results any member has, which sizes the score column.
            int iMostResults = 0;
            using (ManagedCollection<User> members = ug.GetMembersSynchronous(
                delegate(object o, ProgressArgs a)
                {
                    progress = 0.1f + a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, string.Format("Loading members for {0}...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));
                }
            ))
            {
                int memberCount = members.Count;
                int count = 0;
                foreach (User u in members)
                {
                    // On cancel, the method returns before setting ReportData or Columns.
                    if (args.CancelEvent.WaitOne(0, false)) return;

                    // The two slots are the member and an array of all their results for the exam.
                    object[] rowdata = new object[2];
                    rowdata[0] = u;

                    // Load the results for this resource.
                    using (ManagedCollection<ResourceResult> results = new ManagedCollection<ResourceResult>(
                        CommandType.LoadResourceResults, u.ID.ToString(),
                        () => Resource.LoadResourceResultsByResourceId(u.ID, typicalExam.ID, Dates, new char[0]),
                        redirectedProductID.ToString(),
                        ThreadingStyle.EachCollectionInNewThread,
                        delegate(object o, ProgressArgs a)
                        {
                            // Uses the same per-member progress slice as the other reports: 0.2
                            // plus this member's share of 0.8.
                            progress = 0.2f + count * (0.8f / memberCount) + a.UpdateProgress * (0.8f / memberCount);
                            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, string.Format("Loading user test scores for {0}...", u.DisplayName)));
                        }
                    ))
                    {
                        // Copies the results into a new array of exactly Count entries, which
                        // becomes the cell value. An empty result set gives an empty array, not
                        // null.
                        ResourceResult[] scoreResults = new ResourceResult[results.Count];
                        int c = 0;
                        foreach (ResourceResult r in results)
                        {
                            scoreResults[c] = r;
                            c++;
                        }

                        // Each member's count is compared against the running maximum.
                        if (results.Count > iMostResults) iMostResults = results.Count;
                        rowdata[1] = scoreResults;

                        reportData.Add(rowdata);
                        count++;
                    }
                }
            }

            // Add the columns and data to the args.
            args.ReportData = reportData.ToArray();

            // Get the string lengths of our output cells.
            int iDot34Width;
            int iData34Width;
            // A 1×1 bitmap provides a Graphics object for measuring text in the report font before
            // any grid exists. iDot34Width is the width of one bullet glyph, and iData34Width is
            // the width of a fixed sample string that sets the space given to each result's date.
            using (Bitmap bm = new Bitmap(1, 1))
            using (Graphics gr = Graphics.FromImage(bm))
            {
                iDot34Width = (int)gr.MeasureString("●", args.ReportFont).Width;
                iData34Width = (int)gr.MeasureString("999-99-9999 99:99:99", args.ReportFont).Width;
            }

            // Create the report columns.
            args.Columns = new ReportColumn[2];
            args.Columns[0] = new ReportColumn(ug.MemberTypeName, 150, false, StringAlignment.Near, true);
            // The width fits every result of the busiest member, at iDot34Width + iData34Width +
            // 12 per result. Three results with widths 10 and 120 give 3 × 142 = 426, and with no
            // results at all the width is 300. The header shows the exam's RequiredScoreString as
            // the goal.
            args.Columns[1] = new ReportColumn(string.Format("Typical Test Scores (Goal is {0})", typicalExam.RequiredScoreString), iMostResults > 0 ? iMostResults * (iDot34Width + iData34Width + 12) : 300, false, StringAlignment.Near, StringAlignment.Near, false);
            args.Columns[1].CustomPaintHandler = new ReportCellCustomPaintHandler((o, a) =>
            {
                DataGridView grid = (DataGridView)o;
                ResourceResult[] scores = (ResourceResult[])a.Report.ReportData[a.RowIndex][a.ColIndex];
                if (scores != null)
                {
                    // These widths are measured again with the grid's own font at paint time, and
                    // the assignments overwrite the method's captured locals.
                    iDot34Width = (int)a.Graphics.MeasureString("●", grid.Font).Width;
                    iData34Width = (int)a.Graphics.MeasureString("999-99-9999 99:99:99", grid.Font).Width;
                    StringFormat format = StringFormat.GenericDefault;
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center;
                    format.FormatFlags = format.FormatFlags | StringFormatFlags.NoWrap;
                    // Results are drawn side by side on one line, starting 2 inside the cell.
                    int iLeft = a.CellBounds.Left + 2;
                    int iTop = a.CellBounds.Top + 2;
                    foreach (ResourceResult s in scores)
                    {
                        // Each score is black at or above RequiredScore and red below it.
                        Brush brush = s.Score >= s.Resource.RequiredScore ? Brushes.Black : Brushes.Red;
                        // Each score is right-aligned in a box one bullet glyph wide, and the
                        // alignment is set back to Near for the date.
                        format.Alignment = StringAlignment.Far;
                        string outputText;
                        // When excludeScoreResults is set, exam and sim scores with PossPoints
                        // show as floor(Score × PossPoints). Otherwise ScoreString is shown.
                        if ((excludeScoreResults) && ((s.Resource.ResourceType == 'E') || (s.Resource.ResourceType == 'S')) && (s.Resource.PossPoints.HasValue))
                            outputText = Convert.ToInt32(Math.Floor(s.Score * Convert.ToSingle(s.Resource.PossPoints.Value))).ToString();
                        else
                            outputText = s.ScoreString;

                        a.Graphics.DrawString(outputText, grid.Font, brush, new Rectangle(iLeft, iTop, iDot34Width, a.CellBounds.Height - (iTop - a.CellBounds.Top)), format);
                        // Moves past the score box plus a 4 gap.
                        iLeft += iDot34Width + 4;

                        // The date is drawn in silver and left-aligned. The x position then skips
                        // the date width plus 8, so each result takes glyph + 4 + date + 8, which
                        // matches the 12 extra per result in the column width.
                        brush = Brushes.Silver;
                        outputText = string.Format("{0}", s.ResultDateTime);
                        format.Alignment = StringAlignment.Near;
                        a.Graphics.DrawString(outputText, grid.Font, brush, new Rectangle(iLeft, iTop, a.CellBounds.Width - (iLeft - a.CellBounds.Left), a.CellBounds.Height - (iTop - a.CellBounds.Top)), format);
                        iLeft += iData34Width + 8;
                    }
                }
            });

            // The text form lists each result as 'score on date' on its own line, and Trim drops
            // the trailing newline. It casts the cell to an array, as every row built above
            // provides.
            args.Columns[1].DataToStringMethod = new ReportColumn.DataToStringHandler((o) =>
            {
                string s = "";
                ResourceResult[] results = (ResourceResult[])o;
                foreach (ResourceResult r in results)
                {
                    string outputText;
                    if ((excludeScoreResults) && ((r.Resource.ResourceType == 'E') || (r.Resource.ResourceType == 'S')) && (r.Resource.PossPoints.HasValue))
                        outputText = Convert.ToInt32(Math.Floor(r.Score * Convert.ToSingle(r.Resource.PossPoints.Value))).ToString();
                    else
                        outputText = r.ScoreString;

                    s += string.Format("{0} on {1}\n", outputText, r.ResultDateTime);
                }

                return s.Trim();
            });

            // Finish the process.
            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(typeof(GroupReports), new ProgressArgs(1.0f));
        }
        #endregion

        #region Group Roster Report
        /// <summary>
        /// Lists each member with their login and password, one row per member. Only the group is
        /// read from FilterValues. The columns are created after the rows, so a cancelled build
        /// sets neither.
        /// </summary>
        public static void BuildGroupRosterReport(BuildReportArgs args)
        {
            // Get the parameters for this report from the array.
            IUserGroup ug = (IUserGroup)args.FilterValues[0];

            // Populate the array.
            List<object[]> reportData = new List<object[]>();

            // Now get the auth-roster for this group.
            using (ManagedCollection<User> members = ug.GetMembersSynchronous(
                delegate(object o, ProgressArgs a)
                {
                    // Member loading drives the whole progress range directly, since this report
                    // has no other stage.
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o,
                        new ProgressArgs(a.UpdateProgress, string.Format("Loading members for {0}...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));
                }
            ))
            {
                foreach (User u in members)
                {
                    if (args.CancelEvent.WaitOne(0, false)) return;

                    object[] rowdata = new object[3];
                    rowdata[0] = u;
                    // Cells 1 and 2 hold plain strings read from the User and have no custom paint
                    // handler.
                    rowdata[1] = u.Login;
                    rowdata[2] = u.Password;

                    reportData.Add(rowdata);
                }
            }

            // Add the columns and data to the args.
            args.ReportData = reportData.ToArray();

            // Create the report columns.
            args.Columns = new ReportColumn[3];
            args.Columns[0] = new ReportColumn(ug.MemberTypeName, 150, false, StringAlignment.Near, true);
            args.Columns[1] = new ReportColumn("Login", 150, false, StringAlignment.Near);
            args.Columns[2] = new ReportColumn("Password", 150, false, StringAlignment.Near);

            // Finish the process.
            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(typeof(GroupReports), new ProgressArgs(1.0f));
        }
        #endregion

        #region Product Activations Report
        /// <summary>
        /// Lists each member's product activations in one multi-line cell, filtering expired ones
        /// by the showExpired flag. FilterValues order: group, then showExpired. Row heights are
        /// computed from the number of activations shown, and the paint handler draws one
        /// activation per line in the same font so the text fits those heights.
        /// </summary>
        public static void BuildProductActivationsReport(BuildReportArgs args)
        {
            // Get the parameters for this report from the array.
            IUserGroup ug = (IUserGroup)args.FilterValues[0];
            bool showExpired = (bool)args.FilterValues[1];

            // Populate the array.
            List<object[]> reportData = new List<object[]>();
            // Holds one height per row, kept in step with reportData so the same index refers to
            // the same member in both.
            List<int> rowHeights = new List<int>();

            float progress = 0.0f;
            using (ManagedCollection<User> members = ug.GetMembersSynchronous(
                delegate(object o, ProgressArgs a)
                {
                    progress = 0.1f + a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, string.Format("Loading member groups for {0}...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));
                }
            ))
            {
                int memberCount = members.Count;
                int count = 0;
                foreach (User u in members)
                {
                    if (args.CancelEvent.WaitOne(0, false)) return;

                    object[] rowdata = new object[2];
                    rowdata[0] = u;

                    // Each member's activation load gets an equal share of the last 0.8 of
                    // progress, as in the other reports.
                    using (ManagedCollection<ProductActivation> activations = u.GetActivationsSynchronous(
                        delegate(object o, ProgressArgs a)
                        {
                            progress = 0.2f + count * (0.8f / memberCount) + a.UpdateProgress * (0.8f / memberCount);
                            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, string.Format("Retrieving products for {0}...", u.DisplayName)));
                        }
                    ))
                    {
                        // Create a list to store only those activations that will be shown.
                        List<ProductActivation> showActies = new List<ProductActivation>();

                        // Filter out activations.
                        foreach (ProductActivation a in activations)
                        {
                            // Activations with no ExpirationDate are always kept. With showExpired
                            // set, only those that expired more than 365 days before now are
                            // dropped, so one that expired 30 days ago stays and one from 400 days
                            // ago is skipped.
                            if (showExpired)
                            {
                                if ((a.ExpirationDate.HasValue) && (a.ExpirationDate < DateTime.Now.Subtract(TimeSpan.FromDays(365)))) continue;
                            }
                            else
                            {
                                // DateTime.Now.Date.AddDays(1) is midnight at the start of
                                // tomorrow, so any activation expiring today or earlier is
                                // dropped.
                                if ((a.ExpirationDate.HasValue) && (a.ExpirationDate < DateTime.Now.Date.AddDays(1))) continue;
                            }

                            showActies.Add(a);
                        }

                        // Add the filtered titles to the row.
                        rowdata[1] = showActies;
                        // The cell holds the filtered List<ProductActivation>, which both the
                        // paint handler and ArrayListToStringHandler cast back to that type. The
                        // row height is one font line per activation plus 2, with a one-line
                        // minimum: font height 13 and 3 activations give 41, and none gives 15.
                        reportData.Add(rowdata);

                        // Set our row heights.
                        if (showActies.Count > 0)
                            rowHeights.Add(args.ReportFont.Height * showActies.Count + 2);
                        else
                            rowHeights.Add(args.ReportFont.Height + 2);

                        count++;
                    }
                }
            }

            // Add the columns and data to the args.
            args.ReportData = reportData.ToArray();
            // RowHeights is published alongside ReportData with one entry per row.
            args.RowHeights = rowHeights.ToArray();

            // Create the report columns.
            args.Columns = new ReportColumn[2];
            // The member name is top-aligned so it lines up with the first activation in a tall
            // row.
            args.Columns[0] = new ReportColumn(ug.MemberTypeName, 150, false, StringAlignment.Near, true) { VerticalAlignment = StringAlignment.Near };
            args.Columns[1] = new ReportColumn("Assigned Titles", 400, false, StringAlignment.Near);
            // Draws each activation title on its own line, starting at the cell top and stepping
            // down by ReportFont.Height, the same height used for the row sizes above.
            args.Columns[1].CustomPaintHandler = new ReportCellCustomPaintHandler((o, a) =>
            {
                int iLeft = a.CellBounds.Left + 2;
                int iTop = a.CellBounds.Top;
                foreach (ProductActivation act in (List<ProductActivation>)a.Report.ReportData[a.RowIndex][a.ColIndex])
                {
                    StringFormat format = StringFormat.GenericDefault;
                    format.FormatFlags = format.FormatFlags | StringFormatFlags.NoWrap;
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Near;

                    // The text uses args.ReportFont rather than the grid font, so line spacing
                    // matches the computed row heights.
                    a.Graphics.DrawString(act.DisplayTitle, args.ReportFont, Brushes.Black, new Rectangle(iLeft, iTop, a.CellBounds.Width - 4, a.CellBounds.Height - (iTop - a.CellBounds.Top)), format);
                    if (act.ExpirationDate.HasValue)
                    {
                        // The expiration note starts 6 beyond the measured title width and is
                        // drawn in silver. It reads 'Expired on' when the date is before the start
                        // of tomorrow, the same cutoff the filter uses, and the date shows as day,
                        // abbreviated month and four-digit year.
                        int iExpirationStart = iLeft + (int)a.Graphics.MeasureString(act.DisplayTitle, args.ReportFont).Width + 6;
                        bool isPast = act.ExpirationDate.Value < DateTime.Now.Date.AddDays(1);
                        a.Graphics.DrawString((isPast ? "Expired on " : "Expires on ") + act.ExpirationDate.Value.ToString("dd-MMM-yyyy"), args.ReportFont,
                            Brushes.Silver, new Rectangle(iExpirationStart, iTop, a.CellBounds.Width - (iExpirationStart - a.CellBounds.Left) - 2, a.CellBounds.Height - (iTop - a.CellBounds.Top)), format);
                    }

                    // Moves down one line per activation, with no scrolling and no clipping beyond
                    // the cell rectangle.
                    iTop += args.ReportFont.Height;
                }
            });
            // The text form comes from ArrayListToStringHandler, which expects this same list
            // type.
            args.Columns[1].DataToStringMethod = new ReportColumn.DataToStringHandler(GroupReports.ArrayListToStringHandler);


            // Finish the process.
            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(typeof(GroupReports), new ProgressArgs(1.0f));
        }
        #endregion

        #region Product Usage Report
        /// <summary>
        /// Totals each member's time in the product's resources by type into four columns: videos
        /// (with types 'D' and 'A' added in), lessons, sims and exams. FilterValues order: group,
        /// product activation, date range. Each cell holds an int count of seconds, which the
        /// shared time handlers draw and convert to text.
        /// </summary>
        public static void BuildProductUsageReport(BuildReportArgs args)
        {
            // Get the parameters for this report from the array.
            IUserGroup ug = (IUserGroup)args.FilterValues[0];
            ProductActivation pa = (ProductActivation)args.FilterValues[1];
            int CDID = pa.GetRedirectedCDID();
            DateRange Dates = (DateRange)args.FilterValues[2];

            // Create the array of columns.
            args.Columns = new ReportColumn[5];
            args.Columns[0] = new ReportColumn(ug.MemberTypeName, 150, false, StringAlignment.Near, true);
            args.Columns[1] = new ReportColumn("Videos", 150, false, StringAlignment.Near);
            args.Columns[2] = new ReportColumn("Lessons", 150, false, StringAlignment.Near);
            args.Columns[3] = new ReportColumn("Sims", 150, false, StringAlignment.Near);
            args.Columns[4] = new ReportColumn("Exams", 150, false, StringAlignment.Near);

            // Format the cells.
            for (int i = 1; i <= 4; i++)
            {
                // Both handlers read the cell as an int count of seconds.
                args.Columns[i].CustomPaintHandler = new ReportCellCustomPaintHandler(GroupReports.ReportTimeCustomPaintHandler);
                args.Columns[i].DataToStringMethod = new ReportColumn.DataToStringHandler(GroupReports.ReportTimeToStringHandler);
            }

            // Stop right here if the process has been canceled.
            if (args.CancelEvent.WaitOne(0, false)) return;


            // Load all the resources we will need for this product.  This
            // will also call the initial state of the Progress event which
            // will make the status indicator visible.
            float progress = 0.0f;
            // The product's resources are loaded and the collection is disposed straight away.
            // This stage accounts for the first 0.1 of progress.
            using (ManagedCollection<Resource> resources = new ManagedCollection<Resource>(
                CommandType.LoadResources, CDID.ToString(),
                () => Resource.LoadResourcesByCDId(CDID, new char[0]),
                ThreadingStyle.EachCollectionInNewThread,
                delegate(object o, ProgressArgs a)
                {
                    // We are alloting our first 10% to this calculation.
                    progress = a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, "Loading product resources..."));
                }
            )) { }


            // Stop right here if the process has been canceled.
            if (args.CancelEvent.WaitOne(0, false)) return;


            // Populate the array.
            List<object[]> reportData = new List<object[]>();

            // Now go through each member of the user group and retrieve
            // the grade book for this product.
            using (ManagedCollection<User> members = ug.GetMembersSynchronous(
                delegate(object o, ProgressArgs a)
                {
                    progress = 0.1f + a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o,
                        new ProgressArgs(progress, string.Format("Loading members for {0}...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));
                }
            ))
            {
                int memberCount = members.Count;
                int count = 0;
                foreach (User u in members)
                {
                    if (args.CancelEvent.WaitOne(0, false)) return;

                    // The slots are the member, then the seconds for videos, lessons, sims and
                    // exams in column order.
                    object[] rowdata = new object[5];
                    rowdata[0] = u;

                    // Load the results.
                    using (ManagedCollection<ResourceResult> results = new ManagedCollection<ResourceResult>(
                        CommandType.LoadResourceResults, u.ID.ToString(),
                        () => Resource.LoadResourceResultsByCDId(u.ID, CDID, Dates, false, new char[0]),
                        CDID.ToString(),
                        ThreadingStyle.EachCollectionInNewThread,
                        delegate(object o, ProgressArgs a)
                        {
                            progress = 0.2f + count * (0.8f / memberCount) + a.UpdateProgress * (0.8f / memberCount);
                            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, string.Format("Retrieving resources for {0}...", u.DisplayName)));
                        }
                    ))
                    {
                        // Create a hash of time accumulated by resource type.
                        ArrayListHash dict = new ArrayListHash();
                        foreach (ResourceResult r in results)
                        {
                            // Each result's SecondsInResource is added to the running total for
                            // its resource type.
                            dict.Add(r);
                        }

                        // Retrieve time for each resource type.
                        char[] resourceTypes = { 'V', 'T', 'S', 'E' };
                        // The order V, T, S, E matches columns 1 to 4, so index i writes to column
                        // i + 1.
                        for (int i = 0; i < resourceTypes.Length; i++)
                        {
                            rowdata[i + 1] = dict.GetTimeByResourceType(resourceTypes[i]);

                            // 'D' and 'A' resources go in the same bucket as videos.
                            if (resourceTypes[i] == 'V')
                            {
                                // The video column also absorbs time for types 'D' and 'A', so 300
                                // seconds of V, 120 of D and 60 of A give 480. Every cell gets an
                                // int, which is 0 when there is no time.
                                rowdata[i + 1] = (int)rowdata[i + 1] + dict.GetTimeByResourceType('D');
                                rowdata[i + 1] = (int)rowdata[i + 1] + dict.GetTimeByResourceType('A');
                            }
                        }

                        // Add the member info to the report.
                        reportData.Add(rowdata);
                        count++;
                    }
                }
            }

            // Add the columns and data to the args.
            args.ReportData = reportData.ToArray();

            // Finish the process.
            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(typeof(GroupReports), new ProgressArgs(1.0f));
        }
        #endregion

        #region Progress By Percent Report
        /// <summary>
        /// Shows, for each member, the percentage of each product's resources they have completed,
        /// plus a total column. FilterValues order: group, then the resource type codes to count.
        /// The product list comes from the server when it is reachable, otherwise from the group
        /// owner's report products, or failing that the owner's products. One event handle is
        /// reused to wait for each queued server command in turn.
        /// </summary>
        public static void BuildProgressByPercentReport(BuildReportArgs args)
        {
            // Get the parameters for this report from the array.
            IUserGroup ug = (IUserGroup)args.FilterValues[0];
            char[] Resources = (char[])args.FilterValues[1];

            // AutoReset means each Set releases exactly one wait and then resets. That lets the
            // same handle serve the product query and then each member's command in sequence.
            EventWaitHandle idle = new EventWaitHandle(false, EventResetMode.AutoReset);
            float progress = 0.0f;

            // Populate a hash to keep track of the brought column in.
            Hashtable columnIndexes = new Hashtable();

            // Populate the array.
            List<object[]> reportData = new List<object[]>();

            // Progress stays at 0 while the products are gathered and prepared.
            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(null, new ProgressArgs(0.0f, string.Format("Finding all completed {0}s...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));

            // Retrieve all the products owned by this user.
            List<Product> Products = new List<Product>();

            // if we have a connection to the server, find out which products the current administrator has 'active'
            if ((DalviLin.WCF.OrbisServer.Current != null) && (DalviLin.WCF.OrbisServer.Current.OrbisServerIsAccessible))
            {
                // Sends a high-priority request carrying the group's ID as UserID. The reply
                // arrives in the DataClientQueue callback.
                Command com = new Command()
                {
                    CommandType = CommandType.GetCurrentUserProducts,
                    Priority = CommandPriority.High,
                };
                com.SetParamByName("UserID", ug.ID.ToString());
                DataClientQueue.Add(com, (Command result) =>
                {
                    // ChosenProducts is a pipe-separated ID list, and wrapping it in pipes makes
                    // each check match a whole ID. For example '3|17|42' becomes '|3|17|42|',
                    // which contains '|17|' but not '|1|'. Products are added in Product.Products
                    // order, and an empty reply leaves the list empty.
                    string productIds = result.GetParamByName("ChosenProducts");
                    if (!string.IsNullOrEmpty(productIds))
                    {
                        productIds = "|" + productIds + "|";
                        foreach (Product product in Product.Products)
                        {
                            if (productIds.Contains("|" + product.ID + "|")) Products.Add(product);
                        }
                    }
                    // Releases the wait below whether or not any products matched.
                    idle.Set();
                });

                // Waits in one-second steps so cancellation is checked at least once a second
                // while the reply is pending. A cancel returns immediately, leaving ReportData and
                // Columns unset.
                while (!idle.WaitOne(1000, false))
                {
                    if (args.CancelEvent.WaitOne(0, false)) return;
                }
            }
            else
            {
                // use the backup in case there's no connection to the server
                foreach (ProductActivation p in ug.Owner.ReportProducts)
                    Products.Add(p.Product);

                // Falls back to the owner's full product list only when the owner has no report
                // products.
                if (Products.Count == 0)
                {
                    foreach (ProductActivation p in ug.Owner.Products)
                        Products.Add(p.Product);
                }
            }

            // Create the array of columns.
            List<ReportColumn> columns = new List<ReportColumn>();
            columns.Add(new ReportColumn(ug.MemberTypeName, 150, false, StringAlignment.Near, true));

            // Go through and create a column entry for each product.  Add a hash
            // entry to designate where we are putting each product for later
            // insertion.
            columns.Add(new ReportColumn("Total", 37, true, StringAlignment.Center));
            // Column 0 is the member and column 1 the Total, so products take columns 2 onward in
            // Products order. columnIndexes maps each product's OutlineGuid to its column.
            foreach (Product p in Products)
            {
                if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(null, new ProgressArgs(0.0f, string.Format("Preparing to examine {0}...", p.Title)));

                // Resource counts are fixed up here because they are read as the denominators
                // later.
                p.FixProductResourceCounts();

                ReportColumn r = new ReportColumn(p.Title, 37, true, StringAlignment.Center);
                columns.Add(r);
                columnIndexes[p.OutlineGuid] = columns.Count - 1;
            }


            // Stop right here if the process has been canceled.
            if (args.CancelEvent.WaitOne(0, false)) return;


            // Go through the report members.
            using (ManagedCollection<User> members = ug.GetMembersSynchronous(
                delegate(object o, ProgressArgs a)
                {
                    progress = 0.1f + a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, string.Format("Finding all completed {0}s...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));
                }
            ))
            {
                int memberCount = members.Count;
                int count = 0;
                foreach (User u in members)
                {
                    // Progress before each member is 0.2 plus that member's 0.8 / memberCount
                    // share times the number of members done. There is no finer step within a
                    // member.
                    progress = 0.2f + count * (0.8f / memberCount);
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(null, new ProgressArgs(progress, string.Format("Analyzing alignments for {0}...", u.DisplayName)));
                    if (args.CancelEvent.WaitOne(0, false)) return;

                    // Create a row for our member information.
                    object[] rowdata = new object[columns.Count];
                    rowdata[0] = u;

                    // When the server is reachable, a progress request is queued for the member
                    // and the loop waits for its callback before reading progress through
                    // LoadByUser. The callback only signals completion and does not read the
                    // reply.
                    if ((DalviLin.WCF.OrbisServer.Current != null) && (DalviLin.WCF.OrbisServer.Current.OrbisServerIsAccessible))
                    {
                        Command com = new Command()
                        {
                            CommandType = CommandType.GetUserProgressInfo,
                        };
                        com.SetParamByName("UserID", u.ID.ToString());
                        DataClientQueue.Add(com, (Command result) =>
                        {
                            idle.Set();
                        });

                        while (!idle.WaitOne(1000, false))
                        {
                            if (args.CancelEvent.WaitOne(0, false)) return;
                        }
                    }

                    // The totals are sums across products, divided once after all products are
                    // tallied.
                    double dCompleteSumTotal = 0;
                    double dPossibleSumTotal = 0;

                    // Add the progress to our entries.
                    IEnumerable<OutlineProgress> progresses = OutlineProgress.LoadByUser(u);
                    // For each product, Possible counts the resources of the selected types. Types
                    // 'D' and 'A' share DemoCount, which is added once if either is selected.
                    foreach (Product p in Products)
                    {
                        // Tally up all the total possible and actual complete count.
                        int Complete = 0;
                        int Possible = 0;
                        if (Array.IndexOf(Resources, 'S') > -1) Possible += p.SimCount;
                        if (Array.IndexOf(Resources, 'E') > -1) Possible += p.ExamCount;
                        if (Array.IndexOf(Resources, 'T') > -1) Possible += p.LessonCount;
                        if ((Array.IndexOf(Resources, 'D') > -1) || (Array.IndexOf(Resources, 'A') > -1)) Possible += p.DemoCount;
                        if (Array.IndexOf(Resources, 'V') > -1) Possible += p.VideoCount;

                        // Only the first progress record with this product's OutlineGuid is used,
                        // because of the break.
                        foreach (OutlineProgress prog in progresses)
                        {
                            if (prog.OutlineGuid == p.OutlineGuid)
                            {
                                // Find the column entry.
                                object col = columnIndexes[prog.OutlineGuid];
                                if (col != null)
                                {
                                    // Complete mirrors the Possible tally, using the completed
                                    // count for each selected type.
                                    if (Array.IndexOf(Resources, 'S') > -1) Complete += prog.SimsCompleted;
                                    if (Array.IndexOf(Resources, 'E') > -1) Complete += prog.ExamsCompleted;
                                    if (Array.IndexOf(Resources, 'T') > -1) Complete += prog.LessonsCompleted;
                                    if ((Array.IndexOf(Resources, 'D') > -1) || (Array.IndexOf(Resources, 'A') > -1)) Complete += prog.DemosCompleted;
                                    if (Array.IndexOf(Resources, 'V') > -1) Complete += prog.VideosCompleted;

                                    // Set data in the row for the progress for this resouce.
                                    if (Possible > 0)
                                    {
                                        // If for some reason, our completed records are greater than what's
                                        // possible, then pare them back.
                                        if (Complete > Possible) Complete = Possible;

                                        // The cell is completed over possible, capped at 100% and
                                        // formatted with '0%', so 7 of 10 gives '70%'. A product
                                        // with no possible resources, or with no progress record,
                                        // leaves its cell null.
                                        rowdata[(int)col] = (Convert.ToDouble(Complete) / Convert.ToDouble(Possible)).ToString("0%");
                                    }
                                }

                                break;
                            }
                        }

                        // Only products with some completion count toward the total, so untouched
                        // products don't lower it. For example, 5 of 10 in one product and 0 of 20
                        // in another gives a total of 5 of 10, or 50%.
                        if (Complete > 0)
                        {
                            dCompleteSumTotal += Complete;
                            dPossibleSumTotal += Possible;
                        }
                    }

                    // The cap is applied again to the sums. The Total cell stays null when nothing
                    // was completed.
                    if (dCompleteSumTotal > dPossibleSumTotal) dCompleteSumTotal = dPossibleSumTotal;
                    if ((dPossibleSumTotal > 0) && (dCompleteSumTotal > 0))
                        rowdata[1] = (Convert.ToDouble(dCompleteSumTotal) / Convert.ToDouble(dPossibleSumTotal)).ToString("0%");

                    // Add the row and the next loop.
                    reportData.Add(rowdata);

                    count++;
                }
            }

            // Add the columns and data to the args.
            args.ReportData = reportData.ToArray();
            args.Columns = columns.ToArray();

            // Finish the process.
            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(typeof(GroupReports), new ProgressArgs(1.0f));
        }
        #endregion

        #region Progress By Time Report
        /// <summary>
        /// Shows the hours each member spent in each product for the selected resource types, plus
        /// a total. Product gathering and the server waits work as in the percent report.
        /// FilterValues order: group, then the type codes.
        /// </summary>
        public static void BuildProgressByTimeReport(BuildReportArgs args)
        {
            // Get the parameters for this report from the array.
            IUserGroup ug = (IUserGroup)args.FilterValues[0];
            char[] resType = (char[])args.FilterValues[1];
            // Sorts the caller's type array in place, which is the same array object stored in
            // FilterValues.
            Array.Sort(resType);
            EventWaitHandle idle = new EventWaitHandle(false, EventResetMode.AutoReset);
            float progress = 0.0f;

            // Populate a hash to keep track of the brought column in.
            Hashtable columnIndexes = new Hashtable();

            // Populate the array.
            List<object[]> reportData = new List<object[]>();

            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(null, new ProgressArgs(0.0f, string.Format("Finding all completed {0}s...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));

            // Retrieve all the products owned by this user.
            List<Product> Products = new List<Product>();

            // if we have a connection to the server, find out which products the current administrator has 'active'
            if ((DalviLin.WCF.OrbisServer.Current != null) && (DalviLin.WCF.OrbisServer.Current.OrbisServerIsAccessible))
            {
                Command com = new Command()
                {
                    CommandType = CommandType.GetCurrentUserProducts,
                    Priority = CommandPriority.High,
                };
                com.SetParamByName("UserID", ug.ID.ToString());
                DataClientQueue.Add(com, (Command result) =>
                {
                    string productIds = result.GetParamByName("ChosenProducts");
                    if (!string.IsNullOrEmpty(productIds))
                    {
                        productIds = "|" + productIds + "|";
                        foreach (Product product in Product.Products)
                        {
                            if (productIds.Contains("|" + product.ID + "|")) Products.Add(product);
                        }
                    }
                    idle.Set();
                });

                while (!idle.WaitOne(1000, false))
                {
                    if (args.CancelEvent.WaitOne(0, false)) return;
                }
            }
            else
            {
                // use the backup in case there's no connection to the server
                foreach (ProductActivation p in ug.Owner.ReportProducts)
                    Products.Add(p.Product);

                if (Products.Count == 0)
                {
                    foreach (ProductActivation p in ug.Owner.Products)
                        Products.Add(p.Product);
                }
            }

            // Create the array of columns.
            List<ReportColumn> columns = new List<ReportColumn>();
            columns.Add(new ReportColumn(ug.MemberTypeName, 150, false, StringAlignment.Near, true));

            // Go through and create a column entry for each product.  Add a hash
            // entry to designate where we are putting each product for later
            // insertion.
            columns.Add(new ReportColumn("Total", 37, true, StringAlignment.Center));
            foreach (Product p in Products)
            {
                ReportColumn r = new ReportColumn(p.Title, 37, true, StringAlignment.Center);
                columns.Add(r);
                // Products fill columns 2 onward in list order, and the lookup below inverts that
                // order.
                columnIndexes[p.OutlineGuid] = columns.Count - 1;
            }


            // Stop right here if the process has been canceled.
            if (args.CancelEvent.WaitOne(0, false)) return;


            // Go through the report members.
            using (ManagedCollection<User> members = ug.GetMembersSynchronous(
                delegate(object o, ProgressArgs a)
                {
                    progress = 0.1f + a.UpdateProgress * 0.1f;
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(o, new ProgressArgs(progress, string.Format("Finding all completed {0}s...", ug.MemberTypeName.ToLower(), ug.GetType().Name.ToLower())));
                }
            ))
            {
                int memberCount = members.Count;
                int count = 0;
                foreach (User u in members)
                {
                    progress = 0.2f + count * (0.8f / memberCount);
                    if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(null, new ProgressArgs(progress, string.Format("Totalling usage for {0}...", u.DisplayName)));
                    if (args.CancelEvent.WaitOne(0, false)) return;

                    // Create a row for our member information.
                    object[] rowdata = new object[columns.Count];
                    rowdata[0] = u;

                    if ((DalviLin.WCF.OrbisServer.Current != null) && (DalviLin.WCF.OrbisServer.Current.OrbisServerIsAccessible))
                    {
                        Command com = new Command()
                        {
                            CommandType = CommandType.GetUserProgressInfo,
                        };
                        com.SetParamByName("UserID", u.ID.ToString());
                        DataClientQueue.Add(com, (Command result) =>
                        {
                            idle.Set();
                        });

                        while (!idle.WaitOne(1000, false))
                        {
                            if (args.CancelEvent.WaitOne(0, false)) return;
                        }
                    }

                    double dCompleteSumTotal = 0;

                    // Add the progress to our entries.
                    foreach (OutlineProgress prog in OutlineProgress.LoadByUser(u))
                    {
                        // Find the column entry.
                        object col = columnIndexes[prog.OutlineGuid];
                        // Progress records for products not in the list have no column and are
                        // skipped.
                        if (col != null)
                        {
                            // Figure out if this product has any resources.
                            Product Prod = Products[(int)col - 2];
                            // A product with no resources of any type leaves its cell null. This
                            // check counts all types, not just the selected ones.
                            int iPossible = Prod.SimCount + Prod.ExamCount + Prod.VideoCount + Prod.DemoCount + Prod.LessonCount;
                            if (iPossible > 0)
                            {
                                // Add up the seconds.
                                int iSeconds = 0;
                                // Seconds from each selected type are summed. Types 'D' and 'A'
                                // share SecondsInDemoResources, which is added once.
                                if (Array.IndexOf(resType, 'S') > -1) iSeconds += prog.SecondsInSimResources;
                                if (Array.IndexOf(resType, 'E') > -1) iSeconds += prog.SecondsInExamResources;
                                if (Array.IndexOf(resType, 'T') > -1) iSeconds += prog.SecondsInLessonResources;
                                if ((Array.IndexOf(resType, 'D') > -1) || (Array.IndexOf(resType, 'A') > -1)) iSeconds += prog.SecondsInDemoResources;
                                if (Array.IndexOf(resType, 'V') > -1) iSeconds += prog.SecondsInVideoResources;

                                // Set data in the row for the progress for this resource.
                                double dTotal = Convert.ToDouble(iSeconds) / 60.0 / 60.0;
                                // Seconds are converted to hours, so 5400 seconds becomes 1.5 and
                                // shows as '1.500'. The total sums the unrounded hours.
                                dCompleteSumTotal += dTotal;

                                rowdata[(int)col] = dTotal.ToString("0.000");
                            }
                        }
                    }

                    // The Total cell stays null when the member has no recorded time.
                    if (dCompleteSumTotal > 0) rowdata[1] = dCompleteSumTotal.ToString("0.000");

                    // Add the row and the next loop.
                    reportData.Add(rowdata);

                    count++;
                }
            }

            // Add the columns and data to the args.
            args.ReportData = reportData.ToArray();
            args.Columns = columns.ToArray();

            // Finish the process.
            if (args.ProgressChangeHandler != null) args.ProgressChangeHandler(typeof(GroupReports), new ProgressArgs(1.0f));
        }
        #endregion

        #region Custom Cell Stuff
        /// <summary>
        /// Builds the text form of an activations cell: each title followed by its expiration note
        /// when it has a date, one activation per line, with Trim removing the last newline. The
        /// value must be a List&lt;ProductActivation&gt;.
        /// </summary>
        private static string ArrayListToStringHandler(object o)
        {
            string str = "";

            foreach (ProductActivation p in (List<ProductActivation>)o)
            {
                str += p.DisplayTitle;
                // Uses the same before-tomorrow cutoff for 'Expired on' as the activations paint
                // handler.
                if (p.ExpirationDate.HasValue)
                    str += " (" + (p.ExpirationDate.Value < DateTime.Now.Date.AddDays(1) ? "Expired on " : "Expires on ") + p.ExpirationDate.Value.ToString("dd-MMM-yyyy");
                str += "\n";
            }

            return str.Trim();
        }

        /// <summary>
        /// Paints a usage cell from its int seconds value using Format.SecondsToTimeString. An
        /// empty formatted string is shown as '(none)' in silver, and a null cell paints nothing.
        /// </summary>
        private static void ReportTimeCustomPaintHandler(object o, ReportCellCustomPaintArgs e)
        {
            DataGridView grid = (DataGridView)o;
            Object value = e.Report.ReportData[e.RowIndex][e.ColIndex];
            if (value != null)
            {
                Brush br = Brushes.Black;
                // Unboxes the cell as an int, matching the ints the usage report stores in these
                // columns.
                string str = Format.SecondsToTimeString((int)value);
                if (str.Length == 0)
                {
                    str = "(none)";
                    br = Brushes.Silver;
                }

                StringFormat f = StringFormat.GenericDefault;
                f.Alignment = StringAlignment.Near;
                f.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString(str, grid.Font, br, e.CellBounds, f);
            }
        }

        /// <summary>
        /// This is the text counterpart of the time paint handler. A null cell gives an empty
        /// string, and an empty formatted time gives '(none)'.
        /// </summary>
        private static string ReportTimeToStringHandler(object o)
        {
            string val = "";
            if (o != null)
            {
                val = Format.SecondsToTimeString((int)o);
                if (val.Length == 0) val = "(none)";
            }

            return val;
        }
        #endregion

        #region Time Tally
        /// <summary>
        /// Sums SecondsInResource per resource type char for one member's results. A new instance
        /// is created for each member, so totals never carry over between rows.
        /// </summary>
        private class ArrayListHash
        {
            /// <summary>
            /// Keyed by the type char and holding boxed int totals.
            /// </summary>
            private readonly Hashtable times = new Hashtable();

            public void Add(ResourceResult r)
            {
                object o = times[r.Resource.ResourceType];
                // Adds to the existing total for the type, or starts a new one with this result's
                // seconds.
                if (o != null) o = (int)o + r.SecondsInResource;
                else o = r.SecondsInResource;
                times[r.Resource.ResourceType] = o;
            }

            /// <summary>
            /// Returns 0 for a type that was never added, so callers can sum several types without
            /// null checks.
            /// </summary>
            public int GetTimeByResourceType(char type)
            {
                object o = times[type];
                if (o != null) return (int)o;
                else return 0;
            }
        }
        #endregion
    }
}
