/*
 * Base for objects that receive messages through an ICommunicate. The constructor registers the
 * handler at once, subclasses supply HandleMessage, and Dispose, which also runs from the
 * finalizer, unregisters it once.
 */
using System;

namespace ValroDex.Interop
{
	public abstract class MessageHandler : IMessageHandler, IDisposable
	{
		protected Guid _id;
		protected ICommunicate _comm;
		bool _disposed = false;

		public abstract object [] HandleMessage(object[] objects);

		public MessageHandler(Guid id, ICommunicate communicator)
		{
			_id = id;
			_comm = communicator;
			_comm.RegisterHandler(this);
		}

		public virtual void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				_comm.UnregisterHandler(this);
			}
		}

		public Guid Id
		{
			get
			{
				return _id;
			}
		}

		~MessageHandler()
		{
			Dispose();
		}

		#region IMessageHandler Members

		public Guid GetId()
		{
			return _id;
		}

		#endregion
	}
}
