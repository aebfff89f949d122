/*
 * Prints a tabular report. It may switch the page to landscape, lets the base class set up the
 * output, then prints each non-empty filter as a bold prompt followed by its value. It then splits
 * the report's columns across as many pages as the paper width needs, repeating the leading run of
 * fixed columns on every page. Each page gets one table holding every data row, limited to that
 * page's columns, with each column width given as a fraction of that page's total.
 */
using DalviLin.Data;
using DalviLin.Printing;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

namespace ObviRix.Reports
{
    public class GridPrintReport : PrintReportBase
    {
        public GridPrintReport()
        {
        }

        public override void BuildReport(object reportData, string title, Hashtable options)
        {
            // Landscape is forced only when options is non-null, no orientation or portrait is
            // set, and the report prefers landscape; a null options table is never changed.
            IReport r = (IReport)reportData;
            // Orientation is portrait; should we use landscape ?
            if (options != null && (!options.ContainsKey(OrientationOption) || (string) options[OrientationOption] == PAGE_ORIENT_PORTRAIT) && 
                r.BestPrintOrientationIsLandcape) 
                options[OrientationOption] = PAGE_ORIENT_LANDSCAPE;

            // Runs after the orientation choice so the base call receives the possibly updated
            // options; Builder is only used after this call.
            base.BuildReport (reportData, title, options);
            Builder.Spacing = 10;

            // idx walks FilterValues in step with Filters, so it is advanced for skipped "~top"
            // headers as well.
            int idx = 0;
            foreach (string filterHeader in r.Filters)
            {
                if (filterHeader.StartsWith("~top"))      // do not print
                {
                    idx++;
                    continue;
                }
                object val = r.FilterValues[idx];
                if (val != null)
                {
                    string valStr, prompt = filterHeader;
                    // The value is read as a char array and each letter is mapped to a label: D, A
                    // and V all give "CSI", while U, B, C and any other letter add nothing. For
                    // example {'S','U','T'} builds "Stroke, Tremor, " and trims to "Stroke,
                    // Tremor".
                    if (filterHeader == "ResourceType")
                    {
                        prompt = "Study Category";
                        valStr = "";
                        foreach (char c in (char[])val)
                        {
                            switch (c)
                            {
                                case 'S':
                                    valStr += "Stroke, ";
                                    break;
                                case 'E':
                                    valStr += "Epilepsy, ";
                                    break;
                                case 'T':
                                    valStr += "Tremor, ";
                                    break;
                                case 'U':
                                    break;
                                case 'D':
                                case 'A':
                                case 'V':
                                    valStr += "CSI, ";
                                    break;
                                case 'B':
                                    break;
                                case 'C':
                                    break;
                            }
                        }
                        valStr = valStr.TrimEnd(new char[] { ',', ' ' });
                    }
                    else
                        valStr = val.ToString();

                    // A value that ends up empty, such as a ResourceType holding only U, B or C,
                    // prints no line at all.
                    if (valStr.Length > 0)
                    {
                        HorizontalContainer c = new HorizontalContainer();
                        Builder.Elements.Add(c);
                        TextElement t = new TextElement(prompt + ": ");
                        t.Font = new Font(t.Font, FontStyle.Bold);
                        c.Elements.Add(t);
                        t = new TextElement(valStr);
                        c.Elements.Add(t);
                    }
                }
                idx++;
            }

            // Only the unbroken run of fixed columns at the start counts; a fixed column after a
            // non-fixed one is treated as a regular column.
            int fixedColumns = 0;
            foreach (ReportColumn col in r.Columns)
            {
                if (col.Fixed)
                    fixedColumns++;
                else
                    break;
            }

            // make pages
            int pageWidth = Builder.Document.DefaultPageSettings.Landscape ? 
                Builder.Document.DefaultPageSettings.PaperSize.Height : 
                Builder.Document.DefaultPageSettings.PaperSize.Width;
            // Each page lists column indexes: the visible fixed columns, then regular columns
            // until the running width reaches the paper width. For example, with one fixed column,
            // widths 100, 300, 300, 300, 300 and a page width of 850, page one gets [0,1,2,3] at
            // 1000 and page two gets [0,4].
            List<List<int>> pages = new List<List<int>>();
            int extraColumn = fixedColumns;
            do
            {
                List<int> extraColumsForThisPage = new List<int>();
                int width = 0;
                // start with the fixed columns
                for (int i = 0; i < fixedColumns; i++)
                {
                    if (!r.Columns[i].Hidden)
                    {
                        extraColumsForThisPage.Add(i);
                        width += r.Columns[i].DefaultWidth;
                    }
                }
                // append
                for (int i = extraColumn; i < r.Columns.Length; i++)
                {
                    if (!r.Columns[i].Hidden)
                    {
                        extraColumsForThisPage.Add(i);
                        width += r.Columns[i].DefaultWidth;
                    }
                    // The column that pushes the width over is kept on the current page. The check
                    // also runs for hidden columns, so the last column always closes the final
                    // page.
                    if (width >= pageWidth || i == r.Columns.Length - 1)
                    {
                        extraColumn = i + 1;
                        break;
                    }
                }
                pages.Add(extraColumsForThisPage);
            }
            while (extraColumn < r.Columns.Length);

            bool first = true;
            foreach (List<int> page in pages)
            {
                // Every page after the first starts with a page break.
                if (!first)
                    Builder.Elements.Add(new PageBreakElement());
                // Every data row appears on every page, holding only that page's columns; null
                // cells print as empty and a column's DataToStringMethod takes precedence over
                // ToString.
                string[][] tableData = new string[r.ReportData.Length][];
                int ptr = 0;
                foreach (object[] row in r.ReportData)
                {
                    tableData[ptr] = new string[page.Count];
                    int p = 0;
                    foreach (int q in page)
                    {
                        int colptr = q;
                        object value = row[colptr];
                        if (value == null)
                            tableData[ptr][p] = "";
                        else
                        {
                            if (r.Columns[colptr].DataToStringMethod != null)
                                tableData[ptr][p] = r.Columns[colptr].DataToStringMethod(value);
                            else
                                tableData[ptr][p] = value.ToString();
                        }
                        p++;
                    }
                    ptr++;
                }
                TableElement tab = new TableElement(tableData);
                tab.HeaderColor = TableHeaderShaded ? Color.LightGray : Color.White;
                // widthSum is a float so each width divided by it gives a real fraction; with
                // widths 100, 300, 300, 300 the fractions are 0.1, 0.3, 0.3, 0.3 and add up to 1.
                float widthSum = 0;
                foreach (int q in page)
                {
                    int colptr = q;
                    widthSum += r.Columns[colptr].DefaultWidth;
                }
                foreach (int q in page)
                {
                    int colptr = q;
                    ReportColumn col = r.Columns[colptr];
                    tab.AddColumn(col.Title, col.DefaultWidth / widthSum, col.VerticalHeader);
                }
                Builder.Elements.Add(tab);
                first = false;
            }
        }
    }
}
