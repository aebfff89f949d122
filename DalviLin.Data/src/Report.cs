using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Threading;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	public delegate void BuildReportHandler(BuildReportArgs args);

	/// <summary>
	/// A report the browser lists: its builder fills the columns and rows from the data context and
	/// the values of the filters it names.
	/// </summary>
	public class Report : IReport
	{
		internal readonly string title;
		internal readonly string description;
		internal readonly BuildReportHandler builder;
		internal readonly string[] filters;
		internal readonly ManualResetEvent cancelEvent = new ManualResetEvent(false);
		internal FilterValues filterValues;
		internal ReportColumn[] columns;
		internal int[] rowHeights;
		internal object[][] reportData;

		public Report(string title, string description, BuildReportHandler builder, params string[] filters)
		{
			this.title = title;
			this.description = description;
			this.builder = builder;
			this.filters = filters;
		}

		public string Title { get { return title; } }
		public string Description { get { return description; } }
		public string[] Filters { get { return filters; } }
		public bool BestPrintOrientationIsLandcape { get; set; }
		public ReportColumn[] Columns { get { return columns; } }
		public int[] RowHeights { get { return rowHeights; } }
		public object[][] ReportData { get { return reportData; } }
		public FilterValues FilterValues { get { return filterValues; } }

		/// <summary>
		/// The report needs the portal to be reached to build.
		/// </summary>
		public bool IsAvailableOnlineOnly { get; set; }

		public bool CanBuild
		{
			get { return builder != null; }
		}

		/// <summary>
		/// Runs the builder on the calling thread; progress is reported with this report as sender.
		/// </summary>
		public void Build(object dataContext, FilterValues filterValues, ProgressChangeHandler updateProgress, Font reportFont)
		{
			cancelEvent.Reset();
			BuildReportArgs args = new BuildReportArgs(dataContext, filterValues, cancelEvent,
				delegate(object sender, ProgressArgs e) { if (updateProgress != null) updateProgress(this, e); }, reportFont);
			builder(args);
			this.filterValues = filterValues;
			columns = args.Columns;
			rowHeights = args.RowHeights;
			reportData = args.ReportData;
		}

		public void CancelBuild()
		{
			cancelEvent.Set();
		}

		public override string ToString()
		{
			return title;
		}
	}

	/// <summary>
	/// A column of a report: how it is laid out and how its cells are painted and turned into text.
	/// </summary>
	public class ReportColumn
	{
		public delegate string DataToStringHandler(object data);

		public ReportColumn(string title, int defaultWidth)
			: this(title, defaultWidth, false)
		{
		}

		public ReportColumn(string title, int defaultWidth, bool verticalHeader)
			: this(title, defaultWidth, verticalHeader, StringAlignment.Near)
		{
		}

		public ReportColumn(string title, int defaultWidth, bool verticalHeader, StringAlignment alignment)
			: this(title, defaultWidth, verticalHeader, alignment, false)
		{
		}

		public ReportColumn(string title, int defaultWidth, bool verticalHeader, StringAlignment alignment, bool isFixed)
			: this(title, defaultWidth, verticalHeader, alignment, StringAlignment.Center, isFixed)
		{
		}

		public ReportColumn(string title, int defaultWidth, bool verticalHeader, StringAlignment alignment, StringAlignment verticalAlignment, bool isFixed)
		{
			Title = title;
			DefaultWidth = defaultWidth;
			VerticalHeader = verticalHeader;
			Alignment = HeaderAlignment = alignment;
			VerticalAlignment = verticalAlignment;
			Fixed = isFixed;
		}

		public string Title { get; set; }
		public int DefaultWidth { get; set; }
		/// <summary>
		/// The header is written upwards, for narrow columns.
		/// </summary>
		public bool VerticalHeader { get; set; }
		/// <summary>
		/// The column stays in view when the others scroll.
		/// </summary>
		public bool Fixed { get; set; }
		public bool Hidden { get; set; }
		public StringAlignment Alignment { get; set; }
		public StringAlignment HeaderAlignment { get; set; }
		public StringAlignment VerticalAlignment { get; set; }
		public ReportCellCustomPaintHandler CustomPaintHandler { get; set; }
		public DataToStringHandler DataToStringMethod { get; set; }
	}

	public class ReportCellCustomPaintArgs : EventArgs
	{
		public ReportCellCustomPaintArgs(IReport report, int colIndex, int rowIndex, Graphics graphics, Rectangle cellBounds)
		{
			Report = report;
			ColIndex = colIndex;
			RowIndex = rowIndex;
			Graphics = graphics;
			CellBounds = cellBounds;
		}

		public IReport Report { get; private set; }
		public int ColIndex { get; private set; }
		public int RowIndex { get; private set; }
		public Graphics Graphics { get; private set; }
		public Rectangle CellBounds { get; private set; }
	}

	/// <summary>
	/// The values chosen in a report's filters, in the order the report names them.
	/// </summary>
	public class FilterValues
	{
		internal readonly object[] values;

		public FilterValues(object[] values)
		{
			this.values = values;
		}

		public object this[int index]
		{
			get { return values[index]; }
		}

		/// <summary>
		/// Equal when every value is.
		/// </summary>
		public override bool Equals(object obj)
		{
			FilterValues other = obj as FilterValues;
			if (other == null || other.values.Length != values.Length)
				return false;
			for (int i = 0; i < values.Length; i++)
				if (!object.Equals(values[i], other.values[i]))
					return false;
			return true;
		}

		public override int GetHashCode()
		{
			return values.Length;
		}

		public override string ToString()
		{
			return string.Join(", ", Array.ConvertAll(values, v => Convert.ToString(v)));
		}
	}

	/// <summary>
	/// Dates a report covers; either end may be open.
	/// </summary>
	public class DateRange
	{
		public static readonly DateRange Empty = new DateRange(null, null);

		public DateRange(DateTime? startDate, DateTime? endDate)
		{
			StartDate = startDate;
			EndDate = endDate;
		}

		public DateTime? StartDate { get; private set; }
		public DateTime? EndDate { get; private set; }

		/// <summary>
		/// The end date counts as a whole day.
		/// </summary>
		public bool Contains(DateTime dateTime)
		{
			return (!StartDate.HasValue || dateTime >= StartDate.Value.Date) && (!EndDate.HasValue || dateTime < EndDate.Value.Date.AddDays(1));
		}

		public override bool Equals(object obj)
		{
			DateRange other = obj as DateRange;
			return other != null && other.StartDate == StartDate && other.EndDate == EndDate;
		}

		public override int GetHashCode()
		{
			return StartDate.GetHashCode() ^ EndDate.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0:d},{1:d}", StartDate, EndDate);
		}
	}

	public class ProgressArgs : EventArgs
	{
		public ProgressArgs(float updateProgress)
			: this(updateProgress, null)
		{
		}

		/// <summary>
		/// Progress runs from 0 to 1; status tells what is being done.
		/// </summary>
		public ProgressArgs(float updateProgress, string status)
		{
			UpdateProgress = updateProgress;
			Status = status;
		}

		public float UpdateProgress { get; private set; }
		public string Status { get; private set; }
	}

	/// <summary>
	/// A custom report a user designed, kept as report XML.
	/// </summary>
	public class ReportDefinition : NotifyClass, ICacheID
	{
		internal static ManagedCollection<ReportDefinition> reportDefinitions;

		public ReportDefinition()
			: this(Guid.NewGuid())
		{
		}

		public ReportDefinition(Guid id)
		{
			ID = id;
		}

		public Guid ID { get; private set; }
		public Guid OwnerGuid { get; set; }
		public string ReportName { get; set; }
		public string ReportXml { get; set; }

		/// <summary>
		/// The report name as the portal's objects carry it.
		/// </summary>
		public string Name
		{
			get { return ReportName; }
			set { ReportName = value; }
		}

		public bool Deleted { get; set; }

		public string CacheID
		{
			get { return ID.ToString(); }
		}

		public User Owner
		{
			get { return User.LoadById(OwnerGuid); }
		}

		/// <summary>
		/// The definitions that are not deleted.
		/// </summary>
		public static ManagedCollection<ReportDefinition> ReportDefinitions
		{
			get
			{
				lock (typeof(ReportDefinition))
				{
					if (reportDefinitions == null)
						reportDefinitions = new ManagedCollection<ReportDefinition>(CommandType.GetReportDefinitions, "", LoadAll);
				}
				return reportDefinitions;
			}
		}

		public PortalObject ToPortalObject(params string[] propertyNames)
		{
			return PortalObjectConverter.ToPortalObject(this, propertyNames);
		}

		public void Save()
		{
			LocalDB.Current.ExecuteNonQuery("INSERT OR REPLACE INTO ReportDefinitions (ID, OwnerGuid, ReportName, ReportXml, Deleted) VALUES (?, ?, ?, ?, ?)",
				ID.ToString(), OwnerGuid.ToString(), ReportName, ReportXml, Deleted);
			PortalObjectCache.CacheObject(this);
		}

		internal static ReportDefinition[] LoadAll()
		{
			List<ReportDefinition> definitions = new List<ReportDefinition>();
			lock (LocalDB.Current)
			{
				using (SQLiteDataReader reader = LocalDB.Current.ExecuteReader("SELECT ID, OwnerGuid, ReportName, ReportXml FROM ReportDefinitions WHERE Deleted = 0 ORDER BY ReportName"))
				{
					while (reader.Read())
					{
						ReportDefinition definition = (ReportDefinition)PortalObjectCache.RetrieveObject(typeof(ReportDefinition), reader.GetString(0));
						if (definition == null)
						{
							definition = new ReportDefinition(new Guid(reader.GetString(0))) { OwnerGuid = User.ToGuid(reader[1]), ReportName = User.Text(reader[2]), ReportXml = reader[3] as string };
							PortalObjectCache.CacheObject(definition);
						}
						definitions.Add(definition);
					}
				}
			}
			return definitions.ToArray();
		}
	}
}

namespace DalviLin
{
	/// <summary>
	/// Texts and the query the personal reports use.
	/// </summary>
	internal static class Resources
	{
		internal const string FirstName = "FirstName";
		internal const string LastName = "LastName";
		internal const string Login = "Login";
		internal const string Deleted = "Deleted";
		internal const string Enabled = "Enabled";
		/// <summary>
		/// {0} school, {1} user type, {2} further conditions.
		/// </summary>
		internal const string AddActivationStudentsQuery = "SELECT * FROM Users WHERE OwnerGuid = '{0}' AND UserType = '{1}'{2} ORDER BY LastName";
	}
}
