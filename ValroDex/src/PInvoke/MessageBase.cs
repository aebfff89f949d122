using System.Windows.Forms;

namespace ValroDex.PInvoke
{
	/// <summary>
	/// Base of the ValroDex wrappers for Microsoft Windows messages.
	/// </summary>
	public class MessageBase
	{
		readonly Message message;
		readonly MessageType messageType;

		public MessageBase(Message m, MessageType type)
		{
			message = m;
			messageType = type;
		}

		/// <summary>
		/// Gets the wrapped message.
		/// </summary>
		public Message Message
		{
			get
			{
				return message;
			}
		}

		public MessageType MessageType
		{
			get
			{
				return messageType;
			}
		}
	}
}
