/*
 * Decodes a packed string table once and then serves strings by index from a cache. The first
 * GetString calls LoadStrings, which decrypts a copy of encryptedKey in place with Decrypt under
 * key, inflates it into data, and reads the entry count and offset table with ReadPackedInt. Each
 * string is read from data only when first asked for, then interned and kept in strings.
 */
using System;
using System.IO;
using System.IO.Compression;

public class StringTable
{
    internal static string[] strings;
    internal static byte[] data;
    internal static int[] offsets;
    internal static int dataOffset;
    internal static uint[] key;
    internal static uint[] encryptedKey;

    public static string GetString(int index)
    {
        // When encryptedKey is set, key must already be filled, as InitKey does, because Decrypt
        // indexes it. Without encryptedKey the table is empty and every index returns "".
        if (strings == null)
            LoadStrings(index == 1);
        if (index < 0 || index >= strings.Length)
            return "";
        string value = strings[index];
        if (value != null)
            return value;
        using (MemoryStream stream = new MemoryStream(data))
        using (BinaryReader reader = new BinaryReader(stream))
        {
            // Offsets count from dataOffset, the first byte after the offset table, and each
            // points at a length-prefixed string of the form ReadString expects.
            stream.Position = offsets[index] + dataOffset;
            value = reader.ReadString();
        }
        value = string.Intern(value);
        strings[index] = value;
        return value;
    }

    private static void LoadStrings(bool flag)
    {
        if (encryptedKey == null)
        {
            strings = new string[0];
            return;
        }
        uint[] block = new uint[encryptedKey.Length];
        Buffer.BlockCopy(encryptedKey, 0, block, 0, block.Length * 4);
        Decrypt(block);
        byte[] compressed = new byte[encryptedKey.Length * 4];
        Buffer.BlockCopy(block, 0, compressed, 0, compressed.Length);
        using (MemoryStream input = new MemoryStream(compressed))
        using (DeflateStream inflater = new DeflateStream(input, CompressionMode.Decompress))
        {
            int length = ReadPackedInt(inflater);
            data = new byte[length];
            inflater.Read(data, 0, length);
        }
        using (MemoryStream stream = new MemoryStream(data))
        {
            int count = ReadPackedInt(stream);
            strings = new string[count];
            offsets = new int[count];
            for (int i = 0; i < count; i++)
                offsets[i] = ReadPackedInt(stream);
            dataOffset = Convert.ToInt32(stream.Position);
        }
    }

    private static void Decrypt(uint[] block)
    {
        const uint Delta = 0x9E3779B9u;
        uint[] k = key;
        int count = block.Length;
        uint last = (uint)(count - 1);
        uint z = block[last];
        uint y = block[0];
        // sum falls by Delta each round until it reaches zero, so a 10-word block gets 6 + 52/10 =
        // 11 rounds.
        uint rounds = 6u + 52u / (uint)count;
        for (uint sum = rounds * Delta; sum != 0u; sum -= Delta)
        {
            uint e = (sum >> 2) & 3u;
            uint p = last;
            // Words from last down to 1 are undone using the left neighbour z and the restored
            // right neighbour y, which is word 0 for the last word. Word 0 then wraps round to the
            // last word.
            while (p > 0u)
            {
                z = block[p - 1u];
                block[p] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[(p & 3u) ^ e] ^ z));
                y = block[p];
                p--;
            }
            z = block[last];
            block[0] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4)) ^ ((sum ^ y) + (k[(p & 3u) ^ e] ^ z));
            y = block[0];
        }
    }

    private static int ReadPackedInt(Stream stream)
    {
        int value = stream.ReadByte();
        if (value == -1)
            return -1;
        // One byte is read if the top bit is clear, so 0x05 gives 5. Two bytes are read if the top
        // bits are 10, so 0x81 0x23 gives 291. Otherwise four bytes are read and the top three
        // bits are masked off.
        if ((value & 0x80) == 0)
            return value;
        value = (value << 8) | stream.ReadByte();
        if ((value & 0x4000) == 0)
            return value & 0x3FFF;
        value = (value << 8) | stream.ReadByte();
        value = (value << 8) | stream.ReadByte();
        return value & 0x1FFFFFFF;
    }

    internal static void InitKey()
    {
        key = new uint[] { 0u, 0u, 0u, 0u };
    }
}
