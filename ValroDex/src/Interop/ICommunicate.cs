/*
 * Defines a disposable channel that sends object arrays to a Guid-identified target and registers
 * or unregisters message handlers.
 */
using System;

namespace ValroDex.Interop
{
    public interface ICommunicate : IDisposable
    {
        object[] SendMessage(Guid targetId, int millisecondsTimeout, bool endCommunication, params object[] objects);

        void RegisterHandler(IMessageHandler messageHandlerObject);
        void UnregisterHandler(IMessageHandler messageHandlerObject);
    }
}
