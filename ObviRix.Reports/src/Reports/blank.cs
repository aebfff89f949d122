/*
 * Provides a cell-formatting delegate and a filter contract for reports, a lazily built resource
 * manager, a synchronized settings singleton, and a string table that is unpacked on first use.
 * GetString drives the table: on its first call DecompressStrings copies EncryptedKeyData, runs
 * DecryptBlock on it with DecryptKey, inflates the result into PackedData, and reads the string
 * count and per-string offsets with ReadPackedInt. Each string is then read from its offset when
 * first requested, interned and cached. InitializeKey and the EncryptedKeyData assignment must
 * happen before the first GetString call, because the table is built only once.
 */
using System;
using System.Data;

// Declare namespace
namespace ObviRix.Reports
{
    /// <summary>
    /// Delegate representing a CellValueConverter method
    /// </summary>
    public delegate string CellValueConverter(DataView dv, int rowIndex, int colIndex);

    /// <summary>
    /// Defines interface for a report filter
    /// </summary>
    public interface IFilter
    {
        // Take over the state of the previous filter
        void Initialize(IFilter previousFilter);

        // Value of the filter had changed
        event EventHandler ValueChanged;

        // Current value of the filter
        object Value
        {
            get;
        }
    }
}
namespace ObviRix.Reports.T
{
    /// <summary>
    /// Strongly typed access to the localized resources of this assembly
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class LocalizedText
    {
        /// <summary>
        /// Backing field for ResourceManager, filled on its first access.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManagerCache;
        /// <summary>
        /// Stored and returned unchanged by the Culture property.
        /// </summary>
        internal static global::System.Globalization.CultureInfo CurrentCulture;
        internal LocalizedText()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The base name comes from string table entry 11, so the first access here also
                // unpacks the string table if it has not been unpacked yet.
                if (object.ReferenceEquals(ResourceManagerCache, null))
                {
                    global::System.Resources.ResourceManager manager = new global::System.Resources.ResourceManager(global::CompressedStrings.GetString(11), typeof(LocalizedText).Assembly);
                    ResourceManagerCache = manager;
                }
                return ResourceManagerCache;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return CurrentCulture;
            }
            set
            {
                CurrentCulture = value;
            }
        }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class ClientSettings : global::System.Configuration.ApplicationSettingsBase
    {
        public ClientSettings()
        {
        }

        #region Singleton Implementation

        /// <summary>
        /// SettingsBase.Synchronized wraps the instance so its settings can be read and written
        /// from several threads.
        /// </summary>
        internal static ClientSettings Instance = ((ClientSettings)(global::System.Configuration.SettingsBase.Synchronized(new ClientSettings())));
        public static ClientSettings Default
        {
            get
            {
                return Instance;
            }
        }
        #endregion
    }
}
internal class CompressedStrings
{
    // Static fields to hold str data and string offsets
    internal static string[] StringCache;
    internal static byte[] PackedData;
    internal static int[] StringOffsets;
    internal static int DataStart;
    internal static uint[] DecryptKey;
    internal static uint[] EncryptedKeyData;

    public CompressedStrings()
    {
    }

    // Returns the string stored at the given index
    internal static string GetString(int index)
    {
        // The first call builds StringCache; every later call skips this.
        if (StringCache == null) DecompressStrings(index == 1);
        
        // Out-of-range indexes return an empty string, and so does every index when no encrypted
        // data was present and the table is empty.
        if (index < 0 || index >= StringCache.Length)
            return "";
        string text = StringCache[index];
        if (text != null)
            return text;
        
        // Offsets are relative to DataStart, the first byte after the header of count and offsets.
        int offset = StringOffsets[index];
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(PackedData))
        using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream)) {
            stream.Position = offset + DataStart;
            // BinaryReader.ReadString reads a length-prefixed UTF-8 string whose length is encoded
            // in 7-bit groups.
            text = reader.ReadString();
        }
        // Interning makes repeated lookups share one string instance, and the cache avoids reading
        // the stream again.
        text = System.String.Intern(text);
        StringCache[index] = text;
        return text;
    }

    private static void DecompressStrings(bool unused)
    {
        // With no encrypted data, the table stays empty so that GetString returns "" for every
        // index.
        if (EncryptedKeyData == null) {
            StringCache = new string[0];
            return;
        }
        byte[] bytes = new byte[EncryptedKeyData.Length * 4];
        uint[] words = new uint[EncryptedKeyData.Length];
        // Decrypting a copy leaves EncryptedKeyData unchanged.
        System.Buffer.BlockCopy(EncryptedKeyData, 0, words, 0, words.Length * 4);
        
        DecryptBlock(words);
        System.Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);
        
        using (System.IO.MemoryStream compressed = new System.IO.MemoryStream(bytes))
        using (System.IO.Compression.DeflateStream inflater = new System.IO.Compression.DeflateStream(compressed, System.IO.Compression.CompressionMode.Decompress))
        {
            // The inflated stream begins with the payload length in packed form.
            int length = ReadPackedInt(inflater);
            
            PackedData = new byte[length];
            inflater.Read(PackedData, 0, length);
        }
        using (System.IO.MemoryStream data = new System.IO.MemoryStream(PackedData))
        using (System.IO.BinaryReader reader = new System.IO.BinaryReader(data)) {
            // The payload is laid out as a packed count, then that many packed offsets, then the
            // string bodies.
            int count = ReadPackedInt(data);
            StringCache = new string[count];
            StringOffsets = new int[count];
            
            for (int i = 0; i < count; i++)
                StringOffsets[i] = ReadPackedInt(data);
            DataStart = System.Convert.ToInt32(data.Position);
        }
    }

    // Implements the XXTEA decryption algorithm
    private static void DecryptBlock(uint[] block)
    {
        uint[] key = DecryptKey;
        
        uint z, y, sum, e, p, rounds;
        int length = block.Length;
        uint last = (uint)(length - 1);
        z = block[last];

        y = block[0];
        // For example, a 4-word block gets 6 + 13 = 19 rounds; sum starts at 19 times the
        // constant, with wraparound, and counts down to zero.
        rounds = 6 + 52 / (uint)length;
        for (sum = (rounds * 2654435769U); sum != 0; sum -= 2654435769U)
        {
            // e and the low bits of p choose which of the four key words mixes into each step.
            e = (sum >> 2) & 3U;
            for (p = last; p > 0; p--) {
                z = block[p - 1];
                y = block[p] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (key[(p & 3U) ^ e] ^ z));
            }
            z = block[last];
            // p is 0 after the inner loop, so the first word uses key word e.
            y = block[0] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (key[(p & 3U) ^ e] ^ z));
        }
    }

    // Reads a variable length packed integer
    private static int ReadPackedInt(System.IO.Stream stream)
    {
        // A byte with the high bit clear is the whole value; for example, 0x05 gives 5.
        int value = stream.ReadByte();
        // At end of stream the result is -1.
        if (value == -1)
            return -1;
        if ((value & 128) == 0)
            return value;

        // A two-byte form has 0x80 set and 0x40 clear and carries 14 bits; for example, 0x81 0x02
        // gives 0x8102 & 0x3FFF = 258.
        value <<= 8;
        value |= stream.ReadByte();
        if ((value & 16384) == 0)
            return value & 16383;

        // Otherwise four bytes are read and the top three bits are masked off, which leaves a
        // 29-bit value.
        value <<= 8;
        value |= stream.ReadByte();
        value <<= 8;
        value |= stream.ReadByte();
        return value & 536870911;
    }

    // Sets up the decryption key
    internal static void InitializeKey()
    {
        // XXTEA needs a 128-bit key, here as four 32-bit words.
        uint[] key = new uint[4];
        DecryptKey = key;
        key[0] = 0U;
        key[1] = 0U;
        key[2] = 0U;
        key[3] = 0U;
    }
}
