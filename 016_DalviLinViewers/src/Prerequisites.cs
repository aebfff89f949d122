using System;
using Microsoft.Win32;

namespace DalviLin.Viewers
{
    /// <summary>
    /// Plug-ins that course content needs on this machine.
    /// </summary>
    public static class Prerequisites
    {
        public static bool Silverlight3IsInstalled
        {
            get { return SilverlightMajorVersion >= 3; }
        }

        public static bool Silverlight4IsInstalled
        {
            get { return SilverlightMajorVersion >= 4; }
        }

        /// <summary>
        /// The major version registered by the Silverlight installer, such as 4 for "4.0.50917.0";
        /// 0 when none is registered or it cannot be read.
        /// </summary>
        static int SilverlightMajorVersion
        {
            get
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Silverlight", false);
                    if (key != null)
                    {
                        string v = key.GetValue("Version") as string;
                        if (v != null)
                            return Convert.ToInt32(v.Split('.')[0]);
                    }
                }
                catch
                {}
                return 0;
            }
        }
    }
}
