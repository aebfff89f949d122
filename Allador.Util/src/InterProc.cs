using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ValroDex.PInvoke;

namespace Allador.Util
{
	//Interop class with Kernal32 to manage inter-process memory access synchronization and data management
	public class InterProc : IDisposable
	{
		#region Fields
		internal readonly string memoryMapAddress;
		internal IntPtr memoryMappedAddress = IntPtr.Zero;
		internal IntPtr memoryWindowAddress = IntPtr.Zero;
		internal IntPtr mutexAddress = IntPtr.Zero;
		#endregion

		#region Constructors
		public InterProc(string storeName, uint storeSize)
		{
			memoryMapAddress = storeName;
			memoryMappedAddress = Kernel32.CreateFileMapping(uint.MaxValue, IntPtr.Zero, (uint)MmFileProtection.PageReadWrite, 0, storeSize, memoryMapAddress);
			memoryWindowAddress = Kernel32.MapViewOfFile(memoryMappedAddress, (uint)(MmFileAccess.FileMapWrite | MmFileAccess.FileMapRead), 0, 0, storeSize);
			mutexAddress = Kernel32.CreateMutex(IntPtr.Zero, false, memoryMapAddress + "_mutex"); //sync not auto-managed , false parameter ensures 'ownership' doesn't belong to create thread
		}
		#endregion

		#region Public Methods
		public void SendObjects(params object[] objects)
		{
			// Await
			if ( Kernel32.WaitForSingleObject(mutexAddress, (int)Kernel32.INFINITE) == 0 )
			{
				try
				{
					if ( objects != null && objects.Length > 0 )
					{
						using ( MemoryStream ms = new MemoryStream() )
						{
							BinaryFormatter b = new BinaryFormatter();
							b.Serialize(ms, objects);

							Marshal.WriteInt64(memoryWindowAddress, ms.Length);
							IntPtr offset = new IntPtr(memoryWindowAddress.ToInt64() + 8);

							// Must get the bytes one at a time because can't convert a 32 bit handle
							// to a 64 bit IntPtr because of overflow.  Must loop over in 8 byte increments, and anything
							// left over append by one at a time.
							ms.Position = 0;
							using ( BinaryReader sr = new BinaryReader(ms) )
							{
								while ( ms.Position < ms.Length )
								{
									if ( ms.Length - ms.Position > 8 ) // 8 bytes, 64 bits
									{
										long data = sr.ReadInt64();
										Marshal.WriteInt64(offset, data);
										offset = new IntPtr(offset.ToInt64() + 8);
									}
									else
									{
										byte data = sr.ReadByte();
										Marshal.WriteByte(offset, data);
										offset = new IntPtr(offset.ToInt64() + 1);
									}
								}
							}
						}
					}
					else
						Marshal.WriteInt64(memoryWindowAddress, 0);
				}
				finally
				{
					Kernel32.ReleaseMutex(mutexAddress);
				}
			}
		}

		/// <summary>
		/// Only object[] and the known types are read back, as another process can write to the
		/// shared memory.
		/// </summary>
		public object[] ReceiveObjects(params Type[] knownTypes)
		{
			// Await
			if ( Kernel32.WaitForSingleObject(mutexAddress, (int)Kernel32.INFINITE) == 0 )
			{
				try
				{
					long length = Marshal.ReadInt64(memoryWindowAddress);

					if ( length > 0 )
					{
						MemoryStream ms = new MemoryStream(Convert.ToInt32(length));
						ms.SetLength(length);

						IntPtr offset = new IntPtr(memoryWindowAddress.ToInt64() + 8);

						// Must get the bytes one at a time because can't convert a 32 bit handle
						// to a 64 bit IntPtr because of overflow.  Must loop over in 8 byte increments, and anything
						// left over append by one at a time.
						using ( BinaryWriter bw = new BinaryWriter(ms) )
						{
							while ( ms.Position < ms.Length )
							{
								if ( ms.Length - ms.Position > 8 ) // 8 bytes, 64 bits
								{
									long data = Marshal.ReadInt64(offset);
									bw.Write(data);
									offset = new IntPtr(offset.ToInt64() + 8);
								}
								else
								{
									byte data = Marshal.ReadByte(offset);
									bw.Write(data);
									offset = new IntPtr(offset.ToInt64() + 1);
								}
							}

							ms.Position = 0;
							BinaryFormatter b = new BinaryFormatter();
							b.Binder = new KnownTypesBinder(knownTypes);
							return (object[])b.Deserialize(ms);
						}
					}
				}
				finally
				{
					Kernel32.ReleaseMutex(mutexAddress);
				}
			}

			return null;
		}

		public void Close()
		{
			if ( mutexAddress != IntPtr.Zero )
			{
				Kernel32.CloseHandle(mutexAddress);
				mutexAddress = IntPtr.Zero;
			}

			if ( memoryWindowAddress != IntPtr.Zero )
			{
				Kernel32.UnmapViewOfFile(memoryWindowAddress);
				memoryWindowAddress = IntPtr.Zero;
			}

			if ( memoryMappedAddress != IntPtr.Zero )
			{
				Kernel32.CloseHandle(memoryMappedAddress);
				memoryMappedAddress = IntPtr.Zero;
			}
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Close();
		}

		#endregion

		class KnownTypesBinder : SerializationBinder
		{
			readonly Type[] knownTypes;

			internal KnownTypesBinder(Type[] knownTypes)
			{
				this.knownTypes = knownTypes;
			}

			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName);
				// The system's value types (such as a known type's double? fields) hold no code.
				if ( type == typeof(object[]) || Array.IndexOf(knownTypes, type) >= 0 || (type != null && type.IsValueType && type.Assembly == typeof(object).Assembly) )
					return type;
				throw new SerializationException(typeName);
			}
		}
	}
}
