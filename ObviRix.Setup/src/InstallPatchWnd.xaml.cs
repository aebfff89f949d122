/*
 * Lists the outstanding patches for a set of products and then fetches and applies the ones the
 * user picks. For FTP sources, loading first starts a worker thread that reads each product's
 * uploaded-patch list from the server into InstalledGuids. A GetPatchList command then fills one
 * panel per product with the patches not yet installed or uploaded. An install click starts a
 * stage machine in GetPatchList, which the dispatcher re-enters through DownloadStageCompleted
 * after every asynchronous step, with CurrentStage and PatchIndex as the shared progress state.
 * FTP sources download, unzip, upload and register patches, while other sources download and then
 * install each patch; errors show a message box and close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using System.IO;
using System.Diagnostics;
using System.Windows.Media;

namespace ObviRix.Setup
{
    public partial class InstallPatchWnd : Window, ICredentials
    {
        /// <summary>
        /// Stages of an install run, held in CurrentStage. FTP sources go through
        /// DownloadingPatches, ProcessingPatches, optionally PreparingFiles, then UploadingFiles,
        /// RegisteringPatches and Finished. Other sources go from DownloadingPatches to
        /// InstallingPatches. None hides the status border.
        /// </summary>
        enum PatchStage { None, Initializing, DownloadingPatches, ProcessingPatches, PreparingFiles, UploadingFiles, RegisteringPatches, Finished, InstallingPatches }
        /// <summary>
        /// Signature of the retriever-starting overload of DownloadFileFromServer, so that overload
        /// can run through BeginInvoke while the caller waits on the event.
        /// </summary>
        delegate void DownloadStarter( AutoResetEvent ev, string downloadUri, string target );
        /// <summary>
        /// Signature of UnzipPatch, which is invoked asynchronously during ProcessingPatches.
        /// </summary>
        delegate void ZipProcessor( string zip );

        /// <summary>
        /// The FTP settings are static. Once FTPInfoWnd has filled them, later windows in the same
        /// process reuse them, and GetPatchList skips the prompt while Servers is non-null.
        /// </summary>
        static string[] Servers;
        static string FtpAccount;
        static string FtpPassword;
        static string FtpDirectory;
        /// <summary>
        /// False while an install run is in progress, and OnClosing cancels any close during that
        /// time. That is why every error path sets it back to true before setting DialogResult.
        /// </summary>
        bool CanClose = true;
        readonly ContentSource Source;
        readonly List<Product> Products;
        /// <summary>
        /// Maps a lower-cased outline file name to the List&lt;Guid&gt; of patches already uploaded
        /// for it. CalcUploads fills it and MarkCourseUploadAsNeeded extends it.
        /// </summary>
        readonly Hashtable InstalledGuids = new Hashtable();
        /// <summary>
        /// Panel whose install button started the current run; the stages walk through its Patches
        /// list.
        /// </summary>
        CoursePatchesPanel PatchesPanel;
        string CurrentOutlineFile;
        PatchStage CurrentStage = PatchStage.None;
        /// <summary>
        /// Temporary folder that receives the unzipped patches of an FTP run; it is created when
        /// downloading ends and deleted at Finished.
        /// </summary>
        string WorkingDirectory;
        /// <summary>
        /// Zero-based position in PatchesPanel.Patches. Each stage that works patch by patch reuses
        /// it, and it is reset to 0 between stages.
        /// </summary>
        int PatchIndex;
        /// <summary>
        /// Retriever of the patch download in progress; progress events from other untagged
        /// retrievers are ignored.
        /// </summary>
        WebRetriever CurrentRetriever;
        /// <summary>
        /// Which of the two optional setup downloads is under way; WriteCurrentStep shows it
        /// one-based.
        /// </summary>
        int StepIndex;

        public InstallPatchWnd( ContentSource source, List<Product>
            products ) {

            InitializeComponent();
            WindowUtils.FixBorderlessWindow( this, 26, false, null, null, LogoImage );
            Source = source;
            Products = products;
        }

        void OnClosing( object sender, System.ComponentModel.CancelEventArgs
            e )
        {

            // Cancels the close while CanClose is false, and that includes closes requested by
            // RemoveFileButtonClick during a run.
            e.Cancel = CanClose == false;
        }

        void OnLoaded( object sender, RoutedEventArgs e ) {
            // For FTP sources the uploaded-patch lists must be read before the panels are filled,
            // because FillPatches checks them. Other sources go straight to the patch list.
            if( Source.SourceType == ContentSourceType.FTP ) {
                CurrentStage = PatchStage.Initializing;
                WriteCurrentStep ();

                StartCalcUploads ();

            }
            else CalcUploadsCompleted ();
        }

        void StartCalcUploads () {
            ThreadStart ts = new ThreadStart (CalcUploads);
            // Runs CalcUploads on a pool thread. The IAsyncResult overload of CalcUploadsCompleted
            // only collects exceptions; CalcUploads itself posts the patch-list request when it
            // succeeds.
            ts.BeginInvoke (CalcUploadsCompleted, ts);
        }

        void CalcUploads () {
            // The descriptions go to a fresh temp folder, which the finally block removes even
            // when loading fails.
            string tempFolder = Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ());
            Directory.CreateDirectory (tempFolder);
            try {
                foreach( Product p in Products ) {
                    // Example: outline "Intro.KZ" gives the file name "intro.xml" in the server
                    // folder "Intro". DownloadFileFromServer lower-cases the whole URI again
                    // before downloading.
                    string uri = ConstructPatchOutlinePatchUploadDescriptionURL( p.OutlineFile,
                        p.OutlineFile.ToLower().Replace( ".kz", ".xml" ) );
                    string outputFile = Path.Combine( tempFolder, p.OutlineFile.ToLower().Replace( ".kz", ".xml" ) );
                    DownloadFileFromServer( uri, outputFile );
                    // A missing description leaves no entry for the product, so IsPatchUploaded
                    // reports none of its patches as uploaded. A failed .xml download is silent
                    // and only releases the wait.
                    if( File.Exists( outputFile ) ) {

                        XmlDocument d = new XmlDocument ();
                        d.Load ( outputFile );
                        List<Guid> resources = new List<Guid> ();
                        // Each resource element's guid attribute is one uploaded patch. A missing
                        // attribute or a bad GUID throws, which ends the whole calculation with
                        // the error dialog.
                        foreach( XmlNode n in d.SelectNodes ("//patchuploads/resource") )
                            resources.Add ( new Guid ( n.Attributes["guid"].Value ) );
                        InstalledGuids[p.OutlineFile.ToLower ()] = resources;
                    }
                }
            }
            finally {
                try {
                    Directory.Delete (tempFolder, true);
                }
                catch {
                }
            }

            // Reached only when every product was processed without an exception; it posts
            // StartPatchListDownload to the dispatcher.
            CalcUploadsCompleted ();
        }

        /// <summary>
        /// Blocks the calling thread until the download reports Done or an error. Both set the
        /// event from a dispatched callback, so this must run off the dispatcher thread, or the
        /// event could never be set.
        /// </summary>
        void DownloadFileFromServer( string uri, string outputFile ) {
            AutoResetEvent are = new AutoResetEvent( false );
            DownloadStarter starter = new DownloadStarter( 
                DownloadFileFromServer );
            // Only the retriever setup runs through BeginInvoke; the download itself continues
            // through the retriever's events.
            starter.BeginInvoke( are, uri, outputFile, CompleteDownloadFileFromServer, starter );
            are.WaitOne ();
        }
        /// <summary>
        /// Ends the asynchronous start call and swallows any exception it raised.
        /// </summary>
        static void CompleteDownloadFileFromServer( IAsyncResult ias ) {
            if( ias.IsCompleted ) {
                try {
                    ((DownloadStarter)ias.AsyncState).EndInvoke( ias );
                }
                catch {
                }
            }
        }

        void DownloadFileFromServer( AutoResetEvent are, string downloadUri, 
            string target ) {

            WebRetriever wr = new WebRetriever( Source, new Uri( downloadUri.ToLower() ),
                target );
            // The event travels in Tag so the progress and error handlers can tell blocking
            // downloads from patch downloads, which have no Tag.
            wr.Tag = are;
            wr.DownloadProgress += new WebRetriever.DownloadProgressEvent( wr_DownloadProgress );
            wr.DownloadError += wr_DownloadError;
            wr.BeginDownload();

        }

        void wr_DownloadProgress( object sender, WebRetriever.DownloadProgressArgs e ) {

            // Retriever events are marshalled to the dispatcher because they touch controls and
            // the stage state.
            Dispatcher.BeginInvoke( DispatcherPriority.Normal, 
                (ThreadStart)
                delegate (){
            try {
                WebRetriever retriever = (WebRetriever)sender;
                AutoResetEvent are = (AutoResetEvent)retriever.Tag;
                // Untagged retrievers are patch downloads. An event from one that is no longer
                // CurrentRetriever is dropped.
                if( are == null ) {
                    if( retriever != CurrentRetriever ) return; //already be done with this request.
                }
                ProgressGrid.Visibility = Visibility.Visible;
                DownloadProgressBar.Value = e.PercentDownloaded;
                string desc = string.Empty;
                if( e.UnzippingFile != null )
                    desc = "Unzipping" + e.UnzippingFile;
                else if( e.TotalBytes > 0 ) {
                    desc = DataStrings.GetDataSizeString( e.BytesRetrieved ) + " of "
                        + DataStrings.GetDataSizeString( e.TotalBytes ) + " [" + 
                        e.PercentDownloaded + "%] | " + e.KBps + "Kbps" + ( e.EstimatedTimeRemaining > TimeSpan.MinValue && e.EstimatedTimeRemaining.Hours < 4 ?
                        " " + DataStrings.GetTimeSpanString( e.EstimatedTimeRemaining ) : "" );
                }
                ProgressText.Text = desc;
                ProgressText.Visibility = Visibility.Visible;
                // On completion a blocking download is released. A patch download instead clears
                // CurrentRetriever and advances to the next patch through the stage machine.
                if( retriever.Done ) {
                    ProgressGrid.Visibility = Visibility.Collapsed;
                    ProgressText.Visibility = Visibility.Collapsed;

                    if( are != null ) are.Set();
                    else {
                        CurrentRetriever = null;
                        PatchIndex++;
                        DownloadStageCompleted();
                    }
                }
            }
            catch {
            }
            });
        }

        void wr_DownloadError( object sender, WebRetriever.DownloadErrorArgs
            dea ) {
            Dispatcher.BeginInvoke( DispatcherPriority.Normal,
                (ThreadStart)
                delegate () {
            try {
                ProgressGrid.Visibility = Visibility.Collapsed;
                ProgressText.Visibility = Visibility.Collapsed;

                WebRetriever retriever = (WebRetriever)sender;
                AutoResetEvent are = (AutoResetEvent)retriever.Tag;
                // Releases a waiting DownloadFileFromServer so its thread can go on; the target
                // file is then simply absent.
                if( are != null )
                    are.Set();

                // Failed .xml requests, such as a product with no upload description, are
                // tolerated. Any other failed download aborts the dialog.
                if( !((WebRetriever)sender).RequestUri.ToString ().ToLower().EndsWith( ".xml" ) )
                {
                    System.Windows.Forms.MessageBox.Show( "The necessary files do not "+
                        "exist for the requested operation.  Please try a different one.",
                         "Allador Updater", System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error );
                    
                    CanClose = true;
                    this.DialogResult = false;
                }
            }
            catch {
            }
            });
        }

        /// <summary>
        /// Joins a string-table prefix, Source.Path, the outline name without its extension, and
        /// fileName. Example: Source.Path "host/dir" and cfID "Course.kz" give prefix +
        /// "host/dir/Course/" + fileName, because ChangeExtension with an empty extension leaves
        /// "Course." and TrimEnd removes the dot.
        /// </summary>
        string ConstructPatchOutlinePatchUploadDescriptionURL( string cfID, string fileName ) {

            string url = StringTable.GetString( 68 ) + Source.Path;
            if( !url.EndsWith( "/" ) ) url += "/";
            return url + Path.ChangeExtension( cfID, "" ).TrimEnd( '.' ) + "/" + fileName;
        }

        /// <summary>
        /// Posts StartPatchListDownload to the dispatcher; the dialog also uses this to reload its
        /// list after a run finishes.
        /// </summary>
        void CalcUploadsCompleted() {
            Dispatcher.BeginInvoke( DispatcherPriority.Normal, new ThreadStart( StartPatchListDownload ) );
        }

        /// <summary>
        /// We need the patch list in order to show the user what patches apply to that course,
        /// </summary>
        void StartPatchListDownload() {

            CurrentStage = PatchStage.Initializing;
            WriteCurrentStep();

            // The server command takes all outline files as one comma-separated value, e.g.
            // "A.kz,B.kz".
            string pcfids = "";
            foreach( Product p in Products ) pcfids += p.OutlineFile + ",";
            pcfids = pcfids.TrimEnd( ',' );

            Command c = new Command() { CommandType = CommandType.GetPatchList, Priority = 
                CommandPriority.High };
            c.SetParamByName( "PCFID", pcfids );
            // FillPatches receives the completed or failed command, possibly off the dispatcher
            // thread, so it dispatches its work.
            DataClientQueue.Add( c, new CommandHandler( FillPatches ) );
        }

        void FillPatches( Command c ) {
            Dispatcher.BeginInvoke( DispatcherPriority.Normal,
                (ThreadStart)
                delegate () {
            // Statuses other than Completed and Failed leave the window unchanged.
            if( c.Status == CommandStatus.Completed ) {
                CurrentStage = PatchStage.None;
                WriteCurrentStep ();

                // One panel per product, keyed by its outline file exactly as given. Parameters
                // that spell the outline differently are skipped.
                Hashtable panels = new Hashtable ();
                CoursePatchesPanel panel;
                foreach( Product prod in Products ) {
                    panel = new CoursePatchesPanel( prod );
                    panel.InstallClick += OnInstallClick;
                    panels[prod.OutlineFile] = panel;
                    PatchesStack.Children.Add( panel );
                }

                // Null for FTP sources, whose installed state comes from InstalledGuids instead.
                CourseFiles cf = CreateCF ();
                try {
                    Hashtable patches = new Hashtable ();
                    foreach( CommandParameter param in c.Parameters ) {
                        // Patch parameters are named "outline|guid|number". Names with any other
                        // number of parts are ignored.
                        string[] parts = param.Name.Split( '|' );
                        if( parts.Length != 3 ) continue;

                        string outline = parts[0];
                        panel = (CoursePatchesPanel)panels[outline];
                        if( panel == null ) continue;

                        Guid patchGuid = new Guid( parts[1] );
                        bool installed = Source.SourceType == ContentSourceType.FTP
                            ? IsPatchUploaded( outline, patchGuid )
                            : cf.IsPatchInstalled( patchGuid, Source.ResolvedPath );
                        if( installed ) continue;

                        // Patches are shared by GUID. If "A.kz|g|3" and "B.kz|g|3" both arrive,
                        // one Patch object lists both outlines and appears in both panels, and
                        // both outlines are passed on when it is installed.
                        Patch patch = (Patch)patches[patchGuid];
                        if( patch == null ) {
                            patch = new Patch( outline, patchGuid, Convert.ToUInt32( parts[2] ), param.Value );
                            patches[patchGuid] = patch;
                        }
                        else patch.AddOutline( outline );
                        panel.AddPatch( patch );
                    }
                }
                finally {
                    if( cf != null ) cf.Dispose ();
                }

                // A product with nothing left to install loses its panel. If no panel remains, a
                // message replaces the list, naming the product when there is only one.
                foreach( CoursePatchesPanel p in panels.Values ) {
                    if( p.Patches.Count == 0 ) PatchesStack.Children.Remove( p );
                }

                if( PatchesStack.Children.Count == 0 ) {
                    TextBlock tb = new TextBlock () {
                        Text = StringTable.GetString( 59 ),
                        Foreground = new SolidColorBrush( Color.FromRgb( 255, 215, 0 ) ),
                        Width = double.NaN,
                        Height = double.NaN,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Top
                    };
                    if( Products.Count == 1 )
                        tb.Text = tb.Text + StringTable.GetString( 60 ) + Products[0].Title + StringTable.GetString( 61 );
                    else tb.Text += StringTable.GetString( 62 );
                    PatchesStack.Children.Add( tb );
                }
            }
            else if( c.Status == CommandStatus.Failed ) {
                // A failed patch-list request ends the dialog with a false result.
                System.Windows.Forms.MessageBox.Show( StringTable.GetString( 63 ),
                    "Allador Updater", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error );
                CanClose = true;
                this.DialogResult = false;
            }
            });
        }

        /// <summary>
        /// Case-insensitive through the lower-cased keys. An outline with no uploaded list counts
        /// as having nothing uploaded.
        /// </summary>
        bool IsPatchUploaded( string outlineFile, Guid patchGuid ) {
            List<Guid> resources = (List<Guid>)InstalledGuids[outlineFile.ToLower ()];
            return resources != null && resources.Contains( patchGuid );
        }

        /// <summary>
        /// Creates the list on first use, so registering works for outlines that had no description
        /// on the server. Duplicates are not filtered.
        /// </summary>
        void MarkCourseUploadAsNeeded( string outlineFile, Guid patchGuid ) {
            List<Guid> resources = (List<Guid>)InstalledGuids[outlineFile.ToLower ()];
            if( resources == null ) {
                resources = new List<Guid> ();
                InstalledGuids[outlineFile.ToLower ()] = resources;
            }
            resources.Add( patchGuid );
        }

        /// <summary>
        /// Sets the status texts for CurrentStage, showing the counters one-based: PatchIndex 0
        /// with 3 patches shows 1 and 3. Worker threads post this rather than call it, because it
        /// touches controls, and exceptions are swallowed so a status update never breaks its
        /// caller.
        /// </summary>
        void WriteCurrentStep() {
            try {
                switch( CurrentStage ) {
                    case PatchStage.Initializing:
                        StatusText.Text = StringTable.GetString( 69 );
                        DetailText.Text = "";
                        break;
                    case PatchStage.DownloadingPatches:
                        StatusText.Text = Source.SourceType == ContentSourceType.FTP
                            ? StringTable.GetString( 71 ) : StringTable.GetString( 70 );
                        DetailText.Text = string.Format( StringTable.GetString( 72 ), PatchIndex + 1, PatchesPanel.Patches.Count );
                        break;
                    case PatchStage.ProcessingPatches:
                        StatusText.Text = StringTable.GetString( 73 );
                        DetailText.Text = string.Format( StringTable.GetString( 74 ), PatchIndex + 1, PatchesPanel.Patches.Count );
                        break;
                    case PatchStage.PreparingFiles:
                        StatusText.Text = StringTable.GetString( 75 );
                        DetailText.Text = string.Format( StringTable.GetString( 76 ), StepIndex + 1 );
                        break;
                    case PatchStage.UploadingFiles:
                        StatusText.Text = StringTable.GetString( 77 );
                        DetailText.Text = string.Format( StringTable.GetString( 78 ) );
                        break;
                    case PatchStage.RegisteringPatches:
                        StatusText.Text = StringTable.GetString( 79 );
                        DetailText.Text = string.Format( StringTable.GetString( 80 ) );
                        break;
                    case PatchStage.Finished:
                        StatusText.Text = StringTable.GetString( 81 );
                        DetailText.Text = "";
                        break;
                    case PatchStage.InstallingPatches:
                        StatusText.Text = StringTable.GetString( 82 );
                        DetailText.Text = string.Empty;
                        break;
                }
                StatusBorder.Visibility = CurrentStage == PatchStage.None ? Visibility.Collapsed : Visibility.Visible;
            }
            catch {
            }
        }

        /// <summary>
        /// Starts a run for the clicked panel. Closing is blocked and the list disabled until a
        /// final message or an error restores them.
        /// </summary>
        void OnInstallClick( object sender, EventArgs e ) {
            CanClose = false;
            PatchesStack.IsEnabled = false;
            CurrentStage = PatchStage.DownloadingPatches;
            PatchIndex = 0;
            PatchesPanel = (CoursePatchesPanel)sender;
            CurrentOutlineFile = ((Product)PatchesPanel.DataContext).OutlineFile;
            WriteCurrentStep ();
            // Enters the stage machine through the dispatcher instead of calling GetPatchList
            // directly.
            DownloadStageCompleted ();
        }

        /// <summary>
        /// Every step hands control back here. Posting GetPatchList lets each stage start on the
        /// dispatcher thread, whichever thread finished the previous step.
        /// </summary>
        void DownloadStageCompleted() {
            Dispatcher.BeginInvoke( DispatcherPriority.Normal, new ThreadStart( GetPatchList ) );
        }

        /// <summary>
        /// Runs on a pool thread. It extracts one downloaded patch into WorkingDirectory, discards
        /// the zip, and moves on to the next patch.
        /// </summary>
        void UnzipPatch( string zip ) {
            CourseSetup.Unzip( zip, WorkingDirectory );
            try {
                File.Delete( zip );
            }
            catch {
            }
            PatchIndex++;
            DownloadStageCompleted ();
        }

        /// <summary>
        /// This callback is static, so it recovers the window from the delegate's Target to report
        /// an unzip failure and close the dialog.
        /// </summary>
        static void CompleteUnzip( IAsyncResult ias ) {
            if( ias.IsCompleted ) {
                try {
                    ((ZipProcessor)ias.AsyncState).EndInvoke( ias );
                }
                catch( Exception ex ) {
                    InstallPatchWnd wnd = (InstallPatchWnd)((ZipProcessor)ias.AsyncState).Target;
                    wnd.Dispatcher.BeginInvoke( DispatcherPriority.Normal,
                        new ThreadStart( delegate() {
                            System.Windows.Forms.MessageBox.Show( "The Allador Updater"+
                                " has encountered an error.  Error: " + ex.Message,
                                "Allador Updater", System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Error );
                            wnd.CanClose = true;
                            wnd.DialogResult = false;
                        } ) );
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread after unzipping. For each setup folder present in
        /// WorkingDirectory, it downloads a matching file from the outline's server folder with the
        /// blocking DownloadFileFromServer.
        /// </summary>
        void DownloadSetupFiles() {
            StepIndex = 0;
            // Status updates are posted because this runs off the dispatcher thread.
            Dispatcher.BeginInvoke( DispatcherPriority.Normal, new ThreadStart( WriteCurrentStep ) );
            string uri, target;
            if( Directory.Exists( Path.Combine( WorkingDirectory, "kzsetup" ) ) ) {
                uri = ConstructPatchOutlinePatchUploadDescriptionURL( CurrentOutlineFile,
                    StringTable.GetString( 84 ) + Path.ChangeExtension( CurrentOutlineFile, StringTable.GetString( 34 ) ) );
                target = Path.Combine( WorkingDirectory,
                    StringTable.GetString( 85 ) + Path.ChangeExtension( CurrentOutlineFile, StringTable.GetString( 34 ) ) );
                Directory.CreateDirectory( Path.GetDirectoryName( target ) );
                DownloadFileFromServer( uri, target );
                // Runs once the wait returns. If the download failed, no file exists and Delete
                // does nothing.
                File.Delete( target );
            }
            StepIndex = 1;
            Dispatcher.BeginInvoke( DispatcherPriority.Normal, new ThreadStart( WriteCurrentStep ) );
            if( Directory.Exists( Path.Combine( WorkingDirectory, "AlladorKZ_Setup" ) ) ) {
                uri = ConstructPatchOutlinePatchUploadDescriptionURL( CurrentOutlineFile,
                    StringTable.GetString( 87 ) + Path.ChangeExtension( CurrentOutlineFile, StringTable.GetString( 34 ) ) );
                target = Path.Combine( WorkingDirectory,
                    StringTable.GetString( 88 ) + Path.ChangeExtension( CurrentOutlineFile, StringTable.GetString( 34 ) ) );
                Directory.CreateDirectory( Path.GetDirectoryName( target ) );
                DownloadFileFromServer( uri, target );
                File.Delete( target );
            }
            // Resets the shared index and moves to UploadingFiles before re-entering the stage
            // machine.
            PatchIndex = 0;
            CurrentStage = PatchStage.UploadingFiles;
            DownloadStageCompleted ();
        }

        /// <summary>
        /// Uploads the prepared WorkingDirectory on a pool thread with the stored FTP settings,
        /// then moves to RegisteringPatches.
        /// </summary>
        void FTPInstallFiles() {
            CourseSetup.FTPCourseFiles( Guid.Empty, WorkingDirectory, CurrentOutlineFile, true, true,
                Servers, FtpAccount, FtpPassword, FtpDirectory, false, null );
            CurrentStage = PatchStage.RegisteringPatches;
            DownloadStageCompleted ();
        }

        /// <summary>
        /// Writes the current outline's full uploaded-patch list as a header line, one formatted
        /// line per GUID and a footer line. It uploads the result under the same lower-cased .xml
        /// name that CalcUploads downloads, then moves to Finished.
        /// </summary>
        void UploadPatchOutlines() {
            string tempFolder = Path.Combine( Path.GetTempPath (), Guid.NewGuid ().ToString () );
            try {
                Directory.CreateDirectory( tempFolder );
                string outputFile = Path.Combine( tempFolder, CurrentOutlineFile.ToLower().Replace( ".kz", ".xml" ) );
                using( StreamWriter writer = new StreamWriter( outputFile ) ) {
                    // Non-null here, because RegisteringPatches added this run's patches just
                    // before.
                    List<Guid> resources = (List<Guid>)InstalledGuids[CurrentOutlineFile.ToLower ()];
                    writer.WriteLine( StringTable.GetString( 89 ) );
                    foreach( Guid g in resources )
                        writer.WriteLine( string.Format( StringTable.GetString( 90 ), g ) );
                    writer.WriteLine( StringTable.GetString( 91 ) );
                }
                CourseSetup.UploadFile( Servers, FtpAccount, FtpPassword, FtpDirectory, CurrentOutlineFile,
                    outputFile, Path.GetFileName( outputFile ) );
            }
            finally {
                try {
                    Directory.Delete( tempFolder, true );
                }
                catch {
                }
            }
            CurrentStage = PatchStage.Finished;
            DownloadStageCompleted ();
        }

        /// <summary>
        /// The stage machine, running on the dispatcher thread. Its checks are sequential ifs, so a
        /// stage that ends can set the next one and let it start in the same call. Example:
        /// finishing the last download sets ProcessingPatches, and the block below immediately
        /// unzips patch 0.
        /// </summary>
        void GetPatchList() {

            try {

                // The first FTP run in the process asks for server settings. The server field
                // defaults to the part of Source.Path before its first slash, e.g. "host" from
                // "host/dir". After OK the stage machine is posted again with CurrentStage
                // unchanged; any other result closes the dialog.
                if( Source.SourceType == ContentSourceType.FTP && Servers == null ) {

                    FTPInfoWnd fiw = new FTPInfoWnd() {
                        Servers = Servers ?? new string[] { Source.Path.Split( '/' )[0] }, Account =
                            FtpAccount, Password = FtpPassword, FTPDirectory = FtpDirectory };

                    bool? result = fiw.ShowDialog();
                    if( result.HasValue && result.Value ) {

                        Servers = fiw.Servers;
                        FtpAccount = fiw.Account;
                        FtpPassword = fiw.Password;
                        FtpDirectory = fiw.FTPDirectory;

                        DownloadStageCompleted ();
                        return;
                    }
                    else {
                        CanClose = true;
                        this.DialogResult = false;
                        return;
                    }
                }
                if( CurrentStage == PatchStage.DownloadingPatches ) {

                    WriteCurrentStep ();
                    // Each patch goes to the temp file P{guid}.zip, which is removed first if it
                    // is left over from an earlier run. The retriever's Done or error event
                    // resumes the machine.
                    if( PatchIndex < PatchesPanel.Patches.Count ) {
                        Patch p = PatchesPanel.Patches[PatchIndex];
                        string outFileName =
                            Path.Combine( Path.GetTempPath (),
                            String.Format ("P{0}.zip", p.PatchGuid) );
                        try {
                            if( File.Exists( outFileName ) ) File.Delete( outFileName );
                        }
                        catch {
                        } 
                        string part = Debugger.IsAttached ? StringTable.GetString( 99 ) : StringTable.GetString( 98 );
                        CurrentRetriever = new WebRetriever( 
                            this, 
                            new Uri( String.Format( StringTable.GetString( 100 ), part,
                            p.PatchGuid ) ),
                            outFileName,
                            4 ) { UnzipTarget = false };

                        CurrentRetriever.DownloadProgress += new WebRetriever.DownloadProgressEvent( 
                            wr_DownloadProgress );
                        CurrentRetriever.DownloadError += wr_DownloadError;
                        CurrentRetriever.BeginDownload();
                    }
                    else {
                        // All patches are downloaded. FTP sources continue by unzipping into a new
                        // working folder; other sources continue by installing.
                        PatchIndex = 0;
                        if( Source.SourceType == ContentSourceType.FTP ) {
                            CurrentStage = PatchStage.ProcessingPatches;
                            WorkingDirectory = Path.Combine( Path.GetTempPath (), Guid.NewGuid ().ToString () );
                            Directory.CreateDirectory (WorkingDirectory);
                        }
                        else CurrentStage = PatchStage.InstallingPatches;

                        WriteCurrentStep ();
                    }
                }
                // One patch is unzipped per pass; UnzipPatch advances PatchIndex and re-enters.
                if( CurrentStage == PatchStage.ProcessingPatches ) {
                    if( PatchIndex < PatchesPanel.Patches.Count ) {
                        WriteCurrentStep ();
                        Patch p = PatchesPanel.Patches[PatchIndex];
                        string outFile = Path.Combine( 
                            Path.GetTempPath (),
                            String.Format("P{0}.zip", p.PatchGuid)
                            );
                        ZipProcessor zp = new ZipProcessor( UnzipPatch );
                        zp.BeginInvoke( outFile, CompleteUnzip, zp );
                    }
                    else {

                        // The setup folders come from the unzipped patches, and PreparingFiles is
                        // needed only if one of them exists.
                        if( Directory.Exists( Path.Combine( WorkingDirectory, "kzsetup" ) )
                            || Directory.Exists( Path.Combine( WorkingDirectory, "AlladorKZ_Setup" ) )
                            ) CurrentStage = PatchStage.PreparingFiles;
                        else CurrentStage = PatchStage.UploadingFiles;
                    }
                }
                // PreparingFiles, UploadingFiles and RegisteringPatches each start their worker on
                // a pool thread. The worker sets the next stage and re-enters the machine; the
                // callback only reports exceptions.
                if( CurrentStage == PatchStage.PreparingFiles ) {
                    WriteCurrentStep ();
                    ThreadStart ts = new ThreadStart (DownloadSetupFiles);
                    ts.BeginInvoke (CalcUploadsCompleted, ts);
                }
                if( CurrentStage == PatchStage.UploadingFiles ) {
                    WriteCurrentStep ();
                    ThreadStart ts = new ThreadStart( FTPInstallFiles );
                    ts.BeginInvoke( CalcUploadsCompleted, ts );
                }
                if( CurrentStage == PatchStage.RegisteringPatches ) {
                    WriteCurrentStep ();
                    // Done on the dispatcher thread before the worker starts, so
                    // UploadPatchOutlines sees every patch of this run in InstalledGuids.
                    foreach( Patch p in PatchesPanel.Patches ) {
                        MarkCourseUploadAsNeeded( CurrentOutlineFile, p.PatchGuid );
                    }
                    ThreadStart ts = new ThreadStart( UploadPatchOutlines );
                    ts.BeginInvoke( CalcUploadsCompleted, ts );
                }
                // Clears the working folder, restores the idle state and reloads the patch list,
                // in which the uploaded patches are now filtered out.
                if( CurrentStage == PatchStage.Finished ) {

                    try {
                        Directory.Delete (WorkingDirectory, true);
                    }
                    catch {
                    }
                    CurrentStage = PatchStage.None;
                    WriteCurrentStep ();
                    System.Windows.Forms.MessageBox.Show(
                        "The method you have chosen is complete.", "Allador Updater",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Asterisk
                        );

                    PatchesStack.IsEnabled = true;
                    PatchesStack.Children.Clear ();

                    CanClose = true;
                    CalcUploadsCompleted ();
                }
                // Non-FTP sources install one patch per pass. CreateProgress advances PatchIndex
                // when the installer reports the file complete.
                if( CurrentStage == PatchStage.InstallingPatches ) {

                    if( PatchIndex < PatchesPanel.Patches.Count ) {

                        Patch p = PatchesPanel.Patches[PatchIndex];
                        string outFile = Path.Combine( Path.GetTempPath (),
                            String.Format( "P{0}.zip", p.PatchGuid ) );

                        bool dllIsOnline;
                        this.Source.Resolve( null, true, out dllIsOnline );
                        // Web sources hand the install to TaskServices, with a description string
                        // listing the zip, the target, the patch and the comma-joined outlines.
                        // Other sources call CourseSetup.InstallPatch directly with a CourseFiles
                        // that is disposed after the call returns.
                        if( Source.SourceType == ContentSourceType.Web ) {

                            string cfids = "";
                            foreach( string s in p.OutlineFiles )
                                cfids += s + ",";
                            cfids = cfids.TrimEnd( ',' );

                            Guid g = Guid.NewGuid ();
                            bool success = TaskServices.PerformTask (
                                g,
                                "CourseInstall",
                                String.Format( "Patch zipFile [{0}], targetDir [{1}] patchGuid [{2}] pcfIDs [{3}]", 
                                    outFile, Source.ResolvedPath, p.PatchGuid, cfids ),
                                 new TaskServices.TaskCallback( CreateProgress )
                                 );
                         
                            // A failed task creation only re-allows closing; the stage machine is
                            // not re-entered.
                            if( !success ) {

                                System.Windows.Forms.MessageBox.Show(
                                    "UI Error:  Unable to create task for course installation.  "+
                                    "This action has failed.",
                                    "Allador Updater", 
                                    System.Windows.Forms.MessageBoxButtons.OK, 
                                    System.Windows.Forms.MessageBoxIcon.Warning );
                                CanClose = true;

                            }
                        }
                        else {
                            using( CourseFiles cf = CreateCF() ) {
                                CourseSetup.InstallPatch( Guid.NewGuid (), p.OutlineFiles, cf, outFile,
                                    Source.ResolvedPath, p.PatchGuid, new TaskServices.TaskCallback( CreateProgress ) );
                            }
                        }
                    }
                    else {
                        // After the last patch, the idle state is restored and the list is
                        // reloaded from the server.
                        System.Windows.Forms.MessageBox.Show(
                                        "The method you have chosen is complete.",
                                         "Allador Updater", System.Windows.Forms.MessageBoxButtons.OK,
                                        System.Windows.Forms.MessageBoxIcon.Asterisk );
                        CurrentStage = PatchStage.None;
                        PatchesStack.IsEnabled = true;
                        PatchesStack.Children.Clear();

                        CanClose = true;
                        CalcUploadsCompleted();
                    }
                }
            }
            catch ( Exception e) {

                // Any exception in a stage ends the dialog. CanClose is reset first so that
                // OnClosing lets it close.
                System.Windows.Forms.MessageBox.Show( "The following unexpected "+
                    "condition occurred: " + e.Message, "Allador Updater",
                    System.Windows.Forms.MessageBoxButtons.OK, 
                    System.Windows.Forms.MessageBoxIcon.Error );
                CanClose = true;
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// Posted by CreateProgress when the installer reports an error; closes the dialog with a
        /// false result.
        /// </summary>
        private void ShowInstallError () {
            System.Windows.Forms.MessageBox.Show (
                                    StringTable.GetString( 106 ),
                                     "Allador Updater", 
                                     System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.Error 
            );
            CanClose = true;
            this.DialogResult = false;
        }

        /// <summary>
        /// Completion callback for ThreadStart workers started with BeginInvoke. EndInvoke rethrows
        /// a worker's exception, which is then shown on the dispatcher before the dialog closes.
        /// </summary>
        void CalcUploadsCompleted( IAsyncResult ias ) {
            if( ias.IsCompleted ) {

                try {
                    ((ThreadStart)ias.AsyncState).EndInvoke( ias );
                }
                catch( Exception ex ) {

                    Dispatcher.BeginInvoke( DispatcherPriority.Normal,
                        new ThreadStart( delegate() {
                            System.Windows.Forms.MessageBox.Show( "The Allador Updater"+
                                " has encountered an error.  Error: " + ex.Message,
                                "Allador Updater", System.Windows.Forms.MessageBoxButtons.OK,
                                System.Windows.Forms.MessageBoxIcon.Error );
                            CanClose = true;
                            this.DialogResult = false;
                        } ) );
                }
            }
        }

        /// <summary>
        /// Returns null for FTP sources, so callers must check before disposing.
        /// </summary>
        private CourseFiles CreateCF() {
            if( Source.SourceType == ContentSourceType.FTP ) return null;
            CourseFiles cf;
            if( Source.SourceType == ContentSourceType.LocalEdvantage ) {
                cf = new CourseFiles( Source.ResolvedPath );
            }else cf = new CourseFiles();

            return cf;
        }
        
        /// <summary>
        /// Installer callback, possibly on another thread. An error string closes the dialog
        /// through ShowInstallError, and a completed file advances to the next patch; other calls
        /// are progress only and are ignored.
        /// </summary>
        private void CreateProgress( Guid taskGUID,
           int processedFiles, bool fileComplete, string errorString ) {

            if( !string.IsNullOrEmpty( errorString ) ) {
                Dispatcher.BeginInvoke( DispatcherPriority.Normal,
                    new ThreadStart( ShowInstallError ) );

            }
            else if( fileComplete ) {
                PatchIndex++;
                DownloadStageCompleted();
            }
            
        }

        /// <summary>
        /// The close still goes through OnClosing, which cancels it during a run.
        /// </summary>
        void RemoveFileButtonClick( object sender, RoutedEventArgs e ) {
            this.DialogResult = false;
        }

        /// <summary>
        /// Returns the same fixed credentials for any uri and authentication type.
        /// </summary>
        public NetworkCredential GetCredential( Uri uri, string authType ) {
            return new NetworkCredential( "<patch-server-user>", "<patch-server-password>" );
        }
    }
}
