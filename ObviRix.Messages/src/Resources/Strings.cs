namespace DalviLin.Resources.Strings.Engine
{
	/// <summary>
	/// Texts of the messages screen (MessagesCtrl.xaml binds them with x:Static).
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// These are const, so their texts are copied into every assembly that uses them; changing
		/// one needs those assemblies rebuilt.
		/// </summary>
		public const string Mail = "Mail";
		public const string create_new_message = "Create new message";
		public const string date = "Date";
		public const string delete_message = "Delete message";
		public const string forward_message = "Forward message";
		public const string from = "From";
		public const string mail_box = "Inbox";
		public const string message = "Message";
		public const string refresh = "Refresh";
		public const string reply_to_message = "Reply to message";
		public const string sent_items = "Sent items";
		public const string to = "To";
	}
}
