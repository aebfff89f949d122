/*
 * Coordinates work between two processes through a shared SQLite table. A requester registers a
 * callback under a task id and inserts a row. The servicer's monitor loop picks up rows whose
 * progress is still 0 and passes them to its handler, and the handler reports back through
 * UpdateTask. The requester's monitor then reads those rows, fires the matching callbacks and
 * deletes finished rows. Everything goes through one lazily created static instance whose side is
 * fixed by whichever entry point runs first; StopTaskMonitor waits for the loop to exit before
 * releasing the events and database.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using GlobalCommon;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Data;
using System.Collections;

#pragma warning disable 0436

namespace Allador.Util
{
    #region TaskServices

    /// <summary>
    /// Passes tasks between a requester process and a servicer process through the Task table in
    /// Tasks.db3, next to the assembly. The named events DalviLin.Task.New and
    /// DalviLin.Task.Update wake the other side. Each process has one static instance and one
    /// monitor thread.
    /// </summary>
    public class TaskServices
    {
        /// <summary>
        /// Invoked on a thread-pool thread for each reading the requester's monitor makes. After a
        /// call with done true, the callback is unregistered.
        /// </summary>
        public delegate void TaskCallback( Guid taskId, int progress, bool done, string result );

        /// <summary>
        /// Servicer entry point. It does nothing if an instance already exists in this process,
        /// including one that PerformTask created as a requester.
        /// </summary>
        public static void StartTaskMonitor( TaskRequestHandler taskRequestHandler )
        {
            StartTaskMonitor( TaskServicePoint.Servicer, taskRequestHandler );
        }

        /// <summary>
        /// Stops whichever side is running in this process.
        /// </summary>
        public static void StopTaskMonitor()
        {
            StopTaskMonitor( null );
        }

        /// <summary>
        /// Fixed at construction. It decides which event the monitor waits on and which branch
        /// MonitorTasksInternal takes.
        /// </summary>
        internal readonly TaskServicePoint side;
        internal readonly TaskRequestHandler taskRequestHandler;
        internal readonly NamedEvent newTaskEvent;
        /// <summary>
        /// Not readonly, because the requester's monitor replaces it while it is not valid.
        /// </summary>
        internal NamedEvent updateTaskEvent;

        /// <summary>
        /// Set once DisposeInternal has released the events and database, so repeated calls do
        /// nothing.
        /// </summary>
        internal bool disposed;
        internal SQLiteHelper db;

        /// <summary>
        /// Runs MonitorTasks through asynchronous delegate invocation on a thread-pool thread, not
        /// a dedicated Thread.
        /// </summary>
        internal static ThreadStart monitorThread;
        internal static TaskServices instance;
        /// <summary>
        /// Polled by the monitor loop between waits of up to 3 seconds. The loop sets monitorDone
        /// when it exits.
        /// </summary>
        internal static bool killMonitor;
        internal static AutoResetEvent monitorDone;

        /// <summary>
        /// Requester callbacks keyed by task id. PerformTask and the monitor thread both touch this
        /// table, so every access locks it.
        /// </summary>
        internal static readonly Hashtable callbacks = new Hashtable();

        private TaskServices( TaskServicePoint side, TaskRequestHandler taskRequestHandler )
        {
            this.side = side;
            this.taskRequestHandler = taskRequestHandler;

            // The database and Task table are opened before the events, so CreateTask and the
            // monitor can use db right away.
            CheckDatabaseTasks();

            switch ( side )
            {
                case TaskServicePoint.Requester:
                    newTaskEvent = new NamedEvent( "DalviLin.Task.New", false, false, true );
                    updateTaskEvent = new NamedEvent( "DalviLin.Task.Update", false, false, true );
                    break;
                case TaskServicePoint.Servicer:
                    newTaskEvent = new NamedEvent( "DalviLin.Task.New", true, false, true );
                    updateTaskEvent = new NamedEvent( "DalviLin.Task.Update", true, false, true );
                    break;
            }
        }

        /// <summary>
        /// The callback is registered before the row is inserted, so any update the monitor reads
        /// already finds it. Returns newTaskEvent.IsValid; the row is inserted either way.
        /// </summary>
        public static bool PerformTask( Guid taskId, string command, string parameters, TaskCallback callback )
        {
            lock ( callbacks )
                callbacks[taskId] = callback;

            StartTaskMonitor( TaskServicePoint.Requester, null );
            instance.CreateTask( taskId, command, parameters );
            return instance.newTaskEvent.IsValid;
        }

        private void CreateTask( Guid taskId, string command, string parameters )
        {
            // Create the new task
            lock ( db )
                db.ExecuteNonQuery( string.Format( "INSERT INTO \"Task\" (\"TaskId\",\"Command\",\"Parameters\",\"Time\") VALUES('{0}','{1}','{2}','{3}')", taskId, command == null ? null : command.Replace( "'", "''" ), parameters.Replace( "'", "''" ), TimeStamp.Encode( DateTime.Now ) ) );

            // Signal the event in case there's a monitor on the other end that is waiting
            newTaskEvent.Set();
        }

        private static void StartTaskMonitor( TaskServicePoint currentSide, TaskRequestHandler taskRequestHandler )
        {
            // The type lock serialises start and stop. The first caller's side and handler stay in
            // force until the instance is stopped.
            lock ( typeof( TaskServices ) )
            {
                if ( instance == null )
                {
                    instance = new TaskServices( currentSide, taskRequestHandler );
                    // Resets the stop flag and creates a fresh done event before the loop starts,
                    // so a monitor started after a stop does not exit at once. The instance is
                    // assigned first because MonitorTasks reads it.
                    killMonitor = false;
                    monitorDone = new AutoResetEvent( false );
                    monitorThread = new ThreadStart( MonitorTasks );
                    // The delegate is passed as the async state so the completion callback can
                    // call EndInvoke on it.
                    monitorThread.BeginInvoke(
                        new AsyncCallback(
                            delegate( IAsyncResult ar )
                            {
                                ( ar.AsyncState as ThreadStart ).EndInvoke( ar );
                            }
                        ),
                        monitorThread
                    );
                }
            }
        }

        private static void StopTaskMonitor( TaskRequestHandler taskRequestHandler )
        {
            lock ( typeof( TaskServices ) )
            {
                // monitorDone is non-null only between a start and the matching stop.
                if ( monitorDone != null )
                {
                    // Set up an event to notify us when the monitor thread is done
                    killMonitor = true;
                    // Blocks while holding the type lock until the loop notices killMonitor, which
                    // can take up to one 3-second wait. This must not be called from a task
                    // request handler, because handlers run on the monitor thread being waited
                    // for.
                    monitorDone.WaitOne();

                    // Release the event
                    monitorDone = null;
                }
                if ( instance != null )
                {
                    // Runs only after the loop has exited, so the monitor no longer touches the
                    // events or db.
                    instance.DisposeInternal();
                    instance = null;
                }
            }
        }

        ~TaskServices()
        {
            // Make sure we don't leave a dangling monitor
            StopTaskMonitor( null );
        }

        private void DisposeInternal()
        {
            lock ( this )
            {
                if ( !this.disposed )
                {
                    updateTaskEvent.Dispose();
                    newTaskEvent.Dispose();

                    if ( db != null )
                    {
                        db.Dispose();
                        db = null;
                    }
                    this.disposed = true;
                }
            }
            // Suppresses the finalizer so it does not run StopTaskMonitor again for an instance
            // already shut down.
            GC.SuppressFinalize( this );
        }

        private void CheckDatabaseTasks()
        {
            // Tasks.db3 lives next to the executing assembly, so a requester and a servicer share
            // the table only when they load the assembly from the same folder.
            db = new SQLiteHelper( Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "Tasks.db3" ) );
            try
            {
                // Errors from this check or the CREATE are swallowed by the empty catch below, so
                // a failure shows up later at the first query on the table.
                if ( !db.TableExists( "Task" ) )
                {
                    db.ExecuteNonQuery(
                        "CREATE TABLE \"Task\" ( " +
                        "   \"TaskId\" VARCHAR PRIMARY KEY  NOT NULL UNIQUE ," +
                        "   \"Command\" VARCHAR," +
                        "   \"Parameters\" VARCHAR," +
                        "   \"Time\" BIGINT," +
                        "   \"Progress\" INTEGER DEFAULT 0," +
                        "   \"Done\" BOOL DEFAULT 0," +
                        "   \"Result\" VARCHAR" +
                        ")" +
                        ";"
                    );
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each pass waits up to 3 seconds on this side's event and scans the table only when
        /// signalled. A timeout just rechecks the exit conditions.
        /// </summary>
        private static void MonitorTasks()
        {
            // Make sure we can kill the monitor easily
            while ( !AppDomain.CurrentDomain.IsFinalizingForUnload() && !killMonitor )
            {
                // Depending on our side, we wait for either a new task or a task update
                bool result = false;
                switch ( instance.side )
                {
                    case TaskServicePoint.Requester:
                        // While the update event is not valid, the requester sleeps 3 seconds and
                        // builds a new one, so updates go unread until a valid event exists.
                        if ( instance.updateTaskEvent.IsValid )
                            result = instance.updateTaskEvent.WaitOne( 3000 );
                        else
                        {
                            Thread.Sleep( 3000 );
                            instance.updateTaskEvent = new NamedEvent( "DalviLin.Task.Update", false, false, true );
                        }
                        break;
                    case TaskServicePoint.Servicer:
                        result = instance.newTaskEvent.WaitOne( 3000 );
                        break;
                }

                // Check to see if the event was signaled or if we timed out
                if ( result )
                    instance.MonitorTasksInternal();
            }

            // Signal that the monitor is done
            monitorDone.Set();
        }

        /// <summary>
        /// Writes progress, done as 0 or 1, and the result (NULL when empty) to the task's row in
        /// one transaction, then signals the update event. A failure rolls back silently, but the
        /// event is still set.
        /// </summary>
        public void UpdateTask( Task task )
        {
            // Update the task progress in the database
            lock ( db )
            {
                db.BeginTransaction();
                try
                {
                    db.ExecuteNonQuery( string.Format(
                        "UPDATE \"Task\"" +
                        " SET \"Progress\" = {0}, \"Done\" = {1}, \"Result\" = {2}" +
                        " WHERE \"TaskId\" = '{3}';",
                        task.Progress, Convert.ToInt32( task.Done ), string.IsNullOrEmpty( task.Result ) ? "NULL" : "'" + task.Result.Replace( "'", "''" ) + "'", task.TaskId
                    ) );

                    db.CommitTransaction();
                }
                catch
                {
                    db.RollbackTransaction();
                }
            }

            // Signal the event in case there's a monitor on the other end that is waiting
            updateTaskEvent.Set();
        }

        private void MonitorTasksInternal()
        {
            if ( side == TaskServicePoint.Servicer )
            {
                // As a servicer, we are looking for newly added tasks

                // Read the new tasks from the DB
                List<Task> newTasks = new List<Task>();
                lock ( db )
                {
                    // Rows are selected by Progress=0 rather than a taken flag, so a row stays
                    // eligible, and can be handed out again on the next signal, until an update
                    // raises its progress.
                    using ( IDataReader reader = db.ExecuteReader( "SELECT \"TaskId\",\"Command\",\"Parameters\" FROM \"Task\" WHERE \"Progress\"=0" ) )
                    {
                        while ( reader.Read() )
                        {
                            Guid taskId = new Guid( reader.GetString( 0 ) );
                            string command = reader.GetString( 1 );
                            string parameters = reader.GetString( 2 );

                            newTasks.Add( new Task( this, taskId, command, parameters ) );
                        }
                    }
                }

                // Fire off any new task requests
                if ( newTasks.Count > 0 && taskRequestHandler != null )
                {
                    // Handlers run one after another on the monitor thread, so a slow handler
                    // delays the next wait.
                    foreach ( Task task in newTasks )
                        taskRequestHandler( task );
                }
            }
            else
            {
                // As a requester, we are looking for updates to our tasks

                // Make a copy of the task list
                Guid[] taskIds;
                // Copies the ids under the lock so the per-task reads below do not block
                // PerformTask from registering more.
                lock ( callbacks )
                {
                    taskIds = new Guid[callbacks.Keys.Count];
                    callbacks.Keys.CopyTo( taskIds, 0 );
                }

                // Check to see if any tasks are done
                foreach ( Guid taskId in taskIds )
                {
                    Guid id = taskId;
                    lock ( db )
                    {
                        bool remove = false;
                        using ( IDataReader reader = db.ExecuteReader( string.Format( "SELECT \"Progress\",\"Done\",\"Result\" FROM \"Task\" WHERE \"TaskId\"='{0}'", id ) ) )
                        {
                            // An id with no row is skipped, and its callback stays registered.
                            if ( reader.Read() )
                            {
                                int progress = reader.GetInt32( 0 );
                                bool done = Convert.ToBoolean( reader.GetInt32( 1 ) );
                                string result = reader.IsDBNull( 2 ) ? null : reader.GetString( 2 );

                                remove = done;
                                lock ( callbacks )
                                {
                                    // Get the callback
                                    TaskCallback callback = ( TaskCallback )callbacks[id];
                                    // A task registered with a null callback has no one to notify,
                                    // so its row is deleted at the first reading, whether done or
                                    // not.
                                    if ( callback != null )
                                    {
                                        // Fire it
                                        try
                                        {
                                            // BeginInvoke runs the callback on the thread pool, so
                                            // calls for successive readings can overlap or finish
                                            // out of order. Exceptions the callback throws are
                                            // swallowed in the completion delegate.
                                            callback.BeginInvoke(
                                                id, progress, done, result,
                                                new AsyncCallback(
                                                    delegate( IAsyncResult ar )
                                                    {
                                                        try
                                                        {
                                                            if ( ar.IsCompleted )
                                                                ( ar.AsyncState as TaskCallback ).EndInvoke( ar );
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                ),
                                                callback
                                            );
                                        }
                                        catch
                                        {
                                        }

                                        // Check if we're done
                                        if ( remove )
                                            callbacks.Remove( id );
                                    }
                                    else
                                    {
                                        // We don't have a callback so we can clean up
                                        remove = true;
                                    }
                                }
                            }
                        }

                        // If the task is done, delete it from the database
                        try
                        {
                            // Deletes the row of a finished or unwatched task. A failed delete is
                            // ignored, and the row stays.
                            if ( remove )
                                db.ExecuteNonQuery( string.Format( "DELETE FROM \"Task\" WHERE \"TaskId\"='{0}';", id ) );
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }

    #endregion

}
