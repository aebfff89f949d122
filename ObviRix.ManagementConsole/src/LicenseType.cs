namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// A standard license has a description and an expiry; a SCORM license has neither.
    /// </summary>
    public enum LicenseType
    {
        Standard,
        SCORM
    }

    /// <summary>
    /// License properties that LicenseEditor sends when it updates a license. Names that are no
    /// License property are skipped by License.ToPortalObject.
    /// </summary>
    public static class LicenseCbx
    {
        public const string Description = "Description";
        public const string ExpirationDate = "ExpirationDate";
        public const string ExpirationMonths = "ExpirationMonths";
        public const string MaxIndex = "MaxIndex";
        public const string TitleIDs = "CDIDList";
        public const string TitleCnt = "TitleCnt";
        public const string TitleSerNos = "TitleSerNos";
        public const string TitleCDKeyPerms = "TitleCDKeyPerms";
    }
}
