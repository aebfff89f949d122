using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Windows.Threading;

using DalviLin.WCF;
using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// Items read from the local database by a query, refreshed by asking the portal with a command
	/// of the collection's type for its ID. An asynchronous collection gives the local rows at once
	/// and reads them again when the portal has answered; a synchronous one waits for that answer
	/// while the portal can be reached.
	/// </summary>
	public class ManagedCollection<T> : IManagedCollection, IEnumerable<T>, INotifyCollectionChanged, IDisposable
	{
		public delegate T[] LoadObjectsByQuery();

		internal readonly CommandType commandType;
		internal readonly string id;
		internal readonly string id2;
		internal readonly LoadObjectsByQuery loadObjects;
		internal readonly ThreadingStyle threadingStyle;
		internal T[] items;
		internal bool isLoading;
		internal bool isValid;
		internal CommandType? invalidateCommandType;

		public event EventHandler Invalidated;
		public event EventHandler RequestItemsStarted;
		public event EventHandler RequestItemsCompleted;
		public event ProgressChangeHandler UpdateProgressChanged;
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public ManagedCollection(CommandType commandType, string id, LoadObjectsByQuery loadObjects)
			: this(commandType, id, loadObjects, null, ThreadingStyle.Asyncronous, null)
		{
		}

		public ManagedCollection(CommandType commandType, string id, LoadObjectsByQuery loadObjects, ThreadingStyle threadingStyle)
			: this(commandType, id, loadObjects, null, threadingStyle, null)
		{
		}

		public ManagedCollection(CommandType commandType, string id, LoadObjectsByQuery loadObjects, ThreadingStyle threadingStyle, ProgressChangeHandler progressChangeHandler)
			: this(commandType, id, loadObjects, null, threadingStyle, progressChangeHandler)
		{
		}

		/// <summary>
		/// A synchronous collection has its items when the constructor returns.
		/// </summary>
		public ManagedCollection(CommandType commandType, string id, LoadObjectsByQuery loadObjects, string id2, ThreadingStyle threadingStyle, ProgressChangeHandler progressChangeHandler)
		{
			this.commandType = commandType;
			this.id = id;
			this.id2 = id2;
			this.loadObjects = loadObjects;
			this.threadingStyle = threadingStyle;
			if (progressChangeHandler != null)
				UpdateProgressChanged += progressChangeHandler;
			if (threadingStyle != ThreadingStyle.Asyncronous)
				Prepare();
		}

		/// <summary>
		/// Commands of this type from the portal invalidate the collection.
		/// </summary>
		public CommandType InvalidateCommandType
		{
			set
			{
				invalidateCommandType = value;
				DataClientQueue.RegisterCommandHandler(value, this, delegate { Invalidate(); });
			}
		}

		public bool IsLoading { get { return isLoading; } }

		/// <summary>
		/// True once the items reflect the portal's answer, or the local rows when it could not be
		/// asked.
		/// </summary>
		public bool IsValid { get { return isValid; } }

		/// <summary>
		/// Does not start a request.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				T[] current = items;
				return current == null || current.Length == 0;
			}
		}

		public int Count
		{
			get { return Items.Length; }
		}

		public object GetItem(int index)
		{
			return Items[index];
		}

		internal T[] Items
		{
			get
			{
				Prepare();
				return items ?? new T[0];
			}
		}

		/// <summary>
		/// Starts the request unless the items are there or one is running.
		/// </summary>
		public void Prepare()
		{
			lock (this)
			{
				if (items != null || isLoading)
					return;
				isLoading = true;
			}
			if (RequestItemsStarted != null)
				RequestItemsStarted(this, EventArgs.Empty);
			OnUpdateProgress(0f);
			if (threadingStyle == ThreadingStyle.Asyncronous)
			{
				SetItems(loadObjects());
				PerformCommand(commandType, id, id2, null, OnCommandUpdated);
			}
			else if (threadingStyle == ThreadingStyle.EachCollectionInNewThread)
			{
				Thread thread = new Thread(RequestSynchronous) { IsBackground = true };
				thread.Start();
				thread.Join();
			}
			else
				RequestSynchronous();
		}

		internal void RequestSynchronous()
		{
			if (OrbisServer.Current.OrbisServerIsAccessible)
			{
				ManualResetEvent answered = new ManualResetEvent(false);
				PerformCommand(commandType, id, id2, null, delegate(Command command)
				{
					if (IsFinal(command))
						answered.Set();
				});
				answered.WaitOne();
			}
			Complete();
		}

		internal void OnCommandUpdated(Command command)
		{
			if (IsFinal(command))
				Complete();
		}

		internal void Complete()
		{
			SetItems(loadObjects());
			lock (this)
			{
				isLoading = false;
				isValid = true;
			}
			OnUpdateProgress(1f);
			if (RequestItemsCompleted != null)
				RequestItemsCompleted(this, EventArgs.Empty);
		}

		internal void SetItems(T[] loaded)
		{
			items = loaded ?? new T[0];
			if (CollectionChanged != null)
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		internal void OnUpdateProgress(float progress)
		{
			if (UpdateProgressChanged != null)
				UpdateProgressChanged(this, new ProgressArgs(progress));
		}

		internal static bool IsFinal(Command command)
		{
			return command.Status != CommandStatus.OKMore && command.Status != CommandStatus.InProgress && command.Status != CommandStatus.New;
		}

		/// <summary>
		/// Asks the portal again; the items stay until the answer.
		/// </summary>
		public void Refresh()
		{
			lock (this)
			{
				if (isLoading)
					return;
				items = null;
			}
			Prepare();
		}

		/// <summary>
		/// Drops the items; the next read asks the portal again.
		/// </summary>
		public void Invalidate()
		{
			lock (this)
			{
				if (isLoading)
					return;
				items = null;
				isValid = false;
			}
			if (Invalidated != null)
				Invalidated(this, EventArgs.Empty);
		}

		public void InvokeOnRequestItemsCompleted(EventHandler handler)
		{
			InvokeOnRequestItemsCompleted(null, handler);
		}

		/// <summary>
		/// Calls the handler once the items are valid, now if they are, through the dispatcher if one
		/// is given.
		/// </summary>
		public void InvokeOnRequestItemsCompleted(Dispatcher dispatcher, EventHandler handler)
		{
			EventHandler call = delegate(object sender, EventArgs e)
			{
				if (dispatcher != null)
					dispatcher.BeginInvoke(handler, this, EventArgs.Empty);
				else
					handler(this, EventArgs.Empty);
			};
			lock (this)
			{
				if (!isValid)
				{
					EventHandler once = null;
					once = delegate(object sender, EventArgs e)
					{
						RequestItemsCompleted -= once;
						call(sender, e);
					};
					RequestItemsCompleted += once;
				}
			}
			if (isValid)
				call(this, EventArgs.Empty);
			else
				Prepare();
		}

		public void Dispose()
		{
			if (invalidateCommandType.HasValue)
				DataClientQueue.UnRegisterCommandHandler(invalidateCommandType.Value, this);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)Items).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public static void PerformCommand(CommandType commandType, string id, string id2)
		{
			PerformCommand(commandType, id, id2, null, null);
		}

		/// <summary>
		/// Queues a command of that type for the IDs; the handler gets each update of it, through the
		/// dispatcher if one is given.
		/// </summary>
		public static void PerformCommand(CommandType commandType, string id, string id2, Dispatcher dispatcher, CommandHandler commandHandler)
		{
			Command command = new Command { CommandType = commandType };
			command.SetParamByName("ID", id);
			if (!string.IsNullOrEmpty(id2))
				command.SetParamByName("ID2", id2);
			CommandHandler handler = commandHandler;
			if (dispatcher != null && commandHandler != null)
				handler = delegate(Command c) { dispatcher.BeginInvoke(commandHandler, c); };
			DataClientQueue.Add(command, handler);
		}
	}

	/// <summary>
	/// A collection under a title, as contact lists show them.
	/// </summary>
	public class NamedCollection
	{
		internal readonly string name;
		internal readonly IManagedCollection collection;

		public NamedCollection(string name, IManagedCollection collection)
		{
			this.name = name;
			this.collection = collection;
		}

		public string Name { get { return name; } }

		public IManagedCollection Collection { get { return collection; } }

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// The local objects made from one command's portal objects.
	/// </summary>
	public class ObjectSet
	{
		internal readonly Command command;

		internal ObjectSet(Command command)
		{
			this.command = command;
		}
	}

	public class LifetimeManager
	{
		public static readonly LifetimeManager Current = new LifetimeManager();

		public ObjectSet GetObjectSet(Command command)
		{
			return new ObjectSet(command);
		}
	}
}
