/*
 * Turns a definition file into generated source text. BuildCodeFromDefinitions opens the DefFile
 * that sits beside the data file and prints every record and field definition to the console. It
 * then assembles the whole output in a StringBuilder from StringTable fragments, filling them with
 * identifiers, leaf IDs and defaults, and writes the result to a file in codePath named after the
 * data file. Every record, field and value name passes through MakeIdentifier, and the separate
 * passes over the definitions rely on it giving matching names for the same input. The class keeps
 * no state between calls.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

using ValroDex.Compatibility;

namespace DalviLin.Legacy.TreeData
{
	public class Utils
	{
		/// <summary>
		/// Private, so no instance can be created from outside; the class is used only through its
		/// static methods.
		/// </summary>
		private Utils() {}

		// Reduce a name to its letters and digits so that it can be used as an identifier
		private static string MakeIdentifier( string name )
		{
			string result = string.Empty;
			bool hasLetter = false;

			// Every character that char.IsLetterOrDigit rejects, such as spaces and punctuation,
			// is dropped. So "Item #2" becomes "Item2" and "first-name" becomes "firstname";
			// letters and digits from any script are kept.
			foreach ( char c in name )
			{
				if ( char.IsLetterOrDigit( c ) )
				{
					result += c;
					// hasLetter records whether at least one letter survived; a result made only
					// of digits, or an empty one, gets the prefix below.
					if ( char.IsLetter( c ) ) hasLetter = true;
				}
			}

			// A name with no letter, such as "42" or a name made only of punctuation, gets the
			// StringTable 6 text in front. For an empty name the result is that text alone.
			if ( !hasLetter ) result = StringTable.GetString( 6 ) + result;
			// This test runs on the result after any prefix, so it adds the StringTable 7 text
			// only when the result still starts with a number. "2nd" has letters, skips the first
			// prefix and is prefixed here.
			if ( result.Length > 0 && char.IsNumber( result[0] ) ) result = StringTable.GetString( 7 ) + result;

			return result;
		}

		/// <summary>
		/// Returns true once the output file has been written; every failure, including a
		/// WideString field, surfaces as an exception, and there is no path that returns false.
		/// </summary>
		public static bool BuildCodeFromDefinitions( string dataFile, string codePath, string dataNamespace )
		{
			// create the path and filename to which we'll write the code

			String outputFile = Path.Combine( codePath, Path.ChangeExtension( Path.GetFileName( dataFile ), StringTable.GetString( 8 ) ) );

			// The definitions are read from dataFile's path with its extension replaced by the
			// StringTable 0 text, not from dataFile itself. dataFile's own name only supplies the
			// output file name and the namespace identifier. The DefFile stays open until the
			// output file has been written and closed.
			using ( DefFile defFile = new DefFile( Path.ChangeExtension( dataFile, StringTable.GetString( 0 ) ), true ) )
			{
				// dump the data structures in the definition file

				System.Console.WriteLine( StringTable.GetString( 9 ) + dataFile );

				// This console dump only reports; nothing printed here reaches the output file.
				foreach ( RecordDef recordDef in defFile.RecordDefs )
				{
					System.Console.WriteLine( StringTable.GetString( 10 ) + recordDef.Name );

					foreach ( FieldDef fieldDef in recordDef.Fields )
					{
						System.Console.WriteLine( StringTable.GetString( 10 ) + recordDef.Name + StringTable.GetString( 11 ) + fieldDef.Name + StringTable.GetString( 12 ) + fieldDef.FieldType + StringTable.GetString( 13 ) );
						// Listed values are printed for any field that has them, whatever its
						// type, not only for Enumerated fields.
						if ( fieldDef.StringValues.Length > 0 )
						{
							foreach ( string val in fieldDef.StringValues )
							{
								System.Console.WriteLine( StringTable.GetString( 14 ) + val );
							}
						}
						// Only the types named in this switch print a default. Blob, Image,
						// Reference, BidiReference and WideString fields print no default line.
						switch ( fieldDef.FieldType )
						{
							case FieldTypes.Boolean:
								System.Console.WriteLine( StringTable.GetString( 15 ) + fieldDef.BooleanDefault );
								break;
							case FieldTypes.Date:
							case FieldTypes.DateTime:
							case FieldTypes.Time:
								// Date, DateTime and Time share one DateTimeDefault, printed with
								// the StringTable 17 pattern.
								System.Console.WriteLine( StringTable.GetString( 16 ) + fieldDef.DateTimeDefault.ToString( StringTable.GetString( 17 ) ) );
								break;
							case FieldTypes.Enumerated:
							case FieldTypes.ImageIndex:
							case FieldTypes.Integer:
								// Enumerated and ImageIndex fields keep their default in
								// IntegerDefault, like Integer fields.
								System.Console.WriteLine( StringTable.GetString( 18 ) + fieldDef.IntegerDefault );
								break;
							case FieldTypes.Real:
								System.Console.WriteLine( StringTable.GetString( 19 ) + fieldDef.RealDefault );
								break;
							case FieldTypes.String:
								System.Console.WriteLine( StringTable.GetString( 20 ) + fieldDef.StringDefault );
								break;
						}
					}
				}

				// write the generated code file

				using ( FileStream file = new FileStream( outputFile, FileMode.Create, FileAccess.Write, FileShare.None ) )
				{
					// ns is the data file's name without its extension, reduced by MakeIdentifier,
					// and label appends the StringTable 21 text to it. Both feed many formatted
					// fragments below.
					string ns = MakeIdentifier( Path.GetFileNameWithoutExtension( dataFile ) );
					string label = ns + StringTable.GetString( 21 );

					// The text is assembled in memory and written only at the end. The FileStream
					// has already been created with FileMode.Create, so an exception thrown while
					// assembling leaves the output file at zero length.
					StringBuilder sb = new StringBuilder();
					using ( StringWriter output = new StringWriter( sb ) )
					{
						output.Write( StringTable.GetString( 22 ) );
						output.Write( StringTable.GetString( 23 ) );
						output.Write( StringTable.GetString( 24 ) );
						output.Write( StringTable.GetString( 25 ) );

						// dataNamespace is inserted into the output only here.
						output.Write( string.Format( StringTable.GetString( 26 ), dataNamespace ) );

						output.Write( StringTable.GetString( 27 ) );
						output.Write( string.Format( StringTable.GetString( 28 ), label ) );
						output.Write( StringTable.GetString( 29 ) );
						output.Write( StringTable.GetString( 30 ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( StringTable.GetString( 32 ) );
						output.Write( StringTable.GetString( 33 ) );

						// dump the IDs
						foreach ( RecordDef recordDef in defFile.RecordDefs )
						{
							// One ID block per record, in RecordDefs order, pairing the record's
							// identifier with its Leaf.ID. Two records whose names reduce to the
							// same identifier give two blocks with the same name.
							string recordName = MakeIdentifier( recordDef.Name );
							output.Write( string.Format( StringTable.GetString( 34 ), label, recordName ) );
							output.Write( string.Format( StringTable.GetString( 35 ), recordName, recordDef.Leaf.ID ) );
							output.Write( StringTable.GetString( 36 ) );
						}

						output.Write( StringTable.GetString( 37 ) );
						output.Write( StringTable.GetString( 38 ) );
						// Formats 39 and 40 with label are written here and again just before the
						// closing section.
						output.Write( string.Format( StringTable.GetString( 39 ), label ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( string.Format( StringTable.GetString( 40 ), label ) );
						output.Write( StringTable.GetString( 38 ) );
						output.Write( StringTable.GetString( 41 ) );

						int recCounter = 0;
						string csl = string.Empty;
						// Builds one list in which each record contributes its identifier, the
						// StringTable 42 text, its Leaf.ID and the StringTable 43 separator.
						for ( int r = 0; r < defFile.RecordDefs.Count; r++ )
						{
							RecordDef recordDef = (RecordDef)defFile.RecordDefs[r];
							csl += MakeIdentifier( recordDef.Name ) + StringTable.GetString( 42 ) + recordDef.Leaf.ID + StringTable.GetString( 43 );
							if ( recCounter > 0 && recCounter % 10 == 0 && recCounter < defFile.RecordDefs.Count - 1 ) csl += StringTable.GetString( 44 );
						}

						// strip the trailing separator
						if ( csl.Length > 2 ) csl = csl.Remove( csl.Length - 2, 2 );

						// With no records, csl stays empty and nothing is written here.
						output.Write( csl );

						output.Write( StringTable.GetString( 45 ) );
						output.Write( StringTable.GetString( 46 ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( StringTable.GetString( 47 ) );
						output.Write( StringTable.GetString( 38 ) );

						// dump each record data type

						Hashtable commonFields = new Hashtable();

						// Each record gets a type block written in three passes over its fields.
						// Every pass applies MakeIdentifier and the same suffix rule, so a field
						// keeps one name across all three.
						foreach ( RecordDef recordDef in defFile.RecordDefs )
						{
							string recordName = MakeIdentifier( recordDef.Name );
							// Only a record whose identifier equals the StringTable 48 text gets
							// the StringTable 49 header; every other record gets format 50.
							if ( recordName == StringTable.GetString( 48 ) )
								output.Write( string.Format( StringTable.GetString( 49 ), recordName ) );
							else output.Write( string.Format( StringTable.GetString( 50 ), recordName ) );
							output.Write( StringTable.GetString( 31 ) );
							// The record's Leaf.ID is written into its block alongside its
							// identifier, the same ID used in the ID list above.
							output.Write( string.Format( StringTable.GetString( 51 ), recordName, recordDef.Leaf.ID ) );
							output.Write( StringTable.GetString( 52 ) );
							output.Write( string.Format( StringTable.GetString( 53 ), recordName ) );
							output.Write( StringTable.GetString( 31 ) );

							foreach ( FieldDef field in recordDef.Fields )
							{
								String fieldname = MakeIdentifier( field.Name );
								// Common fields go into commonFields under their identifier before
								// any suffix is added. The first record to declare one wins, and a
								// later common field with the same identifier, even of another
								// type, is not added.
								if ( field.IsCommonField && !commonFields.ContainsKey( fieldname ) ) commonFields.Add( fieldname, field );

								// For example, a record Price with a field Price writes that field
								// as Price followed by the StringTable 54 text.
								if ( fieldname == recordName ) fieldname += StringTable.GetString( 54 );	// c# complains: member names can't be the same names as their enclosing type

								// First pass: each type writes its own declaration fragment, then
								// the same trailing fragments 33, 58, 59 and 37 with the field
								// name. Reference and BidiReference share one declaration here but
								// are split in the later passes.
								switch ( field.FieldType )
								{
									case FieldTypes.WideString:
										// The first pass meets a WideString field before the other
										// passes do, so generation stops in the first pass of the
										// first record that has one.
										throw( new Exception( StringTable.GetString( 55 ) ) );
									case FieldTypes.Reference:
									case FieldTypes.BidiReference:

										output.Write( string.Format( StringTable.GetString( 56 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 57 ), fieldname ) );
										output.Write( StringTable.GetString( 33 ) );
										output.Write( string.Format( StringTable.GetString( 58 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 59 ), fieldname ) );
										output.Write( StringTable.GetString( 37 ) );

										break;
									case FieldTypes.Blob:

										output.Write( string.Format( StringTable.GetString( 60 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 61 ), fieldname ) );
										output.Write( StringTable.GetString( 33 ) );
										output.Write( string.Format( StringTable.GetString( 58 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 59 ), fieldname ) );
										output.Write( StringTable.GetString( 37 ) );

										break;
									case FieldTypes.Image:

										output.Write( string.Format( StringTable.GetString( 62 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 63 ), fieldname ) );
										output.Write( StringTable.GetString( 33 ) );
										output.Write( string.Format( StringTable.GetString( 58 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 59 ), fieldname ) );
										output.Write( StringTable.GetString( 37 ) );

										break;
									case FieldTypes.Boolean:

										// bool.ToString gives True or False, which is lowered here
										// to true or false.
										output.Write( string.Format( StringTable.GetString( 64 ), fieldname, field.BooleanDefault.ToString().ToLower() ) );
										output.Write( string.Format( StringTable.GetString( 65 ), fieldname ) );
										output.Write( StringTable.GetString( 33 ) );
										output.Write( string.Format( StringTable.GetString( 58 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 59 ), fieldname ) );
										output.Write( StringTable.GetString( 37 ) );

										break;
									case FieldTypes.Date:
									case FieldTypes.DateTime:
									case FieldTypes.Time:

										// Date, DateTime and Time defaults are written with the
										// StringTable 67 pattern, not the console pattern.
										output.Write( string.Format( StringTable.GetString( 66 ), fieldname, field.DateTimeDefault.ToString( StringTable.GetString( 67 ) ) ) );
										output.Write( string.Format( StringTable.GetString( 68 ), fieldname ) );
										output.Write( StringTable.GetString( 33 ) );
										output.Write( string.Format( StringTable.GetString( 58 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 59 ), fieldname ) );
										output.Write( StringTable.GetString( 37 ) );

										break;
									case FieldTypes.Enumerated:

										// Enumerated fields also receive
										// MakeIdentifier(field.Name) without the suffix, and the
										// label. A field renamed by the suffix still passes its
										// plain name here.
										output.Write( string.Format( StringTable.GetString( 69 ), fieldname, field.IntegerDefault, MakeIdentifier( field.Name ), label ) );
										output.Write( string.Format( StringTable.GetString( 70 ), fieldname, MakeIdentifier( field.Name ), label ) );
										output.Write( StringTable.GetString( 33 ) );
										output.Write( string.Format( StringTable.GetString( 58 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 59 ), fieldname ) );
										output.Write( StringTable.GetString( 37 ) );

										break;
									case FieldTypes.ImageIndex:
									case FieldTypes.Integer:

										output.Write( string.Format( StringTable.GetString( 71 ), fieldname, field.IntegerDefault ) );
										output.Write( string.Format( StringTable.GetString( 72 ), fieldname ) );
										output.Write( StringTable.GetString( 33 ) );
										output.Write( string.Format( StringTable.GetString( 58 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 59 ), fieldname ) );
										output.Write( StringTable.GetString( 37 ) );

										break;
									case FieldTypes.Real:

										output.Write( string.Format( StringTable.GetString( 73 ), fieldname, field.RealDefault ) );
										output.Write( string.Format( StringTable.GetString( 74 ), fieldname ) );
										output.Write( StringTable.GetString( 33 ) );
										output.Write( string.Format( StringTable.GetString( 58 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 59 ), fieldname ) );
										output.Write( StringTable.GetString( 37 ) );

										break;
									case FieldTypes.String:

										output.Write( string.Format( StringTable.GetString( 75 ), fieldname, field.StringDefault ) );
										output.Write( string.Format( StringTable.GetString( 76 ), fieldname ) );
										output.Write( StringTable.GetString( 33 ) );
										output.Write( string.Format( StringTable.GetString( 58 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 59 ), fieldname ) );
										output.Write( StringTable.GetString( 37 ) );

										break;
								}
							}
							// The StringTable 44 text follows the field block only when the record
							// has at least one field; a record with no fields gets none.
							if ( recordDef.Fields.Count > 0 ) output.Write( StringTable.GetString( 44 ) );

							output.Write( string.Format( StringTable.GetString( 77 ), recordName ) );
							output.Write( StringTable.GetString( 33 ) );
							output.Write( StringTable.GetString( 78 ) );
							output.Write( StringTable.GetString( 79 ) );
							output.Write( StringTable.GetString( 33 ) );

							// Second pass over the same fields in the same order, one fragment per
							// field. Unlike the first pass, BidiReference (80) and Reference (89)
							// get separate fragments.
							foreach ( FieldDef field in recordDef.Fields )
							{
								String fieldname = MakeIdentifier( field.Name );
								if ( fieldname == recordName ) fieldname += StringTable.GetString( 54 );	// c# complains: member names can't be the same names as their enclosing type

								switch ( field.FieldType )
								{
									case FieldTypes.WideString:
										throw( new Exception( StringTable.GetString( 55 ) ) );
									case FieldTypes.BidiReference:

										output.Write( string.Format( StringTable.GetString( 80 ), fieldname ) );

										break;
									case FieldTypes.Blob:

										output.Write( string.Format( StringTable.GetString( 81 ), fieldname ) );

										break;
									case FieldTypes.Image:

										output.Write( string.Format( StringTable.GetString( 82 ), fieldname ) );

										break;
									case FieldTypes.Boolean:

										output.Write( string.Format( StringTable.GetString( 83 ), fieldname ) );

										break;
									case FieldTypes.Date:
									case FieldTypes.DateTime:
									case FieldTypes.Time:

										output.Write( string.Format( StringTable.GetString( 84 ), fieldname ) );

										break;
									case FieldTypes.Enumerated:

										// Enumerated is the only type in this pass that writes
										// three fragments; the last again passes the unsuffixed
										// identifier with the label.
										output.Write( string.Format( StringTable.GetString( 85 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 86 ), fieldname ) );
										output.Write( string.Format( StringTable.GetString( 87 ), fieldname, MakeIdentifier( field.Name ), label ) );

										break;
									case FieldTypes.ImageIndex:
									case FieldTypes.Integer:

										output.Write( string.Format( StringTable.GetString( 88 ), fieldname ) );

										break;
									case FieldTypes.Reference:

										output.Write( string.Format( StringTable.GetString( 89 ), fieldname ) );

										break;
									case FieldTypes.Real:

										output.Write( string.Format( StringTable.GetString( 90 ), fieldname ) );

										break;
									case FieldTypes.String:

										output.Write( string.Format( StringTable.GetString( 91 ), fieldname ) );

										break;
								}
							}
							// Same rule as after the first pass: the separator appears only for
							// records with fields.
							if ( recordDef.Fields.Count > 0 ) output.Write( StringTable.GetString( 44 ) );

							output.Write( StringTable.GetString( 92 ) );
							output.Write( StringTable.GetString( 78 ) );
							output.Write( StringTable.GetString( 93 ) );
							output.Write( StringTable.GetString( 33 ) );
							output.Write( StringTable.GetString( 94 ) );
							output.Write( StringTable.GetString( 95 ) );

							// Third pass, again one fragment per field in definition order, using
							// formats 96 to 105.
							foreach ( FieldDef field in recordDef.Fields )
							{
								String fieldname = MakeIdentifier( field.Name );
								if ( fieldname == recordName ) fieldname += StringTable.GetString( 54 );	// c# complains: member names can't be the same names as their enclosing type

								switch ( field.FieldType )
								{
									case FieldTypes.WideString:
										throw( new Exception( StringTable.GetString( 55 ) ) );
									case FieldTypes.BidiReference:

										output.Write( string.Format( StringTable.GetString( 96 ), fieldname ) );

										break;
									case FieldTypes.Blob:

										output.Write( string.Format( StringTable.GetString( 97 ), fieldname ) );

										break;
									case FieldTypes.Image:

										output.Write( string.Format( StringTable.GetString( 98 ), fieldname ) );

										break;
									case FieldTypes.Boolean:

										output.Write( string.Format( StringTable.GetString( 99 ), fieldname ) );

										break;
									case FieldTypes.Date:
									case FieldTypes.DateTime:
									case FieldTypes.Time:

										output.Write( string.Format( StringTable.GetString( 100 ), fieldname ) );

										break;
									case FieldTypes.Enumerated:

										output.Write( string.Format( StringTable.GetString( 101 ), fieldname ) );

										break;
									case FieldTypes.ImageIndex:
									case FieldTypes.Integer:

										output.Write( string.Format( StringTable.GetString( 102 ), fieldname ) );

										break;
									case FieldTypes.Reference:

										output.Write( string.Format( StringTable.GetString( 103 ), fieldname ) );

										break;
									case FieldTypes.Real:

										output.Write( string.Format( StringTable.GetString( 104 ), fieldname ) );

										break;
									case FieldTypes.String:

										output.Write( string.Format( StringTable.GetString( 105 ), fieldname ) );

										break;
								}
							}
							// Same rule again: the separator appears only for records with fields.
							if ( recordDef.Fields.Count > 0 ) output.Write( StringTable.GetString( 44 ) );

							output.Write( StringTable.GetString( 106 ) );
							output.Write( StringTable.GetString( 107 ) );
							output.Write( StringTable.GetString( 108 ) );
							output.Write( StringTable.GetString( 78 ) );
							output.Write( StringTable.GetString( 52 ) );
						}

						// Written once after all record blocks, and only when there is at least
						// one record.
						if ( defFile.RecordDefs.Count > 0 ) output.Write( StringTable.GetString( 44 ) );

						output.Write( StringTable.GetString( 109 ) );
						output.Write( StringTable.GetString( 110 ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( StringTable.GetString( 111 ) );
						output.Write( StringTable.GetString( 33 ) );
						output.Write( StringTable.GetString( 112 ) );
						output.Write( StringTable.GetString( 113 ) );
						output.Write( StringTable.GetString( 114 ) );
						output.Write( StringTable.GetString( 37 ) );
						output.Write( StringTable.GetString( 52 ) );
						output.Write( StringTable.GetString( 115 ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( string.Format( StringTable.GetString( 116 ), label ) );
						output.Write( string.Format( StringTable.GetString( 117 ), label ) );
						output.Write( StringTable.GetString( 33 ) );
						output.Write( StringTable.GetString( 118 ) );
						output.Write( StringTable.GetString( 37 ) );

						// One block per distinct common field. The order follows Hashtable
						// enumeration, not definition order, so these blocks can come out in any
						// order.
						foreach ( FieldDef field in commonFields.Values )
						{
							// Each common-field type writes a header with the plain identifier and
							// a matching closing fragment. Any type not listed, WideString
							// included, throws here.
							switch ( field.FieldType )
							{
								case FieldTypes.Reference:
								case FieldTypes.BidiReference:

									output.Write( string.Format( StringTable.GetString( 119 ), MakeIdentifier( field.Name ) ) );
									output.Write( StringTable.GetString( 33 ) );
									output.Write( StringTable.GetString( 120 ) );
									output.Write( StringTable.GetString( 95 ) );
									output.Write( StringTable.GetString( 121 ) );

									break;
								case FieldTypes.Blob:

									output.Write( string.Format( StringTable.GetString( 122 ), MakeIdentifier( field.Name ) ) );
									output.Write( StringTable.GetString( 33 ) );
									output.Write( StringTable.GetString( 120 ) );
									output.Write( StringTable.GetString( 95 ) );
									output.Write( StringTable.GetString( 123 ) );

									break;
								case FieldTypes.Boolean:

									output.Write( string.Format( StringTable.GetString( 124 ), MakeIdentifier( field.Name ) ) );
									output.Write( StringTable.GetString( 33 ) );
									output.Write( StringTable.GetString( 120 ) );
									output.Write( StringTable.GetString( 95 ) );
									output.Write( StringTable.GetString( 125 ) );

									break;
								case FieldTypes.Date:
								case FieldTypes.DateTime:
								case FieldTypes.Time:

									output.Write( string.Format( StringTable.GetString( 126 ), MakeIdentifier( field.Name ) ) );
									output.Write( StringTable.GetString( 33 ) );
									output.Write( StringTable.GetString( 120 ) );
									output.Write( StringTable.GetString( 95 ) );
									output.Write( StringTable.GetString( 127 ) );

									break;
								case FieldTypes.Enumerated:

									// Enumerated headers and closers also carry the label, in both
									// argument orders.
									output.Write( string.Format( StringTable.GetString( 128 ), MakeIdentifier( field.Name ), label ) );
									output.Write( StringTable.GetString( 33 ) );
									output.Write( StringTable.GetString( 120 ) );
									output.Write( StringTable.GetString( 95 ) );
									output.Write( string.Format( StringTable.GetString( 129 ), label, MakeIdentifier( field.Name ) ) );

									break;
								case FieldTypes.Image:

									output.Write( string.Format( StringTable.GetString( 130 ), MakeIdentifier( field.Name ) ) );
									output.Write( StringTable.GetString( 33 ) );
									output.Write( StringTable.GetString( 120 ) );
									output.Write( StringTable.GetString( 95 ) );
									output.Write( StringTable.GetString( 131 ) );

									break;
								case FieldTypes.ImageIndex:
								case FieldTypes.Integer:

									output.Write( string.Format( StringTable.GetString( 132 ), MakeIdentifier( field.Name ) ) );
									output.Write( StringTable.GetString( 33 ) );
									output.Write( StringTable.GetString( 120 ) );
									output.Write( StringTable.GetString( 95 ) );
									output.Write( StringTable.GetString( 133 ) );

									break;
								case FieldTypes.Real:

									output.Write( string.Format( StringTable.GetString( 134 ), MakeIdentifier( field.Name ) ) );
									output.Write( StringTable.GetString( 33 ) );
									output.Write( StringTable.GetString( 120 ) );
									output.Write( StringTable.GetString( 95 ) );
									output.Write( StringTable.GetString( 135 ) );

									break;
								case FieldTypes.String:

									output.Write( string.Format( StringTable.GetString( 136 ), MakeIdentifier( field.Name ) ) );
									output.Write( StringTable.GetString( 33 ) );
									output.Write( StringTable.GetString( 120 ) );
									output.Write( StringTable.GetString( 95 ) );
									output.Write( StringTable.GetString( 137 ) );

									break;
								default:
									throw( new Exception( StringTable.GetString( 55 ) ) );
							}

							output.Write( StringTable.GetString( 138 ) );
							output.Write( StringTable.GetString( 139 ) );

							// Lists every record that declares a field with the same identifier
							// and the same FieldType. A same-named field of another type, for
							// example Reference against BidiReference, is left out.
							foreach ( RecordDef record in defFile.RecordDefs )
							{
								foreach ( FieldDef rField in record.Fields )
								{
									if ( MakeIdentifier( rField.Name ) == MakeIdentifier( field.Name ) && rField.FieldType == field.FieldType )
									{
										// Each match writes the label with the record's
										// identifier, then a member reference, then the
										// StringTable 143 text.
										output.Write( string.Format( StringTable.GetString( 140 ), label, MakeIdentifier( record.Name ) ) );
										// The identifiers are compared here, as when the declared
										// member got its suffix, so the member name matches.
										if ( MakeIdentifier( record.Name ) == MakeIdentifier( rField.Name ) ) output.Write( string.Format( StringTable.GetString( 141 ), MakeIdentifier( record.Name ), MakeIdentifier( rField.Name ) ) );
										else output.Write( string.Format( StringTable.GetString( 142 ), MakeIdentifier( record.Name ), MakeIdentifier( rField.Name ) ) );

										output.Write( StringTable.GetString( 143 ) );
									}
								}
							}

							output.Write( StringTable.GetString( 144 ) );
							output.Write( StringTable.GetString( 145 ) );
							output.Write( StringTable.GetString( 107 ) );
							output.Write( StringTable.GetString( 146 ) );
							output.Write( StringTable.GetString( 95 ) );
							output.Write( StringTable.GetString( 138 ) );
							output.Write( StringTable.GetString( 139 ) );

							// The second scan repeats the same matching with formats 147 and 148,
							// so both scans list the same records in the same order.
							foreach ( RecordDef record in defFile.RecordDefs )
							{
								foreach ( FieldDef rField in record.Fields )
								{
									if ( MakeIdentifier( rField.Name ) == MakeIdentifier( field.Name ) && rField.FieldType == field.FieldType )
									{
										output.Write( string.Format( StringTable.GetString( 140 ), label, MakeIdentifier( record.Name ) ) );
										// Same suffix test as in the first scan, so the member
										// name again matches the one declared with the suffix.
										if ( MakeIdentifier( record.Name ) == MakeIdentifier( rField.Name ) ) output.Write( string.Format( StringTable.GetString( 147 ), MakeIdentifier( record.Name ), MakeIdentifier( rField.Name ) ) );
										else output.Write( string.Format( StringTable.GetString( 148 ), MakeIdentifier( record.Name ), MakeIdentifier( rField.Name ) ) );

										output.Write( StringTable.GetString( 143 ) );
									}
								}
							}

							output.Write( StringTable.GetString( 144 ) );
							output.Write( StringTable.GetString( 107 ) );
							output.Write( StringTable.GetString( 37 ) );
						}

						output.Write( StringTable.GetString( 38 ) );
						output.Write( string.Format( StringTable.GetString( 149 ), label ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( StringTable.GetString( 52 ) );
						output.Write( string.Format( StringTable.GetString( 150 ), label ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( StringTable.GetString( 52 ) );
						output.Write( StringTable.GetString( 151 ) );
						output.Write( string.Format( StringTable.GetString( 152 ), label ) );
						output.Write( StringTable.GetString( 153 ) );
						output.Write( string.Format( StringTable.GetString( 154 ), label ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( StringTable.GetString( 38 ) );
						output.Write( string.Format( StringTable.GetString( 155 ), label ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( string.Format( StringTable.GetString( 156 ), label ) );
						output.Write( StringTable.GetString( 52 ) );
						output.Write( StringTable.GetString( 151 ) );
						output.Write( string.Format( StringTable.GetString( 157 ), label ) );
						output.Write( StringTable.GetString( 153 ) );

						// dump the enumerations of the enumerated fields, each one once

						ArrayList enumNames = new ArrayList();

						// Enumerations are gathered across all records and written after every
						// record block and common-field block.
						foreach ( RecordDef recordDef in defFile.RecordDefs )
						{
							foreach ( FieldDef field in recordDef.Fields )
							{
								// The StringTable 158 text is appended before MakeIdentifier runs,
								// so only its letters and digits reach enumName. The name is
								// computed for every field but used only for Enumerated ones.
								string enumName = MakeIdentifier( field.Name + StringTable.GetString( 158 ) );
								// Duplicates are removed by name only. A later Enumerated field
								// whose name matches an earlier one is skipped even if its values
								// differ, and an Enumerated field with no values gets no
								// enumeration.
								if ( field.FieldType == FieldTypes.Enumerated && enumNames.IndexOf( enumName ) == -1 && field.StringValues.Length > 0 )
								{
									string enumDecl = StringTable.GetString( 159 ) + enumName + StringTable.GetString( 160 );
									for ( int v = 0; v < field.StringValues.Length; v++ )
									{
										// Each value is reduced by MakeIdentifier and followed by
										// the StringTable 43 separator, as in the record ID list.
										enumDecl = enumDecl + MakeIdentifier( field.StringValues[v] ) + StringTable.GetString( 43 );
										// The StringTable 161 text follows the entries at v = 10,
										// 20, 30 and so on, unless that entry is the last. With 25
										// values it comes after the 11th and 21st.
										if ( v > 0 && v % 10 == 0 && v < field.StringValues.Length - 1 ) enumDecl += StringTable.GetString( 161 );
									}

									// strip the trailing separator
									enumDecl = enumDecl.Remove( enumDecl.Length - 2, 2 );
									// The closing StringTable 162 text is added after the trailing
									// separator has been removed.
									enumDecl += StringTable.GetString( 162 );

									enumNames.Add( enumName );
									// Each enumeration is written as soon as it is built and
									// followed by the StringTable 44 text.
									output.Write( enumDecl + StringTable.GetString( 44 ) );
								}
							}
						}
						// One extra StringTable 44 text after the enumerations, only when at least
						// one was written.
						if ( enumNames.Count > 0 ) output.Write( StringTable.GetString( 44 ) );

						output.Write( string.Format( StringTable.GetString( 39 ), label ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( string.Format( StringTable.GetString( 40 ), label ) );
						output.Write( StringTable.GetString( 38 ) );
						// ns appears directly in the output only in this closing section;
						// elsewhere it is present only inside label.
						output.Write( string.Format( StringTable.GetString( 163 ), label, ns ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( StringTable.GetString( 38 ) );
						output.Write( string.Format( StringTable.GetString( 164 ), label, ns ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( StringTable.GetString( 38 ) );
						output.Write( string.Format( StringTable.GetString( 165 ), label, ns ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( StringTable.GetString( 166 ) );
						output.Write( StringTable.GetString( 33 ) );
						output.Write( string.Format( StringTable.GetString( 167 ), label, ns ) );
						output.Write( StringTable.GetString( 37 ) );
						output.Write( StringTable.GetString( 38 ) );
						output.Write( string.Format( StringTable.GetString( 168 ), label ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( string.Format( StringTable.GetString( 169 ), label ) );
						output.Write( StringTable.GetString( 170 ) );
						output.Write( StringTable.GetString( 171 ) );
						output.Write( StringTable.GetString( 38 ) );
						output.Write( string.Format( StringTable.GetString( 172 ), label ) );
						output.Write( StringTable.GetString( 31 ) );
						output.Write( string.Format( StringTable.GetString( 173 ) ) );
						output.Write( StringTable.GetString( 38 ) );
						output.Write( StringTable.GetString( 151 ) );
						output.Write( StringTable.GetString( 174 ) );
					}

					// BinaryWriter.Write(char[]) encodes the characters with the writer's default
					// UTF-8 encoding, without a byte order mark or length prefix, so the file
					// holds just the text.
					char[] bytes = sb.ToString().ToCharArray();
					// Disposing the BinaryWriter also closes the FileStream; the outer using then
					// disposes it again, which FileStream permits.
					using ( BinaryWriter writer = new BinaryWriter( file ) )
					{
						writer.Write( bytes );
					}
				}
			}

			// Reached only when every step above has finished, after the output file has been
			// closed and the DefFile disposed.
			return true;
		}
	}
}
