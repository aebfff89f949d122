using System;
using System.Threading;

namespace Allador.Util
{
    public enum TaskServicePoint
    {
        Requester,
        Servicer
    }

    public delegate void TaskRequestHandler( Task task );

    /// <summary>
    /// An event that other processes reach by its name. The side that creates it owns it; the
    /// other side opens it and stays invalid while it does not exist yet.
    /// </summary>
    public class NamedEvent : IDisposable
    {
        internal EventWaitHandle handle;

        public NamedEvent( string name, bool create, bool initialState, bool autoReset )
        {
            try
            {
                handle = create ? new EventWaitHandle( initialState, autoReset ? EventResetMode.AutoReset : EventResetMode.ManualReset, name ) : EventWaitHandle.OpenExisting( name );
            }
            catch ( WaitHandleCannotBeOpenedException )
            {
                handle = null;
            }
        }

        public bool IsValid
        {
            get
            {
                return handle != null;
            }
        }

        public bool WaitOne( int millisecondsTimeout )
        {
            return handle != null && handle.WaitOne( millisecondsTimeout, false );
        }

        public void Set()
        {
            if ( handle != null )
                handle.Set();
        }

        public void Dispose()
        {
            if ( handle != null )
                handle.Close();
            handle = null;
        }
    }
}
