/*
 * Holds the console's fixed English texts as compile-time constants: labels, list titles,
 * confirmation questions and result messages. ResourceWrapper exposes a few of them again as
 * get-only instance properties, because a binding path resolves properties and cannot reach a
 * const field.
 */
namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Texts of the student and employee lists.
    /// </summary>
    internal static class TS
    {
        public const string AppName = "Management Console";
        public const string Student = "Student";
        public const string Students = "Students";
        public const string Pupils = "Pupils";
        public const string Staff = "Staff";
        public const string Employees = "Employees";
        public const string School = "School";
        public const string Company = "Company";
        public const string SchoolYears = "School years";
        public const string Semesters = "Semesters";
        public const string Unknown = "Unknown";
        public const string ClassList = "Classes";
        public const string RefreshingClassesList = "Refreshing the classes...";
        public const string RefreshList = "Refresh List";
        public const string Disenroll = "Drop Class";
        public const string EnrollInCourse = "Enroll in a class";
        /// <summary>
        /// Same text as Students. A caption change here leaves the list title unchanged.
        /// </summary>
        public const string StudentCount = "Students";
        public const string DisenrollAllStudents = "Remove old students";
        /// <summary>
        /// Composite format string with one slot. Pass it through string.Format with the class
        /// name, or the braces show up literally.
        /// </summary>
        public const string DropClassQuestion = "Do you want to drop the class {0}?";
        /// <summary>
        /// Two slots, in this order: {0} is the account and {1} is the class.
        /// </summary>
        public const string RemoveAccountFromClassQuestion = "Do you want to remove {0} from the class {1}?";
        public const string AddStudent = "Add A Student";
        public const string AddEmployee = "Add An Employee";
        public const string AddStudentAccount = "Add Student Account";
        public const string AddEmployeeAccount = "Add Employee Account";
        public const string ImportStudentAccount = "Import Student Account";
        public const string ImportEmployeeAccount = "Import Employee Account";
        public const string Edit = "Edit";
        public const string Delete = "Delete";
        public const string Activations = "Activations";
        public const string ResetAccount = "Reset Account";
        public const string SendMessage = "Send Message";
        /// <summary>
        /// Built by concatenation rather than a format string. For an account shown as X the result
        /// is ResetAccountQuestion + "X" + ResetAccountQuestionEnd, giving "Do you want to reset
        /// the account of X?".
        /// </summary>
        public const string ResetAccountQuestion = "Do you want to reset the account of ";
        public const string ResetAccountQuestionEnd = "?";
        /// <summary>
        /// Same prefix as ResetAccountFailed. The ...End constant chosen after the name decides
        /// whether the message reports success or failure.
        /// </summary>
        public const string ResetAccountCompleted = "The account of ";
        public const string ResetAccountCompletedEnd = " has been reset.";
        public const string ResetAccountFailed = "The account of ";
        public const string ResetAccountFailedEnd = " could not be reset. Please try again later.";
    }

    /// <summary>
    /// The TS texts that the XAML binds to.
    /// </summary>
    public class ResourceWrapper
    {
        /// <summary>
        /// Each property re-reads the constant on every get. Adding a bound text therefore needs
        /// only one more property of this shape.
        /// </summary>
        public string Student { get { return TS.Student; } }
        public string EnrollInCourse { get { return TS.EnrollInCourse; } }
        public string StudentCount { get { return TS.StudentCount; } }
        public string DisenrollAllStudents { get { return TS.DisenrollAllStudents; } }
    }
}
