/*
 * Serves as the base for brokers that talk to another process through an ICommunicate channel. An
 * incoming InterfaceRequested message is answered by finding a local object for the named
 * interface and wrapping it in an InterfaceSlaveBroker under the id sent with the request.
 * RequestInterface is the sending side: it builds a stub over a new InterfaceMasterBroker and
 * sends that broker's id. A Close message from the peer disposes this broker without sending Close
 * back.
 */
using System;
using System.Collections;

namespace ValroDex.Interop
{
	public abstract class ProcessBroker : MessageHandler, IProcess
	{
		protected event InterfaceRequestedCallback _interfaceRequestedEvent;
		protected ArrayList _retrievableInterfaces = new ArrayList();
		protected int _defaultTimeout = 60000;
		protected ProcessBroker(Guid id, InterfaceRequestedCallback callback, ICommunicate communicator) : base(id, communicator)
		{
			_interfaceRequestedEvent += callback;
		}
		protected ProcessBroker(Guid id, object[] interfaces, ICommunicate communicator) : base(id, communicator)
		{
			foreach(object o in interfaces)
			{
				_retrievableInterfaces.Add(o);
			}
		}

		public int DefaultTimeout
		{
			get
			{
				return _defaultTimeout;
			}
			set
			{
				_defaultTimeout = value; 
			}
		}

		public abstract void WaitForProcessExit();
		public abstract void WaitForInputIdle();
		public abstract void CloseProcess();
		public abstract void KillProcess();
		public abstract bool ProcessHasExited();
		public abstract IntPtr GetProcessHandle();
		public abstract int GetProcessId();

		private bool _disposed = false;
		public override void Dispose()
		{
			// The flag limits the Close message and the communicator's disposal to one time.
			// m_exiting is set when the peer sent Close, so no Close is echoed back to it.
			// base.Dispose runs on every call.
			if (!_disposed)
			{
				_disposed = true;
				if(!m_exiting)
				{
					// only need to tell broker
					_comm.SendMessage(_id, 0, true, Messages.Close);
				}
				_comm.Dispose();
			}
			base.Dispose();
		}

		internal bool m_exiting=false;
		public override object[] HandleMessage(object[] objects)
		{
			object[] retVal = null;
			try
			{
				if (objects != null && objects.Length > 0)
				{
					// The message type is lowercased before matching. The reply is [true] or
					// [false], or ["Exception: ..."] if the lookup throws. It is null for Close,
					// for an empty or unmatched message, and for any other failure.
					string messageType = (string)objects[0];
					switch (messageType.ToLower())
					{
						case Messages.InterfaceRequested:
							try
							{
								string iid = (string)objects[1];
								Guid id = (Guid)objects[2];
								object interfaceImplementation = null;
								// The first listed object whose type implements an interface named
								// iid, ignoring case, wins. The callback is asked only when no
								// listed object matches.
								foreach (object o in _retrievableInterfaces)
								{
									Type t = o.GetType();
									Type interfaceType = t.GetInterface(iid, true);
									if(interfaceType != null)
									{
										interfaceImplementation = o;
										break;
									}
								}
								if (interfaceImplementation == null)
								{
									if (_interfaceRequestedEvent != null)
									{
										InterfaceRequestedArgs args = new InterfaceRequestedArgs(this, iid);
										_interfaceRequestedEvent(args);
										interfaceImplementation = args.InterfacedObject;
									}
								}
								if (interfaceImplementation != null)
								{
									InterfaceSlaveBroker broker = new InterfaceSlaveBroker(id, _comm, interfaceImplementation);
									retVal = new object[1]{true};
								}
								if(retVal == null)
								{
									retVal = new object[1]{false};
								}
							}
							catch(Exception x) 
							{
								retVal = new object[1]{"Exception: " + x.ToString()};
							}
							break;
						case Messages.Close:
							m_exiting = true;
							Dispose();
							break;
					}
				}
			}
			catch 
			{
				retVal = null;
			}
			return retVal;
		}

		public object RequestInterface(Type interfaceType, int millisecondsTimeout)
		{
			Type stubType = StubManager.FindStubType(interfaceType);
			System.Reflection.ConstructorInfo ci = stubType != null ? stubType.GetConstructor(new Type[]{typeof(IInterfaceProxy)}) : null;
			if(ci != null)
			{
				InterfaceMasterBroker broker = new InterfaceMasterBroker(Guid.NewGuid(), _comm, interfaceType.ToString());
				InterfaceStub retval = (InterfaceStub)ci.Invoke(new object[]{broker});
				string commonName = Interop.Messages.CommonName(interfaceType);
				// The stub and its broker exist before the request is sent, because the request
				// carries the broker's id. A reply of true returns the stub, a reply of false or
				// no reply returns null, and any non-bool reply throws.
				object[] ret = _comm.SendMessage(_id, millisecondsTimeout, false, Interop.Messages.InterfaceRequested, commonName, broker.Id);
				if(ret != null && ret.Length > 0 && ret[0] != null)
				{
					if(ret[0].GetType() == typeof(bool))
					{
						return true == (bool)ret[0] ? retval : null;
					}
					else
					{
						throw new Exception("RequestInterface got unknown type: " + ret[0].ToString());
					}
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}
		public object RequestInterface(Type interfaceType)
		{
			return RequestInterface(interfaceType, DefaultTimeout);
		}

	}
}
