using System;

namespace ValroDex.Interop
{
    /// <summary>
    /// Defines the Type of MessageData
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Marks data sent to a receiver that expects an answer.
        /// </summary>
        Request,
        /// <summary>
        /// Marks data returned in answer to a Request.
        /// </summary>
        Response
    }
}
