using System;
using System.Collections.Generic;
using System.Reflection;

namespace XSimDb
{
	public class Utilities
	{
		private static readonly Dictionary<string, string> _titleProperties = new Dictionary<string, string>();
		private static readonly Dictionary<string, string> _evalNameProperties = new Dictionary<string, string>();

		#region Creation and Traversal...

		/// <summary>
		/// Roots are the stored objects with no owner.
		/// </summary>
		public static Persistent[] BuildRoots( SimDb db )
		{
			List<Persistent> roots = new List<Persistent>();
			foreach( Persistent persistent in db.LoadByOwner( null ) )
				roots.Add( persistent );

			return roots.ToArray();
		}

		public static object FindObject( Persistent[] roots, List<string> items )
		{
			if ( items.Count > 0 )
			{
				// Compare the 1st item to the root types...
				int depth = 0;
				string pathVal = items[depth].Replace( "][", "@@@" ).Replace( "[", "@@@" ); // Shouldn't have to do this but it seems to be to work around the way we escape when extracting the values
				foreach ( Persistent root in roots )
				{
					string rootVal = root.GetType().Name + "@@@" + GetObjectPathValue( root );
					if ( String.Compare( rootVal.Trim(), pathVal.Trim(), StringComparison.InvariantCultureIgnoreCase ) == 0 )
					{
						if ( items.Count == 1 )
							return root;
						depth++;

						// Walk the types...
						object currentObject = root;
						while ( depth < items.Count && currentObject != null )
						{
							// Compare the next item in the hierarchy...							
							pathVal = items[depth].Replace( "][", "@@@" ).Replace( "[", "@@@" ); // Shouldn't have to do this but it seems to be to work around the way we escape when extracting the values
							// For example, "Accounts: Main#" gives propName "Accounts" and leaves
							// pathVal as "Main#".
							string propName = ExtractPropNameFromPath( ref pathVal );
							Type pathType = currentObject.GetType();
							PropertyInfo pi = null;
							try
							{
								pi = pathType.GetProperty( propName );
							}
							catch ( System.Reflection.AmbiguousMatchException )
							{
								// You can override an ambiguous match exception by specifying a more
								// explicit BindingFlags. Namely, the ones we use to retrieve property
								// values abive with propVal: BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public
								pi = pathType.GetProperty( propName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public );
							}
							if ( pi != null )
							{
								currentObject = pi.GetValue( currentObject, null );
								if ( currentObject != null )
								{
									// A collection step must carry an empty value. The next item
									// then picks the element, so one element costs two items.
									if ( currentObject is IPersistentEnumerator )
									{
										if ( pathVal.Trim().Length == 0 )
										{
											depth++;
											bool itemFound = false;
											if ( depth < items.Count )
											{
												pathVal = items[depth];
												propName = ExtractPropNameFromPath( ref pathVal );
												if ( propName.IndexOf( "#" ) > -1 )
												{
													// This is a placeholder for owned collections since they don't have an eval name,
													// or at least can't be guaranteed to have one...
													int idx = Convert.ToInt32( propName.Split( ' ' )[1] );
													if ( idx < ( (IPersistentEnumerator)currentObject ).Count )
													{
														currentObject = ( (IPersistentEnumerator)currentObject ).GetItem( idx );
														itemFound = true;
													}
												}
												else
												{
													// Otherwise the name part is "prefix-ClassName". The
													// class name must match exactly, while the path
													// value ignores case.
													string plainClassName = propName.Split( '-' )[1];
													foreach ( Persistent item in ( (IPersistentEnumerator)currentObject ) )
													{
														if ( String.Compare( item.GetType().Name, plainClassName ) == 0 )
														{
															string testVal = GetObjectPathValue( item );
															if ( String.Compare( testVal.Trim(), pathVal.Trim(), StringComparison.InvariantCultureIgnoreCase ) == 0 )
															{
																currentObject = item;
																itemFound = true;
																break;
															}
														}
													}
												}
												if ( itemFound )
													depth++;
												else
													return null;
											}
										}
										else
											return null;
									}
									else
									{
										if ( currentObject is Persistent )
										{
											string testVal = GetObjectPathValue( (Persistent)currentObject );
											if ( String.Compare( testVal.Trim(), pathVal.Trim(), StringComparison.InvariantCultureIgnoreCase ) == 0 )
												depth++;
											else
												return null;
										}
										else
											return null;
									}
								}
								else
									return null;
							}
							else
								return null;
						}
						// This is the object reached after the last item, or null when a property
						// value was null.
						return currentObject;
					}
				}
			}
			return null;
		}
		#endregion

		#region Title Property Helpers...

		// Called by the viewer to get the text to display in the tree.
		public static string GetObjectPathValue( Persistent p )
		{
			bool isGenericValue;
			return GetObjectPathValue( p, out isGenericValue );
		}

		/// <summary>
		/// The title takes precedence over the eval name when a type has both, because it is read
		/// second and overwrites propVal. The Name property is used only when both are empty.
		/// </summary>
		public static string GetObjectPathValue( Persistent p, out bool isGenericValue )
		{
			isGenericValue = false;
			Type pType = p.GetType();
			string propVal = null;

			try
			{
				// Get the Eval Name from the current if it's not in a cache...
				if ( _evalNameProperties.ContainsKey( pType.AssemblyQualifiedName ) )
				{
					string propName = _evalNameProperties[pType.AssemblyQualifiedName];
					if ( propName.Length > 0 )
					{
						PropertyInfo evalNamePropInfo = pType.GetProperty( propName );
						if ( evalNamePropInfo != null )
						{
							object propValAsObject = evalNamePropInfo.GetValue( p, null );
							if ( propValAsObject != null )
								propVal = propValAsObject.ToString();
						}
					}
				}
				else
				{
					// Cache the value we're to use as the eval name...
					_evalNameProperties[pType.AssemblyQualifiedName] = String.Empty; // Initialize the cache to save searching if no eval name property is found
					PropertyInfo[] propInfos = pType.GetProperties( BindingFlags.Instance | BindingFlags.Public );
					foreach ( PropertyInfo propInfo in propInfos )
						if ( propInfo.GetCustomAttributes( typeof( EvalNameAttribute ), false ).Length > 0 )
						{
							// If several properties have the attribute, the last one wins.
							_evalNameProperties[pType.AssemblyQualifiedName] = propInfo.Name;
							object propValAsObject = propInfo.GetValue( p, null );
							if ( propValAsObject != null )
								propVal = propValAsObject.ToString();
						}
				}

				// Get the title from the current type...
				if ( _titleProperties.ContainsKey( pType.AssemblyQualifiedName ) )
				{
					// It's in the cache...
					string propName = _titleProperties[pType.AssemblyQualifiedName];
					if ( propName.Length > 0 )
					{
						PropertyInfo titlePropInfo = pType.GetProperty( propName );
						if ( titlePropInfo != null )
						{
							object propValAsObject = titlePropInfo.GetValue( p, null );
							if ( propValAsObject != null )
								propVal = propValAsObject.ToString();
						}
					}
				}
				else
				{
					// Cache the value we're to use as the title...
					_titleProperties[pType.AssemblyQualifiedName] = String.Empty; // Initialize the cache to save searching if no title is found
					PropertyInfo[] propInfos = pType.GetProperties( BindingFlags.Instance | BindingFlags.Public );
					foreach ( PropertyInfo propInfo in propInfos )
						if ( propInfo.GetCustomAttributes( typeof( TitlePropertyAttribute ), false ).Length > 0 )
						{
							_titleProperties[pType.AssemblyQualifiedName] = propInfo.Name;
							object propValAsObject = propInfo.GetValue( p, null );
							if ( propValAsObject != null )
								propVal = propValAsObject.ToString();
						}
				}

				// Fall back on the Name property for generic property names like Assemblies...
				if ( String.IsNullOrEmpty( propVal ) )
				{
					PropertyInfo pi = pType.GetProperty( "Name" );
					if ( pi != null )
					{
						object propValAsObject = pi.GetValue( p, null );
						if ( propValAsObject != null )
							propVal = (string)propValAsObject;
					}
				}
			}
			catch
			{
			}
			string result;
			// For example, a title of "Main" gives "Main#". With no value at all, the result is
			// the type name, such as "Account", and isGenericValue is true.
			if ( !String.IsNullOrEmpty( propVal ) )
				result = propVal + "#"; // Add a marker on the path in case the title changes. Escaping occurs in property setter if isGeneric=false.
			else
			{
				isGenericValue = true;
				result = pType.Name;
			}
			return result;
		}

		// Extract the property name...
		public static string ExtractPropNameFromPath( ref string pathVal )
		{
			// The path must contain ':', or Substring throws. The two characters after ':' are
			// skipped, so the separator is ": ".
			string propName = pathVal.Substring( 0, pathVal.IndexOf( ':' ) );
			int propValStartIdx = pathVal.IndexOf( ':' ) + 2;
			// "Prop:" or "Prop: " alone leaves an empty pathVal.
			pathVal = propValStartIdx < pathVal.Length ? pathVal.Substring( propValStartIdx ) : String.Empty;
			return propName;
		}
		#endregion
	}
}
