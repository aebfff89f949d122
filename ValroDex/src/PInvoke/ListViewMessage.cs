namespace ValroDex.PInvoke
{
	/// <summary>
	/// Enumerates the messages that can be sent to a list-view.
	/// </summary>
	public enum ListViewMessage
	{

		#region MICROSOFT_WINDOWS_LIST_VIEW_CONTROL_MESSAGES

		/// <summary>
		/// The LVM_FIRST message is the start of the messages for list-view control.
		/// </summary>
		LVM_FIRST = 0x1000,
		/// <summary>
		/// An application sends the LVM_GETSUBITEMRECT message to get information about the bounding rectangle for a list-view control's subitem.
		/// </summary>
		LVM_GETSUBITEMRECT = LVM_FIRST + 56,
		/// <summary>
		/// An application sends the LVM_SUBITEMHITTEST message to determine which list-view item or subitem is at a given position.
		/// </summary>
		LVM_SUBITEMHITTEST = LVM_FIRST + 57

		#endregion MICROSOFT_WINDOWS_LIST_VIEW_CONTROL_MESSAGES
	}
}
