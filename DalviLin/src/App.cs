using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using GlobalCommon;

namespace DalviLin
{
    /// <summary>
    /// The client program: shows ClientMain, which runs the start-up activities.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            Logger.LogProvider = new LogFileProvider();
            App app = new App();
            app.Run(new ClientMain());
        }

        /// <summary>
        /// Starts the troubleshooter beside the client. keepOpen passes the argument that keeps its
        /// window open while the client responds.
        /// </summary>
        public static void StartTroubleshooter(bool keepOpen)
        {
            Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Troubleshooting.App.orbisTroubleshooting + ".exe"), keepOpen ? T.U(2) : "");
        }
    }
}
