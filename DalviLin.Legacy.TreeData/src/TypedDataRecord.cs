using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

using ValroDex;
using ValroDex.Compatibility;

namespace DalviLin.Legacy.TreeData
{
	// Base class for all data store records.
	public abstract class TypedDataRecord
	{
		/// <summary>
		/// Every record is created flagged as modified, so a new record counts as changed until a
		/// subclass clears the flag.
		/// </summary>
		protected bool _modified = true;

		/// <summary>
		/// Subclasses read their fields in the same order that Update writes them, because the
		/// store keeps no field tags or offsets between values.
		/// </summary>
		public abstract void Load( BinaryReader reader );
		public abstract bool Update( BinaryWriter writer );

		// *** Loading Utility Functions ***

		protected static void LoadBlobField( BinaryReader reader, MemoryStream target )
		{
			// The target is emptied first, so a size of zero, a negative size or one of 10 MB or
			// more leaves an empty blob; the bytes of a refused blob are skipped.
			target.SetLength( 0 );

			Int32 size = reader.ReadInt32();
			// Sizes of 10485760 bytes (10 MB) or more are refused, and their bytes are
			// skipped so that later fields stay aligned.
			if ( size > 0 && size < 10485760 )
			{
				// We check the size before insisting that the blob resides in memory
				// If we don't limit the size, we could crash a machine trying to assign 2GB to a variable

				byte[] buffer = reader.ReadBytes( size );

				// The length is set to the count asked for, so if the stream ends early the tail
				// stays zero-filled rather than shrinking the blob.
				target.SetLength( size );
				target.Position = 0;
				target.Write( buffer, 0, size );
			}
			else if ( size > 0 ) reader.BaseStream.Seek( size, SeekOrigin.Current );
		}

		protected static void LoadBooleanField( BinaryReader reader, ref bool target )
		{
			target = reader.ReadBoolean();
		}

		protected static void LoadDateTimeField( BinaryReader reader, ref DateTime target )
		{
			// The store keeps dates as the Delphi double form, whole days plus a fraction of a
			// day, and Delphi converts that to a .NET DateTime.
			target = Delphi.ConvertDelphiDateTime( reader.ReadDouble() );
		}

		protected static void LoadIntegerField( BinaryReader reader, ref Int32 target )
		{
			target = reader.ReadInt32();
		}

		protected static void LoadDoubleField( BinaryReader reader, ref double target )
		{
			target = reader.ReadDouble();
		}

		protected static void LoadReferenceField( BinaryReader reader, Reference target )
		{
			// Monodirectional references only really have a Leaf ID

			target.LeafId = reader.ReadInt32();
		}

		protected static void LoadBidiReferenceField( BinaryReader reader, Reference target )
		{
			// Bidirectional references have a referent database name, a leaf ID and a field name

			int size = reader.ReadInt32();
			// A zero or negative length stands for an empty name, and no characters are read for
			// it.
			if ( size > 0 )
			{
				// ReadChars counts characters in the reader's encoding, while the writer puts one
				// byte per character, so both sides agree only on single-byte text.
				char[] rawbytes = reader.ReadChars( size );
				StringBuilder sb = new StringBuilder();
				sb.Append( rawbytes );
				target.ReferentDB = sb.ToString();
			}
			else target.ReferentDB = String.Empty;

			// The leaf ID sits between the two length-prefixed names, so this read has to stay in
			// this place.
			target.LeafId = reader.ReadInt32();

			// The field name follows the same length-prefixed layout as the referent database
			// name.
			size = reader.ReadInt32();
			if ( size > 0 )
			{
				char[] rawbytes = reader.ReadChars( size );
				StringBuilder sb = new StringBuilder();
				sb.Append( rawbytes );
				target.FieldName = sb.ToString();
			}
			else target.FieldName = String.Empty;
		}

		protected static void LoadStringField( BinaryReader reader, ref String target )
		{
			// An out-of-range size leaves the target as it was, so the field keeps its default or
			// its earlier value instead of becoming empty.
			Int32 size = reader.ReadInt32();
			if ( size > 0 && size < 10485760 )
			{
				// We check the size before insisting that the string resides in memory
				// If we don't limit the size, we could crash a machine trying to assign 2GB to a variable

				char[] rawbytes = reader.ReadChars( size );
				StringBuilder sb = new StringBuilder();
				sb.Append( rawbytes );
				target = sb.ToString();
			}
			else if ( size > 0 ) reader.BaseStream.Seek( size, SeekOrigin.Current );
		}

		protected static void LoadImageField( BinaryReader reader, ref Image target )
		{
			int size = reader.ReadInt32();
			// The type code is read only to keep the stream aligned; Image.FromStream works out
			// the format from the bytes.
			reader.ReadInt32();	// discard image type

			// A size of zero leaves the target as it was, and such a record is still followed by
			// its type code.
			if ( size > 0 && size < 10485760 )
			{
				// We check the size before insisting that the image resides in memory
				// If we don't limit the size, we could crash a machine trying to assign 2GB to a variable

				byte[] buffer = reader.ReadBytes( size );
				// The stream is not disposed, since GDI+ needs the source stream to stay open for
				// as long as the Image is in use.
				MemoryStream ms = new MemoryStream( buffer );
				target = Image.FromStream( ms );
			}
			else if ( size > 0 ) reader.BaseStream.Seek( size, SeekOrigin.Current );
		}

		// *** Updating Utility Functions ***

		protected static void UpdateBlobField( BinaryWriter writer, MemoryStream source )
		{
			// Convert.ToInt32 throws once the blob passes Int32.MaxValue bytes, before any byte is
			// written.
			Int32 size = Convert.ToInt32(source.Length);

			writer.Write( size );
			// GetBuffer can be longer than Length, so only the first size bytes are written.
			if ( size > 0 ) writer.Write( source.GetBuffer(), 0, size );
		}

		protected static void UpdateBooleanField( BinaryWriter writer, bool source )
		{
			writer.Write( source );
		}

		protected static void UpdateDateTimeField( BinaryWriter writer, DateTime source )
		{
			double converted = Delphi.ConvertToDelphiDateTime( source );
			writer.Write( converted );
		}

		protected static void UpdateIntegerField( BinaryWriter writer, Int32 source )
		{
			writer.Write( source );
		}

		protected static void UpdateDoubleField( BinaryWriter writer, double source )
		{
			writer.Write( source );
		}

		protected static void UpdateReferenceField( BinaryWriter writer, Reference source )
		{
			// Monodirectional references only really have a Leaf ID

			writer.Write( source.LeafId );
		}

		protected static void UpdateBidiReferenceField( BinaryWriter writer, Reference source )
		{
			// Bidirectional references have a referent database name, a leaf ID and a field name

			int size = source.ReferentDB.Length;
			writer.Write( size );
			if ( size > 0 )
			{
				byte[] rawbytes = new byte[size];
				// Convert.ToByte throws on a character above 255, so only Latin-1 text can be
				// stored, and the length prefix then counts bytes.
				for ( int i = 0; i < size; i++ ) rawbytes[i] = Convert.ToByte( source.ReferentDB[i] );

				writer.Write( rawbytes );
			}

			writer.Write( source.LeafId );

			size = source.FieldName.Length;
			writer.Write( size );
			if ( size > 0 )
			{
				byte[] rawbytes = new byte[size];
				for ( int i = 0; i < size; i++ ) rawbytes[i] = Convert.ToByte(source.FieldName[i]);

				writer.Write( rawbytes );
			}
		}

		protected static void UpdateStringField( BinaryWriter writer, String source )
		{
			Int32 size = source.Length;
			writer.Write( size );
			if ( size > 0 )
			{
				byte[] rawbytes = new byte[size];
				// One byte per character is written, to match the length prefix and
				// LoadStringField; a character above 255 throws an OverflowException.
				for ( int i = 0; i < size; i++ ) rawbytes[i] = Convert.ToByte(source[i]);

				writer.Write( rawbytes );
			}
		}

		protected static void UpdateImageField( BinaryWriter writer, Image source )
		{
			if (source is Bitmap)
			{
				MemoryStream ms = new MemoryStream();

				int type = 0;
				Bitmap bitmap = source as Bitmap;
				// Formats are compared with Equals, which compares by GUID, because RawFormat
				// hands back a new instance each time.
				if (bitmap.RawFormat.Equals( ImageFormat.Bmp ) || bitmap.RawFormat.Equals( ImageFormat.MemoryBmp ))
				{
					source.Save( ms, ImageFormat.Bmp );
					type = 1;
				}
				else if (bitmap.RawFormat.Equals( ImageFormat.Jpeg ))
				{
					source.Save( ms, ImageFormat.Jpeg );
					type = 2;
				}
				else if (bitmap.RawFormat.Equals( ImageFormat.Png ))
				{
					type = 3;
					source.Save( ms, ImageFormat.Png );
				}

				// Any format other than BMP, JPEG or PNG leaves the stream empty with type 0, so a
				// size of 0 and a type of 0 are written.
				Int32 size = Convert.ToInt32(ms.Length);
				writer.Write( size );
				writer.Write( type );
				if ( type > 0 )
				{
					// The image bytes are written only for a known type; for type 0 the size is
					// already 0, so what is written is the same as for an empty image.
					writer.Write( ms.GetBuffer(), 0, size );
				}
			}
			else
			{
				// empty image; write zeroes for size and type

				Int32 v0 = 0;
				// A non-Bitmap image, or null, is stored as a size of 0 followed by a type of 0,
				// which LoadImageField reads back as no image.
				writer.Write( v0 );

				Int32 v1 = 0;
				writer.Write( v1 );
			}
		}
	}
}
