/*
 * Hands out strings by index from a table kept as encrypted, deflate-compressed words in static
 * fields. The first Get runs Load, which decrypts a copy of encoded, inflates it into data, and
 * reads a count and an offset for each string. Each string is then read from data on first
 * request, interned and cached in strings. Decrypt reads key, so InitializeKey must run before the
 * first Get whenever encoded is set.
 */
using System;
using System.IO;
using System.IO.Compression;

class StringTable {
  internal static string[] strings;
  internal static byte[] data;
  internal static int[] offsets;
  internal static int baseOffset;
  internal static uint[] key;
  internal static uint[] encoded;
  public StringTable() {}
	internal static string Get(int index){
		if(StringTable.strings==null) {Load(index==1);}
		// An out-of-range index returns an empty string. This includes every index when encoded
		// was null and Load built an empty table.
		if(index < 0 || index >= StringTable.strings.Length) {
			return "";
		}
		string text=StringTable.strings[index];
		if(text != null) {
			return text;
		}
		int offset=StringTable.offsets[index];
		using (MemoryStream memoryStream=new MemoryStream(StringTable.data)) {
			using (BinaryReader binaryReader=new BinaryReader(memoryStream)) {
				// Offsets are relative to baseOffset, the position just past the offset list.
				// ReadString reads a length prefix and then the string's bytes.
				memoryStream.Position=(long)(offset + StringTable.baseOffset);
				text=binaryReader.ReadString();
			}
		}
		// Interning, together with the cache, makes repeated Gets return the same instance.
		text=string.Intern(text);
		StringTable.strings[index]=text;
		return text;
	}
	private static void Load(bool first) {
		if(StringTable.encoded==null) {
			StringTable.strings=new string[0];
			return;
		}
		// Decrypting a copy leaves the static encoded array unchanged. The decrypted words are
		// then copied to bytes in machine byte order.
		byte[] bytes=new byte[StringTable.encoded.Length * 4];
		uint[] words=new uint[StringTable.encoded.Length];
		Buffer.BlockCopy(StringTable.encoded, 0, words, 0, words.Length * 4);
		Decrypt(words);
		Buffer.BlockCopy(words, 0,(bytes), 0, bytes.Length);
		using (MemoryStream memoryStream=new MemoryStream(bytes)) {
			using (DeflateStream deflateStream=new DeflateStream(memoryStream, CompressionMode.Decompress)) {
				int length=ReadPackedInt(deflateStream);
				StringTable.data=new byte[length];
				deflateStream.Read(StringTable.data, 0, length);
			}
		}
		using (MemoryStream memoryStream2=new MemoryStream(StringTable.data)) {
			using (BinaryReader binaryReader=new BinaryReader(memoryStream2)) {
				// data starts with a packed count, followed by that many packed offsets.
				int count=ReadPackedInt(memoryStream2);
				StringTable.strings=new string[count];
				StringTable.offsets=new int[count];
				for(int i=0; i < count; i++) StringTable.offsets[i]=ReadPackedInt(memoryStream2);
				StringTable.baseOffset=Convert.ToInt32(memoryStream2.Position);
			}
		}
	}
	private static void Decrypt(uint[] values) {
		uint[] keyWords=StringTable.key;
		uint z;
		uint y;
		uint sum;
		uint p;
		uint e;
		int n = values.Length;
		uint last=(uint)(n - 1);
		z=values[last];
		y=values[0];
		// For example, n = 4 gives 6 + 13 = 19 rounds, and n = 100 gives 6 rounds. sum starts at
		// rounds times the constant, wrapping modulo 2^32, and reaches zero after exactly that
		// many passes. Each pass updates the words from last to first, using both neighbours and
		// the key word chosen by (p & 3) ^ e.
		uint rounds=6u + 52u / (uint)n;
		sum=rounds * 2654435769u;
		while(sum != 0u) {
			e=(sum >> 2) & 3u;
			p=last;
			while(p > 0u) {
				z=values[p - 1u];
				values[p] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (keyWords[(p & 3u) ^ e] ^ z));
				y=values[p];
			    p--;
			}
			z=values[last];
			values[0] -= ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (keyWords[(p & 3u) ^ e] ^ z));
			y=values[0];
			sum -= 2654435769u;
		}
	}
	/// <summary>
	/// Reads one, two or four bytes. A first byte below 128 is the value itself. If the top bit is
	/// set and the next bit is clear, two bytes give the low 14 bits: 0x81 0x02 gives 0x8102 &amp;
	/// 0x3FFF = 258. Otherwise four bytes give the low 29 bits. End of stream on the first byte
	/// returns -1.
	/// </summary>
	private static int ReadPackedInt(Stream stream) {
		int value=stream.ReadByte();
		if(value == -1) {
			return -1;
		}
		if((value & 128) == 0) {
			return value;
		}
		value <<= 8;
		value|=stream.ReadByte();
		if((value & 16384) == 0) {
			return value & 16383;
		}
		value <<= 8;
		value|=stream.ReadByte();
		value <<= 8;
		value|=stream.ReadByte();
		return value & 536870911;
	}
	/// <summary>
	/// Installs the four key words that Decrypt indexes with values 0 to 3.
	/// </summary>
	internal static void InitializeKey() {
		StringTable.key=new uint[] { 0x00000000u, 0x00000000u, 0x00000000u, 0x00000000u };
	}
}
