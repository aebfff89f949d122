namespace ObviRix.ManagementConsole.Resources
{
    /// <summary>
    /// Texts of the team editor.
    /// </summary>
    internal static class StringResources
    {
        /// <summary>
        /// id_LS_ entries are labels and captions; id_ED_ entries are messages for an empty manager
        /// or team name.
        /// </summary>
        public const string id_LS_CREATE = "Create";
        public const string id_LS_EDIT_TEAM = "Edit Team";
        public const string id_LS_ADD = "Add";
        public const string id_LS_REMOVE = "Remove";
        public const string id_LS_WARNING = "Warning";
        public const string id_LS_WAITING = "Please wait...";
        public const string id_ED_EMPTY_TEAM_MANAGER = "Please select a manager for the team.";
        public const string id_ED_EMPTY_NAME = "Please enter a name for the team.";
    }
}
