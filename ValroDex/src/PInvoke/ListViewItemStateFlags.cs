using System;
using System.Collections.Generic;
namespace ValroDex.PInvoke
{
	/// <summary>
	/// Indicates settings for the state image of List-View item.
	/// </summary>
	[Flags]
	public enum ListViewItemStateFlags : int
	{

		#region MICROSOFT_WINDOWS_LIST_VIEW_CONTROL_FLAGS

		/// <summary>
		/// The item has the focus, so it is surrounded by a standard focus rectangle. Although more than one item may be selected, only one item can have the focus.
		/// </summary>
		LVIS_FOCUSED = 0x0001,
		/// <summary>
		/// The item is selected. The appearance of a selected item depends on whether it has the focus and also on the system colors used for selection.
		/// </summary>
		LVIS_SELECTED = 0x0002,
		/// <summary>
		/// The item is marked for a cut-and-paste operation.
		/// </summary>
		LVIS_CUT = 0x0004,
		/// <summary>
		/// The item is highlighted as a drag-and-drop target.
		/// </summary>
		LVIS_DROPHILITED = 0x0008,
		/// <summary>
		/// The item is in the activating state.
		/// </summary>
		LVIS_ACTIVATING = 0x0020,
		/// <summary>
		/// Mask for use with ListView_SetItemState indicating that specified bits are significant for the item's overlay image index.
		/// </summary>
		LVIS_OVERLAYMASK = 0x0F00,
		/// <summary>
		/// Mask for use with ListView_SetItemState indicating that specified bits are significant for LVIS_STATEIMAGEMASK.
		/// </summary>
		LVIS_STATEIMAGEMASK = 0xF000

		#endregion MICROSOFT_WINDOWS_LIST_VIEW_CONTROL_FLAGS
	}
}
