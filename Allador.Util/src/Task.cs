/*
 * Holds one queued task: its id, command and parameters, plus the progress, done flag and result
 * that a servicer fills in. Update writes those last three back through the owning TaskServices,
 * which then wakes the requester side.
 */
using System;
using System.Data.SQLite;
using GlobalCommon;

#pragma warning disable 0436

namespace Allador.Util
{
    #region Task

    public class Task
    {
        public string Result;
        public int Progress;
        public bool Done;
        public string Parameters;
        public Guid TaskId;
        public string Command;

        internal readonly TaskServices taskServices;

        public Task( TaskServices taskServices, Guid taskId, string command, string parameters )
        {
            this.taskServices = taskServices;
            this.TaskId = taskId;
            this.Command = command;
            this.Parameters = parameters;
        }

        public void Update()
        {
            taskServices.UpdateTask( this );
        }
    }

    #endregion

}
