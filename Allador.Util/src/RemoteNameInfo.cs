using System;
using System.Runtime.InteropServices;

namespace Allador.Util
{
    /// <summary>
    /// The network names of a path on a mapped drive.
    /// </summary>
    public struct RemoteNameInfo
    {
        public string connectionName;
        public string remainingPath;
        public string universalName;
    }

    /// <summary>
    /// REMOTE_NAME_INFO as WNetGetUniversalName fills it.
    /// </summary>
    [StructLayout( LayoutKind.Sequential )]
    internal struct UNIVERSAL_NAME_INFO
    {
        public IntPtr UniversalName;
        public IntPtr mapDrive;
        public IntPtr driveRest;
    }
}
