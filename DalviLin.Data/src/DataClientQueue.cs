/*
 * Holds outgoing portal commands and routes their results back to callers. Add stores commands
 * marked critical through CommandPersistence and keeps the rest in an in-memory list. It then
 * signals an event that wakes the sync loop's wait, unless a BeginUpdate/EndUpdate batch is open.
 * SendCommandsToPortal fills a package from persisted commands first and tops it up from the list.
 * UpdateCommandInPersistedQueue removes finished critical commands, then calls the type-wide
 * handlers and any handler registered for the command's ID. One lock on the class type guards the
 * list, the batch counter and both handler maps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DalviLin.WCF;
using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
    public static class DataClientQueue
    {
        /// <summary>
        /// Count of open BeginUpdate calls; while it is above zero, Add does not signal. For
        /// example, two BeginUpdate calls followed by several Adds and two EndUpdate calls give a
        /// single signal, at the second EndUpdate.
        /// </summary>
        internal static int _sUpdatesPending;
        internal static readonly List<Command> _sOutQueue = new List<Command>();
        /// <summary>
        /// Handlers for single commands, keyed by command ID; an entry lasts until its command is
        /// reported with OK or OKMore.
        /// </summary>
        internal static readonly Dictionary<Guid, CommandHandler> _sCommandHandlers = new Dictionary<Guid, CommandHandler>();
        /// <summary>
        /// Handlers called for every reported command of a type, one per registrant object;
        /// registering the same registrant again replaces its handler.
        /// </summary>
        internal static readonly Dictionary<CommandType, Dictionary<object, CommandHandler>> _sCommandTypeHandlers = new Dictionary<CommandType, Dictionary<object, CommandHandler>>();
        /// <summary>
        /// Auto-reset, so one successful wait consumes the signal.
        /// </summary>
        internal static readonly AutoResetEvent _sWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// IDs of persisted commands already put into a package. The set is passed to LoadCommands
        /// and emptied when a round fails.
        /// </summary>
        internal static readonly Dictionary<Guid, bool> _sSentCommands = new Dictionary<Guid, bool>();
        /// <summary>
        /// Types whose commands Add drops, and whose persisted commands are deleted before each
        /// send.
        /// </summary>
        internal static Dictionary<CommandType, bool> _sDisabledCommandTypes = new Dictionary<CommandType, bool>();

        public static void Add(Command command)
        {
            // Is this a disabled command
            if (_sDisabledCommandTypes.ContainsKey(command.CommandType))
                return;

            // Critical commands are stored through CommandPersistence instead of the in-memory
            // list.
            if (command.Critical)
            {
                CommandPersistence.SaveCommand(command);
            }
            else
            {
                lock (typeof(DataClientQueue))
                    _sOutQueue.Add(command);
            }
            lock (typeof(DataClientQueue))
                if (_sUpdatesPending == 0)
                    _sWaitHandle.Set();
        }

        /// <summary>
        /// Works like the single-command Add, but signals once after the whole sequence.
        /// </summary>
        public static void Add(IEnumerable<Command> commands)
        {
            foreach (var command in commands)
            {
                // Is this a disabled command
                if (_sDisabledCommandTypes.ContainsKey(command.CommandType))
                    continue;

                if (command.Critical)
                {
                    CommandPersistence.SaveCommand(command);
                }
                else
                {
                    lock (typeof(DataClientQueue))
                        _sOutQueue.Add(command);
                }
            }
            lock (typeof(DataClientQueue))
                if (_sUpdatesPending == 0)
                    _sWaitHandle.Set();
        }

        public static void BeginUpdate()
        {
            lock (typeof(DataClientQueue))
                _sUpdatesPending++;
        }

        public static void EndUpdate()
        {
            lock (typeof(DataClientQueue))
            {
                _sUpdatesPending--;
                if (_sUpdatesPending == 0)
                    _sWaitHandle.Set();
            }
        }

        public static void RegisterCommandHandler(CommandType commandType, object registrant, CommandHandler commandHandler)
        {
            lock (typeof(DataClientQueue))
            {
                Dictionary<object, CommandHandler> handlers;
                if (!_sCommandTypeHandlers.TryGetValue(commandType, out handlers))
                {
                    handlers = new Dictionary<object, CommandHandler>();
                    _sCommandTypeHandlers[commandType] = handlers;
                }
                handlers[registrant] = commandHandler;
            }
        }

        public static void UnRegisterCommandHandler(CommandType commandType, object registrant)
        {
            lock (typeof(DataClientQueue))
            {
                Dictionary<object, CommandHandler> handlers;
                if (_sCommandTypeHandlers.TryGetValue(commandType, out handlers))
                    handlers.Remove(registrant);
            }
        }

        /// <summary>
        /// A disabled command is never queued; its handler, if any, is called at once with status
        /// OKMore.
        /// </summary>
        public static void Add(Command command, CommandHandler commandHandler)
        {
            // Is this a disabled command
            if (_sDisabledCommandTypes.ContainsKey(command.CommandType))
            {
                if (commandHandler != null)
                {
                    command.Status = CommandStatus.OKMore;
                    commandHandler(command);
                }
                return;
            }

            // The handler is registered before the command is queued, so it is in place by the
            // time the reply is reported.
            lock (typeof(DataClientQueue))
                _sCommandHandlers[command.ID] = commandHandler;
            Add(command);
        }

        /// <summary>
        /// Notifies anyone that the command has been processed.
        /// </summary>
        internal static void UpdateCommandInPersistedQueue(Command command)
        {
            // A critical command is removed from persistence unless it failed without a
            // "PortalExecutionException:" detail; such a failed command stays stored.
            if (command.Critical && (command.Status != CommandStatus.Fail || (command.StatusDetail != null && command.StatusDetail.StartsWith("PortalExecutionException:"))))
            {
                CommandPersistence.DeleteCommand(command);
                _sSentCommands.Remove(command.ID);
            }

            // Get the associated handler registered with the command object
            CommandHandler[] handlers = null;
            lock (typeof(DataClientQueue))
            {
                Dictionary<object, CommandHandler> registrantHandlers;
                if (_sCommandTypeHandlers.TryGetValue(command.CommandType, out registrantHandlers) && registrantHandlers.Count > 0)
                {
                    // Handlers are copied under the lock and called after it is released, so a
                    // handler can register or unregister without changing the dictionary during
                    // the loop.
                    handlers = new CommandHandler[registrantHandlers.Values.Count];
                    registrantHandlers.Values.CopyTo(handlers, 0);
                }
            }

            // Process the handler, but not holding onto the lock
            if (handlers != null)
                foreach (CommandHandler handler in handlers)
                    handler(command);

            // Notify anyone that the command has been processed
            CommandHandler commandHandler;
            lock (typeof(DataClientQueue))
            {
                if (_sCommandHandlers.TryGetValue(command.ID, out commandHandler))
                {
                    // On any other status the per-ID handler stays registered, so a later report
                    // of the same command calls it again.
                    if (command.Status == CommandStatus.OK || command.Status == CommandStatus.OKMore)
                        _sCommandHandlers.Remove(command.ID);
                }
                else
                    commandHandler = null;
            }
            if (commandHandler != null)
                commandHandler(command);
        }

        internal static AutoResetEvent WaitHandle
        {
            get { return _sWaitHandle; }
        }

        internal static void SendCommandsToPortal(TransportPackage package, out bool moreCommands)
        {
            // Persisted commands of disabled types are deleted before any are loaded.
            foreach (var commandType in _sDisabledCommandTypes.Keys)
                CommandPersistence.DeleteCommandType(commandType);
            package.Commands = CommandPersistence.LoadCommands(5, _sSentCommands, out moreCommands);
            foreach (var command in package.Commands)
            {
                _sSentCommands[command.ID] = true;
            }
            // _sOutQueue is read and trimmed here under the same lock that Add takes.
            lock (typeof(DataClientQueue))
            {
                // The room left is ten minus the persisted commands already taken. For example, 4
                // persisted and 9 in memory take 6 from the front of the list, leave 3, and report
                // more commands.
                int bulkQueueSize = (_sOutQueue.Count > (10 - package.Commands.Length)) ? (10 - package.Commands.Length) : _sOutQueue.Count;
                if (bulkQueueSize > 0)
                {
                    var commands = package.Commands;
                    Array.Resize(ref commands, commands.Length + bulkQueueSize);
                    _sOutQueue.CopyTo(0, commands, commands.Length - bulkQueueSize, bulkQueueSize);
                    _sOutQueue.RemoveRange(0, bulkQueueSize);
                    package.Commands = commands;
                }
                moreCommands = moreCommands || (_sOutQueue.Count > 0);
            }
        }

        /// <summary>
        /// Release commands to be sent again which were sent, but we never got response on.
        /// </summary>
        public static void ClearSentCommands()
        {
            _sSentCommands.Clear();
        }

        /// <summary>
        /// Disables any commands of a given type from being sent to the portal.
        /// </summary>
        public static void AddDisabledCommandType(CommandType cmdType)
        {
            _sDisabledCommandTypes[cmdType] = true;
        }

        /// <summary>
        /// Enables any commands of a given type.
        /// </summary>
        public static void RemoveDisabledCommandType(CommandType cmdType)
        {
            _sDisabledCommandTypes.Remove(cmdType);
        }

        /// <summary>
        /// Counts only the in-memory list; persisted critical commands are not included.
        /// </summary>
        public static int Count { get { return _sOutQueue.Count; } }
    }
}
