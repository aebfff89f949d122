using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace XSimDb
{
	// Goes in Full section because it stores Ids in the TypeInfo's FieldsByName dictionary.
	class TypeManager
	{
		/// <summary>
		/// One counter hands out ids to both types and fields, so no type id equals a field id. It
		/// is written and read with the type table.
		/// </summary>
		int _lastId = 0;
		readonly Dictionary<Type, TypeInfo> _types = new Dictionary<Type, TypeInfo>();

		public TypeManager()
		{
		}

		protected static string GetTypeName(Type type)
		{
			// This is the assembly of the type itself. For a generic type it is the assembly of
			// the generic definition, not of its arguments.
			AssemblyName assemblyName = GetAssemblyName(type);
			if (type.IsGenericType)
			{
				// Handle generic types. For example, the string name for
				// "List<Account>" in XSimFileViewer.exe is "System.Collections.Generic.List`1[
				// [XSimFileViewerPersistentData.Account, XSimFileViewerPersistentData, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]
				// ], mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
				//
				// Build the generic type arguments here...
				string genericTypeArguments = String.Empty;
				foreach (Type genericTypeArgument in type.GetGenericArguments())
				{
					AssemblyName genericTypeArgAssemblyName = GetAssemblyName(genericTypeArgument);
					genericTypeArguments += String.Format(", {0}, {1}", genericTypeArgument.FullName, genericTypeArgAssemblyName.Name);
				}
				genericTypeArguments = genericTypeArguments.TrimStart(',');

				// Then wrap it all up in a type name that includes the generic type arguments...
				type = type.GetGenericTypeDefinition(); // List<Account> -> List<>
				// For example, List<Account> gives "System.Collections.Generic.List`1[
				// Namespace.Account, AssemblyName], mscorlib". TrimStart removes only the comma,
				// so a space stays after "[".
				return String.Format("{0}[{1}], {2}", type.FullName, genericTypeArguments, assemblyName.Name);
			}
			else
				return String.Format("{0}, {1}", type.FullName, assemblyName.Name);
		}

		private static AssemblyName GetAssemblyName(Type type)
		{
			string fullName = type.FullName;

			// A closed generic FullName holds "[[Arg, Assembly, Version=...]]". This keeps the
			// text after the last "[[", then the part before the first comma. The returned name is
			// that of the assembly the type is defined in.
			if (fullName.Contains("[["))
				fullName = fullName.Remove(0, fullName.LastIndexOf("[[") + 1).Replace("]]", ""); // eg System.Collections.Generic.List`1[[XSimFileViewerPersistentData.Account -> XSimFileViewerPersistentData.Account
			if (fullName.Contains(","))
				fullName = fullName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]; // Remove trailing generic stuff: Everything after the 1st ','

			return type.Assembly.GetName();
		}

		protected int? RetrieveTypeId(Type type)
		{
			TypeInfo typeInfo;
			_types.TryGetValue(type, out typeInfo);
			return typeInfo != null ? (int?)typeInfo.Id : null;
		}

		protected static int? RetrieveFieldId(TypeInfo typeInfo, string fieldName)
		{
			FieldTypeInfo fieldTypeInfo;
			if (typeInfo.FieldsByName.TryGetValue(fieldName, out fieldTypeInfo))
				return fieldTypeInfo.Id;

			return null;
		}

		public TypeInfo InitializeType(Type type)
		{
			TypeInfo typeInfo;

			// The early return also ends recursion for types that contain themselves, because the
			// descriptor is added to _types before its fields are walked.
			if (_types.TryGetValue(type, out typeInfo))
				return typeInfo;

			// Create a new type descriptor.
			_lastId++;
			typeInfo = new TypeInfo(_lastId, type);
			_types.Add(type, typeInfo);

			// Value types, strings and Reference<>/ReferenceCollection<> wrappers get no field
			// table. Their content is handled by category, not by fields.
			if (!type.IsValueType && !type.IsPrimitive && type != typeof(string) &&
				 !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Reference<>)) &&
				 !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ReferenceCollection<>)))
			{
				InitializeFields(typeInfo);
			}

			// Handle the base class.
			if (type.BaseType != null && type.BaseType != typeof(object) && type.BaseType != typeof(ValueType))
				typeInfo._baseTypeInfo = InitializeType(type.BaseType);

			return typeInfo;
		}

		private void InitializeFields(TypeInfo typeInfo)
		{
			// Must be DeclaredOnly because its essentially using a hash table to store fields and an overridden field will
			// hash to the same index as the base class version. Currently its solved by only picking up the field info
			// for the most derived class field but its not a good fix since base class fields are still stored for each
			// derived instance even if overridden.
			FieldInfo[] fieldInfos = typeInfo.Type.GetFields(BindingFlags.Instance | BindingFlags.Public |
																			 BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			foreach (FieldInfo fieldInfo in fieldInfos)
			{
				// Readonly, NonPersistent and delegate fields are never given ids or stored.
				if (fieldInfo.IsInitOnly)
					continue;

				if (fieldInfo.GetCustomAttributes(typeof(NonPersistentAttribute), false).Length > 0)
					continue;

				if (fieldInfo.FieldType.IsSubclassOf(typeof(Delegate)))
					continue;

				// Call InitializeType() which initializes _types with a descriptor
				// for this object and recursively all objects that this object
				// contains.
				//
				// The first time we encounter the object type, we create the type descriptor.
				// For subsequent instances of the object, we simply
				// continue with the same descriptor (even if the loaded descriptor is different
				// from the existing one).
				TypeInfo fieldTypeInfo = InitializeType(fieldInfo.FieldType);

				// A field already present in FieldsByName keeps its id. Only fields seen for the
				// first time take the next counter value.
				int? fieldId = RetrieveFieldId(typeInfo, fieldInfo.Name);
				if (fieldId == null)
				{
					_lastId++;
					fieldId = _lastId;
				}

				// Save the data...
				FieldCategory category = FieldCategory.Standard;
				if (fieldInfo.FieldType.IsGenericType && fieldInfo.FieldType.GetGenericTypeDefinition() == typeof(Reference<>))
					category = FieldCategory.Reference;
				if (fieldInfo.FieldType.IsGenericType && fieldInfo.FieldType.GetGenericTypeDefinition() == typeof(ReferenceCollection<>))
					category = FieldCategory.ReferenceCollection;
				// A later call for the same name replaces the entry but keeps its id.
				typeInfo.FieldsByName[fieldInfo.Name] = new FieldTypeInfo((int)fieldId, fieldInfo, fieldTypeInfo, typeInfo.Id, category);
			}
		}

		public TypeInfo GetTypeByName(string typeName)
		{
			Type type = SafeGetType(typeName);
			if (type == null)
				return null;
			
			return InitializeType(type);
		}

		public Type SafeGetType(string typeName)
		{
			// Names without a comma that Type.GetType cannot resolve return null here and are not
			// tried again.
			Type type = Type.GetType(typeName, false);
			if (type == null)
			{
				// Try again, stripping out version info first. This will happen if the type is really for
				// an older release.
				string[] pieces = typeName.Split(',');
				if (pieces.Length > 1)
				{
					// This expects the form written by GetTypeName: the type name first and the
					// simple assembly name last. For "A.B, Lib" it loads "Lib, Culture=neutral"
					// and looks up "A.B".
					string assemblyName = pieces[pieces.Length - 1].Trim();
					Assembly assembly = Assembly.Load(assemblyName + ", Culture=neutral");

					type = assembly.GetType(pieces[0], false);
					if (type == null)
					{
						// Types that are listed in the ObsoleteTypeNames of the
						// assembly are no longer resolved.
						var attributes = assembly.GetCustomAttributes(false);
						bool foundMatch = false;
						foreach (var attribute in attributes)
						{
							if (attribute is ObsoleteTypeAttribute)
							{
								foreach (var typeToCatch in ((ObsoleteTypeAttribute)attribute).ObsoleteTypeNames)
									if (typeToCatch == typeName)
									{
										foundMatch = true;
										break;
									}

								// Only the first ObsoleteTypeAttribute on the assembly is
								// searched. A listed name returns null, and any other unresolved
								// name throws.
								break;
							}
						}

						if (foundMatch)
							return null;
						else
							throw new Exception("Failed to find the type for: " + typeName);
					}
				}
			}
			return type;
		}

		/// <summary>
		/// The read order must match SaveTypes: _lastId, then the count, then each TypeInfo.
		/// Otherwise the ids given out after loading would collide.
		/// </summary>
		internal Dictionary<int, TypeInfo> Load(BinaryReader reader, int version)
		{
			Dictionary<int, TypeInfo> results = new Dictionary<int, TypeInfo>();

			// Read back _lastId
			_lastId = reader.ReadInt32();

			// Read back _types.
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				TypeInfo typeInfo = TypeInfo.Load(reader, version);
				results.Add(typeInfo.Id, typeInfo);
			}

			// Connect up the base class info for each type.
			foreach (TypeInfo typeInfo in results.Values)
				if (typeInfo.BaseTypeInfo != null && typeInfo.BaseTypeInfo.Type == null)
					typeInfo._baseTypeInfo = results[typeInfo.BaseTypeInfo.Id];

			return results;
		}

		internal void SaveTypes(BinaryWriter writer, int saveVersion)
		{
			// Write out _lastId
			writer.Write(_lastId);

			// Write out _types.
			writer.Write(_types.Count);
			foreach (TypeInfo typeInfo in _types.Values)
				typeInfo.Save(writer, saveVersion);
		}

		/// <summary>
		/// After this, ids start again at 1, so descriptors from before the clear must not be mixed
		/// with new ones.
		/// </summary>
		internal void ClearTypes()
		{
			_types.Clear();
			_lastId = 0;
		}
	}

	enum FieldCategory
	{
		Standard = 0,
		Reference = 1,
		ReferenceCollection = 2
	}
}
