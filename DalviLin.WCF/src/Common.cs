/*
 * Packs the commands and objects of a transport package into a zipped binary stream and reads them
 * back, identifies the machine from WMI values and settings, and manages one shared connection to
 * the portal server. Encode and Decode must write and read the same fields in the same order, and
 * both replace repeated property names with a per-type index table. MachineID builds a fresh
 * identifier string on every read of Current, and OrbisServer sends it during the client
 * handshake. OrbisServer is a single instance that probes the server URL no more than once every
 * 15 seconds, creates the WCF client lazily under a lock, and raises PropertyChanged when
 * reachability changes. It also keeps a clock offset so callers can estimate the server's UTC
 * time.
 */
[assembly: System.CLSCompliant(true)]
[assembly: System.Reflection.AssemblyDescriptionAttribute("")]
[assembly: System.Reflection.AssemblyTitleAttribute("DalviLin.WCF")]
[assembly: System.Runtime.CompilerServices.DefaultDependencyAttribute(System.Runtime.CompilerServices.LoadHint.Always)]
[assembly: System.Reflection.AssemblyProductAttribute("DalviLin.WCF.dll")]
[assembly: System.Runtime.InteropServices.GuidAttribute("8BF7C2EE-EA19-4c38-BFCD-8EB26B6C8A44")]
[assembly: System.Reflection.AssemblyCompanyAttribute("Solletro Orthopedics")]
[assembly: System.Reflection.Obfuscation(Exclude=true)]
[assembly: System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.RequestMinimum, Name="FullTrust")]
[assembly: System.Security.SecurityTransparentAttribute()]
[assembly: System.Security.SecurityRules(System.Security.SecurityRuleSet.Level2, SkipVerificationInFullTrust=true)]
[assembly: System.Reflection.AssemblyVersionAttribute("3.1.57.0")]
[assembly: System.Reflection.AssemblyFileVersionAttribute("3.1.57.0")]
[assembly: System.Reflection.AssemblyInformationalVersionAttribute("2/6/2026 12:05:37 PM")]
namespace DalviLin.WCF
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Management;
    using System.Net;
    using System.Net.Cache;
    using System.Net.Sockets;
    using System.ServiceModel;
    using System.Text.RegularExpressions;
    using GlobalCommon;
    using ICSharpCode.SharpZipLib.Zip;
    using DalviLin.Net;
    using DalviLin.Runtime;
    using DalviLin.WCF.PortalService;
    public static class BinaryTransportEncoder
    {
        /// <summary>
        /// Two passes over the package: the first builds the name tables and the second writes the
        /// stream, so every object type and property name is already in a table before any object
        /// is written.
        /// </summary>
        public static BinaryTransportPackage Encode(TransportPackage package)
        {
            try
            {
                // Maps each object type to its property names, each with an index in first-seen
                // order. For example, if the first object of a type has properties A and B and a
                // later one has B and C, the table becomes A=0, B=1, C=2.
                Dictionary<PortalObjectType, Dictionary<string, int>> propIndex = new Dictionary<PortalObjectType, Dictionary<string, int>>();
                foreach (Command com in package.Commands)
                {
                    if (com.Objects != null)
                    {
                        foreach (PortalObject obj in com.Objects)
                        {
                            Dictionary<string, int> d;
                            if (!propIndex.TryGetValue(obj.ObjectType, out d))
                            {
                                d = new Dictionary<string, int>();
                                propIndex[obj.ObjectType] = d;
                            }
                            if (obj.Properties != null)
                            {
                                foreach (NameValue nv in obj.Properties)
                                {
                                    // d.Count is the next free index, and a duplicate name keeps
                                    // its first index.
                                    if (!d.ContainsKey(nv.Name)) d[nv.Name] = d.Count;
                                }
                            }
                        }
                    }
                }
                BinaryTransportPackage btp = new BinaryTransportPackage();
                using (MemoryStream rms = new MemoryStream())
                {
                    using (ZipOutputStream os = new ZipOutputStream(rms))
                    {
                        // Level 9 is the strongest compression SharpZipLib offers.
                        os.SetLevel(9);
                        // The entry name is stored as given, as SharpZipLib did before it cleaned
                        // names as paths (a name that is no legal path would throw there).
                        os.NameTransform = null;
                        // The whole payload goes into this single entry. Decode reads the first
                        // entry and does not check its name.
                        ZipEntry entry = new ZipEntry(T.U(53));
                        os.PutNextEntry(entry);
                        using (BinaryWriter bw = new BinaryWriter(os))
                        {
                            // Header layout: the number of types (UInt16), then for each type its
                            // value (UInt16), its name count (byte) and each name as an index byte
                            // followed by a length-prefixed string. Convert.ToByte throws
                            // OverflowException above 255, so a type with more than 256 distinct
                            // names fails, and the catch logs it and rethrows.
                            bw.Write(Convert.ToUInt16(propIndex.Count));
                            foreach (KeyValuePair<PortalObjectType, Dictionary<string, int>> d in propIndex)
                            {
                                bw.Write(Convert.ToUInt16(d.Key));
                                bw.Write(Convert.ToByte(d.Value.Count));
                                foreach (KeyValuePair<string, int> d2 in d.Value)
                                {
                                    bw.Write(Convert.ToByte(d2.Value));
                                    bw.Write(d2.Key);
                                }
                            }
                            // From here on, the field order must match Decode one to one, or every
                            // later read goes out of step.
                            bw.Write(package.MoreObjectsInQueue);
                            // The command count is written as Int32, while the other counts in the
                            // stream are UInt16 or byte.
                            bw.Write(package.Commands.Length);
                            foreach (Command cmd in package.Commands)
                            {
                                Command c = cmd;
                                bw.Write(Convert.ToUInt16(c.CommandType));
                                // The Guid is sent as text, and Decode parses it back with the
                                // Guid constructor.
                                bw.Write(c.ID.ToString());
                                bw.Write(c.Critical);
                                bw.Write(c.PollDelay.HasValue);
                                // Convert.ToUInt16 rounds to the nearest even value, so 2.5
                                // seconds becomes 2 and 90.7 becomes 91. A delay above 65535
                                // seconds throws OverflowException.
                                if (c.PollDelay.HasValue) bw.Write(Convert.ToUInt16(c.PollDelay.Value.TotalSeconds));
                                bw.Write((byte)c.Priority);
                                bw.Write(Convert.ToUInt16(c.SliceIndex));
                                bw.Write((byte)c.Status);
                                // Null and empty details are both written as a single false flag,
                                // so Decode cannot tell them apart and leaves StatusDetail unset.
                                bool hasStatus = !string.IsNullOrEmpty(c.StatusDetail);
                                bw.Write(hasStatus);
                                if (hasStatus) bw.Write(c.StatusDetail);
                                bw.Write(Convert.ToUInt16(c.TotalObjectCount));
                                // Null Parameters are written as a count of 0, and Decode turns
                                // that into an empty array, not null.
                                bw.Write(Convert.ToUInt16(c.Parameters != null ? c.Parameters.Length : 0));
                                if (c.Parameters != null)
                                {
                                    foreach (CommandParameter cp in c.Parameters)
                                    {
                                        bw.Write(cp.Name);
                                        // A value that is null or empty is written only as a false
                                        // flag, and Decode restores it as string.Empty.
                                        bool hasValue = !string.IsNullOrEmpty(cp.Value);
                                        bw.Write(hasValue);
                                        if (hasValue) bw.Write(cp.Value);
                                    }
                                }
                                bw.Write(Convert.ToUInt16(c.Objects != null ? c.Objects.Length : 0));
                                if (c.Objects != null)
                                {
                                    foreach (PortalObject obj in c.Objects)
                                    {
                                        // The first pass added every object's type, so this lookup
                                        // finds a table for each object in package.Commands.
                                        propIndex.TryGetValue(obj.ObjectType, out Dictionary<string, int> d);
                                        bw.Write(Convert.ToUInt16(obj.ObjectType));
                                        bw.Write(obj.ID);
                                        // The property count is one byte, so an object with more
                                        // than 255 properties throws OverflowException.
                                        bw.Write(Convert.ToByte(obj.Properties != null ? obj.Properties.Length : 0));
                                        if (obj.Properties != null)
                                        {
                                            foreach (NameValue nv in obj.Properties)
                                            {
                                                // The first pass registered every name, so i is that
                                                // name's table index and fits in a byte.
                                                d.TryGetValue(nv.Name, out int i);
                                                bw.Write(Convert.ToByte(i));
                                                bool hasValue = !string.IsNullOrEmpty(nv.Value);
                                                bw.Write(hasValue);
                                                if (hasValue) bw.Write(nv.Value);
                                            }
                                        }
                                    }
                                }
                            }
                            // The BinaryWriter is flushed before Finish so its buffered bytes
                            // reach the zip entry before the zip directory is written.
                            bw.Flush();
                            os.Finish();
                            byte[] data = rms.GetBuffer();
                            // Data gets its own array, separate from the memory stream that is
                            // disposed at the end of the using block.
                            btp.Data = new byte[data.Length];
                            Array.Copy(data, btp.Data, data.Length);
                        }
                    }
                }
                return btp;
            }
            catch (Exception gex)
            {
                Logger.Log(gex.ToString());
                throw;
            }
        }
        /// <summary>
        /// Mirrors Encode: it reads the name tables, then the package flag, then each command with
        /// its parameters and objects, in exactly the order Encode writes them.
        /// </summary>
        public static TransportPackage Decode(BinaryTransportPackage package)
        {
            try
            {
                TransportPackage tp = new TransportPackage();
                List<Command> commands = new List<Command>();
                using (MemoryStream rms = new MemoryStream(package.Data))
                {
                    using (ZipInputStream zis = new ZipInputStream(rms))
                    {
                        // Moves to the first zip entry, which holds the whole payload.
                        zis.GetNextEntry();
                        using (BinaryReader br = new BinaryReader(zis))
                        {
                            // For each type, an array whose position is the property index Encode
                            // assigned, so that the object entries below can turn an index byte
                            // back into a name.
                            Dictionary<PortalObjectType, string[]> rProps = new Dictionary<PortalObjectType, string[]>();
                            int noProps = br.ReadUInt16();
                            for (int x = 0; x < noProps; x++)
                            {
                                PortalObjectType pot = (PortalObjectType)br.ReadUInt16();
                                int count = br.ReadByte();
                                string[] names = new string[count];
                                for (int y = 0; y < count; y++)
                                {
                                    int index = br.ReadByte();
                                    string name = br.ReadString();
                                    // Each name is stored at the index read from the stream, not
                                    // in arrival order. An index at or above count throws
                                    // IndexOutOfRangeException.
                                    names[index] = name;
                                }
                                rProps[pot] = names;
                            }
                            tp.MoreObjectsInQueue = br.ReadBoolean();
                            // Int32, matching the command count that Encode writes.
                            int noCommands = br.ReadInt32();
                            for (int x = 0; x < noCommands; x++)
                            {
                                CommandType ct = (CommandType)br.ReadUInt16();
                                Command c = new Command();
                                c.Initialize();
                                c.CommandType = ct;
                                // A malformed Guid string throws FormatException, which the catch
                                // logs and rethrows.
                                c.ID = new Guid(br.ReadString());
                                c.Critical = br.ReadBoolean();
                                bool hasPollDelay = br.ReadBoolean();
                                // When the flag is false, PollDelay is left unassigned.
                                if (hasPollDelay) c.PollDelay = TimeSpan.FromSeconds(br.ReadUInt16());
                                c.Priority = (CommandPriority)br.ReadByte();
                                c.SliceIndex = br.ReadUInt16();
                                c.Status = (CommandStatus)br.ReadByte();
                                bool hasStatusDetail = br.ReadBoolean();
                                if (hasStatusDetail) c.StatusDetail = br.ReadString();
                                c.TotalObjectCount = br.ReadUInt16();
                                int pCount = br.ReadUInt16();
                                List<CommandParameter> parameters = new List<CommandParameter>();
                                for (int y = 0; y < pCount; y++)
                                {
                                    string name = br.ReadString();
                                    // A missing value comes back as string.Empty, not null.
                                    string value = br.ReadBoolean() ? br.ReadString() : string.Empty;
                                    CommandParameter param = new CommandParameter(name, value);
                                    parameters.Add(param);
                                }
                                // After decoding, Parameters is always an array, and it is empty
                                // when the count was 0.
                                c.Parameters = parameters.ToArray();
                                int goCount = br.ReadUInt16();
                                for (int y = 0; y < goCount; y++)
                                {
                                    PortalObject gn = new PortalObject();
                                    gn.ObjectType = (PortalObjectType)br.ReadUInt16();
                                    // If a type has no table, names is null. Its objects still
                                    // decode when they have no properties, but reading a property
                                    // index throws NullReferenceException.
                                    rProps.TryGetValue(gn.ObjectType, out string[] names);
                                    gn.ID = br.ReadString();
                                    int pnCount = br.ReadByte();
                                    List<NameValue> pns = new List<NameValue>();
                                    for (int z = 0; z < pnCount; z++)
                                    {
                                        int i = br.ReadByte();
                                        string name = names[i];
                                        string value = br.ReadBoolean() ? br.ReadString() : string.Empty;
                                        NameValue pn = new NameValue(name, value);
                                        pns.Add(pn);
                                    }
                                    gn.Properties = pns.ToArray();
                                    // Objects are added through AddObject one at a time, rather
                                    // than assigned as an array.
                                    c.AddObject(gn);
                                }
                                commands.Add(c);
                            }
                            tp.Commands = commands.ToArray();
                        }
                    }
                }
                return tp;
            }
            catch (Exception gex)
            {
                Logger.Log(gex.ToString());
                throw;
            }
        }
    }
    public static class MachineID
    {
        /// <summary>
        /// Cache for Country. It is filled on the first read, and assigning null makes the next
        /// read compute it again.
        /// </summary>
        internal static string CountryCache;
        /// <summary>
        /// Text set by SetExtraMachineIDInfo. When non-empty it leads the identifier on each build.
        /// </summary>
        internal static string ExtraInfo;
        /// <summary>
        /// Set by SetIPAddress. When non-null it replaces the queried IP value in BuildMachineId,
        /// but IPAddresses ignores it.
        /// </summary>
        internal static string IpAddressOverride;
        /// <summary>
        /// Backs IncludeProductVersion and defaults to true, so the installed version is part of
        /// the identifier unless it is turned off.
        /// </summary>
        internal static bool ProductVersionEnabled = true;
        private static string QueryWmi(string className, string propertyName)
        {
            return QueryWmi(className, propertyName, null, null);
        }
        /// <summary>
        /// Lists every instance of the WMI class and keeps each distinct, non-empty value of
        /// propertyName. With a filter, it keeps only instances whose filterProperty text equals
        /// filterValue. Array values are joined into one entry, and entries are joined with the
        /// T.U(55) text and trailing commas trimmed. Any exception, such as a null filter property
        /// value, ends the loop and keeps what was collected so far, so a class that cannot be
        /// queried yields an empty string.
        /// </summary>
        private static string QueryWmi(string className, string propertyName, string filterProperty, string filterValue)
        {
            List<string> list = new List<string>();
            try
            {
                ManagementClass mgmtClass = new ManagementClass(className);
                ManagementObjectCollection moc = mgmtClass.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    PropertyData pdata = mo.Properties[propertyName];
                    if (pdata.Value != null && pdata.Value.ToString().Length > 0 && !list.Contains(pdata.Value.ToString()) &&
                        (filterProperty == null || mo.Properties[filterProperty].Value.ToString() == filterValue))
                    {
                        if (pdata.Value.GetType().IsArray)
                        {
                            string id = "";
                            foreach (string s in (Array)pdata.Value)
                            {
                                // Each array element is followed by the T.U(54) text, and trailing
                                // '|' characters are trimmed after the loop.
                                id += s + T.U(54);
                            }
                            list.Add(id.TrimEnd('|'));
                        }
                        else list.Add(pdata.Value.ToString());
                    }
                }
            }
            catch { }
            string resultr = string.Empty;
            foreach (string s in list)
            {
                resultr += s + T.U(55);
            }
            return resultr.TrimEnd(',');
        }
        /// <summary>
        /// The country is the text between the first '(' and the last ')' of the current culture's
        /// English name; "English (United States)" gives "United States". A name without
        /// parentheses gives Substring a length of -1, which throws ArgumentOutOfRangeException.
        /// One result value is remapped to another before it is cached.
        /// </summary>
        public static string Country
        {
            get
            {
                if (CountryCache == null)
                {
                    var country = CultureInfo.CurrentCulture.EnglishName;
                    CountryCache = country.Substring(country.IndexOf('(') + 1, country.LastIndexOf(')') - country.IndexOf('(') - 1);
                    if (CountryCache == T.U(73)) CountryCache = T.U(74);
                }
                return CountryCache;
            }
            set { CountryCache = value; }
        }
        /// <summary>
        /// Trailing ';' characters are trimmed at build time, and the T.U(57) text is added after
        /// the extra info.
        /// </summary>
        public static void SetExtraMachineIDInfo(string extraInfo)
        {
            ExtraInfo = extraInfo;
        }
        /// <summary>
        /// A non-null override fills the IP slot even when it is empty. The slot after it switches
        /// to the fixed T.U(72) text only when the override is non-empty, so an empty override
        /// still uses the queried value there.
        /// </summary>
        public static void SetIPAddress(string ipAddress)
        {
            IpAddressOverride = ipAddress;
        }
        public static bool IncludeProductVersion
        {
            get { return ProductVersionEnabled; }
            set { ProductVersionEnabled = value; }
        }
        /// <summary>
        /// Fills the nine slots of the T.U(56) format: extra info, product version, machine name,
        /// four WMI query results, the IP value and Country. In every WMI result each T.U(57) is
        /// replaced by T.U(61), and T.U(57) is the same text that follows the extra-info and
        /// version parts. No part is cached except Country, so each call runs the WMI queries
        /// again.
        /// </summary>
        private static string BuildMachineId()
        {
            return string.Format(T.U(56),
                (!string.IsNullOrEmpty(ExtraInfo)) ? ExtraInfo.TrimEnd(';') + T.U(57) : "",
                (IncludeProductVersion) ? T.U(58) + ProductVersion.GetInstalledVersion() + T.U(57) : "",
                Environment.MachineName,
                QueryWmi(T.U(59), T.U(60)).Replace(T.U(57), T.U(61)),
                QueryWmi(T.U(62), T.U(63), T.U(64), T.U(65)).Replace(T.U(57), T.U(61)),
                QueryWmi(T.U(66), T.U(67), T.U(68), T.U(69)).Replace(T.U(57), T.U(61)),
                (IpAddressOverride ?? QueryWmi(T.U(66), T.U(70), T.U(68), T.U(69)).Replace(T.U(57), T.U(61))),
                (!string.IsNullOrEmpty(IpAddressOverride) ? T.U(72) : QueryWmi(T.U(66), T.U(71), T.U(68), T.U(69)).Replace(T.U(57), T.U(61))),
                Country);
        }
        /// <summary>
        /// Runs the same query as the IP slot of BuildMachineId, replaces three separators with
        /// T.U(61), splits on '_' and keeps only the pieces that contain the T.U(75) text.
        /// </summary>
        public static string[] IPAddresses
        {
            get
            {
                List<string> list = new List<string>();
                string[] ips = QueryWmi(T.U(66), T.U(70), T.U(68), T.U(69)).Replace(T.U(57), T.U(61)).Replace(T.U(55), T.U(61)).Replace(T.U(54), T.U(61)).Split('_');
                foreach (string s in ips)
                {
                    if (s.Contains(T.U(75)))
                        list.Add(s);
                }
                return list.ToArray();
            }
        }
        /// <summary>
        /// Built anew on every read, which means fresh WMI queries each time.
        /// </summary>
        public static string Current
        {
            get
            {
                return BuildMachineId();
            }
        }
    }
    /// <summary>
    /// A single shared instance that tracks server reachability, owns the lazily built portal
    /// client and its session, and raises change notifications for data binding.
    /// </summary>
    public class OrbisServer : INotifyPropertyChanged
    {
        /// <summary>
        /// Used by the handshake. When null, the entry assembly's file name, a default value of 0
        /// and the installed product version are sent instead.
        /// </summary>
        public static ICheckVal CheckValProvider;
        /// <summary>
        /// Created by PortalService and set back to null by Logout, Reset, ResetPortalConnection,
        /// or a failed handshake or DNS lookup.
        /// </summary>
        internal PortalServiceV3Client PortalClient;
        internal static string OrbisServerUrlValue;
        /// <summary>
        /// Result of the last probe. PortalService also sets it to true after a successful login
        /// with a user.
        /// </summary>
        internal bool ServerAccessible;
        /// <summary>
        /// Session returned by InitiateClientHandshake. It is exposed as ServiceId, and Guid.Empty
        /// means there is no session.
        /// </summary>
        internal Guid SessionId;
        /// <summary>
        /// User applied after each new handshake. It is set by ResetPortalConnection and cleared by
        /// Reset.
        /// </summary>
        internal Guid? AuthenticatedUser;
        /// <summary>
        /// Time of the last probe, used to throttle UpdateAccessible. MinValue makes the next call
        /// probe.
        /// </summary>
        internal DateTime LastAccessCheck = DateTime.MinValue;
        /// <summary>
        /// Runs when the static Instance is created. It hooks process exit so the session is logged
        /// out, and probes at once with whatever URL is available at that point. A missing URL
        /// makes the Uri constructor throw, which the probe's catch turns into ServerAccessible =
        /// false.
        /// </summary>
        private OrbisServer()
        {
            AppDomain.CurrentDomain.ProcessExit += AppDomain_ProcessExit;
            UpdateAccessible();
        }
        /// <summary>
        /// Group 1 of the first match is the host part that PortalService resolves and replaces
        /// with an IPv4 address.
        /// </summary>
        internal static readonly Regex UrlHostPattern = new Regex(T.U(76));
        /// <summary>
        /// Local UTC time minus server time, as set by SetServerTimeOffset. It is zero until then.
        /// </summary>
        internal static TimeSpan ServerTimeOffset = TimeSpan.Zero;
        internal static readonly OrbisServer Instance = new OrbisServer();
        public static OrbisServer Current
        {
            get
            {
                return Instance;
            }
        }
        public static string OrbisServerURL
        {
            get
            {
                // Read from app settings on first use. Setting the URL to null makes the next read
                // load it again.
                if (OrbisServerUrlValue == null) OrbisServerUrlValue = ConfigurationManager.AppSettings[T.U(85)];
                return OrbisServerUrlValue;
            }
            set { OrbisServerUrlValue = value; }
        }
        /// <summary>
        /// Makes the next UpdateAccessible call probe even if the last probe was less than 15
        /// seconds ago.
        /// </summary>
        public void ClearLastServerAccessCheck()
        {
            LastAccessCheck = DateTime.MinValue;
        }
        /// <summary>
        /// Probes only when more than 15 seconds have passed since the last probe; otherwise it
        /// keeps the previous result and raises no event. LastAccessCheck is stamped before the
        /// request, so failures are throttled too. After a failed probe at t=0s, calls until t=15s
        /// return without any network traffic.
        /// </summary>
        public void UpdateAccessible()
        {
            try
            {
                DateTime now = DateTime.Now;
                if ((now.Subtract(LastAccessCheck)).TotalSeconds > 15)
                {
                    LastAccessCheck = now;
                    // With SSL disabled, the whole URL is lowercased and two text replacements are
                    // applied before probing.
                    Uri uri = new Uri(DefaultWebProxy.DisableSSL ? OrbisServerURL.ToLower().Replace(T.U(77), T.U(78)).Replace(T.U(79), T.U(80)) : OrbisServerURL);
                    WebRequest request = WebRequest.Create(uri);
                    if (DefaultWebProxy.UseProxy)
                    {
                        // The proxy does not bypass local addresses and has an empty bypass list.
                        request.Proxy = new WebProxy(DefaultWebProxy.Address, false, new string[] { }, DefaultWebProxy.ProxyCredentials);
                    }
                    // NoCacheNoStore makes the request reach the server rather than being answered
                    // from a cache.
                    request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                    // The probe waits 10 seconds at most.
                    request.Timeout = 10000;
                    // Any successful response counts as reachable. GetResponse throws WebException
                    // for error status codes, so those end up in the catch.
                    var response = request.GetResponse();
                    response.Close();
                    ServerAccessible = true;
                    Modified();
                }
            }
            catch (Exception gex)
            {
                // Any failure, including a bad URL, marks the server unreachable and notifies.
                Logger.Log(T.U(81) + gex);
                ServerAccessible = false;
                Modified();
            }
        }
        /// <summary>
        /// Under the lock it stores the user (Guid.Empty becomes null), marks the server
        /// unreachable and drops the client, so the next PortalService read repeats the handshake
        /// and applies this user. Errors from Dispose are ignored. SessionId is not cleared here.
        /// </summary>
        public void ResetPortalConnection(Guid userGuid)
        {
            lock (this)
            {
                AuthenticatedUser = userGuid != Guid.Empty ? new Guid?(userGuid) : new Guid?();
                ServerAccessible = false;
                if (PortalClient != null)
                {
                    try { ((IDisposable)PortalClient).Dispose(); }
                    catch { }
                    PortalClient = null;
                }
            }
            Modified();
        }
        /// <summary>
        /// Probes only while the cached value is false, so once it is true it stays true without
        /// probing until something sets it back to false.
        /// </summary>
        public bool OrbisServerIsAccessible
        {
            get
            {
                if (!ServerAccessible) UpdateAccessible();
                return ServerAccessible;
            }
        }
        public bool OrbisServerIsNotAccessible
        {
            get
            {
                return !OrbisServerIsAccessible;
            }
        }
        /// <summary>
        /// Reading it can trigger a probe through OrbisServerIsAccessible.
        /// </summary>
        public string ConnectionDescription
        {
            get
            {
                return OrbisServerIsAccessible ? T.U(87) : T.U(86);
            }
        }
        public Guid ServiceId
        {
            get { return SessionId; }
            set { SessionId = value; }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void Notify(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Raises PropertyChanged for three property names on the calling thread, sometimes while
        /// PortalService holds the lock.
        /// </summary>
        private void Modified()
        {
            Notify(T.U(82));
            Notify(T.U(83));
            Notify(T.U(84));
        }
        /// <summary>
        /// Returns the cached client, or builds one under the lock: probe, create the client, point
        /// it at the URL with the host replaced by an IPv4 address, apply proxy and SSL settings,
        /// run the two-step handshake, then apply AuthenticatedUser. It returns null when the
        /// server is unreachable or when the handshake or user login fails, because Reset clears
        /// the client. A DNS failure for an ordinary host rethrows to the caller. The lock is
        /// re-entrant, so Reset can be called inside it.
        /// </summary>
        public PortalServiceV3Client PortalService
        {
            get
            {
                lock (this)
                {
                    if (PortalClient == null)
                    {
                        UpdateAccessible();
                        if (ServerAccessible)
                        {
                            Logger.Log(T.U(88));
                            DefaultWebProxy.Initialize();
                            PortalClient = new PortalServiceV3Client();
                            string url = OrbisServerURL;
                            MatchCollection matches = UrlHostPattern.Matches(url);
                            if (matches.Count > 0)
                            {
                                IPAddress[] hostAddresses;
                                // Only a host name containing the T.U(89) text falls back to a
                                // fixed IPv4 address when DNS fails; any other DNS failure clears
                                // the client and rethrows.
                                try { hostAddresses = Dns.GetHostAddresses(matches[0].Groups[1].Value); }
                                catch
                                {
                                    if (matches[0].Groups[1].Value.ToLower().Contains(T.U(89)))
                                    {
                                        hostAddresses = new IPAddress[] { new IPAddress(new byte[] { 203, 0, 113, 10 }) };
                                    }
                                    else
                                    {
                                        PortalClient = null;
                                        throw;
                                    }
                                }
                                // The first IPv4 address replaces the host text at the group's
                                // position; for example, a group at index 8 with length 4 is
                                // removed and the address is inserted at index 8. Addresses of
                                // other families are logged and skipped, and if none is IPv4 the
                                // URL is left as written.
                                foreach (IPAddress ipAddress in hostAddresses)
                                {
                                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        Logger.Log(T.U(90) + matches[0].Groups[1].Value + T.U(91) + ipAddress);
                                        url = url.Remove(matches[0].Groups[1].Index, matches[0].Groups[1].Length);
                                        url = url.Insert(matches[0].Groups[1].Index, ipAddress.ToString());
                                        break;
                                    }
                                    else Logger.Log(string.Format(T.U(92), matches[0].Groups[1].Value, ipAddress, ipAddress.AddressFamily));
                                }
                            }
                            PortalClient.Endpoint.Address = new EndpointAddress(url);
                            Logger.Log(T.U(93) + url);
                            if (DefaultWebProxy.UseProxy)
                            {
                                // The password slot is filled with fixed asterisks, so the log
                                // never contains the credential.
                                Logger.Log(string.Format(T.U(94), DefaultWebProxy.Address, DefaultWebProxy.Domain, DefaultWebProxy.Username, "********"));
                                // Only a BasicHttpBinding is told to use the default web proxy;
                                // other binding types are left as they are.
                                if (PortalClient.Endpoint.Binding is BasicHttpBinding) ((BasicHttpBinding)PortalClient.Endpoint.Binding).UseDefaultWebProxy = true;
                            }
                            else Logger.Log(T.U(95));
                            if (DefaultWebProxy.DisableSSL)
                            {
                                Logger.Log(T.U(96));
                                ((BasicHttpBinding)PortalClient.Endpoint.Binding).Security.Mode = BasicHttpSecurityMode.None;
                                PortalClient.Endpoint.Address = new EndpointAddress(url.ToLower().Replace(T.U(77), T.U(78)).Replace(T.U(79), T.U(80)));
                            }
                            else Logger.Log(T.U(95));
                            bool success = false;
                            try
                            {
                                string installerFileName;
                                uint defaultCheckVal;
                                string checkValVersion;
                                if (CheckValProvider == null)
                                {
                                    // GetEntryAssembly can return null, so any failure here falls
                                    // back to the fixed T.U(97) name.
                                    try { installerFileName = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location); }
                                    catch { installerFileName = T.U(97); }
                                    defaultCheckVal = 0;
                                    checkValVersion = ProductVersion.GetInstalledVersion();
                                }
                                else
                                {
                                    installerFileName = Path.GetFileName(CheckValProvider.GetType().Assembly.Location);
                                    defaultCheckVal = CheckValProvider.GetDefaultCheckVal();
                                    checkValVersion = CheckValProvider.GetInstalledVersion();
                                }
                                // Step one returns a session and an offset. Step two sends a check
                                // value derived from that offset, or 0 when there is no provider.
                                // Both steps must succeed.
                                success = PortalClient.InitiateClientHandshake(out int offset, out SessionId, installerFileName, checkValVersion, MachineID.Current, defaultCheckVal);
                                if (success)
                                {
                                    uint checkVal = CheckValProvider == null ? 0 : CheckValProvider.GetOffsetCheckVal(offset);
                                    success = PortalClient.CompleteClientHandshake(SessionId, checkVal);
                                }
                                // Turning a false result into an exception sends both failure
                                // paths through the same catch.
                                if (!success) throw new Exception();
                            }
                            catch (Exception gex)
                            {
                                Logger.Log(T.U(98) + gex);
                                SessionId = Guid.Empty;
                                // Reset clears the client, the session and AuthenticatedUser, so a
                                // later rebuild does not log the user in again unless
                                // ResetPortalConnection is called.
                                Reset();
                            }
                            if (success && AuthenticatedUser != null)
                            {
                                try
                                {
                                    Logger.Log(T.U(99) + AuthenticatedUser.Value);
                                    PortalClient.SetAuthenticatedUser(SessionId, AuthenticatedUser.Value);
                                    // A session that is still valid after SetAuthenticatedUser
                                    // marks the server reachable; otherwise everything is reset.
                                    if (SessionId != Guid.Empty)
                                    {
                                        Logger.Log(T.U(100));
                                        ServerAccessible = true;
                                        Modified();
                                    }
                                    else
                                    {
                                        Logger.Log(T.U(101));
                                        Reset();
                                    }
                                }
                                catch (Exception gex)
                                {
                                    Logger.Log(T.U(102) + gex);
                                    Reset();
                                }
                            }
                        }
                    }
                    return PortalClient;
                }
            }
        }
        private void AppDomain_ProcessExit(object sender, EventArgs e)
        {
            Logout();
        }
        /// <summary>
        /// Errors from the server's Logout call are ignored, but Close can still throw. SessionId
        /// keeps its value after the client is dropped.
        /// </summary>
        public void Logout()
        {
            if (PortalClient != null)
            {
                try { PortalClient.Logout(SessionId); }
                catch { }
                PortalClient.Close();
                PortalClient = null;
            }
        }
        /// <summary>
        /// Acts on the shared Instance. If Logout throws, it tries Close again and ignores errors,
        /// then clears the session, client and user and probes again, subject to the 15-second
        /// throttle.
        /// </summary>
        public static void Reset()
        {
            try 
            { 
                if (Instance.ServiceId != Guid.Empty) Instance.Logout(); 
            }
            catch 
            {
                try { Instance.PortalClient.Close(); }
                catch { }
            }
            Instance.ServiceId = Guid.Empty;
            Instance.PortalClient = null;
            Instance.AuthenticatedUser = default(Guid?);
            Instance.UpdateAccessible();
        }
        /// <summary>
        /// Treats serverDateTime as UTC, since Subtract ignores DateTime.Kind. If local UTC is
        /// 12:00:10 and the server reports 12:00:00, the offset is 10 seconds.
        /// </summary>
        public static void SetServerTimeOffset(DateTime serverDateTime)
        {
            DateTime localDT = DateTime.Now;
            localDT = localDT.ToUniversalTime();
            ServerTimeOffset = localDT.Subtract(serverDateTime);
        }
        /// <summary>
        /// Local UTC minus the stored offset; with a 10-second offset, a local 12:05:10 gives
        /// 12:05:00.
        /// </summary>
        public static DateTime ServerDateTimeUtc
        {
            get
            {
                DateTime corrected = DateTime.Now;
                corrected = corrected.ToUniversalTime();
                return corrected.Subtract(ServerTimeOffset);
            }
        }
    }
}
