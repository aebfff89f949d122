/*
 * Keeps an in-memory store of Persistent instances keyed by integer id, with a per-type lookup and
 * secondary indexes on indexed fields, and writes the whole graph to a BinaryWriter or reads it
 * back from a BinaryReader in several format versions. Save assigns ids, then caches and indexes
 * objects. Delete marks an object and everything it owns, then uncaches and unindexes them.
 * SaveGraph writes one header record per object followed by per-object field blobs; from version 3
 * it splits reference fields from the rest and shares identical non-reference blocks by CRC.
 * LoadGraph rebuilds the cache from those records: it reads types with indexed fields at once and
 * leaves others as wrappers that read their fields on first access to Persistent. Field values
 * travel as strings, optionally passed through a fixed character substitution, and are read and
 * written through each declaring type's GetFieldValue and SetFieldValue methods.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace XSimDb
{
	/// <summary>
	/// Two locks are used: _objectCache guards the cache dictionaries, and the instance itself
	/// guards the index dictionaries.
	/// </summary>
	internal class PersistentManager
	{
		/// <summary>
		/// Collects converted array elements across successive LoadField calls for one array field.
		/// It is turned into an array and reset to null when the element with index 0 arrives,
		/// which relies on elements being stored in descending index order.
		/// </summary>
		private List<object> _arrayElements;
		#region Instance Variables
		/// <summary>
		/// Maps exact runtime type to id to wrapper, so FillListByType without descendants reads it
		/// directly; an entry is dropped once its last id is uncached.
		/// </summary>
		private readonly Dictionary<Type, Dictionary<int, PersistentWrapper>> _objectByTypeCache = new Dictionary<Type, Dictionary<int, PersistentWrapper>>();
		/// <summary>
		/// Maps index key (field type full name and field name) to indexed value string to id to
		/// object; ReIndexField fills it and LoadByIndexedField queries it.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, Dictionary<int, Persistent>>> _indexedValues = new Dictionary<string, Dictionary<string, Dictionary<int, Persistent>>>();
		/// <summary>
		/// Ids touched by Save while TrackChanges is on; values are always true, so the dictionary
		/// acts as a set.
		/// </summary>
		private readonly Dictionary<int, bool> _changedIds = new Dictionary<int, bool>();
		/// <summary>
		/// Format version used by SaveGraph and its helpers; 3 and above split reference and
		/// non-reference fields and shrink several header integers to 16 bits.
		/// </summary>
		private readonly int _saveGraphVersion;
		/// <summary>
		/// Last value string indexed per field and object, so a later save can remove the object
		/// from its previous value bucket.
		/// </summary>
		private readonly Dictionary<string, string> _oldIndexValues = new Dictionary<string, string>();
		private readonly Dictionary<int, PersistentWrapper> _objectCache = new Dictionary<int, PersistentWrapper>();
		/// <summary>
		/// Wrappers of deleted objects, kept so LoadSharedFields can still reach a deleted object's
		/// non-reference block when another object points at it.
		/// </summary>
		private readonly Dictionary<int, PersistentWrapper> _unCachedObjects = new Dictionary<int, PersistentWrapper>();
		private readonly TypeManager _typeManager;
		private readonly SimDb _simDb;
		private bool _trackChanges;
		/// <summary>
		/// Version passed to the last LoadGraph call; LoadFieldsFromStream picks the old or compact
		/// field layout from it, including for lazy loads that happen later.
		/// </summary>
		private int _loadGraphVersion;
		/// <summary>
		/// Highest id handed out; it is stored at the start of the graph and restored on load so
		/// that new ids continue after it, e.g. 41 loaded means the next new object gets 42.
		/// </summary>
		private int _lastInstanceId;
		/// <summary>
		/// When set, every field string goes through ScrambleString on write and UnScrambleString
		/// on read, so writer and reader must use the same setting.
		/// </summary>
		private readonly bool _scrambleStrings;
		#endregion

		public PersistentManager(SimDb simDb, bool scrambleStrings, int saveGraphVersion)
		{
			_scrambleStrings = scrambleStrings;
			_simDb = simDb;
			_typeManager = _simDb.TypeManager;
			_saveGraphVersion = saveGraphVersion;
		}

		/// <summary>
		/// Only Save consults this flag.
		/// </summary>
		public bool TrackChanges
		{
			get
			{
				return _trackChanges;
			}
			set
			{
				_trackChanges = value;
			}
		}

		/// <summary>
		/// Returns the live dictionary, so callers see and can change its contents.
		/// </summary>
		public Dictionary<int, bool> ChangedIds
		{
			get
			{
				return _changedIds;
			}
		}

		/// <summary>
		/// Value types other than enums, primitives, Guid, DateTime and Nullable count as structs;
		/// ConvertLoadedField rebuilds them by passing the stored string to a constructor, so such
		/// a type needs a public constructor taking one string.
		/// </summary>
		private static bool IsStruct(FieldTypeInfo field)
		{
			return field.MemberType.Type.IsValueType && !field.MemberType.Type.IsEnum && !field.MemberType.Type.IsPrimitive && field.MemberType.Type != typeof(Guid) && field.MemberType.Type != typeof(DateTime) && !field.MemberType.Type.Name.StartsWith("Nullable");
		}

		/// <summary>
		/// Same test as IsStruct, applied to the element type of an array field.
		/// </summary>
		private static bool IsStructArray(FieldTypeInfo field)
		{
			if (field.MemberType.Type.IsArray)
			{
				Type elementType = field.MemberType.Type.GetElementType();
				return elementType.IsValueType && !elementType.IsEnum && !elementType.IsPrimitive && elementType != typeof(Guid) && elementType != typeof(DateTime) && !elementType.Name.Contains("Nullable");
			}
			return false;
		}

		public void Save(Persistent persistentObj)
		{
			Save(persistentObj, RecurseStyle.None);
		}

		/// <summary>
		/// None saves only the given object; OwnedObjects first collects it and every non-deleted
		/// object reachable through the in-memory owned lists, then saves them as one batch.
		/// </summary>
		public void Save(Persistent persistentObj, RecurseStyle recurseStyle)
		{
			Dictionary<Persistent, object> ownedObjects;
			Persistent[] persistentArray;
			switch (recurseStyle)
			{
				case RecurseStyle.None:
					Save(new[]
					{
						persistentObj
					});
					break;
				case RecurseStyle.OwnedObjects:
					ownedObjects = new Dictionary<Persistent, object>();
					BuildOwnedObjectsInMemoryHashtable(persistentObj, ownedObjects);
					persistentArray = new Persistent[ownedObjects.Keys.Count];
					ownedObjects.Keys.CopyTo(persistentArray, 0);
					Save(persistentArray);
					break;
			}
		}

		/// <summary>
		/// All objects are checked for clones before anything is cached, but SetDatabase has
		/// already run on earlier entries when a later one throws. Caching must come before
		/// indexing because CacheObjects assigns the ids that index keys and buckets use.
		/// </summary>
		public void Save(Persistent[] persistentObjs)
		{
			if (persistentObjs.Length == 0)
			{
				return;
			}
			foreach (Persistent persistentObj in persistentObjs)
			{
				if (persistentObj.IsClone)
				{
					throw new Exception("Can't save a cloned object.");
				}
				persistentObj.SetDatabase(_simDb);
			}
			CacheObjects(persistentObjs);
			IndexObjects(persistentObjs);
			// Saved events fire only after the whole batch is cached and indexed, so handlers can
			// already find batch members by id or indexed value.
			foreach (Persistent persistentObj in persistentObjs)
			{
				if (TrackChanges)
				{
					_changedIds[persistentObj.PersistentId.Value] = true;
				}
				persistentObj.OnSaved(new PersistentEventArgs(persistentObj));
				persistentObj.Database.DoPersistentSaved(persistentObj);
			}
		}

		private void CacheObjects(Persistent[] persistentObjs)
		{
			foreach (Persistent persistentObj in persistentObjs)
			{
                // Deleted objects, and objects whose direct owner is deleted, are not given an id
                // or cached here, and IndexObjects skips them too.
                if (persistentObj.IsDeleted)
                    continue;
                if (persistentObj.Owner != null && persistentObj.Owner.IsDeleted)
                    continue;

				if (!persistentObj.PersistentId.HasValue)
				{
					_lastInstanceId++;
					persistentObj.SetId(_lastInstanceId);
				}
				// A fresh wrapper replaces any existing one for the id.
				CacheObject(new PersistentWrapper(this, persistentObj));
			}
		}

		private void CacheObject(PersistentWrapper pw)
		{
			PersistentWrapper alreadyExistsPw;
			Monitor.Enter(_objectCache);
			try
			{
				// When the id is already cached, the new wrapper takes over the old LoadInfo, so
				// the record's owner id, shared-blob link and loaded flag stay attached to the id.
				if (_objectCache.TryGetValue(pw.PersistentId, out alreadyExistsPw))
				{
					if (alreadyExistsPw != null)
						pw.LoadInfo = alreadyExistsPw.LoadInfo;
				}
				_objectCache[pw.PersistentId] = pw;

				Type type = pw.PersistentType;
				Dictionary<int, PersistentWrapper> instanceCache;
				if (!_objectByTypeCache.TryGetValue(type, out instanceCache))
				{
					instanceCache = new Dictionary<int, PersistentWrapper>();
					_objectByTypeCache[type] = instanceCache;
				}
				instanceCache[pw.PersistentId] = pw;
			}
			finally
			{
				Monitor.Exit(_objectCache);
			}
		}

		private void UnCacheObject(Persistent p)
		{
			// New objects were never cached, so there is nothing to remove.
			if (p.IsNew)
				return;
			Monitor.Enter(_objectCache);
			try
			{
				PersistentWrapper pw;
				if (_objectCache.TryGetValue(p.PersistentId.Value, out pw))
				{
					// Tag drops the object reference, and the wrapper moves to _unCachedObjects so
					// its stream or blob stays reachable for shared non-reference blocks.
					pw.Tag();
					_unCachedObjects[p.PersistentId.Value] = pw;
				}
				_objectCache.Remove(p.PersistentId.Value);
				Dictionary<int, PersistentWrapper> instanceCache;
				if (_objectByTypeCache.TryGetValue(p.GetType(), out instanceCache))
				{
					instanceCache.Remove(p.PersistentId.Value);
					// Empty per-type maps are removed so the type no longer appears at all.
					if (instanceCache.Count == 0)
						_objectByTypeCache.Remove(p.GetType());
				}
			}
			finally
			{
				Monitor.Exit(_objectCache);
			}
		}

		private void IndexObjects(Persistent[] persistentObjs)
		{
			foreach (Persistent persistentObj in persistentObjs)
			{
                if (persistentObj.IsDeleted)
                    continue;
                if (persistentObj.Owner != null && persistentObj.Owner.IsDeleted)
                    continue;
				if (persistentObj.PersistentId.HasValue)
					IndexObject(persistentObj);
			}
		}

		/// <summary>
		/// Returns early when the type has no indexed fields. Otherwise walks from the runtime type
		/// up through BaseTypeInfo, so indexed fields declared on base classes are indexed too.
		/// </summary>
		private void IndexObject(Persistent persistentObj)
		{
			TypeInfo typeInfo = _typeManager.InitializeType(persistentObj.GetType());
			if (!typeInfo.HasIndexedFields)
				return;
			while (typeInfo != null)
			{
				foreach (FieldTypeInfo fti in typeInfo.FieldsByName.Values)
				{
					if (fti.IsIndexedField)
					{
						object val = GetInstanceFieldValue(persistentObj, fti.FieldInfo);
						ReIndexField(fti, val, persistentObj);
					}
				}
				typeInfo = typeInfo.BaseTypeInfo;
			}
		}

		/// <summary>
		/// Unlike IndexObject there is no HasIndexedFields shortcut: every level of the type chain
		/// is walked and each indexed field is removed.
		/// </summary>
		private void UnIndexObject(IID persistentObj)
		{
			TypeInfo typeInfo = _typeManager.InitializeType(persistentObj.GetType());
			while (typeInfo != null)
			{
				foreach (FieldTypeInfo fti in typeInfo.FieldsByName.Values)
				{
					if (fti.IsIndexedField)
						UnIndexField(fti, persistentObj);
				}
				typeInfo = typeInfo.BaseTypeInfo;
			}
		}

		/// <summary>
		/// Removes the object only from the bucket recorded in _oldIndexValues; with no recorded
		/// value nothing happens. Empty buckets are deleted, so a lookup of that value finds no
		/// key.
		/// </summary>
		private void UnIndexField(FieldTypeInfo fti, IID p)
		{
			Monitor.Enter(this);
			try
			{
				string key = BuildOldIndexValuesKey(fti, p);
				string oldValue;
				if (_oldIndexValues.TryGetValue(key, out oldValue))
				{
					_oldIndexValues.Remove(key);
					string indexValuesKey = BuildIndexValuesKey(fti);
					Dictionary<string, Dictionary<int, Persistent>> indexValues;
					if (_indexedValues.TryGetValue(indexValuesKey, out indexValues))
					{
						Dictionary<int, Persistent> objIds;
						if (indexValues.TryGetValue(oldValue, out objIds))
						{
							objIds.Remove(p.PersistentId.Value);
							if (objIds.Count == 0)
								indexValues.Remove(oldValue);
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Example: a string field named Name on object 42 gives "System.String,Name,42". The type
		/// part is the field's own type, not the declaring class, so same-named fields of the same
		/// type on different classes share one index key.
		/// </summary>
		private static string BuildOldIndexValuesKey(FieldTypeInfo fti, IID p)
		{
			return fti.MemberType.Type.FullName + "," + fti.FieldInfo.Name + "," + p.PersistentId.Value;
		}

		private static string BuildIndexValuesKey(FieldTypeInfo fti)
		{
			return fti.MemberType.Type.FullName + "," + fti.FieldInfo.Name;
		}

		/// <summary>
		/// Converts the value to its index string (null becomes XXNULLXX) and returns at once when
		/// it equals the last recorded string. Otherwise it moves the object from the old bucket to
		/// the new one and records the new string. Example: Name changes from Bob to Ann on object
		/// 42, so 42 leaves bucket Bob (deleted if now empty) and joins bucket Ann.
		/// </summary>
		private void ReIndexField(FieldTypeInfo fti, object value, Persistent p)
		{
			Monitor.Enter(this);
			try
			{
				string newValue = ValueToIndexValue(value);
				string key = BuildOldIndexValuesKey(fti, p);
				string oldValue;
				if (_oldIndexValues.TryGetValue(key, out oldValue))
				{
					if (oldValue == newValue)
						return;
				}
				string indexValuesKey = BuildIndexValuesKey(fti);
				Dictionary<string, Dictionary<int, Persistent>> indexValues;
				if (!_indexedValues.TryGetValue(indexValuesKey, out indexValues))
				{
					indexValues = new Dictionary<string, Dictionary<int, Persistent>>();
					_indexedValues[indexValuesKey] = indexValues;
				}
				if (oldValue != null)
				{
					Dictionary<int, Persistent> objIds;
					if (indexValues.TryGetValue(oldValue, out objIds))
					{
						objIds.Remove(p.PersistentId.Value);
						if (objIds.Count == 0)
							indexValues.Remove(oldValue);
					}
				}
				if (newValue != null)
				{
					Dictionary<int, Persistent> objIds;
					if (!indexValues.TryGetValue(newValue, out objIds))
					{
						objIds = new Dictionary<int, Persistent>();
						indexValues[newValue] = objIds;
					}
					objIds[p.PersistentId.Value] = p;
				}
				_oldIndexValues[key] = newValue;
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Writes nothing and leaves nonRefFieldStart at -1 for deleted objects or objects with a
		/// deleted owner. Field values are gathered from the runtime type down through each base
		/// TypeInfo, compared against an instance made with the parameterless constructor.
		/// </summary>
		private void PersistInstanceFields(BinaryWriter writer, Persistent p, TypeInfo typeInfo, out long nonRefFieldStart)
		{
			Persistent defaultObj;
			List<FieldValue> values;
			nonRefFieldStart = -1;
			if (p.IsDeleted)
				return;
			if (p.Owner != null && p.Owner.IsDeleted)
				return;

			defaultObj = (Persistent)typeInfo.Constructor.Invoke(new object[] { });
			values = new List<FieldValue>();
			do
			{
				BuildFieldsValuesForPersistence(p, defaultObj, typeInfo, values);
				typeInfo = typeInfo.BaseTypeInfo;
			} while (typeInfo != null);

			// From version 3 the blob has two sections, each headed by a ushort count: reference
			// fields first, then the others. nonRefFieldStart marks the second count so SaveGraph
			// can measure and share that section; with no non-reference values it stays -1 and the
			// second section is not written at all.
			if (_saveGraphVersion >= 3)
			{
				int refCount = 0;
				foreach (FieldValue fv in values)
				{
					if (fv.IsRefTypeField)
						refCount++;
				}

				// Convert.ToUInt16 throws OverflowException above 65535 fields.
				writer.Write(Convert.ToUInt16(refCount));
				foreach (FieldValue fv in values)
				{
					if (fv.IsRefTypeField)
						WriteFieldValue(writer, fv);
				}

				int nonRefValues = values.Count - refCount;
				if (nonRefValues > 0)
				{
					nonRefFieldStart = writer.BaseStream.Position;
					writer.Write(Convert.ToUInt16(nonRefValues));
					foreach (FieldValue fv in values)
					{
						if (! fv.IsRefTypeField)
							WriteFieldValue(writer, fv);
					}
				}
			}
			else
			{
				// Older versions write a single int count followed by every field in gathered
				// order.
				writer.Write(values.Count);
				foreach (FieldValue fv in values)
				{
					WriteFieldValue(writer, fv);
				}
			}
		}

		/// <summary>
		/// Version 3+ layout: a ushort field id, then for array fields a ushort packing the element
		/// index in the low 14 bits, bit 14 for has-value and bit 15 for the empty-array marker,
		/// and for other fields a bool has-value. Example: element 5 with a value is written as 5 |
		/// 16384 = 16389, and an empty array as 32768. Older versions write int id, int index and
		/// bool has-value. The string, if any, follows.
		/// </summary>
		private void WriteFieldValue(BinaryWriter writer, FieldValue fieldValue)
		{
			if (_saveGraphVersion >= 3)
			{
				writer.Write(Convert.ToUInt16(fieldValue.FieldId));
				if (fieldValue.NeedArrayIndex)
				{
					// ArrayIndex -1 is stored as index 0 plus the marker bit; real indices must
					// stay below 16384 to fit the 14 bits.
					int arrayIndex = fieldValue.ArrayIndex <= -1 ? 0 : fieldValue.ArrayIndex;
					if (fieldValue.ArrayIndex == -1)
						arrayIndex |= 32768;
					if (fieldValue.Value != null)
						arrayIndex |= 16384;
					writer.Write(Convert.ToUInt16(arrayIndex));
				}
				else
					writer.Write(fieldValue.Value != null);
			}
			else
			{
				writer.Write(fieldValue.FieldId);
				writer.Write(Convert.ToInt32(fieldValue.ArrayIndex));
				writer.Write(fieldValue.Value != null);
			}
			if (fieldValue.Value != null)
			{
				string valueStr = fieldValue.Value;
				if (_scrambleStrings)
					valueStr = ScrambleString(valueStr);
				writer.Write(valueStr);
			}
		}

		/// <summary>
		/// Replaces each ASCII letter through a fixed one-to-one substitution and passes every
		/// other character through, so the length is unchanged. UnScrambleString must stay its
		/// exact inverse, or saved strings will not read back.
		/// </summary>
		private static string ScrambleString(string val)
		{
			StringBuilder s = new StringBuilder(val.Length);
			foreach (char c in val)
			{
				switch (c)
				{
					case 'A':
						s.Append('P');
						break;
					case 'B':
						s.Append('D');
						break;
					case 'C':
						s.Append('e');
						break;
					case 'D':
						s.Append('J');
						break;
					case 'E':
						s.Append('W');
						break;
					case 'F':
						s.Append('Q');
						break;
					case 'G':
						s.Append('N');
						break;
					case 'H':
						s.Append('b');
						break;
					case 'I':
						s.Append('G');
						break;
					case 'J':
						s.Append('f');
						break;
					case 'K':
						s.Append('R');
						break;
					case 'L':
						s.Append('j');
						break;
					case 'M':
						s.Append('X');
						break;
					case 'N':
						s.Append('C');
						break;
					case 'O':
						s.Append('k');
						break;
					case 'P':
						s.Append('Z');
						break;
					case 'Q':
						s.Append('a');
						break;
					case 'R':
						s.Append('l');
						break;
					case 'S':
						s.Append('p');
						break;
					case 'T':
						s.Append('s');
						break;
					case 'U':
						s.Append('A');
						break;
					case 'V':
						s.Append('t');
						break;
					case 'W':
						s.Append('u');
						break;
					case 'X':
						s.Append('g');
						break;
					case 'Y':
						s.Append('M');
						break;
					case 'Z':
						s.Append('q');
						break;
					case 'a':
						s.Append('m');
						break;
					case 'b':
						s.Append('r');
						break;
					case 'c':
						s.Append('H');
						break;
					case 'd':
						s.Append('z');
						break;
					case 'e':
						s.Append('O');
						break;
					case 'f':
						s.Append('U');
						break;
					case 'g':
						s.Append('o');
						break;
					case 'h':
						s.Append('n');
						break;
					case 'i':
						s.Append('E');
						break;
					case 'j':
						s.Append('I');
						break;
					case 'k':
						s.Append('c');
						break;
					case 'l':
						s.Append('B');
						break;
					case 'm':
						s.Append('v');
						break;
					case 'n':
						s.Append('V');
						break;
					case 'o':
						s.Append('w');
						break;
					case 'p':
						s.Append('L');
						break;
					case 'q':
						s.Append('x');
						break;
					case 'r':
						s.Append('Y');
						break;
					case 's':
						s.Append('y');
						break;
					case 't':
						s.Append('K');
						break;
					case 'u':
						s.Append('i');
						break;
					case 'v':
						s.Append('T');
						break;
					case 'w':
						s.Append('d');
						break;
					case 'x':
						s.Append('F');
						break;
					case 'y':
						s.Append('S');
						break;
					case 'z':
						s.Append('h');
						break;
					default:
						s.Append(c);
						break;
				}
			}
			return s.ToString();
		}

		/// <summary>
		/// Inverse of ScrambleString's substitution; characters outside the table pass through
		/// unchanged.
		/// </summary>
		private static string UnScrambleString(string val)
		{
			StringBuilder S = new StringBuilder(val.Length);
			foreach (char c in val)
			{
				switch (c)
				{
					case 'P':
						S.Append('A');
						break;
					case 'D':
						S.Append('B');
						break;
					case 'e':
						S.Append('C');
						break;
					case 'J':
						S.Append('D');
						break;
					case 'W':
						S.Append('E');
						break;
					case 'Q':
						S.Append('F');
						break;
					case 'N':
						S.Append('G');
						break;
					case 'b':
						S.Append('H');
						break;
					case 'G':
						S.Append('I');
						break;
					case 'f':
						S.Append('J');
						break;
					case 'R':
						S.Append('K');
						break;
					case 'j':
						S.Append('L');
						break;
					case 'X':
						S.Append('M');
						break;
					case 'C':
						S.Append('N');
						break;
					case 'k':
						S.Append('O');
						break;
					case 'Z':
						S.Append('P');
						break;
					case 'a':
						S.Append('Q');
						break;
					case 'l':
						S.Append('R');
						break;
					case 'p':
						S.Append('S');
						break;
					case 's':
						S.Append('T');
						break;
					case 'A':
						S.Append('U');
						break;
					case 't':
						S.Append('V');
						break;
					case 'u':
						S.Append('W');
						break;
					case 'g':
						S.Append('X');
						break;
					case 'M':
						S.Append('Y');
						break;
					case 'q':
						S.Append('Z');
						break;
					case 'm':
						S.Append('a');
						break;
					case 'r':
						S.Append('b');
						break;
					case 'H':
						S.Append('c');
						break;
					case 'z':
						S.Append('d');
						break;
					case 'O':
						S.Append('e');
						break;
					case 'U':
						S.Append('f');
						break;
					case 'o':
						S.Append('g');
						break;
					case 'n':
						S.Append('h');
						break;
					case 'E':
						S.Append('i');
						break;
					case 'I':
						S.Append('j');
						break;
					case 'c':
						S.Append('k');
						break;
					case 'B':
						S.Append('l');
						break;
					case 'v':
						S.Append('m');
						break;
					case 'V':
						S.Append('n');
						break;
					case 'w':
						S.Append('o');
						break;
					case 'L':
						S.Append('p');
						break;
					case 'x':
						S.Append('q');
						break;
					case 'Y':
						S.Append('r');
						break;
					case 'y':
						S.Append('s');
						break;
					case 'K':
						S.Append('t');
						break;
					case 'i':
						S.Append('u');
						break;
					case 'T':
						S.Append('v');
						break;
					case 'd':
						S.Append('w');
						break;
					case 'F':
						S.Append('x');
						break;
					case 'S':
						S.Append('y');
						break;
					case 'h':
						S.Append('z');
						break;
					default:
						S.Append(c);
						break;
				}
			}
			return S.ToString();
		}

		/// <summary>
		/// Adds FieldValue entries for one level of the type hierarchy: Standard fields as their
		/// ToString text, Reference fields as the target's id, and ReferenceCollection fields as a
		/// comma-separated id list. Referenced objects must already have ids, otherwise an
		/// exception is thrown.
		/// </summary>
		private void BuildFieldsValuesForPersistence(Persistent persistentObj, Persistent defaultObj, TypeInfo typeInfo, ICollection<FieldValue> values)
		{
			foreach (string fieldName in typeInfo.FieldsByName.Keys)
			{
				FieldTypeInfo fti = typeInfo.FieldsByName[fieldName];
				object objFieldValue = GetInstanceFieldValue(persistentObj, fti.FieldInfo);
				object defaultValue = GetInstanceFieldValue(defaultObj, fti.FieldInfo);
				switch (fti.FieldCategory)
				{
					case FieldCategory.Standard:
						if (objFieldValue != defaultValue)
						{
							// Array elements are added from the last index down to 0 because
							// LoadField inserts each at the front and builds the array when index
							// 0 arrives. Example: [a, b, c] is written as 2:c, 1:b, 0:a. A null or
							// empty array becomes a single entry with index -1 and no value.
							if (fti.MemberType.Type.IsArray)
							{
								short arrayIndex = 0;
								List<FieldValue> arrayValues = new List<FieldValue>();
								foreach (object val in (Array)objFieldValue ?? new object[0])
								{
									arrayValues.Add(new FieldValue(fti.Id, arrayIndex, true, val == null ? null : val.ToString(), false));
									arrayIndex++;
								}
								if (arrayIndex == 0)
									values.Add(new FieldValue(fti.Id, -1, true, false));
								else
								{
									for (int i = arrayValues.Count - 1; i >= 0; i--)
										values.Add(arrayValues[i]);
								}
							}
							else
								values.Add(new FieldValue(fti.Id, -1, false, objFieldValue == null ? null : objFieldValue.ToString(), false));
						}
						break;
					case FieldCategory.Reference:
						// A reference with no target writes nothing, so on load the field keeps
						// whatever the constructor set.
						if (objFieldValue != null && ((IReference)objFieldValue).PersistentValue != null)
						{
							Persistent refPersistent = ((IReference)objFieldValue).PersistentValue;
							if (!refPersistent.PersistentId.HasValue)
								throw new Exception("You must call Save on object '" + refPersistent.GetType() + "' before making a reference to it from another object.");
							values.Add(new FieldValue(fti.Id, -1, false, refPersistent.PersistentId.Value.ToString(), true));
						}
						break;
					case FieldCategory.ReferenceCollection:
						// An empty collection is written only when the default instance's
						// collection is non-empty, so loading restores the emptiness instead of
						// the default contents.
						if (objFieldValue != null && (((IReferenceCollection)objFieldValue).Count > 0 || (defaultValue != null && ((IReferenceCollection)defaultValue).Count > 0)))
						{
							foreach (Persistent p in (IReferenceCollection)objFieldValue)
							{
								if (!p.PersistentId.HasValue)
									throw new Exception("You must call Save on object '" + p.GetType() + "' before making a reference to it from another object.");
							}
							// Deleted members are dropped from the id list; e.g. members 3, 8
							// (deleted) and 9 give "3,9".
							string ids = "";
							foreach (Persistent p in (IReferenceCollection)objFieldValue)
							{
								if (!p.IsDeleted)
									ids += p.PersistentId.Value + ",";
							}
							ids = ids.TrimEnd(new[] { ',' });

							values.Add(new FieldValue(fti.Id, -1, false, ids, true));
						}
						break;
				}
			}
		}

		/// <summary>
		/// Returns null for unknown ids and deleted objects. Reading pw.Persistent triggers
		/// ProcessLoadInfo, so the first Load of a lazily read object parses its fields.
		/// </summary>
		public Persistent Load(int id)
		{
			PersistentWrapper pw;
			if (_objectCache.TryGetValue(id, out pw))
				return pw.Persistent.IsDeleted ? null : pw.Persistent;
			return null;
		}

		/// <summary>
		/// Missing or deleted ids are left out, so the result can be shorter than ids.
		/// </summary>
		public Persistent[] Load(int[] ids)
		{
			List<Persistent> result = new List<Persistent>();
			foreach (int id in ids)
			{
				Persistent p = Load(id);
				if (p != null)
					result.Add(p);
			}
			return result.ToArray();
		}

		public List<Persistent> LoadByType(Type type)
		{
			return LoadByType(type, false);
		}

		public List<Persistent> LoadByType(Type type, bool allowDescendants)
		{
			List<Persistent> result = new List<Persistent>();
			FillListByType(type, allowDescendants, result);
			return result;
		}

		public void FillListByType(Type type, IList list)
		{
			FillListByType(type, false, list);
		}

		/// <summary>
		/// With allowDescendants every cached wrapper is tested by type without forcing a load, and
		/// only matches are loaded through pw.Persistent; otherwise only the exact-type map is
		/// read.
		/// </summary>
		public void FillListByType(Type type, bool allowDescendants, IList list)
		{
			Monitor.Enter(_objectCache);
			try
			{
				if (allowDescendants)
				{
					foreach (PersistentWrapper pw in _objectCache.Values)
					{
						if (pw.PersistentType == type || pw.PersistentType.IsSubclassOf(type))
						{
							if (pw.Persistent != null)
								list.Add(pw.Persistent);
						}
					}
				}
				else
				{
					Dictionary<int, PersistentWrapper> instanceCache;
					if (_objectByTypeCache.TryGetValue(type, out instanceCache))
					{
						foreach (PersistentWrapper pw in instanceCache.Values)
						{
							if (pw.Persistent != null)
								list.Add(pw.Persistent);
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(_objectCache);
			}
		}

		/// <summary>
		/// Loaded is set before any reading, so nested calls for the same wrapper, for example
		/// through Load or references during initialization, return without reading again. Order:
		/// construct the object, read the reference section, read its own non-reference section
		/// when it has one, then any shared section named by SharedBlobPid, then attach the owner
		/// and run DoPostLoadInitialization.
		/// </summary>
		private void ProcessLoadInfo(PersistentWrapper pw)
		{
			if (pw.LoadInfo != null && !pw.LoadInfo.Loaded)
			{
				pw.LoadInfo.Loaded = true;
				if (pw.Persistent == null)
					pw.ConstructPersistent();
				LoadFieldsFromStream(pw, pw.LoadInfo.Reader);
				if (pw.LoadInfo.NonRefLength > 0)
					LoadFieldsFromStream(pw, pw.LoadInfo.NonRefReader);
				LoadSharedFields(pw);
				if (pw.Persistent != null)
				{
					if (pw.LoadInfo.OwnerId > -1)
						pw.Persistent.Owner = Load(pw.LoadInfo.OwnerId);
					pw.Persistent.DoPostLoadInitialization(_simDb);
				}
			}
		}

		/// <summary>
		/// Arrays convert by element type. Guid uses its string constructor, structs a one-string
		/// constructor, enums Enum.Parse, Nullable types their underlying type with XXNULLXX as
		/// null, and everything else Convert.ChangeType. Any exception yields null, so a value that
		/// no longer parses leaves the field null instead of failing the load.
		/// </summary>
		private static object ConvertLoadedField(FieldTypeInfo field, string fieldValue)
		{
			try
			{
				Type type = field.MemberType.Type;
				if (type.IsArray)
					type = type.GetElementType();
				if (type.FullName == "System.Guid")
					return new Guid(fieldValue);
				if (IsStruct(field) || IsStructArray(field))
					return Activator.CreateInstance(type, new object[] { fieldValue });
				if (type.IsEnum)
					return Enum.Parse(type, fieldValue);
				if (type.Name.StartsWith("Nullable"))
				{
					if (fieldValue == "XXNULLXX")
						return null;
					Type[] genericTypes = type.GetGenericArguments();
					return Convert.ChangeType(fieldValue, genericTypes[0], null);
				}
				return Convert.ChangeType(fieldValue, type, null);
			}
			catch
			{
				return null;
			}
		}

		// This is not restricted to just an instance field, it can construct arrays using elementIndex.
		private void LoadField(Persistent result, TypeInfo typeInfo, FieldTypeInfo field, string fieldValue, int elementIndex)
		{
			// With a non-null field the loop body runs once.
			do
			{
				if (field != null)
				{
					switch (field.FieldCategory)
					{
						case FieldCategory.Standard:
							if (field.MemberType.Type.IsArray)
							{
								// Index -1 is the empty-array marker written by
								// BuildFieldsValuesForPersistence and gives a zero-length array.
								if (elementIndex == -1)
									SetInstanceFieldValue(result, field.FieldInfo, Array.CreateInstance(field.MemberType.Type.GetElementType(), 0));
								else
								{
									if (_arrayElements == null)
										_arrayElements = new List<object>();
									_arrayElements.Insert(0, ConvertLoadedField(field, fieldValue));
									// Index 0 is the last element written, so the array is
									// complete here; _arrayElements is reset for the next array
									// field.
									if (elementIndex == 0)
									{
										Array arr = Array.CreateInstance(field.MemberType.Type.GetElementType(), _arrayElements.Count);
										for (int i = 0; i < _arrayElements.Count; i++)
											arr.SetValue(_arrayElements[i], i);
										SetInstanceFieldValue(result, field.FieldInfo, arr);
										_arrayElements = null;
									}
								}
							}
							else
								SetInstanceFieldValue(result, field.FieldInfo, ConvertLoadedField(field, fieldValue));
							break;
						case FieldCategory.Reference:
							// The reference object is built empty and only given the id and this
							// manager; the target is not resolved here.
							IReference r = (IReference)field.MemberType.Constructor.Invoke(new object[] { });
							r.SetIdAndManager(Convert.ToInt32(fieldValue), this);
							SetInstanceFieldValue(result, field.FieldInfo, r);
							break;
						case FieldCategory.ReferenceCollection:
							IReferenceCollection list = (IReferenceCollection)field.MemberType.Constructor.Invoke(new object[] { });
							List<int> arr2 = new List<int>();
							// Empty entries are dropped, so an empty string yields an empty
							// collection.
							foreach (string val in fieldValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
								arr2.Add(Convert.ToInt32(val));
							list.SetIdsAndManager(arr2.ToArray(), this);
							SetInstanceFieldValue(result, field.FieldInfo, list);
							break;
					}
				}
				else
				{
					typeInfo = typeInfo.BaseTypeInfo;
				}
			}
			while (typeInfo != null && field == null);
		}

		/// <summary>
		/// The object is flagged deleted before its owned tree is collected, so
		/// BuildOwnedObjectsInMemoryHashtable leaves it out of the set and the loop handles only
		/// its owned objects. Owned objects get OnDeleted before the object itself.
		/// </summary>
		public void Delete(Persistent persistentObj)
		{
			persistentObj.InternalIsDeleted = true;
			UnCacheObject(persistentObj);
			UnIndexObject(persistentObj);
			Dictionary<Persistent, object> ownedObjects = new Dictionary<Persistent, object>();
			BuildOwnedObjectsInMemoryHashtable(persistentObj, ownedObjects);
			foreach (Persistent p in ownedObjects.Keys)
			{
				p.InternalIsDeleted = true;
				UnCacheObject(p);
				UnIndexObject(p);
				p.OnDeleted(new PersistentEventArgs(p));
			}
			persistentObj.OnDeleted(new PersistentEventArgs(persistentObj));
		}

		/// <summary>
		/// Depth-first walk over _ownedObjectsInMemory; the ContainsKey check stops repeat visits
		/// to an object already added. Deleted objects are not added, and deleted children are not
		/// descended into.
		/// </summary>
		public void BuildOwnedObjectsInMemoryHashtable(Persistent owner, Dictionary<Persistent, object> ownedObjects)
		{
			if (!ownedObjects.ContainsKey(owner))
			{
				if (!owner.InternalIsDeleted)
					ownedObjects.Add(owner, null);
				foreach (Persistent ownedObjectInMemory in owner._ownedObjectsInMemory)
				{
					if (!ownedObjectInMemory.InternalIsDeleted)
						BuildOwnedObjectsInMemoryHashtable(ownedObjectInMemory, ownedObjects);
				}
			}
		}

		/// <summary>
		/// Version 1 has its own eager reader. Later versions read a fixed-size header record per
		/// object, then the field blobs in the same order.
		/// </summary>
		internal void LoadGraph(int version, BinaryReader reader, bool canKeepReader, Dictionary<int, TypeInfo> loadedTypes)
		{
			_loadGraphVersion = version;
			if (version == 1)
			{
				LoadV1Graph(reader, loadedTypes);
				return;
			}

			_lastInstanceId = reader.ReadInt32();
			int persistentObjsCount = reader.ReadInt32();
			List<PersistentWrapper> allLoads = new List<PersistentWrapper>(persistentObjsCount);
			List<PersistentWrapper> preloads = new List<PersistentWrapper>();
			for (int i = 0; i < persistentObjsCount; i++)
			{
				int persistentId = reader.ReadInt32();
				int ownerId = reader.ReadInt32();
				// Type id is a ushort from version 3 and an int before it.
				int typeId = version >= 3 ? reader.ReadUInt16() : reader.ReadInt32();
				int fileBlobLength;
				int nonRefBlobLength;
				int sharedBlobPid;
				// Version 4 stores the non-reference length in 3 little-endian bytes, version 3 in
				// a ushort; older formats have no split and no shared blob. Example: bytes 0x70
				// 0x11 0x01 give 112 + 17 * 256 + 1 * 65536 = 70000.
				if (version >= 4)
				{
					fileBlobLength = reader.ReadUInt16();
					byte[] buffer = reader.ReadBytes(3);
					nonRefBlobLength = buffer[0] | buffer[1] << 8 | buffer[2] << 16;
					sharedBlobPid = reader.ReadInt32();
				}
				else if (version >= 3)
				{
					fileBlobLength = reader.ReadUInt16();
					nonRefBlobLength = reader.ReadUInt16();
					sharedBlobPid = reader.ReadInt32();
				}
				else
				{
					fileBlobLength = reader.ReadInt32();
					nonRefBlobLength = 0;
					sharedBlobPid = -1;
				}
				TypeInfo typeInfo = loadedTypes[typeId];
				// From version 3 types with indexed fields are always preloaded, since only
				// preloaded objects are indexed below; older files store the flag in the record.
				bool doPreload = version >= 3 ? typeInfo.HasIndexedFields : reader.ReadBoolean();
				PersistentWrapper pw;
				if (doPreload)
				{
					// Preloaded objects are constructed now, with id and database set, so their
					// blobs can be read in the pass below.
					Persistent preloadedObj = (Persistent)typeInfo.Constructor.Invoke(new object[] { });
					preloadedObj.SetId(persistentId);
					preloadedObj.SetDatabase(_simDb);
					pw = new PersistentWrapper(this, preloadedObj);
				}
				else
					pw = new PersistentWrapper(this, persistentId, typeInfo);
				// Preloaded objects, and callers that keep the reader, get a StreamLoad that
				// re-seeks the shared reader. Otherwise each blob is copied into a BlobLoad, so
				// later lazy loads do not need the reader.
				if (canKeepReader || doPreload)
					pw.LoadInfo = new StreamLoad
					{
						Reader = reader,
						Length = fileBlobLength,
						Preload = doPreload,
						TypeInfo = typeInfo,
						OwnerId = ownerId,
						NonRefLength = nonRefBlobLength,
						SharedBlobPid = sharedBlobPid
					};
				else
					pw.LoadInfo = new BlobLoad
					{
						Length = fileBlobLength,
						Preload = false,
						TypeInfo = typeInfo,
						OwnerId = ownerId,
						NonRefLength = nonRefBlobLength,
						SharedBlobPid = sharedBlobPid
					};
				allLoads.Add(pw);
				if (doPreload)
					preloads.Add(pw);
				// Wrappers are cached before any blob is read, so the owner and shared-blob
				// lookups below can find every record.
				CacheObject(pw);
			}

			// Blobs follow the header records back to back, and pos tracks the start of the
			// current one. Preloaded blobs are parsed in place and pos moves by what was read; for
			// lazy StreamLoads pos moves by Length + NonRefLength without reading, and BlobLoads
			// copy that many bytes.
			long pos = reader.BaseStream.Position;
			for (int i = 0; i < persistentObjsCount; i++)
			{
				PersistentWrapper pw = allLoads[i];
				if (pw.LoadInfo.Preload)
				{
					pw.LoadInfo.Loaded = true;
					reader.BaseStream.Position = pos;
					((StreamLoad)pw.LoadInfo).Start = pos;
					LoadFieldsFromStream(pw, reader);
					if (((StreamLoad)pw.LoadInfo).NonRefLength > 0)
						LoadFieldsFromStream(pw, reader);
					pos = reader.BaseStream.Position;
				}
				else
				{
					if (pw.LoadInfo is StreamLoad)
					{
						((StreamLoad)pw.LoadInfo).Start = pos;
						pos += ((StreamLoad)pw.LoadInfo).Length + ((StreamLoad)pw.LoadInfo).NonRefLength;
					}
					else if (pw.LoadInfo is BlobLoad)
					{
						reader.BaseStream.Position = pos;
						((BlobLoad)pw.LoadInfo).Blob = reader.ReadBytes(((BlobLoad)pw.LoadInfo).Length + ((BlobLoad)pw.LoadInfo).NonRefLength);
						pos = reader.BaseStream.Position;
					}
				}
			}

			// Shared sections are read only after this loop because they are read through another
			// record's LoadInfo, whose Start is set above.
			foreach (PersistentWrapper pw in preloads)
				LoadSharedFields(pw);

			// Indexing follows the shared sections because indexed field values may come from
			// them.
			foreach (PersistentWrapper pw in preloads)
				IndexObject(pw.Persistent);

			// Owners are resolved from the cache after all records exist; an unloaded owner is
			// loaded by owner.Persistent.
			foreach (PersistentWrapper pw in preloads)
			{
				if (pw.LoadInfo.OwnerId > -1)
				{
					PersistentWrapper owner;
					if (_objectCache.TryGetValue(pw.LoadInfo.OwnerId, out owner))
						pw.Persistent.Owner = owner.Persistent;
				}
				pw.Persistent.DoPostLoadInitialization(_simDb);
			}
			_typeManager.ClearTypes();
		}

		/// <summary>
		/// Reads another record's non-reference section into this object when SharedBlobPid names
		/// one, looking first in the live cache and then among deleted wrappers. The source's
		/// LoadInfo must still be present.
		/// </summary>
		private void LoadSharedFields(PersistentWrapper pw)
		{
			PersistentWrapper owner;
			if (pw.LoadInfo.SharedBlobPid > -1 && (_objectCache.TryGetValue(pw.LoadInfo.SharedBlobPid, out owner) || _unCachedObjects.TryGetValue(pw.LoadInfo.SharedBlobPid, out owner)))
			{
				if (owner.LoadInfo != null)
					LoadFieldsFromStream(pw, owner.LoadInfo.NonRefReader);
			}
		}

		/// <summary>
		/// Version 1 records hold id, type id and fields inline. Each object is built, filled,
		/// cached and indexed at once, and post-load initialization runs over the whole cache at
		/// the end. Unknown field ids are skipped.
		/// </summary>
		private void LoadV1Graph(BinaryReader reader, IDictionary<int, TypeInfo> loadedTypes)
		{
			_lastInstanceId = reader.ReadInt32();
			int persistentObjsCount = reader.ReadInt32();
			for (int i = 0; i < persistentObjsCount; i++)
			{
				int persistentId = reader.ReadInt32();
				int typeId = reader.ReadInt32();
				TypeInfo typeInfo = loadedTypes[typeId];
				Persistent persistentObj = (Persistent)typeInfo.Constructor.Invoke(new object[] { });
				persistentObj.SetId(persistentId);
				persistentObj.SetDatabase(_simDb);
				int fieldCount = reader.ReadInt32();
				for (int j = 0; j < fieldCount; j++)
				{
					int fieldId = reader.ReadInt32();
					int elementIndex = reader.ReadInt32();
					bool hasValue = reader.ReadBoolean();
					string value = null;
					if (hasValue)
					{
						value = reader.ReadString();
						if (_scrambleStrings)
							value = UnScrambleString(value);
					}
					FieldTypeInfo field = typeInfo.GetFieldById(fieldId);
					if (field != null)
						LoadField(persistentObj, typeInfo, field, value, elementIndex);
				}
				CacheObject(new PersistentWrapper(this, persistentObj));
				IndexObject(persistentObj);
			}
			lock (_objectCache)
			{
				foreach (PersistentWrapper pw in _objectCache.Values)
				{
					pw.Persistent.DoPostLoadInitialization(_simDb);
				}
			}
			_typeManager.ClearTypes();
		}

		/// <summary>
		/// Reads one section: a field count (int before version 3, ushort from 3) and that many
		/// field entries. From version 3 the field must exist on the record's TypeInfo, since
		/// whether it is an array decides if a packed index or a bool follows; older entries carry
		/// both, and unknown ids are skipped.
		/// </summary>
		private void LoadFieldsFromStream(PersistentWrapper pw, BinaryReader reader)
		{
			int fieldCount = _loadGraphVersion < 3 ? reader.ReadInt32() : reader.ReadUInt16();
			for (int j = 0; j < fieldCount; j++)
			{
				FieldTypeInfo field = null;
				int fieldId;
				int elementIndex;
				bool hasValue;
				if (_loadGraphVersion < 3)
				{
					fieldId = reader.ReadInt32();
					elementIndex = reader.ReadInt32();
					hasValue = reader.ReadBoolean();
				}
				else
				{
					fieldId = reader.ReadUInt16();
					field = pw.LoadInfo.TypeInfo.GetFieldById(fieldId);
					if (field == null)
						throw new Exception("Could not find a field with the stored id.");
					if (field.FieldInfo.FieldType.IsArray)
					{
						int arrayIndex = reader.ReadUInt16();
						// Bit 15 is the empty-array marker, bit 14 is has-value and the low 14
						// bits are the element index, mirroring WriteFieldValue.
						if ((arrayIndex & 32768) == 32768)
							elementIndex = -1;
						else
							elementIndex = arrayIndex & 16383;
						hasValue = (arrayIndex & 16384) == 16384;
					}
					else
					{
						elementIndex = -1;
						hasValue = reader.ReadBoolean();
					}
				}
				string value = null;
				if (hasValue)
				{
					value = reader.ReadString();
					if (_scrambleStrings)
						value = UnScrambleString(value);
				}
				if (field == null)
					field = pw.LoadInfo.TypeInfo.GetFieldById(fieldId);
				if (field != null)
					LoadField(pw.Persistent, pw.LoadInfo.TypeInfo, field, value, elementIndex);
			}
		}

		/// <summary>
		/// Rebuilds type metadata for every live cached object; reading pw.Persistent here loads
		/// any lazy object.
		/// </summary>
		public void InitializeTypes()
		{
			_typeManager.ClearTypes();
			lock (_objectCache)
			{
				foreach (PersistentWrapper pw in _objectCache.Values)
				{
					if (pw.Persistent.IsDeleted)
						continue;
					_typeManager.InitializeType(pw.Persistent.GetType());
				}
			}
		}

		/// <summary>
		/// Layout: last id, object count, a header record per object, then each object's blob.
		/// Header sizes are not known until the blobs are written, so the header area is reserved
		/// first and filled in afterwards.
		/// </summary>
		internal void SaveGraph(BinaryWriter writer)
		{
			writer.Write(_lastInstanceId);
			List<Persistent> pObjs = new List<Persistent>(_objectCache.Count);
			lock (_objectCache)
			{
				foreach (PersistentWrapper pw in _objectCache.Values)
				{
					if (!pw.Persistent.IsDeleted)
						pObjs.Add(pw.Persistent);
				}
			}
			writer.Write(pObjs.Count);
			long infoStart = writer.BaseStream.Position;
			int infoBytes;
			// Record sizes: version 4 is id 4 + owner 4 + type 2 + ref length 2 + non-ref length 3
			// + shared pid 4 = 19 bytes; version 3 uses 2 bytes for the non-ref length, giving 18;
			// older is id, owner, type and length as ints plus a bool, giving 17.
			if (_saveGraphVersion >= 4)
				infoBytes = pObjs.Count * 19;
			else if (_saveGraphVersion >= 3)
				infoBytes = pObjs.Count * 18;
			else
				infoBytes = pObjs.Count * 17;
			// The stream is extended and the position moved past the reserved area so the blobs
			// land after it.
			writer.BaseStream.SetLength(writer.BaseStream.Length + infoBytes);
			writer.BaseStream.Seek(infoBytes, SeekOrigin.Current);

			Dictionary<uint, int> crcs = new Dictionary<uint, int>();
			List<TempIndexInfo> infos = new List<TempIndexInfo>(pObjs.Count);
			foreach (Persistent pObj in pObjs)
			{
				TypeInfo typeInfo = _typeManager.InitializeType(pObj.GetType());
				long fieldCountStart = writer.BaseStream.Position;
				long nonRefFieldStart;
				PersistInstanceFields(writer, pObj, typeInfo, out nonRefFieldStart);
				long end = writer.BaseStream.Position;
				if (_saveGraphVersion >= 3)
				{
					int sharedBlobPid = -1;
					// The reference section runs from the first count to the non-reference start,
					// or to the end when there is none.
					int refLength = (int)((nonRefFieldStart == -1 ? end : nonRefFieldStart) - fieldCountStart);
					int nonRefLength = nonRefFieldStart == -1 ? 0 : (int)(end - nonRefFieldStart);
					if (nonRefFieldStart > -1)
					{
						writer.BaseStream.Position = nonRefFieldStart;
						// Sections are matched by CRC value alone. A match truncates the stream
						// back to the section start and stores length 0, so the bytes just written
						// are discarded.
						uint sum = CRC32.GetCRC(writer.BaseStream);
						if (crcs.TryGetValue(sum, out sharedBlobPid))
						{
							// two objects have identical shared fields, this one will point to the earlier one
							nonRefLength = 0;
							writer.BaseStream.Position = nonRefFieldStart;
							writer.BaseStream.SetLength(writer.BaseStream.Position);
						}
						else
						{
							// The first object with a given CRC becomes the source for later
							// matches.
							crcs[sum] = pObj.PersistentId.Value;
							sharedBlobPid = -1;
						}
					}
					infos.Add(new TempIndexInfo { BlobSize = refLength, NonRefBlobSize = nonRefLength, SharedBlobPid = sharedBlobPid });
				}
				else
				{
					int fileBlobSize = (int)(end - fieldCountStart);
					infos.Add(new TempIndexInfo { BlobSize = fileBlobSize, NonRefBlobSize = 0, SharedBlobPid = -1 });
				}
			}

			// The second pass writes header records into the reserved area in the same order as
			// the blobs; LoadGraph relies on that order to compute each blob's start.
			writer.BaseStream.Seek(infoStart, SeekOrigin.Begin);
			Dictionary<TypeInfo, bool> hasIndexedFields = new Dictionary<TypeInfo, bool>();
			for (int i = 0; i < pObjs.Count; i++)
			{
				Persistent pObj = pObjs[i];
				TypeInfo typeInfo = _typeManager.InitializeType(pObj.GetType());
				writer.Write(pObj.PersistentId.Value);
				// Owner id -1 covers no owner, an owner without an id, and a deleted owner;
				// LoadGraph and IsRootObject treat -1 as a root.
				writer.Write(pObj.Owner != null && pObj.Owner.PersistentId.HasValue && !pObj.Owner.IsDeleted ? pObj.Owner.PersistentId.Value : -1);
				if (_saveGraphVersion >= 3)
					writer.Write(Convert.ToUInt16(typeInfo.Id));
				else
					writer.Write(typeInfo.Id);
				if (_saveGraphVersion < 3)
					writer.Write(infos[i].BlobSize);
				if (_saveGraphVersion >= 4)
				{
					// Convert.ToUInt16 throws OverflowException when the reference section exceeds
					// 65535 bytes.
					writer.Write(Convert.ToUInt16(infos[i].BlobSize));
					// 16777215 is the largest value 3 bytes can hold.
					if (infos[i].NonRefBlobSize > 16777215)
						throw new Exception("NonRefBlobSize too big");

					// Little-endian byte order, matching the reassembly in LoadGraph.
					byte[] buffer =
					{
						(byte) (infos[i].NonRefBlobSize),
						(byte) (infos[i].NonRefBlobSize >> 8),
						(byte) (infos[i].NonRefBlobSize >> 16)
					};
					writer.Write(buffer);
					writer.Write(infos[i].SharedBlobPid);
				}
				else if (_saveGraphVersion >= 3)
				{
					writer.Write(Convert.ToUInt16(infos[i].BlobSize));
					writer.Write(Convert.ToUInt16(infos[i].NonRefBlobSize));
					writer.Write(infos[i].SharedBlobPid);
				}

				// Records before version 3 carry the preload flag; HasIndexedFields is looked up
				// once per TypeInfo.
				if (_saveGraphVersion < 3)
				{
					bool hasIndexedFieldsVal;
					if (!hasIndexedFields.TryGetValue(typeInfo, out hasIndexedFieldsVal))
					{
						hasIndexedFieldsVal = typeInfo.HasIndexedFields;
						hasIndexedFields[typeInfo] = hasIndexedFieldsVal;
					}
					writer.Write(hasIndexedFieldsVal);
				}
			}
			// Returns to the end so later writes follow the blobs.
			writer.BaseStream.Seek(0, SeekOrigin.End);
		}

		/// <summary>
		/// Empties the caches under the cache lock, then the index maps; _lastInstanceId and
		/// _changedIds are left as they are.
		/// </summary>
		internal void ClearCache()
		{
			lock (_objectCache)
			{
				_objectCache.Clear();
				_objectByTypeCache.Clear();
			}
			_unCachedObjects.Clear();
			_indexedValues.Clear();
			_oldIndexValues.Clear();
		}

		/// <summary>
		/// Loaded wrappers match by Owner reference and unloaded ones by stored OwnerId, so a null
		/// owner (id -1) returns root objects. Each match is loaded when it is added.
		/// </summary>
		public IList<Persistent> LoadByOwner(Persistent owner)
		{
			List<Persistent> result = new List<Persistent>();
			lock (_objectCache)
			{
				int id = owner == null ? -1 : owner.PersistentId.HasValue ? owner.PersistentId.Value : -1;

				foreach (PersistentWrapper pw in _objectCache.Values)
				{
					if ((pw.IsLoaded && pw.Persistent.Owner == owner) || (!pw.IsLoaded && pw.LoadInfo != null && pw.LoadInfo.OwnerId == id))
						result.Add(pw.Persistent);
				}
			}
			return result;
		}

		/// <summary>
		/// XXNULLXX makes null a searchable index value, and ConvertLoadedField treats the same
		/// text as null for Nullable fields.
		/// </summary>
		private static string ValueToIndexValue(object value)
		{
			return value != null ? value.ToString() : "XXNULLXX";
		}

		/// <summary>
		/// Finds the field by case-insensitive name in the given type's FieldsByName only and
		/// throws when it is missing or not indexed. Returns the non-deleted objects in the bucket
		/// for the value's index string; e.g. fieldValue 5 looks up bucket "5", and null looks up
		/// XXNULLXX.
		/// </summary>
		public List<Persistent> LoadByIndexedField(Type type, string fieldName, object fieldValue)
		{
			List<Persistent> result = new List<Persistent>();
			bool foundField = false;
			TypeInfo typeInfo = _typeManager.InitializeType(type);
			foreach (FieldTypeInfo fti in typeInfo.FieldsByName.Values)
			{
				if (string.Compare(fti.FieldInfo.Name, fieldName, true, CultureInfo.InvariantCulture) == 0)
				{
					if (fti.IsIndexedField)
					{
						string indexedValue = ValueToIndexValue(fieldValue);
						string indexKey = BuildIndexValuesKey(fti);
						Dictionary<string, Dictionary<int, Persistent>> indexVals;
						if (_indexedValues.TryGetValue(indexKey, out indexVals))
						{
							Dictionary<int, Persistent> persistentObjs;
							if (indexVals.TryGetValue(indexedValue, out persistentObjs))
							{
								foreach (Persistent pObj in persistentObjs.Values)
								{
									if (!pObj.IsDeleted)
										result.Add(pObj);
								}
							}
						}
					}
					else
						throw new Exception("The field is not an indexed field.");
					foundField = true;
					break;
				}
			}
			if (!foundField)
				throw new Exception("The field is not a field specified in the class.");
			return result;
		}

		public object GetInstanceFieldValue(object instance, FieldInfo fi)
		{
			if (instance != null && fi != null)
			{
				try
				{
					// Fields are read and written through the type's GetFieldValue/SetFieldValue
					// methods rather than FieldInfo. Any failure returns null.
					MethodInfo mi = fi.DeclaringType.GetMethod("GetFieldValue", BindingFlags.Instance | BindingFlags.Public);
					return mi.Invoke(instance, new object[] { fi });
				}
				catch
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike GetInstanceFieldValue, errors here are not caught and reach the caller.
		/// </summary>
		public void SetInstanceFieldValue(object instance, FieldInfo fi, object value)
		{
			if (instance != null && fi != null)
			{
				MethodInfo mi = fi.DeclaringType.GetMethod("SetFieldValue", BindingFlags.Instance | BindingFlags.Public);
				mi.Invoke(instance, new[] { fi, value });
			}
		}

		/// <summary>
		/// Keys are copied first because the loop adds entries to the same dictionary. Each id's
		/// owner chain is walked upward; e.g. changed 7, owned by 3, owned by 1, adds 3 and 1. Ids
		/// that Load cannot return add nothing.
		/// </summary>
		public void AddOwnersToChangedIds(Dictionary<int, bool> changedIds)
		{
			int[] keys = new int[changedIds.Count];
			changedIds.Keys.CopyTo(keys, 0);
			foreach (int key in keys)
			{
				Persistent p = Load(key);
				while (p != null)
				{
					changedIds[p.PersistentId.Value] = true;
					p = p.Owner;
				}
			}
		}

		/// <summary>
		/// Roots are picked through IsRootObject without forcing loads, but each root is loaded
		/// when added.
		/// </summary>
		public IEnumerable<Persistent> GetRootObjects()
		{
			List<Persistent> result = new List<Persistent>();
			foreach (PersistentWrapper pw in _objectCache.Values)
			{
				if (pw.IsRootObject)
					result.Add(pw.Persistent);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Holds a copied blob: Length bytes of reference section followed by NonRefLength bytes of
		/// non-reference section. Both readers share one MemoryStream made on first use, positioned
		/// at 0 or at Length.
		/// </summary>
		private class BlobLoad : ILoad
		{
			public byte[] Blob;
			private BinaryReader _reader;
			private Stream _stream;

			public int OwnerId { get; set; }

			public TypeInfo TypeInfo { get; set; }

			public int Length { get; set; }

			public int NonRefLength { get; set; }

			public int SharedBlobPid { get; set; }

			public bool Preload { get; set; }

			public BinaryReader Reader
			{
				get
				{
					PrepareReader();
					_stream.Position = 0;
					return _reader;
				}
			}

			public BinaryReader NonRefReader
			{
				get
				{
					PrepareReader();
					_stream.Position = Length;
					return _reader;
				}
			}

			public bool Loaded { get; set; }

			private void PrepareReader()
			{
				// The lock makes sure concurrent first accesses create only one stream and reader.
				lock (this)
				{
					if (_stream == null)
					{
						_stream = new MemoryStream(Blob);
						_reader = new BinaryReader(_stream);
					}
				}
			}
		}

		/// <summary>
		/// One serialized field entry. ArrayIndex is -1 for non-array fields and for the
		/// empty-array marker; NeedArrayIndex marks array fields so version 3+ writes the packed
		/// index; IsRefTypeField puts the entry in the reference section.
		/// </summary>
		private struct FieldValue
		{
			public readonly short ArrayIndex;
			public readonly int FieldId;
			public readonly bool IsRefTypeField;
			public readonly bool NeedArrayIndex;
			public readonly string Value;

			public FieldValue(int fieldId, short arrayIndex, bool needArrayIndex, bool isRefTypeField)
			{
				FieldId = fieldId;
				ArrayIndex = arrayIndex;
				NeedArrayIndex = needArrayIndex;
				Value = null;
				IsRefTypeField = isRefTypeField;
			}

			public FieldValue(int fieldId, short arrayIndex, bool needArrayIndex, string value, bool isRefTypeField)
			{
				FieldId = fieldId;
				ArrayIndex = arrayIndex;
				NeedArrayIndex = needArrayIndex;
				Value = value;
				IsRefTypeField = isRefTypeField;
			}
		}

		/// <summary>
		/// Cache entry that holds either a live object or just an id and TypeInfo until first
		/// access. Reading Persistent always runs ProcessLoadInfo first, while IsLoaded,
		/// PersistentType, PersistentId and IsRootObject answer without loading.
		/// </summary>
		private class PersistentWrapper
		{
			private readonly int _persistentId;
			private Persistent _persistent;
			private readonly PersistentManager _pm;
			private readonly TypeInfo _typeInfo;
			public ILoad LoadInfo;

			public PersistentWrapper(PersistentManager pm, Persistent p)
			{
				_pm = pm;
				_persistent = p;
			}

			public PersistentWrapper(PersistentManager pm, int persistentId, TypeInfo typeInfo)
			{
				_pm = pm;
				_persistentId = persistentId;
				_typeInfo = typeInfo;
			}

			/// <summary>
			/// Drops the object reference when the object leaves the cache.
			/// </summary>
			internal void Tag()
			{
				_persistent = null;
			}

			public int PersistentId
			{
				get
				{
					return _persistent != null ? _persistent.PersistentId.Value : _persistentId;
				}
			}

			public Persistent Persistent
			{
				get
				{
					_pm.ProcessLoadInfo(this);
					return _persistent;
				}
			}

			public bool IsLoaded
			{
				get
				{
					return _persistent != null;
				}
			}

			public Type PersistentType
			{
				get
				{
					return _persistent != null ? _persistent.GetType() : _typeInfo.Type;
				}
			}

			public bool IsRootObject
			{
				get
				{
					// Live objects use Owner and unloaded ones the stored owner id; with neither,
					// the wrapper counts as a root.
					return _persistent != null ? _persistent.Owner == null : LoadInfo != null ? LoadInfo.OwnerId == -1 : true;
				}
			}

			/// <summary>
			/// Meant for wrappers built from an id and TypeInfo; the type needs a parameterless
			/// constructor.
			/// </summary>
			public void ConstructPersistent()
			{
				_persistent = (Persistent)_typeInfo.Constructor.Invoke(new object[] { });
				_persistent.SetId(_persistentId);
				_persistent.SetDatabase(_pm._simDb);
			}
		}

		/// <summary>
		/// Points into a reader shared with other records. Start is set during LoadGraph; Reader
		/// seeks to Start and NonRefReader to Start + Length on every access, so reads of two
		/// records must not interleave.
		/// </summary>
		private class StreamLoad : ILoad
		{
			public long Start;
			private BinaryReader _reader;

			public int OwnerId { get; set; }

			public TypeInfo TypeInfo { get; set; }

			public int Length { get; set; }

			public int NonRefLength { get; set; }

			public int SharedBlobPid { get; set; }

			public bool Preload { get; set; }

			public BinaryReader Reader
			{
				get
				{
					_reader.BaseStream.Position = Start;
					return _reader;
				}
				set
				{
					_reader = value;
				}
			}

			public BinaryReader NonRefReader
			{
				get
				{
					_reader.BaseStream.Position = Start + Length;
					return _reader;
				}
			}

			public bool Loaded { get; set; }
		}

		/// <summary>
		/// Common view of a record's load state used by ProcessLoadInfo, LoadSharedFields and
		/// LoadByOwner. Length is the reference section size, and NonRefLength the object's own
		/// non-reference size, 0 when there is none or it is shared.
		/// </summary>
		private interface ILoad
		{
			int OwnerId { get; set; }

			TypeInfo TypeInfo { get; set; }

			bool Preload { get; set; }

			BinaryReader Reader { get; }

			BinaryReader NonRefReader { get; }

			bool Loaded { get; set; }

			int SharedBlobPid { get; }

			int Length { get; set; }

			int NonRefLength { get; set; }
		}

		/// <summary>
		/// Sizes and shared pid measured per object in SaveGraph's blob pass and written out in its
		/// header pass.
		/// </summary>
		private struct TempIndexInfo
		{
			public int BlobSize;
			public int NonRefBlobSize;
			public int SharedBlobPid;
		}
	}
}
