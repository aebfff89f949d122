namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Plain texts of the console. They are constants because ManagementConsole chooses its tab
    /// by them in a switch: Display(target, "Licenses") and Display(target, "Content Sources")
    /// select the licenses and content sources tabs. RES_ID and RES_TEAM_ID are command parameter
    /// names; RES_USER and RES_ESTABLISHMENT are the header images.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// A C# switch or == on strings is ordinal and case-sensitive, so any change of spelling,
        /// case or spacing here stops matching code that compares against the old text.
        /// </summary>
        public const string UI_SUBSCRIBERS = "Licenses";
        public const string UI_CURRICULA = "Content Sources";
        public const string UI_ORGANIZATION_CONTACTS = "Organization Contacts";
        public const string UI_COMPANY_CONTACTS = "Company Contacts";
        public const string UI_ABOUT_USER = "About This Account";
        public const string UI_ABOUT_ESTABLISHMENT = "About This Establishment";
        public const string UI_K12 = "School";
        public const string UI_HIGHER_ED = "College";
        public const string UI_COMPANY = "Company";
        public const string UI_COMMSEC_K12 = "School Administrators";
        public const string UI_COMMSEC_HIGHER_ED = "College Administrators";
        public const string UI_COMMSEC_COMPANY = "Company Administrators";
        public const string UI_SPONSOR_ACAD = "Students";
        public const string UI_SPONSOR_COMPANY = "Employees";
        public const string UI_TEAMS_ACAD = "Teachers";
        public const string UI_TEAMS_COMPANY = "Managers";
        public const string UI_TEAMS_ARE = "teams";
        public const string UI_TEAMS_CURRENT = "Current teams";
        public const string UI_TEAM_EDIT = "Edit";
        public const string UI_TEAM_DELETE = "Delete";
        public const string UI_PORTAL = "Portal";
        public const string UI_TITLE = "Management Console";

        public const string RES_ID = "ID";
        public const string RES_TEAM_ID = "TeamID";
        public const string RES_UPDATING = "Updating...";
        /// <summary>
        /// Composite format string with the single placeholder {0}, so String.Format needs at least
        /// one argument; a literal brace added to this text would have to be doubled.
        /// </summary>
        public const string RES_DELETE_TEAM_NOTICE = "Do you want to delete the team {0}?";
        /// <summary>
        /// WPF pack URIs: the part before ";Component" names the referenced assembly and the rest
        /// is the resource path inside it, so both must match how that assembly is built.
        /// </summary>
        public const string RES_USER = "pack://application:,,,/DalviLin.Theme;Component/Images/32x32/user.png";
        public const string RES_ESTABLISHMENT = "pack://application:,,,/DalviLin.Theme;Component/Images/32x32/school.png";

        /// <summary>
        /// Holds the same text as UI_TITLE but is a separate constant, so editing one leaves the
        /// other unchanged.
        /// </summary>
        public const string STR_TITLE = "Management Console";
        public const string STR_EDITACCOUNT = "Edit Account";
        public const string STR_DELETE = "Delete";
        public const string STR_ACTIVATIONCODES = "Activation Codes";
        public const string STR_SENDMESSAGE = "Send Message";
        public const string STR_NOSCHOOLSFOUND = "No schools found.";
        public const string STR_NOSCHOOLSFOUNDORG = "No colleges found.";
        public const string STR_NOCOMPANIESFOUND = "No companies found.";
        public const string STR_INVALIDERROR = "Only a school or a company can be created here.";
        public const string STR_EXAMINSTITUTIONINFO = "A registered institution only holds exams; it has no courses of its own.";

        public const string TXT_SCHOOL = "School";
        public const string TXT_COMPANY = "Company";
        public const string TXT_EDUCATOR = "Educator";
        public const string TXT_TEACHER = "Teacher";
        public const string TXT_FACULTY = "Faculty";
        public const string TXT_ORGADMIN = "Organization Administrator";
        public const string TXT_EMPLOYEE = "Employee";
        public const string TXT_PROFESSIONAL = "Professional";
        public const string TXT_NEWACCOUNT = "New Account";

        // The search types must be labels that AccountLookup renders results for.
        public const string MY_SCHOOL = "Schools";
        public const string ANY_SCHOOL = "Users Organizations";
        public const string COMPANY = "Companies";
        public const string USERNAME = "User Logins";
        public const string FULL_NAME = "Full Names";
        public const string EMAIL_ADDRESS = "Email Addresses";
        public const string ADMIN_USERNAME = "Administrator Logins";
        public const string SCHOOL = "School";
        public const string COLLEGE = "College";
        public const string ORGANIZATION = "Organization";
        /// <summary>
        /// Keeps its trailing space so text concatenated after it stays apart, for example
        /// SELECT_THIS + "College" gives "Select This College".
        /// </summary>
        public const string SELECT_THIS = "Select This ";
        public const string SELECT_THIS_SCHOOL = "Select This School";
        public const string SELECT_THIS_USER = "Select This User";
        public const string DALVILIN = "DalviLin";
    }
}
