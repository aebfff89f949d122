using System;
using System.Windows.Forms;
using System.Xml;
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
        /// Tells the user which plug-ins the outline's Requirement nodes name ("silverlight3",
        /// "silverlight4") this machine lacks; other requirements are not checked here.
        /// </summary>
        public static void Verify(XmlDocument outline)
        {
            if (outline == null)
                return;
            string missing = "";
            foreach (XmlNode req in outline.SelectNodes("//Requirement"))
            {
                string name = req.Attributes["name"] != null ? req.Attributes["name"].Value.ToLower() : "";
                if ((name == "silverlight3" && !Silverlight3IsInstalled) || (name == "silverlight4" && !Silverlight4IsInstalled))
                    missing += "\r\nSilverlight " + name.Substring("silverlight".Length);
            }
            if (missing.Length > 0)
                MessageBox.Show("This course needs the following to be installed on this computer:" + missing, "LabSim", MessageBoxButtons.OK, MessageBoxIcon.Information);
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
