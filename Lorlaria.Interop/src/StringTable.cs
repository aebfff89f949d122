/*
 * Returns strings by index from a blob kept in static fields. The first GetString call runs Load,
 * which decrypts KeyWords with Key, inflates them into Blob and reads a string count and offset
 * table. Later calls read each string once and cache its interned copy in Strings. SetKey must
 * fill Key before that first call.
 */
using System;
using System.IO;
using System.IO.Compression;

internal class StringTable
{
    internal static string[] Strings;
    internal static byte[] Blob;
    internal static int[] Offsets;
    internal static int BlobBase;
    internal static uint[] Key;
    internal static uint[] KeyWords;
    public StringTable()
    {
    }
    internal static string GetString(int index)
    {
        if( Strings == null ) Load( index == 1 );
        // With no KeyWords, Load leaves an empty table, so every index, like any out-of-range one,
        // returns an empty string.
        if( index < 0 || index >= Strings.Length ) return "";
        string value = Strings[ index ];
        if( value != null ) return value;
        int offset = Offsets[ index ];
        using( MemoryStream stream = new MemoryStream( Blob ) ) {
            using( BinaryReader reader = new BinaryReader( stream ) ) {
                // Offsets count from BlobBase, the first byte after the offset table; ReadString
                // reads a length prefix, then the text.
                stream.Position = offset + BlobBase;
                value = reader.ReadString();
            }
        }
        value = String.Intern( value );
        Strings[ index ] = value;
        return value;
    }
    private static void Load( bool first )
    {
        if( KeyWords == null ) {
            Strings = new string[0];
            return;
        }
        byte[] bytes = new byte[ KeyWords.Length * 4 ];
        uint[] words = new uint[ KeyWords.Length ];
        Buffer.BlockCopy( KeyWords, 0, words, 0, words.Length * 4 );
        Decrypt( words );
        // Decrypt works in place on 32-bit words, so the words are decrypted in a copy and then
        // viewed as bytes for inflation.
        Buffer.BlockCopy( words, 0, bytes, 0, bytes.Length );
        using( MemoryStream packed = new MemoryStream( bytes ) ) {
            using( DeflateStream inflater = new DeflateStream( packed, CompressionMode.Decompress ) ) {
                int length = ReadPackedInt( inflater );
                Blob = new byte[ length ];
                inflater.Read( Blob, 0, length );
            }
        }
        using( MemoryStream blobStream = new MemoryStream( Blob ) ) {
            using( BinaryReader blobReader = new BinaryReader( blobStream ) ) {
                int count = ReadPackedInt( blobStream );
                Strings = new string[ count ];
                Offsets = new int[ count ];
                for( int i = 0; i < count; i++ ) Offsets[ i ] = ReadPackedInt( blobStream );
                BlobBase = Convert.ToInt32( blobStream.Position );
            }
        }
    }
    private static void Decrypt( uint[] data )
    {
        uint[] key = Key;
        uint y, z, sum, e, p, rounds;
        int n = data.Length;
        uint last = (uint) ( n - 1 );
        y = data[ last ];
        z = data[ 0 ];
        // Fewer words give more rounds: 4 words give 6 + 52 / 4 = 19 rounds, and 52 words give 7.
        rounds = (uint) ( 6 + 52 / n );
        // The sum starts at rounds times the step, wrapping in uint arithmetic, and drops one step
        // per pass, reaching zero after exactly that many passes.
        for( sum = rounds * 2654435769; sum != 0; sum -= 2654435769 ) {
            e = ( sum >> 2 ) & 3;
            p = last;
            for( ; p > 0; p-- ) {
                y = data[ p - 1 ];
                ref uint current = ref data[ p ];
                z = ( current -= ( ( y >> 5 ^ z << 2 ) + ( z >> 3 ^ y << 4 ) ^ ( sum ^ z ) + ( key[ ( ( p & 3 ) ^ e ) ] ^ y ) ) );
            }
            y = data[ last ];
            ref uint first = ref data[ 0 ];
            z = ( first -= ( ( y >> 5 ^ z << 2 ) + ( z >> 3 ^ y << 4 ) ^ ( sum ^ z ) + ( key[ ( ( p & 3 ) ^ e ) ] ^ y ) ) );
        }
    }
    private static int ReadPackedInt( Stream stream )
    {
        // A byte with the top bit clear holds 0 to 127; a high pair of 10 gives a 14-bit value
        // over two bytes; otherwise four bytes give 29 bits. For example, 0x81 0x02 yields 0x102,
        // which is 258.
        int value = stream.ReadByte();
        if( value == -1 ) return -1;
        if( ( value & 0x80 ) == 0 ) return value;
        value = ( ( value << 8 ) | (int) stream.ReadByte() );
        if( ( value & 0x4000 ) == 0 ) return value & 0x3fff;
        value = ( ( value << 8 ) | (int) stream.ReadByte() );
        value = ( ( value << 8 ) | (int) stream.ReadByte() );
        return ( value & 0x1fffffff );
    }
    internal static void SetKey()
    {
        uint[] key;
        Key = key = new uint[ 4 ];
        key[ 0 ] = 0u;
        key[ 1 ] = 0u;
        key[ 2 ] = 0u;
        key[ 3 ] = 0u;
    }
}
