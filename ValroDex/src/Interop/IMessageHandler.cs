/*
 * Describes a handler identified by a Guid that returns an object array for each message.
 */
using System;

namespace ValroDex.Interop
{
    public interface IMessageHandler
    {
        Guid Id { get; }

        object[] HandleMessage(object[] objects);
    }
}
