namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Texts of the licenses list.
    /// </summary>
    internal static class Resource
    {
        public const string Text_View = "Activate Users";
        public const string Text_Activated_Users = "Activated Users";
        public const string Text_Edit = "Edit";
        public const string Menu_DeleteLicense = "Delete License";
        public const string Text_DeleteTheLicense = "Delete the license ";
        public const string Text_SchoolLicenses_K12 = "School licenses";
        public const string Text_SchoolLicenses_HED = "College licenses";
        public const string Text_CompanyLicenses = "Company licenses";
    }

    /// <summary>
    /// Texts of the license activation tool; the categories are constants because the tool
    /// switches on them.
    /// </summary>
    internal static class Resources_Language
    {
        public const string CATEGORY_CLASS = "Class";
        public const string CATEGORY_STUDENT = "Students";
        public const string CATEGORY_TEACHER = "Teachers";
        public const string CATEGORY_ADMINISTRATOR = "Administrators";
        public const string CATEGORY_EMPLOYEE = "Employees";
        public const string CATEGORY_MANAGER = "Managers";
        public const string ACTIVATION_RESULT_DEACTIVATED = "Not activated";
        public const string INFO_SEATSREMAININGLESSTHANYOUHAVESELECTED = "The license has fewer seats left than you have selected.";
        public const string TITLE_INFORMATION = "Information";
        public const string VERB_MANAGINGLICENSEACTIVATIONS = "Managing license activations";
    }

    /// <summary>
    /// Command parameter names of license commands.
    /// </summary>
    internal static class Resources_PortalObjects
    {
        public const string LICENSE_ID = "LID";
    }

    /// <summary>
    /// Command parameter names of the restore command.
    /// </summary>
    internal static class Parameter
    {
        public const string USER_ID = "UserId";
        public const string PRODUCT_IDS = "ProductIds";
    }

    /// <summary>
    /// Names of things as the account lookup words them.
    /// </summary>
    internal static class Lingo
    {
        public const string DalviLin = "DalviLin";
        public const string School = "School";
        public const string University = "University";
        public const string Organization = "Organization";
        public const string InstitutionalProfiles = "Institutional Profiles";
    }

    /// <summary>
    /// The answers RemoveStudentCheckCtl shows and switches on.
    /// </summary>
    internal static class TXT
    {
        public const string YES = "Yes";
        public const string NO = "No";
    }
}

namespace Common
{
    /// <summary>
    /// Prefix of the keys of this assembly's XAML resources.
    /// </summary>
    internal static class AssemblyResource
    {
        public const string RESOURCEPREFIX = "ObviRix.ManagementConsole";
    }
}
