/*
 * Adapts a DataView into a fixed IReport by copying every row's cell values into arrays in the
 * constructor. Title, description, filters and row heights are empty or null, and Build and
 * CancelBuild do nothing. Guid-typed columns are left out of both the column list and the row
 * data, so later cell positions shift left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Data;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Forms;
using DalviLin.Data;


namespace ObviRix.Reports
{
	public class DataViewReportAdapter : DalviLin.Data.IReport
	{
		#region Constructors

		public DataViewReportAdapter(DataView view)
			: this(view, null)
		{
		}

		public DataViewReportAdapter(DataView view, CellValueConverter cellValueConverter)
		{
			List<ReportColumn> columns = new List<ReportColumn>();

			// Holds the indexes of skipped Guid columns. Its count sizes each row, and its keys
			// select the same columns to skip when copying cells.
			Hashtable columnsToSkip = new Hashtable();

			for (int columnIndex = 0; columnIndex < view.Table.Columns.Count; columnIndex++)
			{
				DataColumn dataColumn = view.Table.Columns[columnIndex];

				// skjul Guid-kolonner (denne skal blot bruges til at hente data frem!)
				if ((dataColumn.DataType == typeof(Guid)))
				{
					columnsToSkip[columnIndex] = true;
					continue;
				}

				// bruger hvis angivet ellers kolonnenavn
				columns.Add(new ReportColumn((dataColumn.Caption != null && dataColumn.Caption != string.Empty) ? dataColumn.Caption : dataColumn.ColumnName, 100));
			}

			Columns2 = columns.ToArray();

			// Rows are read through the view rather than the table, so they follow the view's sort
			// and row filter.
			Rows = new object[view.Count][];

			for (int rowIndex = 0; rowIndex < Rows.Length; rowIndex++)
			{
				// The row width is total columns minus skipped ones, e.g. 5 columns with one Guid
				// gives 4 cells, matching the Columns array.
				Rows[rowIndex] = new object[view.Table.Columns.Count - columnsToSkip.Count];

				// sætter kun kolonner uden guid med!
				int col = 0;
				for (int columnIndex = 0; columnIndex < view.Table.Columns.Count; columnIndex++)
				{
					if (columnsToSkip.ContainsKey(columnIndex))
						continue;

					// Without a converter, each cell becomes its ToString text, so a DBNull cell
					// becomes an empty string. A converter receives the original column index, not
					// the shifted position col.
					Rows[rowIndex][col] = cellValueConverter == null ? view[rowIndex][columnIndex].ToString() : cellValueConverter(view, rowIndex, columnIndex);
					col++;
				}
			}

		}

		#endregion

		#region IReport Members

		public string Title
		{
			get { return string.Empty; }
		}

		public string Description
		{
			get { return string.Empty; }
		}

		public string[] Filters
		{
			get { return new string[0]; }
		}

		/// <summary>
		/// This is the only settable member and starts as portrait.
		/// </summary>
		bool IsLandscape = false;
		public bool BestPrintOrientationIsLandcape
		{
			get
			{
				return IsLandscape;
			}
			set
			{
				IsLandscape = value;
			}
		}

		readonly ReportColumn[] Columns2;
		public DalviLin.Data.ReportColumn[] Columns
		{
			get { return Columns2; }
		}

		public int[] RowHeights
		{
			get { return null; }
		}

		readonly object[][] Rows;
		public object[][] ReportData
		{
			get { return Rows; }
		}

		public DalviLin.Data.FilterValues FilterValues
		{
			get { return new DalviLin.Data.FilterValues(new object[0]); }
		}

		public bool CanBuild
		{
			get { return true; }
		}

		public void Build(object dataContext, FilterValues filterValues, ProgressChangeHandler updateProgress, System.Drawing.Font reportFont)
		{

		}

		public void CancelBuild()
		{

		}

		#endregion
	}
}
