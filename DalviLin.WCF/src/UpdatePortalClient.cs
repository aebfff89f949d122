using System.Configuration;

namespace DalviLin.WCF
{
    /// <summary>
    /// The account published patches are uploaded with, read from the application's config file
    /// like the portal's address; unset, both are null.
    /// </summary>
    public static class UpdatePortalClient
    {
        public static string FtpUserName
        {
            get { return ConfigurationManager.AppSettings["FtpUserName"]; }
        }

        public static string FtpPassword
        {
            get { return ConfigurationManager.AppSettings["FtpPassword"]; }
        }
    }
}
