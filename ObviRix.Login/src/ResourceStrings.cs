/*
 * Serves strings by index from a packed table that is decrypted and inflated once, then read
 * lazily. The first GetString call runs LoadStrings, which decrypts PackedWords with Key, inflates
 * the result into Blob, and reads the entry count and offset table. Later calls read each string
 * at BlobBase plus its offset and cache the interned result. Key must be filled by InitKey before
 * that first call. If PackedWords is null, Strings becomes empty and every index returns "".
 */
using System;
using System.IO;
using System.IO.Compression;

class ResourceStrings {
	internal static string[] Strings;
	internal static byte[] Blob;
	internal static int[] Offsets;
	internal static int BlobBase;
	internal static uint[] Key;
	internal static uint[] PackedWords;

	internal static string GetString (int n) {
		if (Strings == null) LoadStrings (n == 1);
		if (n < 0 || n >= Strings.Length) return "";
		var s = Strings [n];
		if (s != null) return s;
		int i = Offsets [n];
		using (var stream = new MemoryStream (Blob)) {
			using (var r = new BinaryReader (stream)) {
				// Offsets are relative to the end of the offset table. ReadString reads a
				// 7-bit-encoded length prefix and then the UTF-8 bytes.
				stream.Position = i + BlobBase;
				s = r.ReadString ();
			}
		}

		s = String.Intern (s);
		Strings [n] = s;
		return s;
	}

	static void LoadStrings (bool init) {
		if (PackedWords == null) {
			Strings = new string [0];
			return;
		}
		var temp = new byte [PackedWords.Length * 4];
		var key = new uint[PackedWords.Length];
		Buffer.BlockCopy (PackedWords, 0, key, 0, key.Length * 4);
		BTEA (key);
		Buffer.BlockCopy (key, 0, temp, 0, temp.Length);
		using (var stream = new MemoryStream (temp)) {
			using (var d = new DeflateStream (stream, CompressionMode.Decompress)) {
				int size = ReadInt (d);
				Blob = new byte [size];
				d.Read (Blob, 0, size);
			}
		}
		using (var stream = new MemoryStream (Blob)) {
			using (var r = new BinaryReader (stream)) {
				int len = ReadInt (stream);
				Strings = new string [len];
				Offsets = new int [len];
				for (int i = 0; i < len; ++i)
					Offsets [i] = ReadInt (stream);
				// Marks where string data starts, right after the count and the offset table.
				BlobBase = Convert.ToInt32 (stream.Position);
			}
		}
	}

	static void BTEA (uint[] v) {
		uint y, z, sum;
		unchecked {
			uint delta = 0x9E3779B9;
			var key = Key;
			int length = v.Length;
			int n = length - 1;
			z = v [n];
			y = v [0];
			// With 4 words there are 6 + 52/4 = 19 rounds. The sum starts at 19 × delta and falls
			// by delta each pass until it reaches zero, undoing the rounds in reverse order.
			int rounds = 6 + 52 / length;
			sum = (uint) (rounds * delta);
			do {
				int e = (int)(sum >> 2) & 3;
				int p;
				for (p = n; p > 0; p--) {
					z = v [p - 1];
					y = v [p] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key [p & 3 ^ e] ^ z));
				}
				z = v [n];
				y = v [0] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key [p & 3 ^ e] ^ z));
				sum -= delta;
			} while (sum != 0);
		}
	}

	/// <summary>
	/// Reads a big-endian variable-length integer. A first byte below 0x80 is the value itself. A
	/// 10 prefix takes 14 bits over two bytes, so 0x81 0x02 gives 0x0102 = 258. An 11 prefix takes
	/// 29 bits over four bytes.
	/// </summary>
	static int ReadInt (Stream stream) {
		int b = stream.ReadByte ();
		if (b == -1) return -1;
		if ((b & 0x80) == 0)
			return b;
		b <<= 8; b |= stream.ReadByte ();
		if ((b & 0x4000) == 0)
			return b & 0x3FFF;
		b <<= 8; b |= stream.ReadByte ();
		b <<= 8; b |= stream.ReadByte ();
		return b & 0x1FFFFFFF;
	}

	internal static void InitKey () {
		Key = new uint[4];
		Key [0] = 0x00000000u;
		Key [1] = 0x00000000u;
		Key [2] = 0x00000000u;
		Key [3] = 0x00000000u;
	}
}
