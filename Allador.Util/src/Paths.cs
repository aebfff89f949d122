using System;
using System.Collections.Generic;
using System.IO;

namespace Allador.Util
{
    /// <summary>
    /// Content paths are stored relative with '\' separators; these turn them into paths of this
    /// machine under a root and back.
    /// </summary>
    public static class Paths
    {
        public const string CourseDirName = "ValroDex";
        public const string IndexFolder = "Index";
        public const string IndexSecondaryFolder = "Index2";
        public const string Sim1Folder = "Sim";
        public const string Test1Folder = "Test";
        public const string Test2Folder = "Test2";
        public const string CourseFolder = "Course";

        /// <summary>
        /// A rooted path is kept as it is; a null root leaves the path relative.
        /// </summary>
        public static string ExpandPath( string root, string relativePath )
        {
            string path = Path.Combine( root ?? "", relativePath.Replace( '\\', Path.DirectorySeparatorChar ) );
            return Path.IsPathRooted( path ) ? Path.GetFullPath( path ) : path;
        }

        /// <summary>
        /// A rooted path relative to root, or itself when it is not under root. A relative path is
        /// taken as relative to root and resolved against it: a href of the outline folder,
        /// ("Outlines", @"..\Sims\a.rdx"), gives @"Sims\a.rdx", and a rooted root a rooted path.
        /// </summary>
        public static string ExtractRelativePath( string root, string path )
        {
            if ( Path.IsPathRooted( path ) )
                return ValroDex.IO.Paths.ExtractRelative( root, path );

            string combined = ExpandPath( root, path );
            if ( Path.IsPathRooted( combined ) )
                return combined;

            List<string> parts = new List<string>();
            foreach ( string part in combined.Split( Path.DirectorySeparatorChar ) )
            {
                if ( part == ".." && parts.Count > 0 && parts[ parts.Count - 1 ] != ".." )
                    parts.RemoveAt( parts.Count - 1 );
                else if ( part != "." && part.Length > 0 )
                    parts.Add( part );
            }
            return string.Join( Path.DirectorySeparatorChar.ToString(), parts.ToArray() );
        }

        /// <summary>
        /// relativePath is relative to the folder folder under root.
        /// </summary>
        public static string ExpandRelativePath( string root, string folder, string relativePath )
        {
            return ExpandPath( ExpandPath( root, folder ), relativePath );
        }

        public static string ValroDexDataPath
        {
            get
            {
                return CreatedFolder( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), CourseDirName ) );
            }
        }

        public static string ReportDataPath
        {
            get
            {
                return CreatedFolder( Path.Combine( ValroDexDataPath, "Reports" ) );
            }
        }

        /// <summary>
        /// Puts the server behind a mapped drive in this user's local intranet zone, so programs
        /// run from the drive are trusted; a server already listed is left as it is.
        /// </summary>
        public static void TrustPath( string path )
        {
            string server = new Uri( NetDrives.GetNetDriveInfo( path ).universalName ).Host;
            using ( Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey( @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\" + server ) )
            {
                if ( key.GetValue( "file" ) == null )
                    key.SetValue( "file", 1 );
            }
        }

        private static string CreatedFolder( string path )
        {
            Directory.CreateDirectory( path );
            return path;
        }
    }
}
