namespace ObviRix.ManagementConsole.Properties
{
    /// <summary>
    /// Texts and image addresses of the console's dialogs and panels.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Caption and WIN_QUESTION hold the same text, but each is separate; changing one does not
        /// change the other.
        /// </summary>
        public const string Caption = "Management Console";
        public const string WIN_QUESTION = "Management Console";
        public const string MessageData_Saved = "The data has been saved.";
        public const string COMMUNICATION_PROBLEM = "The server could not be reached. Please try again later.";
        public const string NO_PROGRESS_SELECTED = "Please select the progress to restore.";
        public const string BTN_ADD = "Add";
        public const string SCHOOL = "School";
        public const string COLLEGE = "College";
        public const string EDIT_SCHOOL = "Edit School";
        public const string EDIT_COLLEGE = "Edit College";
        /// <summary>
        /// SchoolPanel fills this in the order address, city, state, zip, for example "1 Main St,
        /// Springfield, IL 62701".
        /// </summary>
        public const string CITY_TEXT_0_1_2_3 = "{0}, {1}, {2} {3}";

        public const string URL = "Internet";
        public const string HTTP_PROTOCOL_PREFIX_NOTSECURE = "http://";
        public const string HTTP_PATH_NOT_SET = "No address is set.";
        public const string LOCAL_DISC = "Local disc";
        public const string PATH_IS_GENERATED_AUTOMATICALLY = "The folder is chosen automatically.";
        public const string UNC_FOLDER_PATH = "Network folder";
        /// <summary>
        /// Takes three values, so any use must supply three arguments to string.Format.
        /// </summary>
        public const string UNC_FOLDER_TEXT = "{0}: {1} {2}";
        public const string UNC_WITHOUT_ACCOUNT = "without an account";
        public const string UNC_WITH_ACCOUNT_OPT = "with an account if one is set";
        /// <summary>
        /// Pack URIs into the DalviLin.Theme assembly; that assembly must be available at run time
        /// for these images to load.
        /// </summary>
        public const string URL_FOLDER_16 = "pack://application:,,,/DalviLin.Theme;Component/Images/16x16/folder_web.png";
        public const string LOCAL_FOLDER_16 = "pack://application:,,,/DalviLin.Theme;Component/Images/16x16/folder.png";
        public const string NETWORK_16 = "pack://application:,,,/DalviLin.Theme;Component/Images/16x16/network.png";

        /// <summary>
        /// {0} is "instructeur" or "encadrant" for a school, else the container's type name.
        /// </summary>
        public const string SelectStudentForPromotion = "Select the account to promote to {0} administrator.";
        public const string PromoteToAdmin = "Promote To Administrator";
        public const string PromoteToAdminCant = "Only accounts of a school or a company can be promoted.";
        /// <summary>
        /// The trailing space is kept because RemoveStudents appends the school name directly.
        /// </summary>
        public const string Etablissement = "Establishment: ";
        public const string RemoveStudentsNoOption = "Please choose at least one option.";
        public const string PleaseNote = "Please Note";
    }
}
