/*
 * Finds local content accelerators for a school and points content retrieval at one that serves
 * the current outline. Init asks the data queue for the school's accelerator addresses, and the
 * reply handler hands the comma-separated list to a worker thread. That thread tests each address
 * and inserts those that answer into a shared list in random order. IsUsable walks that list,
 * trying share addresses before HTTP ones, and leaves the index on the first entry holding the
 * outline file; ApplyAcceleratorToContentRequestQueue publishes that entry as the share or HTTP
 * accelerator. The list and the index are static state guarded by locking the list.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Windows.Resources;
using System.Text.RegularExpressions;

using Allador.Util;

using GlobalCommon;

using DalviLin.Runtime;
using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
    public class Accelerator
    {
        #region Private members

        /// <summary>
        /// Last entity passed to Init, kept so the request can be repeated when the server purpose
        /// is restored; Guid.Empty means there is nothing to repeat.
        /// </summary>
        static Guid _entityGuid = Guid.Empty;
        static readonly List<string> _accelerators = new List<string>();
        /// <summary>
        /// Position of the selected entry in _accelerators, -1 until the first entry is added.
        /// Current yields null whenever this is outside the list, which is how the scans in
        /// IsUsable end.
        /// </summary>
        static int _acceleratorIndex = -1;

        /// <summary>
        /// Matches the leading \\server\share part of a UNC path, for example \\srv\share out of
        /// \\srv\share\Content.
        /// </summary>
        static readonly Regex _networkPath = new Regex(@"^\\\\[^\\]+\\[^\\]+");
        #endregion

        /// <summary>
        /// Runs once before the class is first used, so the restore handler is registered by the
        /// time Init can be called.
        /// </summary>
        static Accelerator()
        {
            DataClientQueue.RegisterCommandHandler(CommandType.ServerPurposeRestored, typeof(Accelerator), new CommandHandler(OnDataClientServerPurposeRestored));
        }

        /// <summary>
        /// After the server purpose is restored, asks again for the accelerators of the last
        /// entity, if there was one.
        /// </summary>
        static void OnDataClientServerPurposeRestored(Command command)
        {
            if (_entityGuid != Guid.Empty)
                Init(_entityGuid);
        }

        public static void Init(Guid entityGuid)
        {
            _entityGuid = entityGuid;

            Command command = new Command { CommandType = CommandType.RequestAccelerators };
            command.SetParamByName("Guid", entityGuid.ToString());
            DataClientQueue.Add(command, new CommandHandler(CommandQuery_ResponseReceived));
        }

        /// <summary>
        /// Handles the RequestAccelerators reply. Failed replies, and replies naming a school other
        /// than the current user's owner, are ignored, so a late reply for a previous user does not
        /// change the settings. An empty IP list clears both accelerators and re-initializes
        /// ContentRetriever without one.
        /// </summary>
        static void CommandQuery_ResponseReceived(Command command)
        {
            if (command.Status == CommandStatus.Success)
            {
                Guid entityGuid = new Guid(command.GetParamByName("Guid"));

                if (User.Current != null && User.Current.OwnerGuid == entityGuid)
                {
                    string acceleratorIP = command.GetParamByName("IP");

                    if (!string.IsNullOrEmpty(acceleratorIP))
                    {
                        Logger.Log("Adding accelerator(s) '" + acceleratorIP + "'");

                        OnAcceleratorResolvedHandler accelerator_Resolved = new OnAcceleratorResolvedHandler(OnAcceleratorResolved_Handler);
                        // Testing the addresses can block on network timeouts, so it runs on a
                        // thread-pool thread through the delegate's BeginInvoke. The delegate
                        // itself is passed as the async state so the callback can call EndInvoke
                        // on it.
                        accelerator_Resolved.BeginInvoke(
                            acceleratorIP.Split(','), // Addresses are always separated by ,
                            new AsyncCallback(OnAcceleratorResolved_Callback),
                            accelerator_Resolved);

                    }
                    else
                    {
                        // Clear the accelerators as they are not defined for this user's school
                        Logger.Log("No accelerators defined for school");

                        ContentRequestQueue.ShareAccelerator = null;
                        ContentRequestQueue.HTTPAccelerator = null;

                        if (User.Current != null)
                            ContentRetriever.Initialize(User.Current, null);
                    }
                }
            }
        }

        static void OnAcceleratorResolved_Callback(IAsyncResult ar)
        {
            // EndInvoke completes the asynchronous call, and any exception from the tests is
            // discarded here.
            try { ((OnAcceleratorResolvedHandler)ar.AsyncState).EndInvoke(ar); }
            catch { }
        }

        /// <summary>
        /// The accelerator at the current index, or null when the list is empty or the index has
        /// moved past the end.
        /// </summary>
        public static string Current
        {
            get
            {
                lock (_accelerators)
                {
                    if (_acceleratorIndex > -1 && _acceleratorIndex < _accelerators.Count)
                    {
                        return _accelerators[_acceleratorIndex];
                    }
                }
                return null;
            }
        }

        public static bool AcceleratorsAvailable
        {
            get
            {
                lock (_accelerators)
                {
                    return _accelerators.Count > 0; 
                }
            }
        }

        private delegate void OnAcceleratorResolvedHandler(string[] ipAddresses);
        
        /// <summary>
        /// Tests each address in turn. An address containing \\ is treated as a network share and
        /// is accepted if schoolware.cfg exists in it. Any other address is treated as a host and
        /// is accepted if the SignOfLife page answers within 3000 ms. Failures are logged and
        /// skipped. Afterwards it re-applies the last recorded outline file, if there is one, and
        /// re-initializes ContentRetriever for the current user.
        /// </summary>
        static void OnAcceleratorResolved_Handler(string[] ipAddresses)
        {
            Logger.Log("Testing proxies for accelerator connectivity...");
            
            foreach (string acceleratorIP in ipAddresses)
            {
                if (acceleratorIP.Contains(@"\\"))
                {
                    string netPathTest = String.Format(@"{0}\schoolware.cfg", acceleratorIP);

                    Logger.Log("Testing network share for schoolware.cfg file.");
                    
                    try
                    {
                        if (File.Exists(netPathTest))
                        {
                            AddValidatedAccelerator(acceleratorIP);
                            Logger.Log("Added network accelerator proxy: " + acceleratorIP);
                        }
                        else
                        {
                            Logger.Log("Was unable to find schoolware.cfg at: " + netPathTest);
                        }
                    }
                    catch (Exception netEx)
                    {
                        Logger.Log("Failed to test network share proxy: " + acceleratorIP + ", " + netEx);
                    }
                }
                else
                {
                    string webTestUrl = string.Format(@"http://{0}/allador/SignOfLife.aspx", acceleratorIP);

                    Logger.Log("Testing url to see if sign of life is met: " + webTestUrl);

                    try
                    {
                        // Will throw an exception if getting this info fails
                        FileMetadata fileInfoTest;
                        WebRetriever.GetFileInfoWithTimeout(null, new Uri(webTestUrl), 3000, out fileInfoTest);

                        AddValidatedAccelerator(acceleratorIP);

                        Logger.Log("Added accelerator proxy: " + acceleratorIP);
                    }
                    catch (Exception httpEx)
                    {
                        Logger.Log("Failed to use proxy: " + acceleratorIP + ", " + httpEx);
                    }
                }
            }

            string localOutlineFile = (string)RuntimeData.GetData("ClientContentLastOutlineFile");
            if (!string.IsNullOrEmpty(localOutlineFile))
                ApplyAcceleratorToContentRequestQueue(localOutlineFile);

            // Apply to content retriever
            if (User.Current != null)
                ContentRetriever.Initialize(User.Current, null);
        }

        /// <summary>
        /// Example: with two entries, Next(3) returns 0, 1 or 2. A 0 or 1 inserts before that entry
        /// and a 2 appends, so each of the three positions is equally likely.
        /// </summary>
        public static void AddValidatedAccelerator(string ip)
        {
            lock (_accelerators)
            {
                int count = _accelerators.Count;
                if (count == 0)
                    _accelerators.Add(ip);
                else
                {
                    // Insert the new accelerator in a random position
                    Random rndNumGen = new Random();
                    int rndIndex = rndNumGen.Next(count + 1);
                    if (rndIndex < count)
                        _accelerators.Insert(rndIndex, ip);
                    else
                        _accelerators.Add(ip);
                }

                // Only the first add moves the index off -1; later inserts leave it where it is.
                if (_acceleratorIndex == -1)
                    _acceleratorIndex = 0; // Set the initial position in the list; used later while moving on
            }
        }

        /// <summary>
        /// Clears both accelerators first, so if no entry holds the outline file, content requests
        /// run without an accelerator. A share or rooted entry, including a drive root set by
        /// IsUsable, becomes ShareAccelerator, and any other entry becomes the HTTP accelerator.
        /// IsUsable takes the same lock again on this thread, which works because Monitor locks are
        /// reentrant.
        /// </summary>
        public static void ApplyAcceleratorToContentRequestQueue(string outlineFile)
        {
            lock (_accelerators)
            {
                ContentRequestQueue.ShareAccelerator = null;
                ContentRequestQueue.HTTPAccelerator = null;

                if (AcceleratorsAvailable)
                {
                    if (AcceleratorsAvailable && IsUsable(outlineFile) && Current != null)
                    {
                        if (Current.Contains(@"\\") || Path.IsPathRooted(Current))
                        {
                            ContentRequestQueue.ShareAccelerator = Current;
                        }
                        else
                        {
                            ContentRequestQueue.HTTPAccelerator = Current;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true with _acceleratorIndex on the first entry that serves outlineFile, and
        /// false with the index past the end. Every share entry is tried before any HTTP entry, so
        /// a working share wins over a host listed earlier.
        /// </summary>
        static bool IsUsable(string outlineFile)
        {
            lock (_accelerators)
            {
                if (_accelerators.Count == 0)
                    return false;
                else
                    _acceleratorIndex = 0;
            }
            while (Current != null)
            {
                #region Network proxy code
                // Paths are built from the file name only, so a full UNC outline path is reduced
                // to that name.
                if (outlineFile.Contains(@"\\"))
                    outlineFile = Path.GetFileName(outlineFile);

                if (Current.Contains(@"\\") || Path.IsPathRooted(Current))
                {
                    try
                    {
                        Logger.Log("Testing proxy access to outline file: " + outlineFile + " at " + Current);

                        // A UNC address counts as rooted, so it is used as it is. For \\srv\share
                        // and math.xml, the path tested is \\srv\share\math\math.xml.
                        String fullNetworkPath = Path.IsPathRooted(Current) ? Current : String.Format(@"{0}\Content", Current);
                        String filePath = String.Format(@"{0}\{1}\{2}", fullNetworkPath, Path.GetFileNameWithoutExtension(outlineFile), outlineFile);
                        
                        Logger.Log("Using physical filepath: " + filePath);

                        if (File.Exists(filePath))
                        {
                            // Check to see if it's mapped already
                            if (fullNetworkPath.StartsWith(@"\\"))
                            {
                                string netPath = _networkPath.Match(fullNetworkPath).Value;
                                Logger.Log("Full net path to test if it's already mapped with: " + netPath);
                                bool isMapped = false;
                                char driveLetter = 'G';
                                // Looks for an existing network drive whose UNC root equals the
                                // share, ignoring case, and reuses that drive's letter.
                                foreach (DriveInfo info in DriveInfo.GetDrives())
                                {
                                    if (info.DriveType == DriveType.Network)
                                    {
                                        string uncPath = NetDrives.GetNetDriveInfo(info.RootDirectory.FullName).universalName;
                                        uncPath = uncPath.TrimEnd('\\');

                                        if (String.Compare(netPath, uncPath, true) == 0)
                                        {
                                            isMapped = true;
                                            driveLetter = info.Name[0];
                                            Logger.Log("Already mapped drive for " + driveLetter + " is " + netPath);
                                            break;
                                        }
                                    }
                                }

                                if (!isMapped)
                                {
                                    // Determine the used drives
                                    foreach (DriveInfo info in DriveInfo.GetDrives())
                                    {
                                        if (info.Name[0] == driveLetter)
                                            driveLetter++;

                                        if (info.Name[0] > driveLetter)
                                            break;
                                    }

                                    Logger.Log("The selected drive letter will be " + driveLetter + " for " + netPath);

                                    try
                                    {
                                        NetDrives.MapDrive(driveLetter + ":", netPath);
                                    }
                                    catch (Exception exp)
                                    {
                                        Logger.Log("Could not Map Drive. " + exp);
                                        // Rethrown so the outer catch gives up on this entry and
                                        // the scan moves on to the next one.
                                        throw;
                                    }
                                    Paths.TrustPath(driveLetter + @":\");
                                }
                                // Adjust to the path that will work
                                lock (_accelerators)
                                {
                                    // Replaces the UNC entry with the drive root, such as I:\, so
                                    // later checks and ApplyAcceleratorToContentRequestQueue use
                                    // the mapped drive.
                                    _accelerators[_acceleratorIndex] = driveLetter + @":\";
                                }
                            }

                            Logger.Log("Success, the found file: " + fullNetworkPath);
                            return true;
                        }
                    }
                    catch
                    {
                    }
                }
                #endregion
                // A missing file, or any exception above, falls through to the next entry.
                lock (_accelerators)
                    _acceleratorIndex++;
            }
            // The second pass starts again from the first entry and only considers HTTP hosts.
            lock (_accelerators)
                _acceleratorIndex = 0;

            while (Current != null)
            {
                if (outlineFile.Contains(@"\\"))
                    outlineFile = Path.GetFileName(outlineFile);
                if (!Current.Contains(@"\\") && !Path.IsPathRooted(Current))
                {
                    Logger.Log("Testing proxy content access to outline file: " + outlineFile + " at " + Current);

                    string url = String.Format(@"http://{0}/Content/{1}/{2}", Current, Path.GetFileNameWithoutExtension(outlineFile), outlineFile);

                    try
                    {
                        Logger.Log("Testing file info on proxy content at URL: " + url);

                        // Will throw an exception if getting this info fails
                        FileMetadata fileInfoTest;
                        WebRetriever.GetFileInfoWithTimeout(null, new Uri(url), 5000, out fileInfoTest);

                        Logger.Log("Success, the found file: " + url);

                        return true;
                    }
                    catch
                    {
                        Logger.Log("File did not exist " + url);
                        // Dont do anything, go through the list of accelerators
                    }
                }
                lock (_accelerators)
                    _acceleratorIndex++;
            }
            return false;
        }

        /// <summary>
        /// Resets the entity so a later server restore does not ask for accelerators again, and
        /// empties the list.
        /// </summary>
        public static void Clear()
        {
            _entityGuid = Guid.Empty;
            _accelerators.Clear();
        }
    }
}
