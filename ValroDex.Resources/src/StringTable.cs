/*
 * Serves strings by index from a table held in encryptedData, decoding it lazily on first use. The
 * first Get calls Initialize, which decrypts the words with key, inflates the result into data,
 * and reads a string count plus one offset per string. Later Get calls read a single
 * length-prefixed string at baseOffset plus its offset, then intern and cache it in strings.
 * InitializeKey must have filled key before the first Get whenever encryptedData is set, because
 * Decrypt indexes it directly. All state is static and shared by every caller.
 */
using System;
using System.IO;
using System.IO.Compression;

internal class StringTable
{
    const uint KeyPlaceholder = 0u;

    /// <summary>
    /// Cache of decoded strings; a null entry means that index has not been read from data yet.
    /// </summary>
    internal static string[] strings;
    internal static byte[] data;
    internal static int[] offsets;
    /// <summary>
    /// Stream position just past the offset table, so offsets are relative to the start of the
    /// string bodies.
    /// </summary>
    internal static int baseOffset;
    internal static uint[] key;
    internal static uint[] encryptedData;

    public StringTable()
    {
    }

    internal static string Get(int index)
    {
        // With no encryptedData the table becomes empty, so every index then returns the empty
        // string.
        if (strings == null)
            Initialize(index == 1);
        if (index < 0 || index >= strings.Length)
            return "";
        string value = strings[index];
        if (value != null)
            return value;
        int offset = offsets[index];
        using (MemoryStream stream = new MemoryStream(data))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // BinaryReader.ReadString reads a 7-bit-encoded length prefix followed by UTF-8
                // bytes.
                stream.Position = offset + baseOffset;
                value = reader.ReadString();
            }
        }
        value = string.Intern(value);
        strings[index] = value;
        return value;
    }

    private static void Initialize(bool first)
    {
        if (encryptedData == null)
        {
            strings = new string[0];
            return;
        }
        // The words are reinterpreted as bytes in the machine's byte order before inflating.
        byte[] bytes = new byte[encryptedData.Length * 4];
        uint[] values = new uint[encryptedData.Length];
        Buffer.BlockCopy(encryptedData, 0, values, 0, values.Length * 4);
        Decrypt(values);
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        using (MemoryStream compressed = new MemoryStream(bytes))
        {
            using (DeflateStream deflate = new DeflateStream(compressed, CompressionMode.Decompress))
            {
                // The decompressed payload starts with its own length as a packed int.
                int length = ReadPackedInt(deflate);
                data = new byte[length];
                deflate.Read(data, 0, length);
            }
        }
        using (MemoryStream stream = new MemoryStream(data))
        {
            using (new BinaryReader(stream))
            {
                // Payload layout is a count, then count packed offsets, then the string bodies.
                int count = ReadPackedInt(stream);
                strings = new string[count];
                offsets = new int[count];
                for (int i = 0; i < count; i++)
                    offsets[i] = ReadPackedInt(stream);
                baseOffset = Convert.ToInt32(stream.Position);
            }
        }
    }

    private static void Decrypt(uint[] values)
    {
        uint[] k = key;
        uint z, y, sum, e, p, rounds;
        int n = values.Length;
        uint last = (uint)(n - 1);
        z = values[last];
        y = values[0];
        // For example, 4 words give 6 + 13 = 19 rounds, while 100 or more words give 6.
        rounds = 6u + 52u / (uint)n;
        // This is the XXTEA block decryption: sum starts at rounds times the step and counts down
        // to zero, undoing the encryption rounds in reverse.
        for (sum = rounds * 2654435769u; sum != 0u; sum -= 2654435769u)
        {
            e = (sum >> 2) & 3u;
            // Each word from the last down to index 1 is updated from its left neighbour z and the
            // already-decrypted right neighbour y; word 0 is done afterwards with the last word as
            // its left neighbour.
            for (p = last; p > 0u; p--)
            {
                z = values[p - 1u];
                y = values[p] -= (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (k[(p & 3u) ^ e] ^ z));
            }
            z = values[last];
            y = values[0] -= (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (k[(p & 3u) ^ e] ^ z));
        }
    }

    /// <summary>
    /// Big-endian packed value of 1, 2 or 4 bytes: for example, 0x81 0x02 gives 0x0102 = 258, and
    /// 0xC0 0x00 0x01 0x00 gives 256 after masking to 29 bits; it returns -1 when the stream is
    /// already at its end.
    /// </summary>
    private static int ReadPackedInt(Stream stream)
    {
        int value = stream.ReadByte();
        if (value == -1)
            return -1;
        if ((value & 128) == 0)
            return value;
        value <<= 8;
        value |= stream.ReadByte();
        if ((value & 16384) == 0)
            return value & 16383;
        value <<= 8;
        value |= stream.ReadByte();
        value <<= 8;
        value |= stream.ReadByte();
        return value & 536870911;
    }

    /// <summary>
    /// Decrypt indexes k[0] to k[3], so the key must have exactly four words.
    /// </summary>
    internal static void InitializeKey()
    {
        uint[] k = new uint[4];
        key = k;
        k[0] = KeyPlaceholder;
        k[1] = KeyPlaceholder;
        k[2] = KeyPlaceholder;
        k[3] = KeyPlaceholder;
    }
}
