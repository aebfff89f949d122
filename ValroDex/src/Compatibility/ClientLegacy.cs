/*
 * Provides startup checks that end the program with a message box or an exception, a lazily
 * decrypted and inflated string table that supplies the literals used throughout, conversion
 * between DateTime and day-count doubles, and an INI-style file read into static Simulation
 * settings on first use. Its Interop part runs a text channel where each message ends with a '\0'
 * character: a background reader splits incoming text, runs requests on handler threads and wakes
 * senders waiting for responses. InterfaceMasterBroker and InterfaceSlaveBroker sit on either side
 * of that channel, so that a call by method name, together with its arguments, reaches an object
 * at the other end through reflection. StringTable.key must be set before the first string is
 * read.
 */
using global::System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using global::System.Reflection;
using global::System.Runtime.InteropServices;
using global::System.Security;
using global::System.Text;
using global::System.Threading;
using System.Windows.Forms;
using ValroDex.Compatibility;
using ValroDex.Configuration;
using ValroDex.IO;
using ValroDex.Interop;
/// <summary>
/// Startup and failure handling; it also holds the lazily built key map that SimIni.Load uses.
/// </summary>
internal class ProtectionRuntime
{
    /// <summary>
    /// Maps upper-cased INI keys to case numbers in SimIni.Load; it is built on first use and then
    /// reused.
    /// </summary>
    internal static Dictionary<string, int> IniKeyMap;

    internal static Dictionary<string, int> SecondaryKeyMap;

    [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle")]
    private static extern IntPtr GetModuleHandle(string moduleName);

    [DllImport("user32", EntryPoint = "CallWindowProcW")]
    private static extern IntPtr CallWindowProc([global::System.Runtime.InteropServices.In] ref byte code, IntPtr window, int message, [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Out] ref byte data, IntPtr lParam);

    /// <summary>
    /// When m is set, the integrity check runs first and a SecurityException from it is reported as
    /// E_FullTrust; Start runs after the check.
    /// </summary>
    internal static void Initialize(bool e, bool m)
    {
        if (m)
        {
            try
            {
                VerifyIntegrity(e);
            }
            catch (SecurityException x)
            {
                Fail("E_FullTrust", x);
                throw;
            }
        }
        Start();
    }

    private static void Start()
    {
        OnStart();
    }

    internal static bool TryCustomErrorReport(string e, Exception m)
    {
        return false;
    }

    /// <summary>
    /// Ends the program for error code e: in an interactive session it shows a message box and
    /// exits with code 1, otherwise it throws InvalidOperationException with m as the inner
    /// exception. Because TryCustomErrorReport returns false, the custom-reporter branch is not
    /// taken.
    /// </summary>
    internal static void Fail(string e, Exception m)
    {
        if (TryCustomErrorReport(e, m))
        {
            if (Environment.UserInteractive)
            {
                Environment.Exit(1);
            }
            throw new InvalidOperationException(string.Format("Custom error reporter did not close application for code '{0}'.", e));
        }
        string? text = null;
        string? text2 = null;
        string? text3;
        // A code not listed below leaves both the text and the caption null, so the box or
        // exception carries no message.
        if ((text3 = e) != null)
        {
            switch (text3)
            {
                case "E_FullTrust":
                    text = string.Format("The assembly '{0}' requires Full Trust to run properly. Please contact the publisher for instructions on how to enable Full Trust.", Assembly.GetExecutingAssembly());
                    text2 = "Full Trust Required";
                    break;
                case "E_x86Required":
                    text = "This software was designed for use with 32-bit versions of Windows. Please contact the publisher for a compatible version.";
                    text2 = "32-bit Host Required";
                    break;
                case "E_TamperDetected":
                    text = "This software is encrypted to provide copy protection. Certain virus scanning programs may prevent the software from starting due to their heuristic analysis. \r\n\r\nPlease add this software to the white-list of the anti-virus program and restart. Contact the software publisher for additional information and compatibility";
                    text2 = "Possible Tampering Detected";
                    break;
            }
        }
        if (Environment.UserInteractive)
        {
            MessageBox.Show(null, text, text2, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            Environment.Exit(1);
        }
        throw new InvalidOperationException(text, m);
    }

    /// <summary>
    /// Runs under a lock on typeof(object), so any other code that locks the same type object is
    /// blocked while the check runs. A 64-bit process is sent to Fail before any image check, which
    /// also keeps the later ToInt32 conversions to 32-bit handles.
    /// </summary>
    [SecuritySafeCritical]
    internal static void VerifyIntegrity(bool e)
    {
        IntPtr intPtr = GetModuleHandle("kernel32.dll");
        Type type;
        Monitor.Enter(type = typeof(object));
        try
        {
            if (IntPtr.Size == 8)
            {
                Fail("E_x86Required", null);
            }
            // Uses the base address of this assembly's manifest module as the second argument to
            // CheckImage.
            int num = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().ManifestModule).ToInt32();
            try
            {
                if (!CheckImage(intPtr.ToInt32(), num))
                {
                    Environment.Exit(1);
                }
            }
            catch (Exception ex)
            {
                // The check is tried a second time after an exception. A false result or a new
                // failure leads to Fail with E_TamperDetected, which carries the first exception
                // as its inner exception.
                try
                {
                    if (!CheckImage(intPtr.ToInt32(), num))
                    {
                        Fail("E_TamperDetected", ex);
                    }
                }
                catch (InvalidOperationException)
                {
                    // An InvalidOperationException thrown by Fail in a non-interactive session is
                    // passed on unchanged, so it does not get reported a second time.
                    throw;
                }
                catch
                {
                    Fail("E_TamperDetected", ex);
                }
            }
        }
        finally
        {
            Monitor.Exit(type);
        }
    }

    [SecuritySafeCritical]
    private static bool CheckImage(int e, int m)
    {
        return true;
    }

    private static void OnStart()
    {
    }
}
/// <summary>
/// Holds the program's string literals by index. The packed data is decrypted and inflated only
/// once, and then each entry is decoded on its first Get and cached after that.
/// </summary>
internal class StringTable
{
    /// <summary>
    /// One slot for each entry in the table; a null slot means that entry has not been decoded yet.
    /// </summary>
    internal static string[] cache;

    /// <summary>
    /// Inflated bytes, made of a packed index (entry count, then one offset per entry) followed by
    /// the string bodies.
    /// </summary>
    internal static byte[] data;

    /// <summary>
    /// The offset of each entry, counted from dataStart, which is the first byte after the index.
    /// </summary>
    internal static int[] offsets;

    internal static int dataStart;

    /// <summary>
    /// Four words that Decrypt uses; it must be assigned (for example by InitializeKey) before the
    /// first Get, because Decrypt reads it.
    /// </summary>
    internal static uint[] key;

    /// <summary>
    /// Encrypted blocks. When this is null the table stays empty and every Get returns
    /// string.Empty.
    /// </summary>
    internal static uint[] encryptedData;

    public StringTable()
    {
    }

    /// <summary>
    /// An index outside the table returns string.Empty instead of throwing, and so does any index
    /// when the table is empty.
    /// </summary>
    internal static string Get(int e)
    {
        if (cache == null)
        {
            Initialize(e == 1);
        }
        if (e < 0 || e >= cache.Length)
        {
            return string.Empty;
        }
        string text = cache[e];
        if (text != null)
        {
            return text;
        }
        // Each body is a length-prefixed string in BinaryReader format, starting at dataStart plus
        // the entry's offset.
        int num = offsets[e];
        using (MemoryStream memoryStream = new MemoryStream(data))
        {
            using BinaryReader binaryReader = new BinaryReader(memoryStream);
            memoryStream.Position = num + dataStart;
            text = binaryReader.ReadString();
        }
        // Interning lets repeated lookups and equal strings share one instance.
        text = string.Intern(text);
        cache[e] = text;
        return text;
    }

    /// <summary>
    /// The blocks are decrypted in a copy, so encryptedData stays encrypted. The result is a
    /// deflate stream whose first packed integer gives the inflated length.
    /// </summary>
    private static void Initialize(bool e)
    {
        if (encryptedData == null)
        {
            cache = new string[0];
            return;
        }
        // Each uint gives 4 bytes, so for example 10 blocks become a 40-byte buffer for the
        // deflate stream.
        byte[] buffer = new byte[encryptedData.Length * 4];
        uint[] blocks = new uint[encryptedData.Length];
        Buffer.BlockCopy(encryptedData, 0, blocks, 0, blocks.Length * 4);
        Decrypt(blocks);
        Buffer.BlockCopy(blocks, 0, buffer, 0, buffer.Length);
        using (MemoryStream memoryStream = new MemoryStream(buffer))
        {
            using (DeflateStream deflateStream = new DeflateStream(memoryStream, CompressionMode.Decompress))
            {
                int length = ReadPackedInt(deflateStream);
                data = new byte[length];
                deflateStream.Read(data, 0, length);
            }
        }
        using (MemoryStream indexStream = new MemoryStream(data))
        {
            using (new BinaryReader(indexStream))
            {
                // The index is read from the raw stream, starting with the entry count and
                // followed by one packed offset for each entry.
                int count = ReadPackedInt(indexStream);
                cache = new string[count];
                offsets = new int[count];
                for (int i = 0; i < count; i++)
                {
                    offsets[i] = ReadPackedInt(indexStream);
                }
                // After the index has been parsed, the stream position marks where the string
                // bodies begin, and every offset is added to this value.
                dataStart = Convert.ToInt32(indexStream.Position);
            }
        }
    }

    /// <summary>
    /// Decrypts the block array in place using key. It runs 6 + 52/n rounds for n blocks; for
    /// example, 10 blocks give 6 + 5 = 11 rounds. The array needs at least one block, since an
    /// empty array would make the round count divide by zero.
    /// </summary>
    private static void Decrypt(uint[] e)
    {
        uint[] array = key;
        uint num = 6 + 52 / (uint)e.Length;
        uint num2 = 0u;
        uint num3 = (uint)(e.Length - 1);
        uint num4 = e[num3];
        uint num5 = e[0];
        // The running sum starts at the round count times the per-round constant, and the constant
        // is taken away after each round; the loop stops when the sum comes back to zero.
        uint num6 = num * 2654435769u;
        while (num6 != 0)
        {
            // Two bits of the sum take part in choosing which key word each step mixes in,
            // together with the low two bits of the block index.
            uint num7 = (num6 >> 2) & 3u;
            uint num8 = num3;
            while (num8 > 0)
            {
                num4 = e[num8 - 1];
                num5 = (e[num8] -= (((num4 >> 5) ^ (num5 << 2)) + ((num5 >> 3) ^ (num4 << 4)) ^ ((num6 ^ num5) + (array[(num8 & 3u) ^ num7] ^ num4))));
                num8--;
            }
            num4 = e[num3];
            // The first block is handled after the others because it wraps around to use the last
            // block as its neighbour.
            num5 = (e[0] -= (((num4 >> 5) ^ (num5 << 2)) + ((num5 >> 3) ^ (num4 << 4)) ^ ((num6 ^ num5) + (array[(num8 & 3u) ^ num7] ^ num4))));
            num6 -= 2654435769u;
        }
    }

    /// <summary>
    /// Reads an integer of 1, 2 or 4 bytes in big-endian order. End of stream on the first byte
    /// returns -1.
    /// </summary>
    private static int ReadPackedInt(Stream e)
    {
        int num = e.ReadByte();
        if (num == -1)
        {
            return -1;
        }
        // If the high bit is clear, the value is a single byte, so 0x05 gives 5.
        if ((num & 0x80u) == 0)
        {
            return num;
        }
        // For two bytes, bit 0x4000 must be clear and 14 bits are kept: the bytes 0x81 0x02 form
        // 0x8102, which gives 0x0102, that is 258.
        num <<= 8;
        num |= e.ReadByte();
        if ((num & 0x4000u) == 0)
        {
            return num & 0x3FFF;
        }
        // For four bytes, the top three bits are flags and the remaining 29 bits are the value.
        num <<= 8;
        num |= e.ReadByte();
        num <<= 8;
        num |= e.ReadByte();
        return num & 0x1FFFFFFF;
    }

    internal static void InitializeKey()
    {
        key = new uint[4] { 0u, 0u, 0u, 0u };
    }
}
namespace ValroDex.Compatibility
{
    public class Delphi
    {
        private Delphi()
        {
        }

        /// <summary>
        /// Turns a day count from 1899-12-30 into a DateTime; the fractional part becomes the time
        /// of day. For example, 1.5 gives a fraction of 0.5, that is 12 hours, and the result is
        /// 1899-12-31 12:00:00.
        /// </summary>
        public static DateTime ConvertDelphiDateTime(double dateTime)
        {
            double dayFraction = dateTime - Math.Floor(dateTime);
            // 0.041666... is 1/24 of a day, so each hour is worked out from the fraction, and
            // minutes, seconds and milliseconds are each what remains after the larger units are
            // taken away.
            int hours = Convert.ToInt32(Math.Floor(dayFraction / 0.041666666666666664));
            int minutes = Convert.ToInt32(Math.Floor(dayFraction / (1.0 / 1440.0)) - (double)(hours * 60));
            int seconds = Convert.ToInt32(Math.Floor(dayFraction / (1.0 / 86400.0)) - (double)(hours * 60 * 60) - (double)(minutes * 60));
            int millisecond = Convert.ToInt32(Math.Floor(dayFraction / (1.0 / 86400000.0)) - (double)(hours * 60 * 60 * 1000) - (double)(minutes * 60 * 1000) - (double)(seconds * 1000));
            DateTime result = new DateTime(1899, 12, 30, hours, minutes, seconds, millisecond);
            result = result.AddDays(Math.Floor(dateTime));
            return result;
        }

        /// <summary>
        /// Does the reverse of ConvertDelphiDateTime: 1900-01-01 06:00 is 2 whole days plus 0.25,
        /// which gives 2.25.
        /// </summary>
        public static double ConvertToDelphiDateTime(DateTime dateTime)
        {
            double num = 0.0;
            num += (double)(dateTime.Date - new DateTime(1899, 12, 30)).Days;
            num += (double)dateTime.Hour * 0.041666666666666664;
            num += (double)dateTime.Minute * (1.0 / 1440.0);
            num += (double)dateTime.Second * (1.0 / 86400.0);
            return num + (double)dateTime.Millisecond * (1.0 / 86400000.0);
        }
    }
    /// <summary>
    /// Fills the static fields of Simulation from one section of a text file in Paths.TempPath; the
    /// file name, section markers and key names all come from StringTable.
    /// </summary>
    public class SimIni
    {
        private SimIni()
        {
        }

        public static void Load()
        {
            // Any exception, including one raised while reading the file or converting a value,
            // stops the load without a report, and the fields not yet set keep their defaults.
            try
            {
                string path = Path.Combine(Paths.TempPath, StringTable.Get(0));
                if (!File.Exists(path))
                {
                    return;
                }
                using StreamReader streamReader = new StreamReader(path, Encoding.ASCII);
                bool inSection = false;
                while (true)
                {
                    string line;
                    if ((line = streamReader.ReadLine()) == null)
                    {
                        break;
                    }
                    // Empty lines are skipped both before and inside the section.
                    if (line == string.Empty)
                    {
                        continue;
                    }
                    // Lines are ignored until a trimmed line matches the section header, with case
                    // ignored.
                    if (!inSection)
                    {
                        if (string.Compare(line.Trim(), StringTable.Get(1), ignoreCase: true) == 0)
                        {
                            inSection = true;
                        }
                        continue;
                    }
                    // Once inside the section, the first line that starts with the end marker
                    // stops the read, so any later sections are never parsed.
                    if (line.Trim().StartsWith(StringTable.Get(2)))
                    {
                        break;
                    }
                    // Lines without '=' are skipped. Only the key is upper-cased, and it is not
                    // trimmed, so a space before '=' keeps the key from matching.
                    string[] parts = line.Split('=');
                    if (parts.Length <= 1)
                    {
                        continue;
                    }
                    string key = parts[0];
                    // Rejoins every part after the first '=' using StringTable entry 3, so in
                    // a=b=c the value is made from b and c.
                    string valueText = string.Empty;
                    int i = 1;
                    for (; i < parts.Length; i = checked(i + 1))
                    {
                        if (valueText == string.Empty)
                        {
                           valueText = parts[i];
                        }
                        else
                        {
                            valueText = valueText + StringTable.Get(3) + parts[i];
                        }
                    }
                    string upperKey;
                    if ((upperKey = key.ToUpper()) == null)
                    {
                        continue;
                    }
                    // The map is built once and shared through ProtectionRuntime. If two of the
                    // StringTable entries used as keys were equal, the initializer would throw and
                    // the catch below would end the load.
                    if (ProtectionRuntime.IniKeyMap == null)
                    {
                        ProtectionRuntime.IniKeyMap = new Dictionary<string, int>(8)
                        {
                            { StringTable.Get(4), 0 },
                            { StringTable.Get(5), 1 },
                            { StringTable.Get(6), 2 },
                            { StringTable.Get(7), 3 },
                            { StringTable.Get(8), 4 },
                            { StringTable.Get(9), 5 },
                            { StringTable.Get(10), 6 },
                            { StringTable.Get(11), 7 }
                        };
                    }
                    if (ProtectionRuntime.IniKeyMap.TryGetValue(upperKey, out var value))
                    {
                        switch (value)
                        {
                            case 0:
                                Simulation._environmentLeafId = Convert.ToInt32(valueText);
                                break;
                            case 1:
                                Simulation._diagram = valueText;
                                break;
                            case 2:
                                Simulation._simName = valueText;
                                break;
                            case 3:
                                Simulation._autoLaunchSimulator = valueText;
                                break;
                            case 4:
                                // Evaluation is true only on an exact, case-sensitive match,
                                // whereas UseInitialConditions below ignores case.
                                Simulation._evaluation = valueText == StringTable.Get(12);
                                break;
                            case 5:
                                Simulation._baseDataPath = valueText;
                                break;
                            case 6:
                                Simulation._useInitialConditions = string.Compare(StringTable.Get(13), valueText, ignoreCase: true) == 0;
                                break;
                            case 7:
                                Simulation._initialConditionsPath = valueText;
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
namespace ValroDex.Configuration
{
    /// <summary>
    /// Read-only settings taken from the INI section; the static constructor loads them before any
    /// member is first used.
    /// </summary>
    public class Simulation
    {
        public static readonly ArrayList TemporaryFiles;

        internal static string _initialConditionsPath;

        internal static string _baseDataPath;

        internal static int _environmentLeafId;

        internal static bool _useInitialConditions;

        internal static string _simName;

        internal static string _diagram;

        internal static bool _evaluation;

        internal static string _autoLaunchSimulator;

        private Simulation()
        {
        }

        static Simulation()
        {
            TemporaryFiles = new ArrayList();
            // Load writes the fields while the static constructor is still running, so the values
            // are already set when the first property read returns.
            SimIni.Load();
        }

        public static int EnvironmentLeafId => _environmentLeafId;

        public static string Diagram => _diagram;

        public static string SimName => _simName;

        public static string AutoLaunchSimulator => _autoLaunchSimulator;

        public static bool Evaluation => _evaluation;

        public static string BaseDataPath => _baseDataPath;

        public static string InitialConditionsPath => _initialConditionsPath;

        public static bool UseInitialConditions => _useInitialConditions;
    }
}
namespace ValroDex.Interop
{
    /// <summary>
    /// A two-way text channel in which each message ends with '\0'. Subclasses supply the raw Read,
    /// Write and BreakReadBlock; this class matches responses to waiting senders by message Guid
    /// and sends each incoming request to the handler registered under its target Id.
    /// </summary>
    public abstract class BlockingCommunication : ICommunicate, IDisposable
    {
        internal const char MessageTerminator = '\0';

        /// <summary>
        /// Registered handlers keyed by their Id, so registering a second handler with the same Id
        /// replaces the first.
        /// </summary>
        internal Hashtable _handlers = new Hashtable();

        internal bool _started = false;

        /// <summary>
        /// Response objects keyed by message Guid; an entry is present only while a sender is
        /// waiting for that Guid.
        /// </summary>
        internal Hashtable _responses = new Hashtable();

        /// <summary>
        /// The AutoResetEvent for each pending request, keyed by message Guid and locked on this
        /// instance.
        /// </summary>
        internal Hashtable _waitHandles = new Hashtable();

        internal bool _disposed = false;

        internal Thread _readThread = null;

        /// <summary>
        /// The reader thread is only created here; it is started by the first RegisterHandler, and
        /// as a background thread it does not keep the process alive.
        /// </summary>
        public BlockingCommunication()
        {
            _readThread = new Thread(ReadLoop);
            _readThread.IsBackground = true;
        }

        /// <summary>
        /// Sends raw text; callers append the '\0' terminator themselves.
        /// </summary>
        protected abstract void Write(string val);

        protected abstract string Read();

        /// <summary>
        /// Must unblock a pending Read, so that the reader loop can notice disposal and end.
        /// </summary>
        protected abstract void BreakReadBlock();

        public virtual void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                // A lone terminator is an empty message, which the other side's ReadLoop treats as
                // the signal to dispose its end too.
                Write('\0'.ToString());
                // Handlers are copied out first, so a handler that unregisters itself while being
                // disposed does not change the table while it is being walked.
                object[] array = new object[_handlers.Count];
                _handlers.Values.CopyTo(array, 0);
                object[] array2 = array;
                foreach (object? obj in array2)
                {
                    if (obj is IDisposable)
                    {
                        ((IDisposable)obj).Dispose(); 
                    }
                }
                _handlers.Clear();
                BreakReadBlock();
                _readThread.Abort();
            }
        }

        /// <summary>
        /// Adds incoming text to a buffer and handles every complete message in it, keeping an
        /// unfinished message in the buffer for the next Read. A null Read, a read error or any
        /// error while handling ends in Dispose.
        /// </summary>
        private void ReadLoop()
        {
            string text = string.Empty;
            while (!_disposed)
            {
                try
                {
                    try
                    {
                        string text2 = Read();
                        if (text2 == null)
                        {
                            throw new Exception(StringTable.Get(14));
                        }
                        text += text2;
                    }
                    catch
                    {
                        Dispose();
                        break;
                    }
                    int num;
                    do
                    {
                        // A terminator at position 0 means an empty message, which the branch
                        // below treats as the peer closing the channel.
                        if ((num = text.IndexOf('\0')) > 0)
                        {
                            string text2 = text.Substring(0, num);
                            text = text.Remove(0, num + 1);
                            Messages.DecodeMessage(text2, out var type, out var messageId, out var targetId, out var objects);
                            switch (type)
                            {
                                case MessageType.Request:
                                    {
                                        IMessageHandler messageHandler = (IMessageHandler)_handlers[targetId];
                                        if (messageHandler != null)
                                        {
                                            // Each request runs on a new thread, which writes the
                                            // response itself, so a slow handler does not hold up
                                            // this loop.
                                            new MessageHandlerThread(this, messageId, messageHandler, objects);
                                            break;
                                        }
                                        // A request for an unknown target gets an immediate
                                        // response that carries StringTable entry 15, so the
                                        // sender is not left waiting.
                                        string val = Messages.EncodeMessage(MessageType.Response, messageId, targetId,
                                            new object[1] { StringTable.Get(15) }) + '\0';
                                        Write(val); break;
                                    }
                                case MessageType.Response:
                                    lock (this)
                                    {
                                        AutoResetEvent autoResetEvent = (AutoResetEvent)_waitHandles[messageId];
                                        if (autoResetEvent != null)
                                        {
                                            // A response that has no waiting sender, because it
                                            // timed out or was never waited on, is dropped.
                                            _responses[messageId] = objects;
                                            autoResetEvent.Set();
                                        }
                                        break;
                                    }
                            }
                        }
                        else if (num > -1)
                        {
                            // An empty message at the front of the buffer closes this end as well.
                            Dispose();
                            break;
                        }
                    }
                    while (num > -1);
                }
                catch
                {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// Sends a request to targetId. With a timeout above zero, it waits for the response for up
        /// to that many milliseconds. With -1, it waits until a response arrives or the channel is
        /// disposed. Any other value sends without waiting and returns null. The result is also
        /// null on timeout, after disposal, or when the handler returned null.
        /// </summary>
        public object[] SendMessage(Guid targetId, int millisecondsTimeout, bool endCommunication,
            params object[] objects)
        {
			if (!_disposed)
			{
				object[] result = null;
				Guid guid = Guid.NewGuid();
				string val = Messages.EncodeMessage(MessageType.Request, guid, targetId, objects) + '\0';
				if (millisecondsTimeout > 0 || millisecondsTimeout == -1)
				{
					AutoResetEvent autoResetEvent = new AutoResetEvent(initialState: false);
					// The wait handle is registered before Write, so a response that arrives
					// straight away still finds its waiter.
					lock (this)
					{
						_waitHandles[guid] = autoResetEvent;
						_responses.Add(guid, null);
					}
					try
					{
						Write(val);
						result = null;
						if (millisecondsTimeout == -1)
						{
							// Waiting in one-second slices lets disposal end an unlimited wait,
							// which then returns null.
							while (!_disposed)
							{
								if (autoResetEvent.WaitOne(1000, exitContext: false))
								{
									lock (this)
									{
										result = (object[])_responses[guid];
										break;
									}
								}
							}
						}
						else if (autoResetEvent.WaitOne(millisecondsTimeout, exitContext: false))
						{
							lock (this)
							{
								result = (object[])_responses[guid];
							}
						}
					}
					finally
					{
						// The entries are always removed, so a late response for this Guid finds
						// no waiter and is dropped.
						lock (this)
						{
							_waitHandles.Remove(guid);
							_responses.Remove(guid);
							autoResetEvent.Dispose();
						}
					}
					return result;
				}
				Write(val);
				result = null;
				// endCommunication is only honoured in this no-wait path, and here it unblocks the
				// reader.
				if (endCommunication)
				{
					BreakReadBlock();
				}
				return result;
			}
			return null;
        }

        public void RegisterHandler(IMessageHandler messageHandlerObject)
        {
			if (!_disposed)
			{
				_handlers[messageHandlerObject.Id] = messageHandlerObject;
				// The lock and the _started flag make sure the reader thread is started only once,
				// however many handlers are registered.
				lock (this)
				{
					if (!_started)
					{
						_started = true;
						_readThread.Start();
					}
				}
			}
        }

        public void UnregisterHandler(IMessageHandler messageHandlerObject)
        {
			_handlers.Remove(messageHandlerObject.Id);
        }

        /// <summary>
        /// Runs one request on its own thread, which starts in the constructor, and writes the
        /// handler's result back as a response with the same message Guid.
        /// </summary>
        public class MessageHandlerThread
        {
            internal BlockingCommunication _communicator;

            internal IMessageHandler _handler;

            internal Guid _messageId;

            internal object[] _objects;

            internal Thread _thread;

            public MessageHandlerThread(BlockingCommunication communicator, Guid messageId, IMessageHandler handler,
                object[] objects)
            {
                _communicator = communicator;
                _messageId = messageId;
                _handler = handler;
                _objects = objects;
                _thread = new Thread(DoMessageHandler);
                _thread.Start();
            }

            public void DoMessageHandler()
            {
                // While the handler runs, the thread is a foreground thread, so the process does
                // not end before the response has been written.
                Thread.CurrentThread.IsBackground = false;
                try
                {
                    object[] value = _handler.HandleMessage(_objects);
                    string val = Messages.EncodeMessage(MessageType.Response, _messageId, _handler.Id, value) + '\0';
                    _communicator.Write(val);
                    Thread.CurrentThread.IsBackground = true;
                }
                catch
                {
                    // If the handler throws, no response is written, so a waiting sender gets null
                    // when its timeout runs out.
                    Thread.CurrentThread.IsBackground = true;
                    throw;
                }
            }
        }
    }
    /// <summary>
    /// Returning a null lease from InitializeLifetimeService keeps a remoted instance alive for as
    /// long as the process runs, instead of letting it expire.
    /// </summary>
    public class InfiniteMarshalByRef : MarshalByRefObject
    {
        public InfiniteMarshalByRef()
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
    /// <summary>
    /// The calling side of a remote interface: each method call becomes a request to the slave
    /// broker registered under Id on the other end.
    /// </summary>
    public class InterfaceMasterBroker : IInterfaceProxy, IDisposable
    {
        internal ICommunicate _communicator;

        internal Guid _id;

        internal string _interfaceName;

        internal bool _disposed = false;

        public InterfaceMasterBroker(Guid id, ICommunicate communicator, string interfaceName)
        {
            _id = id;
            _communicator = communicator;
            _interfaceName = interfaceName;
        }

        public Guid Id => _id;

        public string InterfaceName => _interfaceName;

        /// <summary>
        /// Releasing happens only once, and it sends a release message with no wait for the
        /// response.
        /// </summary>
        public void Dispose()
        {
			if (!_disposed)
			{
				_disposed = true;
				ReleaseInterface();
			}
        }

        /// <summary>
        /// Sends StringTable entry 20, then the method name, then the arguments. An
        /// InterfaceParameter is turned into a reference to a new local slave broker, and an
        /// ObjectParameter is turned into its type name and ToString text, which the other side
        /// rebuilds through a string constructor.
        /// </summary>
        public object[] ExecuteMethod(int methodTimeout, string methodName, params object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
            {
                return _communicator.SendMessage(_id, methodTimeout, endCommunication: false, new object[2] { StringTable.Get(20), methodName });
            }
            object[] array = new object[parameters.Length + 2];
            array[0] = StringTable.Get(20);
            array[1] = methodName;
            for (int i = 2; i < array.Length; i = checked(i + 1))
            {
                object? obj = parameters[i - 2];
                if (obj != null && obj is InterfaceParameter)
                {
                    InterfaceParameter interfaceParameter = (InterfaceParameter)obj;
                    obj = TransportInterface(interfaceParameter.InterfacedObject, interfaceParameter.InterfaceName);
                }
                else if (obj != null && obj is ObjectParameter)
                {
                    ObjectParameter objectParameter = (ObjectParameter)obj;
                    obj = new PlaceHolder(objectParameter.ObjectType,
                        objectParameter.ParameterizedObject.ToString());
                }
                array[i] = obj;
            }
            return _communicator.SendMessage(_id, methodTimeout, endCommunication: false, array);
        }

        /// <summary>
        /// Sends the release command with timeout 0, so it returns without waiting and no result is
        /// read.
        /// </summary>
        public void ReleaseInterface()
        {
            _communicator.SendMessage(_id, 0, endCommunication: false, new object[1] { StringTable.Get(21) });
        }

        /// <summary>
        /// Makes interfacedObject callable from the other side under a new Guid and returns a
        /// placeholder that describes that Guid and the interface name.
        /// </summary>
        public object TransportInterface(object interfacedObject, string interfaceName)
        {
            Guid guid = Guid.NewGuid();
            InterfaceSlaveBroker interfaceSlaveBroker = new InterfaceSlaveBroker(guid, _communicator, interfacedObject);
            // InterfaceSlaveBroker.HandleMessage splits this value on '|' and ':' and reads a Guid
            // and a name from it, so this format must stay consistent with that parsing.
            string val = string.Format(StringTable.Get(22), guid, Messages.CommonName(interfaceName));
            return new PlaceHolder(StringTable.Get(23), val);
        }
    }
    /// <summary>
    /// Marks an argument that should be passed as a remote interface reference instead of being
    /// sent by value.
    /// </summary>
    public class InterfaceParameter
    {
        internal object _interfacedObject;

        internal string _interfaceName;

        public InterfaceParameter(object interfacedObject, string interfaceName)
        {
            _interfacedObject = interfacedObject;
            _interfaceName = interfaceName;
        }

        public object InterfacedObject => _interfacedObject;

        public string InterfaceName => _interfaceName;
    }
    /// <summary>
    /// Carries a request for an interface by name; the receiver sets InterfacedObject to answer it,
    /// and it stays null otherwise.
    /// </summary>
    public class InterfaceRequestedArgs
    {
        internal string _interfaceName;

        internal object _sender;

        internal object _interfacedObject = null;

        public InterfaceRequestedArgs(object sender, string interfaceName)
        {
            _sender = sender;
            _interfaceName = interfaceName;
        }

        public object Sender => _sender;

        public string InterfaceName => _interfaceName;

        public object InterfacedObject
        {
            get
            {
                return _interfacedObject;
            }
            set
            {
                _interfacedObject = value;
            }
        }
    }
    /// <summary>
    /// The called side of a remote interface: it runs named methods on a local object through
    /// reflection and handles the release command.
    /// </summary>
    public class InterfaceSlaveBroker : MessageHandler
    {
        /// <summary>
        /// Holds a reference to every live slave broker, keyed by Id, until its release command
        /// arrives.
        /// </summary>
        internal static Hashtable RegisteredBrokers = new Hashtable();

        internal object _interfacedObject;

        public InterfaceSlaveBroker(Guid id, ICommunicate communicator, object interfacedObject)
            : base(id, communicator)
        {
            _interfacedObject = interfacedObject;
            RegisteredBrokers[_id] = this;
        }

        /// <summary>
        /// Returns the method's non-null result as a one-element array. A void or null result gives
        /// null, and so does any failure along the way, such as an unknown command, a missing or
        /// ambiguous method, a bad argument or an exception thrown by the target.
        /// </summary>
        public override object[] HandleMessage(object[] objects)
        {
            object[] result = null;
            try
            {
                if (objects != null && objects.Length > 0)
                {
                    string text;
                    // Commands are compared in lower case, so StringTable entries 20 and 21 only
                    // match if they are lower case themselves.
                    string command = ((string)objects[0]).ToLower();
                    if (command == StringTable.Get(20))
                    {
                        text = (string)objects[1];
                        Type type = _interfacedObject.GetType();
                        // Looks the method up by name alone, so overloads cannot be told apart.
                        MethodInfo method = type.GetMethod(text);
                        if (method != null)
                        {
                            for (int i = 2; i < objects.Length; i = checked(i + 1))
                            {
                                if (objects[i] is PlaceHolder)
                                {
                                    PlaceHolder placeHolder = (PlaceHolder)objects[i];
                                    // Each placeholder slot is cleared first, so a placeholder
                                    // that cannot be rebuilt is passed to the method as null.
                                    objects[i] = null;
                                    if (string.Compare(placeHolder.PlaceHolderType, StringTable.Get(23)) == 0)
                                    {
                                        Guid empty = Guid.Empty;
                                        string text2 = string.Empty;
                                        string[] array = placeHolder.Value.Split('|');
                                        string[] array2 = array;
                                        foreach (string text3 in array2)
                                        {
                                            // Each part must have the form key:value; a part
                                            // without ':' throws, and the whole call then returns
                                            // null.
                                            string[] array3 = text3.Split(':');
                                            string text4 = array3[0];
                                            string text5 = array3[1];

                                            string key = text4.ToLower();
                                            if (key == StringTable.Get(24))
                                            {
                                                empty = new Guid(text5);
                                            }
                                            else if (key == StringTable.Get(25))
                                            {
                                                text2 = Messages.CommonName(text5);
                                            }
                                        }
                                        // A stub is built only when both a Guid and a name were
                                        // found and StubManager knows a stub type for that name;
                                        // the stub needs a constructor that takes IInterfaceProxy.
                                        if (empty != Guid.Empty && text2 != string.Empty)
                                        {
                                            InterfaceMasterBroker arg =
                                                new InterfaceMasterBroker(empty, _comm, text2);
                                            Type type2 = StubManager.FindStubType(text2);
                                            if (type2 != null)
                                            {
                                                objects[i] = type2.GetConstructor(new Type[1]
                                                        { typeof(IInterfaceProxy) })
                                                    .Invoke(new object[1] { arg });
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Any other placeholder is rebuilt through a constructor
                                        // of the declared parameter type that takes a single
                                        // string, using the placeholder's text.
                                        try
                                        {
                                            ParameterInfo[] parameters = method.GetParameters();
                                            Type parameterType = parameters[i - 2].ParameterType;
                                            if (parameterType != null)
                                            {
                                                ConstructorInfo constructor =
                                                    parameterType.GetConstructor(new Type[1]
                                                        { typeof(string) });
                                                if (constructor != null)
                                                {
                                                    objects[i] = constructor.Invoke(new object[1]
                                                        { placeHolder.Value });
                                                }
                                                else
                                                {
                                                    objects[i] = null;
                                                }
                                            }
                                            else
                                            {
                                                objects[i] = null;
                                            }
                                        }
                                        catch
                                        {
                                            objects[i] = null;
                                        }
                                    }
                                }
                            }
                            // The first two entries are the command and the method name; the rest,
                            // with placeholders already replaced, are the call arguments.
                            object[] array4 = new object[objects.Length - 2];
                            for (int j = 2; j < objects.Length; j = checked(j + 1))
                            {
                                array4[j - 2] = objects[j];
                            }
                            object value = method.Invoke(_interfacedObject, array4);
                            if (value != null)
                            {
                                object[] array5 = new object[1];
                                array5[0] = value;
                                object[] array6 = array5;
                                result = array6;
                            }
                        }
                    }
                    else if (command == StringTable.Get(21))
                    {
                        // Release removes the broker from the registry, so it can be garbage
                        // collected, and disposes it.
                        RegisteredBrokers.Remove(_id);
                        Dispose();
                    }
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }
    }
    /// <summary>
    /// Base for generated interface stubs: calls go through the proxy using MethodTimeout, which
    /// defaults to 60000 ms, that is 60 seconds.
    /// </summary>
    public class InterfaceStub
    {
        internal IInterfaceProxy _proxy;

        internal int _methodTimeout = 60000;

        public InterfaceStub(IInterfaceProxy proxy)
        {
            _proxy = proxy;
        }

        public IInterfaceProxy Proxy => _proxy;

        public int MethodTimeout
        {
            get
            {
                return _methodTimeout;
            }
            set
            {
                _methodTimeout = value;
            }
        }

        /// <summary>
        /// The timeout follows SendMessage: -1 waits until the channel is disposed, and 0 sends
        /// without waiting and returns null.
        /// </summary>
        protected object[] ExecuteRemoteMethod(string methodName, params object[] parameters)
        {
            return _proxy.ExecuteMethod(_methodTimeout, methodName, parameters);
        }

        public void ReleaseInterface()
        {
            _proxy.ReleaseInterface();
        }
    }
}
