/*
 * Runs the client's synchronisation loop with the portal and writes the portal's replies into the
 * local database. Execute takes a batch of queued commands from DataClientQueue each round,
 * encodes it and sends it through the portal service, then decodes the reply.
 * ProcessTransportPackage converts each returned object and saves it inside one LocalDB
 * transaction per command, then reports the command back to the queue so its handlers run. Between
 * rounds WaitForDataChanges sleeps until the poll interval ends or the queue signals new work. The
 * loop ends when the process exit flag or the instance's stop flag is set. A run started for an
 * external client shuts the application down once its Init reply arrives.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using DalviLin.Runtime;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;
using Application = System.Windows.Application;
using MessageBox = System.Windows.Forms.MessageBox;
using System.Diagnostics;
using System.Windows.Forms;


namespace DalviLin.Data
{
    // startupParameter can be true if started from exernal app
    public class DataClientActivity : IActivity
    {
        #region IActivity Members

        /// <summary>
        /// Instance that most recently entered Execute; StopCurrent reaches the running loop
        /// through it. It stays null until the first Execute call.
        /// </summary>
        internal static DataClientActivity _sDataClientActivity;

        /// <summary>
        /// Checked only at the top of each round in Execute, so the loop exits at its next check,
        /// after any wait already in progress.
        /// </summary>
        internal bool _stopProcessing;

        /// <summary>
        /// Does nothing before any Execute call has stored an instance.
        /// </summary>
        public static void StopCurrent()
        {
            if (_sDataClientActivity != null)
                _sDataClientActivity._stopProcessing = true;
        }

        /// <summary>
        /// Delegate to UnlockApplicationUI, created once on the first external-init completion and
        /// then reused when posting to the application dispatcher.
        /// </summary>
        internal static ThreadStart _unlockApplicationUI;
        /// <summary>
        /// The argument is assigned straight to IsEnabled, so false disables the main layout and
        /// true enables it.
        /// </summary>
        private static void LockApplicationUI(bool doLock)
        {
            Action a = () => { ClientUI.MainLayoutRoot.IsEnabled = doLock; };
            // BeginInvoke queues the change on the layout root's dispatcher thread and returns
            // without waiting, so this can be called from the loop's thread.
            ClientUI.MainLayoutRoot.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, a);
        }

        /// <summary>
        /// A null startupParameter marks a normal start: the layout is disabled until an Init reply
        /// arrives, and the init commands run on the first round. Any non-null value skips both.
        /// </summary>
        public void Execute(object startupParameter)
        {
            _sDataClientActivity = this;
            if (startupParameter == null)
                LockApplicationUI(false);

            // the init command must get executed before anything else is executed
            // note that clients executed from external apps need to bypass this as the command was already executed by the initial window
            var firstTimeBool = true;

            // Each round refreshes two local settings, gathers commands, exchanges them with the
            // portal, applies the reply, then waits unless more commands are pending. A failure
            // anywhere in a round goes to the outer catch, and the loop continues.
            while (!ClientUI.ProcessExitRequested && !_stopProcessing)
            {
                LocalDB.Current.UpdateDownloadAcceleratorStatus();
                LocalDB.Current.UpdateStrictCRCCheckingStatus();
                GlobalCommon.Logger.Log("Checking portal database for changes.");

                // Default wait between rounds; ProcessTransportPackage can only shorten it,
                // through a command's PollDelay.
                TimeSpan waitTime = TimeSpan.FromSeconds(60d);
                // ProcessTransportPackage sets this to false when writing received data fails,
                // which tells the outer catch to skip the connection reset.
                bool canCloseClient = true;

                TransportPackage package;

                try
                {
                    package = new TransportPackage();
                    // Runs on the first round of a normal start only. The flag is cleared after
                    // every init step has succeeded, so an exception here repeats all of them on
                    // the next round.
                    if (firstTimeBool && startupParameter == null)
                    {
                        Product.PerformInitCommand();
                        User.Current.UpdateFromWeb();
                        if (!Debugger.IsAttached) // don't install updates when running in debug mode
                            AlladorUpdates.PerformInitCommands();
                        // The Init command goes out through SendCommandsToPortal like any other
                        // queued command; its reply re-enables the layout in
                        // ProcessTransportPackage.
                        var cmd = new Command { CommandType = CommandType.Init, Priority = CommandPriority.Critical };
                        DataClientQueue.Add(cmd);
                        firstTimeBool = false;
                    }

                    bool moreCommandsInQueueThanCanBeSentNow;
                    // Moves up to ten commands into the package and reports whether any were left
                    // behind in the queue.
                    DataClientQueue.SendCommandsToPortal(package, out moreCommandsInQueueThanCanBeSentNow);

                    var cmd_types = "sending to portal command(s): ";
                    foreach (var c in package.Commands)
                        cmd_types += c.CommandType + ", ";
                    // TrimEnd strips the trailing separator. Init and GetStatus log as "sending to
                    // portal command(s): Init, GetStatus", and an empty batch ends at the colon.
                    GlobalCommon.Logger.Log(cmd_types.TrimEnd(',', ' '));

                    try
                    {
                        // Throwing here sends the round through the same failure path as a
                        // transport error.
                        if (!OrbisServer.Current.OrbisServerIsAccessible)
                            throw new Exception("Internet connection is not available");
                        var sendRecv_package_buf = BinaryTransportEncoder.Encode(package);
                        BinaryTransportPackage recv_package_buf;
                        // Locking the service object keeps this call from overlapping with any
                        // other code that locks the same proxy.
                        lock (OrbisServer.Current.PortalService)
                        {
                            recv_package_buf = OrbisServer.Current.PortalService.SendReceiveBinary(OrbisServer.Current.ServiceId, sendRecv_package_buf);
                        }
                        package = BinaryTransportEncoder.Decode(recv_package_buf);
                    }
                    catch (Exception ex)
                    {
                        // For a normal start a failed exchange re-enables the main layout instead
                        // of leaving it disabled.
                        if (startupParameter == null)
                            LockApplicationUI(true);
                        GlobalCommon.Logger.Log(ex.ToString());

                        // package still holds the outgoing commands here, because it is replaced
                        // only after a successful decode. Each command is marked Fail and
                        // reported, so its handlers see the failure and a persisted command stays
                        // stored.
                        foreach (var c in package.Commands)
                        {
                            c.Status = CommandStatus.Fail;
                            DataClientQueue.UpdateCommandInPersistedQueue(c);
                        }
                        // Rethrowing hands the round to the outer catch, which clears the sent set
                        // and waits before the next try.
                        throw;
                    }

                    // May throw after setting canCloseClient to false; it may also lower waitTime.
                    ProcessTransportPackage(package, ref canCloseClient, ref waitTime);

                    // Sleep if all commands were processed
                    bool anyCommandsQueuedForSending = package.MoreObjectsInQueue || moreCommandsInQueueThanCanBeSentNow;
                    // If the reply or the local queue reports more commands, the next round starts
                    // at once instead of waiting.
                    if (!anyCommandsQueuedForSending)
                        WaitForDataChanges(waitTime);
                }
                catch (Exception ex)
                {
                    // canCloseClient is false only after a local data error, and then the portal
                    // connection is left as it is. Otherwise the connection is reset for the
                    // current user, or for Guid.Empty when there is none.
                    if (canCloseClient)
                    {
                        GlobalCommon.Logger.Log("An error occured when connecting to portal: " + ex);
                        OrbisServer.Current.ResetPortalConnection((User.Current != null) ? User.Current.ID : Guid.Empty);
                    }

                    // Clearing the sent set lets commands that never got a reply be loaded again
                    // in the next round.
                    DataClientQueue.ClearSentCommands();
                    // Waits the current interval, which PollDelay may already have shortened,
                    // before the next round.
                    WaitForDataChanges(waitTime);
                }
            }
        }

        #endregion

        /// <summary>
        /// Handles each command of a received package. It converts the command's objects, saves
        /// them and reports the command to DataClientQueue, all inside one transaction under the
        /// LocalDB lock. Afterwards it either starts the external-start shutdown or refreshes
        /// containers after status updates. Through its ref parameters it returns the data-error
        /// flag and the shortest PollDelay seen.
        /// </summary>
        private static void ProcessTransportPackage(TransportPackage package, ref bool canCloseClient, ref TimeSpan waitTime)
        {
            // Set when any command is UpdateStatus, or is GetStatus with status OK.
            bool hadStatusUpdates = false; 
            // Set when an Init reply carries an "external" parameter that converts to true.
            bool hadExternalInit = false;

            // Process collections
            foreach (var command in package.Commands)
            {
                GlobalCommon.Logger.Log("Received command " + command.CommandType);

                ObjectSet currentSet = null;
                // Commands without objects skip building an object set, and currentSet then stays
                // null.
                bool hasObjectsToEmit = (command.Objects.Length > 0);
                if (hasObjectsToEmit)
                {
                    // Get a common set of objects, so they reference each other
                    currentSet = LifetimeManager.Current.GetObjectSet(command);
                    command.SpecializedObjects = currentSet;
                }

                // if init command, unlock the application UI
                if (command.CommandType == CommandType.Init)
                {
                    // Every Init reply enables the main layout, including replies for an external
                    // start.
                    LockApplicationUI(true);
                    var forExternal = command.GetParamByName("external");
                    hadExternalInit = (forExternal != null && Convert.ToBoolean(forExternal));
                }
                // && binds tighter than ||, so UpdateStatus counts whatever its status, while
                // GetStatus counts only when OK.
                if (command.CommandType == CommandType.UpdateStatus || command.CommandType == CommandType.GetStatus && command.Status == CommandStatus.OK)
                    hadStatusUpdates = true;

                // Holding the LocalDB lock and one transaction per command makes all of this
                // command's saves commit or roll back together.
                lock (LocalDB.Current)
                {
                    using (var t = LocalDB.Current.BeginTransaction())
                    {
                        try
                        {
                            // the command contains the time that the object was edited on the server
                            // we update the local time on the object to be this, so as soon as we update
                            // it from the web, it will no longer be marked as "dirty" (i.e. the 
                            // portalSaveDate will match the remotely generated time and it will be "clean"
                            // this has to be built up, since some objects are updated indiviualy and other are all updated at the same time
                            // the portalSaveDate needs to be set to the greatest time that an object has
                            DateTime objectUpdateTime = DateTime.Now;
                            // Without a TimeStamp parameter objectUpdateTime stays at the local
                            // current time; with one, the decoded value is converted to local
                            // time.
                            var ts = command.GetParamByName("TimeStamp");
                            if (!String.IsNullOrEmpty(ts))
                            {
                                DateTime time = GlobalCommon.TimeStamp.Decode(ts);
                                objectUpdateTime = time.ToLocalTime();
                            }

                            Guid rootGuid = Guid.Empty;
                            string rootId = command.GetParamByName("ID");
                            // Only 36-character (hyphenated) or 38-character (braced) strings are
                            // parsed. Any other length, or a parse failure, leaves rootGuid as
                            // Guid.Empty.
                            if (rootId != null && (rootId.Length == 36 || rootId.Length == 38))
                            {
                                try { rootGuid = new Guid(rootId); }
                                catch { rootGuid = Guid.Empty; }
                            }

                            // Each of these checks clears the root object's existing links before
                            // this command's objects are saved. The clear happens only when
                            // SliceIndex is 0 and the status is not OKMore.
                            if (command.CommandType == CommandType.GetClassesForStudent && command.Status != CommandStatus.OKMore && command.SliceIndex == 0)
                                Student.ClearClasses(rootGuid);

                            if (command.CommandType == CommandType.GetTeamsForProfessional && command.Status != CommandStatus.OKMore && command.SliceIndex == 0)
                                ProfessionalUser.ClearTeams(rootGuid);

                            if (command.CommandType == CommandType.GetActivationsForLicense && command.Status != CommandStatus.OKMore && command.SliceIndex == 0)
                                ProductActivation.ClearActivations(rootGuid);

                            if (command.CommandType == CommandType.GetProgressForUser && command.Status != CommandStatus.OKMore && command.SliceIndex == 0)
                                OutlineProgress.ClearForUser(User.LoadById(new Guid(command.GetParamByName("UserGuid"))));

                            if (command.CommandType == CommandType.GetScormLicenses && command.Status != CommandStatus.OKMore && command.SliceIndex == 0)
                                SCORMLicense.ClearLicenses(rootGuid);

                            if (command.CommandType == CommandType.GetCertifications)
                            {
                                // save cert to product links
                                var certProdLinks = command.GetParamByName("CertListProdLinks");
                                // The parameter holds "a|b" integer pairs separated by the break
                                // marker, and empty pieces are dropped. All pairs are linked to
                                // the product whose GUID is the ID parameter. For example, "12|50"
                                // and "14|30" give two links carrying those numbers.
                                string[] certProdLinksArray = certProdLinks.Split(new[] { "<cert_list_prod_links_break>" }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (var part in certProdLinksArray)
                                {
                                    var certProdPair = part.Split('|');
                                    var prodGuid = new Guid(rootId);
                                    Certification.SaveProductLink(currentSet, Convert.ToInt32(certProdPair[0]), prodGuid, Convert.ToInt32(certProdPair[1]));
                                }
                            }
                            if (command.CommandType == CommandType.GetEmbeddedUsersForLicense)
                            {
                                // Each returned object's ID is parsed as an integer user number
                                // and stored with the object's UserGuid, UserName and UserPassword
                                // properties.
                                foreach (PortalObject o in command.Objects)
                                {
                                    Guid userGuid = new Guid(o.GetProperty("UserGuid"));
                                    int userNum = int.Parse(o.ID);
                                    string userName = o.GetProperty("UserName");
                                    string userPassword = o.GetProperty("UserPassword");
                                    User.SetUserValue(userNum, userGuid, userName, userPassword);
                                }
                            }

                            // The class or team is loaded before the loop so that each returned
                            // user's owner can be set from its SchoolGuid or CompanyGuid further
                            // down.
                            Class copyCurrentClassLogic = null;
                            Team copyCurrentTeamLogic = null;
                            if (command.CommandType == CommandType.GetStudentsForClass)
                            {
                                copyCurrentClassLogic = Class.LoadById(rootGuid);
                            } else if (command.CommandType == CommandType.GetTeamUsers)
                            {
                                copyCurrentTeamLogic = Team.LoadById(rootGuid);
                            }

                            foreach (var po in command.Objects)
                            {
                                // Each object type has its own converter and save. A type not
                                // listed throws, which rolls back this command's transaction.
                                switch (po.ObjectType)
                                {
                                    // Certification
                                    case PortalObjectType.Certification:
                                        Certification certification = PortalObjectConverter.ToCertification(po, currentSet);
                                        certification.Save();
                                        // For product queries the ID parameter is read as an
                                        // integer, and each certification is linked using its
                                        // RandomProbability property.
                                        if (command.CommandType == CommandType.GetCertificationsForProduct)
                                            Certification.SaveProductLink(currentSet, Convert.ToInt32(rootId), certification.ID, Convert.ToInt32(po.GetProperty("RandomProbability")));
                                        break;

                                    // ExamForm
                                    case PortalObjectType.ExamForm:
                                        ExamForm examForm = PortalObjectConverter.ToExamForm(po, currentSet);
                                        examForm.Save();
                                        break;

                                    // CertificationExam
                                    case PortalObjectType.CertificationExam:
                                        CertificationExam certificationExam = PortalObjectConverter.ToCertificationExam(po, currentSet);
                                        certificationExam.Save();
                                        break;

                                        // ExamSession
                                    case PortalObjectType.ExamSession:
                                        ExamSession session = PortalObjectConverter.ToExamSession(po, currentSet);
                                        session.Save();
                                        break;

                                    // OutlineProgress
                                    case PortalObjectType.OutlineProgress:
                                        OutlineProgress outlineProgress = PortalObjectConverter.ToOutlineProgress(po, currentSet);
                                        outlineProgress.SaveForUser(User.LoadById(new Guid(command.GetParamByName("UserGuid"))));
                                        break;

                                    // Popup
                                    case PortalObjectType.Popup:
                                        Popups.ProcessPortalObject(po);
                                        break;

                                    // Organization
                                    case PortalObjectType.Organization:
                                        var org = PortalObjectConverter.ToOrganization(po, currentSet);
                                        org.Save();
                                        break;

                                    // Company
                                    case PortalObjectType.Company:
                                        var company = PortalObjectConverter.ToCompany(po, currentSet);
                                        company.Save();
                                        if (User.Current.OwnerGuid == company.ID)
                                            User.Current.DoOwnerUpdated();
                                        break;

                                    // School
                                    case PortalObjectType.School:
                                        var school = PortalObjectConverter.ToSchool(po, currentSet);
                                        school.Save();
                                        if (User.Current.OwnerGuid == school.ID)
                                            User.Current.DoOwnerUpdated();
                                        break;

                                    // Class
                                    case PortalObjectType.Class:
                                        var @class = PortalObjectConverter.ToClass(po, currentSet);
                                        @class.Save();
                                        if (command.CommandType == CommandType.GetClassesForStudent)
                                            Student.SaveClassLink(currentSet, rootGuid, @class.ID);
                                        break;

                                    // Team
                                    case PortalObjectType.Team:
                                        var team = PortalObjectConverter.ToTeam(po);
                                        // ToTeam takes no object set, and the team link is saved
                                        // before the team itself.
                                        if (command.CommandType == CommandType.GetTeamsForProfessional)
                                            ProfessionalUser.SaveTeamLink(currentSet, rootGuid, team.ID);
                                        team.Save();
                                        break;

                                    // User
                                    case PortalObjectType.User:
                                        var u = PortalObjectConverter.ToUser(po, currentSet);
                                        // The request's root GUID sets the ownership fields:
                                        // organization queries set OrganizationGuid, and
                                        // instructor queries for a school or company set
                                        // OwnerGuid.
                                        if (command.CommandType == CommandType.GetUsersForOrganization)
                                            u.OrganizationGuid = rootGuid;
                                        else if (command.CommandType == CommandType.GetInstructorsForSchool || command.CommandType == CommandType.GetInstructorsForCompany) 
                                            u.OwnerGuid = rootGuid; // This is important for to capture updating the user's owner
                                        // The command then fixes the user type: class queries make
                                        // students or teachers, admin queries turn Professional
                                        // into Faculty and record the admin link, and manager
                                        // queries make Manager.
                                        switch (command.CommandType)
                                        {
                                            case CommandType.GetStudentsForClass:
                                            case CommandType.CreateStudentForClass: 
                                                u.UserType = UserType.Student;
                                                break;
                                            case CommandType.GetInstructorsForClass:
                                                u.UserType = UserType.Teacher;
                                                break;
                                            case CommandType.GetSchoolAdmins:
                                                if (u.UserType == UserType.Professional)
                                                    u.UserType = UserType.Faculty;
                                                School.SaveAdminLink(currentSet, rootGuid, u.ID);
                                                break;
                                            case CommandType.GetOrganizationAdmins:
                                                if (u.UserType == UserType.Professional)
                                                    u.UserType = UserType.Faculty;
                                                Organization.SaveAdminLink(currentSet, rootGuid, u.ID);
                                                break;
                                            case CommandType.GetOrganizationManagers:
                                                u.UserType = UserType.Manager;
                                                break;
                                            case CommandType.GetCompanyAdmins:
                                                Company.SaveAdminLink(currentSet, rootGuid, u.ID);
                                                break;
                                        }
                                        // Class students and team users take the owner of the
                                        // class or team loaded before the loop; these are the only
                                        // two command types that load one.
                                        switch (command.CommandType)
                                        {
                                            case CommandType.GetStudentsForClass:
                                                u.OwnerGuid = copyCurrentClassLogic.SchoolGuid; // Need actual team or school GUID for Pull Report to work, among other things
                                                break;
                                            case CommandType.GetTeamUsers:
                                                u.OwnerGuid = copyCurrentTeamLogic.CompanyGuid; // Need actual team or school GUID for Pull Report to work, among other things
                                                break;
                                        }
                                        u.Save();
                                        break;

                                    // LicenseContent
                                    case PortalObjectType.LicenseContent:
                                    // These object types are accepted and skipped, and nothing is
                                    // stored for them.
                                    case PortalObjectType.LicenseUser:
                                    case PortalObjectType.LicenseProduct:
                                    case PortalObjectType.ContentSource:
                                        break;

                                    // Message
                                    case PortalObjectType.Message:
                                        var message = PortalObjectConverter.ToMessage(po);

                                        // For these two administration commands the current user
                                        // becomes the sender or the recipient. Other users on the
                                        // message are saved before the message and its link.
                                        if (command.CommandType == CommandType.EmbeddedMessagesAdministrationUpdateMessage)
                                            message.FromUser = User.Current;
                                        if (command.CommandType == CommandType.EmbeddedMessagesAdministrationInsertMessage)
                                            message.ToUser = User.Current;

                                        if (message.FromUser != null && message.FromUser != User.Current)
                                            message.FromUser.Save();

                                        if (message.ToUser != null && message.ToUser != User.Current)
                                            message.ToUser.Save();

                                        message.Save();
                                        message.SaveMessageLink();
                                        break;

                                    // Product
                                    case PortalObjectType.Product:
                                        var product = PortalObjectConverter.ToProduct(po, currentSet);
                                        product.Save();
                                        break;

                                    case PortalObjectType.ScormLicense:
                                        var scorm = PortalObjectConverter.ToSCORMLicense(po);
                                        scorm.Save();
                                        break;

                                    case PortalObjectType.Package:
                                    case PortalObjectType.PackageContent:
                                        break;

                                    // ProductActivation
                                    case PortalObjectType.ProductActivation:
                                        var activation = PortalObjectConverter.ToProductActivation(po, currentSet);

                                        if (activation.ExpirationDate != null)
                                        {
                                            // n is the whole-day difference between local now and
                                            // the command's timestamp. It is negative only when
                                            // the timestamp is ahead of the local clock, and then
                                            // the expiration moves back by that many days. For
                                            // example, a timestamp two days ahead gives TotalDays
                                            // near -2, so n = -2 and the expiration moves two days
                                            // earlier.
                                            var n = (int)(Math.Round(DateTime.Now.Subtract(objectUpdateTime).TotalDays));
                                            if (n < 0)
                                                activation.ExpirationDate = activation.ExpirationDate.Value.AddDays(n);
                                            activation.Save();
                                        }
                                        else
                                            activation.Save();
                                        //expiration date is a newly calculated time; if there is none or it's in the future, save again
                                        if (activation.ExpirationDate == null || activation.ExpirationDate > objectUpdateTime)
                                            activation.Save();    
                                        break;

                                    // Resource
                                    case PortalObjectType.Resource:
                                        var resource = PortalObjectConverter.ToResource(po, currentSet);
                                        resource.Save();
                                        // For activation resource queries the ID parameter is read
                                        // as an integer outline ID. The link also records the
                                        // object's outline resource GUID, action and depth
                                        // properties.
                                        if (command.CommandType == CommandType.GetResourcesForActivation)
                                        {
                                            var outlineResourceGuid = new Guid(po.GetProperty("outlineResourceGuid"));
                                            var outlineId = Convert.ToInt32(command.GetParamByName("ID"));
                                            var action = po.GetProperty("Action");
                                            var outlineActivationDP = po.GetProperty("OutlineActivationDepthPerc");
                                            resource.SaveOutlineLink(outlineId, resource.ID, outlineResourceGuid, action, outlineActivationDP);
                                        }
                                        break;

                                    // ResourceResult
                                    case PortalObjectType.ResourceResult:
                                        var deResults = PortalObjectConverter.ToResourceResult(po, currentSet);
                                        deResults.Save();
                                        break;

                                    // ResourceScoreSummary
                                    case PortalObjectType.ResourceScoreSummary:
                                        var summary = PortalObjectConverter.ToResourceScoreSummary(po, currentSet);
                                        summary.Save();
                                        break;

                                    // License
                                    case PortalObjectType.License:
                                        var license = PortalObjectConverter.ToLicense(po);
                                        license.Save();
                                        break;

                                    // RosterItem
                                    case PortalObjectType.RosterItem:
                                        break;

                                    // Bookmark
                                    case PortalObjectType.Bookmark:
                                        var bookmark = PortalObjectConverter.ToBookmark(po);
                                        bookmark.Save();
                                        break;

                                    // Note
                                    case PortalObjectType.Note:
                                        var note = PortalObjectConverter.ToNote(po);
                                        note.Save();
                                        break;

                                    // TimeSpentOnResource
                                    case PortalObjectType.TimeSpentOnResource:
                                        break;

                                    // ReportDefinition
                                    case PortalObjectType.ReportDefinition:
                                        var reportDef = PortalObjectConverter.ToReportDefinition(po);
                                        reportDef.Save();
                                        break;

                                    // CommunicationTrigger
                                    case PortalObjectType.CommunicationTrigger:
                                        var commTrigger = PortalObjectConverter.ToCommunicationTrigger(po);
                                        commTrigger.Save();
                                        break;

                                    // DemoAccount
                                    case PortalObjectType.DemoAccount:
                                        break;

                                    // Any object type not listed lands here and sends the command
                                    // into the catch below.
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }

                            // The report happens inside the transaction, so handlers run before
                            // Commit, and an exception thrown by a handler also rolls the command
                            // back.
                            DataClientQueue.UpdateCommandInPersistedQueue(command);

                            t.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Stop the processing here if there is bad data in the database
                            canCloseClient = false;
                            // With canCloseClient now false, Execute keeps the portal connection.
                            // The rollback and rethrow then abandon the remaining commands of the
                            // package.
                            GlobalCommon.Logger.Log(ex.ToString(), true);
                            t.Rollback();
                            throw;
                        }
                    }
                }
                // Keeps the smallest PollDelay seen; a delay longer than the current wait is
                // ignored, so the wait never exceeds the value passed in.
                if (command.PollDelay != null && waitTime > command.PollDelay.Value)
                    waitTime = command.PollDelay.Value;
            }

            // An external start ends after its Init reply: setting the exit flag stops Execute's
            // loop, and the shutdown runs on the UI thread through the application dispatcher. The
            // flag check keeps the shutdown from being posted twice. Without an external init,
            // containers refresh only when a status update arrived.
            if (hadExternalInit && !ClientUI.ProcessExitRequested)
            {
                ClientUI.ProcessExitRequested = true;
                if (_unlockApplicationUI == null)
                    _unlockApplicationUI = UnlockApplicationUI;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, _unlockApplicationUI);
            }
            else if (hadStatusUpdates)
                ClientUI.RefreshContainers();
        }

        /// <summary>
        /// Waits up to waitTime in one-second steps so the exit flag is seen within a second. It
        /// returns early when the queue's event is signalled, and the auto-reset event consumes
        /// that signal. For example, a 60-second wait runs at most 60 steps, and an Add after 3
        /// seconds ends it during the fourth.
        /// </summary>
        private static void WaitForDataChanges(TimeSpan waitTime)
        {
            TimeSpan interval = TimeSpan.FromSeconds(1d);

            // Wait
            while (!ClientUI.ProcessExitRequested && waitTime.Ticks > 0)
            {
                if (DataClientQueue.WaitHandle.WaitOne(interval, false))
                    return; // Process immediately
                waitTime = waitTime.Subtract(interval);
            }
        }

        /// <summary>
        /// Starts the activity with true as its parameter. Any non-null startup parameter makes
        /// Execute leave the layout enabled and skip the init commands.
        /// </summary>
        public static void StartForExternalClient()
        {
            Workflow.StartActivity(typeof(DataClientActivity), true);
        }

        /// <summary>
        /// Runs on the UI thread. It hides the main window, resets the server connection and shows
        /// a modal message; only after the user closes it does it set the exit flag and shut the
        /// application down.
        /// </summary>
        private static void UnlockApplicationUI()
        {
            // hide main window, set process exit flag, close client
            Application.Current.MainWindow.Hide();
            OrbisServer.Reset();
            MessageBox.Show("Your offline content has been downloaded and your roster has been updated successfully. You may open these courses from the Launcher window. ", "Jalrevio", MessageBoxButtons.OK,
                   MessageBoxIcon.Information);
            ClientUI.ProcessExitRequested = true;
            Application.Current.Shutdown();
        }
    }
}
