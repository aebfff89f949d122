/*
 * Starts the viewer: it merges a skin resource dictionary into the application resources, then
 * reads command-line arguments of the form key=value in two passes to load the user and the exam
 * and set the mode flags. Only when both the user and the exam loaded does it publish them as the
 * current ones and open the ClientMain window; for assessments it also shows a Backdrop first,
 * unless a debugger is attached. Otherwise the application shuts down.
 */
using System;
using System.Linq;
using System.Windows;
using DalviLin.Data;
using System.IO;
using DalviLin.Controls;

namespace Lorlaria.Viewer
{
    public class App : Application
    {
        public App()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            System.Windows.Forms.Application.EnableVisualStyles();           

            // Modernize Skin Color...

            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("/Lorlaria.Viewer;Component/App/NaneStudio4.xaml", UriKind.Relative);

            // Copies every entry of the skin dictionary into the application resources;
            // Resources.Add throws if a key is already present.
            foreach (System.Collections.DictionaryEntry de in rd)
                Resources.Add(de.Key, de.Value);

            User currentUser = null;
            Lorlaria.Data.Exam exam = null;
            bool serverDebugMode = false;
            bool clientDebugMode = false;
            bool screenshotMode = false;
            Guid? studentResultID = null;

            // Each argument is split on '=', so a key that reads its value needs the form
            // key=value, and only the text before any second '=' is used. Key matching is
            // case-insensitive, and unknown keys are ignored.
            foreach (string arg in e.Args)
            {
                string thisArg = arg;
                string[] argSplit = thisArg.Split(new char[] { '=' });
                switch (argSplit[0].Trim().ToLower())
                {
                    case "user":
                        currentUser = User.LoadById(new Guid(argSplit[1].Trim()));
                        break;

                    case "file":
                        // The whole path is lower-cased before the token check, so
                        // "%MyDocuments%\a.exam" becomes "%mydocuments%\a.exam" and is then
                        // expanded with the Personal folder path.
                        string file = argSplit[1].Trim().ToLower();
                        if (file.Contains("%mydocuments%"))
                            file = file.Replace( "%mydocuments%", Environment.GetFolderPath( Environment.SpecialFolder.Personal ) );
                        exam = Lorlaria.Data.Exam.Load(file, false);           
                        break;

                    case "servermode":
                        serverDebugMode = true;
                        break;

                    case "clientmode":
                        // The parsed "clientmode" value goes into screenshotMode, which is later
                        // passed to ClientMain.
                        screenshotMode = Convert.ToBoolean(argSplit[1].Trim());                        
                        break;

                    case "debugmode":
                        clientDebugMode = Convert.ToBoolean(argSplit[1].Trim());
                        break;

                    case "studentresultid":

                        // The text "null" in any casing gives no result ID; any other value must
                        // parse as a Guid.
                        studentResultID = argSplit[1].ToLower() == "null" ? (Guid?)null : new Guid(argSplit[1]);

                        break;
                }
            }

            // A second pass is needed because "title" may come before "file" on the command line,
            // and the exam must already be loaded before its title can be set.
            foreach (string arg in e.Args)
            {
                string thisArg = arg;
                string[] argSplit = thisArg.Split(new char[] { '=' });
                switch (argSplit[0].Trim().ToLower())
                {
                    case "title":

                        // Do we have a valid exam yet? 

                        if (exam != null)
                            exam.Title = argSplit[1].Trim();
                        break;

                }
            }

            // Set our currentUser and our exam...

            if (currentUser != null && exam != null)
            {
                User.Current = currentUser;
                Lorlaria.Data.Exam.Current = exam;

                Lorlaria.Data.Exam.Current.DebugMode = clientDebugMode;

                // The backdrop becomes MainWindow before ClientMain is shown.
                if (exam.ExamType == Lorlaria.Data.ExamType.Assessment)
                {
                    if (!System.Diagnostics.Debugger.IsAttached)
                    {
                        Backdrop backdrop = new Backdrop();
                        this.MainWindow = backdrop;
                        this.MainWindow.Show();
                    }
                }

                // Load our 'ClientMain' frame and display...

                ClientMain frame = new ClientMain(studentResultID, serverDebugMode, screenshotMode);

                try
                {
                    frame.Show();
                }
                catch
                {

                }
            }
            else
                Shutdown();
        }

        /// <summary>
        /// WPF requires the UI thread to use a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.Run();
        }
    }
}
