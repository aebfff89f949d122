/*
 * Builds a lookup table of strings lazily. On the first lookup, encryptedData is decrypted in
 * place with key, inflated with Deflate, and parsed into an entry count, one offset per entry and
 * a string area. Each string is then read on demand at its offset, interned and cached. key must
 * be filled, as InitializeKey does, before that first lookup. If encryptedData is null, the table
 * stays empty and every lookup yields "".
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
public class T
{
	/// <summary>
	/// One cache slot per entry, left null until that entry is first read.
	/// </summary>
	internal static string[] strings;
	internal static byte[] data;
	internal static int[] offsets;
	internal static int dataStart;
	internal static uint[] key;
	internal static uint[] encryptedData;
	/// <summary>
	/// An index outside the table returns "" instead of throwing.
	/// </summary>
	public static string U(int i)
	{
		if (strings == null) Initialize(i == 1);
		if (i < 0 || i >= strings.Length) return "";
		string r = strings[i];
		if (r != null) return r;
		int j = offsets[i];
		using (MemoryStream ms = new MemoryStream(data))
		{
			using (BinaryReader br = new BinaryReader(ms))
			{
				// Offsets are relative to dataStart. ReadString reads a 7-bit-encoded length
				// prefix followed by UTF-8 bytes.
				ms.Position = j + dataStart;
				r = br.ReadString();
			}
		}
		// Interning lets repeated lookups share one instance with any equal string.
		r = string.Intern(r);
		strings[i] = r;
		return r;
	}
	/// <summary>
	/// The table's entry at index, or the caller's own text where the table has none.
	/// </summary>
	public static string _(int index, string text)
	{
		// An entry that is present but empty also falls back to text.
		string r = U(index);
		return r.Length == 0 ? text : r;
	}
	static void Initialize(bool firstCall)
	{
		if (encryptedData == null)
		{
			strings = new string[0];
			return;
		}
		byte[] b = new byte[encryptedData.Length * 4];
		uint[] u = new uint[encryptedData.Length];
		// The data is decrypted in a copy, so encryptedData stays intact. BlockCopy counts in
		// bytes, which is why the lengths are scaled by 4.
		Buffer.BlockCopy(encryptedData, 0, u, 0, u.Length * 4);
		Decrypt(u);
		Buffer.BlockCopy(u, 0, b, 0, b.Length);
		using (MemoryStream ms = new MemoryStream(b))
		{
			using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Decompress))
			{
				// The inflated stream starts with the packed byte length of the table.
				int n = ReadPackedInt(ds);
				data = new byte[n];
				ds.Read(data, 0, n);
			}
		}
		using (MemoryStream ms = new MemoryStream(data))
		{
			using (BinaryReader br = new BinaryReader(ms))
			{
				// The table layout is a packed count, then that many packed offsets, with the
				// strings following immediately after.
				int l = ReadPackedInt(ms);
				strings = new string[l];
				offsets = new int[l];
				for (int i = 0; i < l; i++) offsets[i] = ReadPackedInt(ms);
				dataStart = Convert.ToInt32(ms.Position);
			}
		}
	}
	static void Decrypt(uint[] v)
	{
		uint[] m = key;
		uint w, x, y, z, a, rounds;
		int n = v.Length;
		uint p = (uint)(n - 1);
		w = v[p];
		x = v[0];
		// The round count shrinks as the array grows. For example, n = 4 gives 6 + 13 = 19 rounds,
		// and y steps down from its start value to 0.
		rounds = 6 + 52 / (uint)n;
		for (y = rounds * 2654435769; y != 0; y -= 2654435769)
		{
			z = y >> 2 & 3;
			a = p;
			for (; a > 0; a--)
			{
				w = v[a - 1];
				x = (v[a] -= (w >> 5 ^ x << 2) + (x >> 3 ^ w << 4) ^ (y ^ x) + (m[a & 3 ^ z] ^ w));
			}
			w = v[p];
			x = (v[0] -= (w >> 5 ^ x << 2) + (x >> 3 ^ w << 4) ^ (y ^ x) + (m[a & 3 ^ z] ^ w));
		}
	}
	static int ReadPackedInt(Stream s)
	{
		int i = s.ReadByte();
		if (i == -1) return -1;
		// A first byte below 128 is the value itself. Prefix 10 gives a 14-bit value, so 0x81 0x02
		// yields 0x0102 = 258. Otherwise four bytes give a 29-bit value.
		if ((i & 128) == 0) return i;
		i <<= 8;
		i |= s.ReadByte();
		if ((i & 16384) == 0) return i & 16383;
		i <<= 8;
		i |= s.ReadByte();
		i <<= 8;
		i |= s.ReadByte();
		return i & 536870911;
	}
	internal static void InitializeKey()
	{
		// Decrypt picks key words through an index masked to 0–3, so exactly four words are
		// needed.
		uint[] u = new uint[4];
		key = u;
		u[0] = 0x00000000u;
		u[1] = 0x00000000u;
		u[2] = 0x00000000u;
		u[3] = 0x00000000u;
	}
}
