/*
 * Declares the shared contracts of the data layer: callback delegates, small capability interfaces
 * for objects that can be cached, saved, displayed, identified, matched or grouped, and int-backed
 * enums. Several enums give extra names to an existing value. Those names are the same constant,
 * so they cannot be told apart at run time, and a switch cannot list two of them as separate
 * cases.
 */
using System;
using System.Text.RegularExpressions;
using System.Data.SQLite;
namespace DalviLin.Data
{
	public delegate void CommandHandler(DalviLin.WCF.PortalService.Command command);
	public delegate void ContentSourcesCallback(System.Collections.Generic.IEnumerable<ContentSource> sources, bool isDefault);
	/// <summary>
	/// The explicit values keep each member's number fixed even if members are reordered or
	/// inserted.
	/// </summary>
	public enum CustomerType : int
	{
		Academic = 0,
		Professional = 1,
	}
	public interface ICacheID
	{
		string CacheID { get; }
	}
	public interface IDBObject
	{
		void Save();
	}
	public interface IDisplayName
	{
		string DisplayName { get; }
	}
	public interface IID
	{
		System.Guid ID { get; }
	}
	/// <summary>
	/// Items come back untyped through GetItem(index), and Count gives their number. IsLoading and
	/// the start, progress and completion events let a consumer follow a load while it is in
	/// flight.
	/// </summary>
	public interface IManagedCollection : System.Collections.IEnumerable
	{
		event EventHandler Invalidated;
		event EventHandler RequestItemsStarted;
		event ProgressChangeHandler UpdateProgressChanged;
		event EventHandler RequestItemsCompleted;
		bool IsLoading { get; }
		int Count { get; }
		object GetItem(int index);
		void Invalidate();
		void Refresh();
	}
	/// <summary>
	/// Build receives the data context, filter values, a progress callback and the font to lay out
	/// with. Each ReportData row is an object array, presumably lined up with Columns.
	/// </summary>
	public interface IReport
	{
		string Title { get; }
		string Description { get; }
		string[] Filters { get; }
		bool BestPrintOrientationIsLandcape { get; set; }
		ReportColumn[] Columns { get; }
		int[] RowHeights { get; }
		object[][] ReportData { get; }
		FilterValues FilterValues { get; }
		bool CanBuild { get; }
		void Build(object dataContext, FilterValues filterValues, ProgressChangeHandler updateProgress, System.Drawing.Font reportFont);
		void CancelBuild();
	}
	public interface ISearchMatch
	{
		bool IsMatch(string searchString);
	}
	public interface IUpdateServer
	{
		void SuspendServerUpdates();
		void ResumeServerUpdates();
	}
	public interface IUserGroup
	{
		System.Guid ID { get; }
		/// <summary>
		/// Members come back as a ManagedCollection, and the supplied handler receives progress
		/// while they are gathered.
		/// </summary>
		ManagedCollection<User> GetMembersSynchronous(ProgressChangeHandler progressChangeHandler);
		string MemberTypeName { get; }
		User Owner { get; }
	}
	public delegate void ProgressChangeHandler(object sender, ProgressArgs e);
	public delegate void ReportCellCustomPaintHandler(object sender, ReportCellCustomPaintArgs e);
	/// <summary>
	/// Public, ActivityReport and SingleCourse all equal Personal (0), and Private and
	/// AccountReport equal Group (1). Only SMARTPACK has a value of its own (2).
	/// </summary>
	public enum ReportType : int
	{
		Personal = 0,
		Group = 1,
		// Other callers' names for the same two kinds
		Public = Personal,
		ActivityReport = Personal,
		Private = Group,
		AccountReport = Group,
		SMARTPACK = 2,
		// A course's own reports link: the user's personal reports, opened on that course
		SingleCourse = Personal,
	}
	public delegate void ResourceGuidChangeHandler(Guid oldGuid, Guid newGuid);
	/// <summary>
	/// The two spellings share 0 and 1, so either name compares equal to the other.
	/// </summary>
	public enum ThreadingStyle : int
	{
		Asyncronous = 0,
		Syncronous = 1,
		Asynchronous = Asyncronous,
		Synchronous = Syncronous,
		// Synchronous for the caller, loaded on a thread of its own
		EachCollectionInNewThread = 2,
	}
	public delegate void UserCallback(DalviLin.Data.User user);
	/// <summary>
	/// The distinct values run from 0 to 18. Every alias shares the value of the member it names,
	/// so UserType.Admin == UserType.SysAdmin holds, for example. Enum.ToString on a shared value
	/// returns just one of its names.
	/// </summary>
	public enum UserType : int
	{
		Professional = 0,
		Manager = 1,
		Student = 2,
		Faculty = 3,
		Teacher = 4,
		ValroDexAdmin = 5,
		// Other callers' names for the same roles
		Instructor = Teacher,
		INSTRUCTOR = Teacher,
		OrgAdmin = Faculty,
		Academic = Faculty,
		Administrator = ValroDexAdmin,
		Admin = ValroDexAdmin,
		AdministratorUser = ValroDexAdmin,
		SysAdmin = ValroDexAdmin,
		SystemAdmin = ValroDexAdmin,
		SystemUser = ValroDexAdmin,
		SuperAdmin = ValroDexAdmin,
		PortalAdministrator = ValroDexAdmin,
		OASIS_Administrator = ValroDexAdmin,
		ProductAdmin = ValroDexAdmin,
		AlladorSupport = ValroDexAdmin,
		ClientSupport = ValroDexAdmin,
		None = 6,
		Guest = 7,
		SuperUser = 8,
		Normal = 9,
		Personal = Normal,
		Corporate = 10,
		Staff = 11,
		DistributionAdministrator = 12,
		ProPlay = 13,
		Publisher = 14,
		Class = 15,
		ProfessionalOrgAdmin = 16,
		ProfessionalUserWithCredits = 17,
		System = 18,
	}
}
