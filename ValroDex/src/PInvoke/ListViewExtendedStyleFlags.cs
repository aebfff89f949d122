using System;
using System.Collections.Generic;

namespace ValroDex.PInvoke
{
	/// <summary>
	/// Enumeration of list view extended styles.
	/// </summary>
	[Flags]
	public enum ListViewExtendedStyleFlags
	{

		#region MICROSOFT_WINDOWS_LIST_VIEW_CONTROL_FLAGS

		/// <summary>
		/// Draws lines around each item and subitem in a report-view List-View control.
		/// </summary>
		LVS_EX_GRIDLINES = 0x00000001,

		/// <summary>
		/// Enables images to be displayed for a List-View control item's subitems.
		/// </summary>
		LVS_EX_SUBITEMIMAGES = 0x00000002,

		/// <summary>
		/// Adds checkboxes for items.
		/// </summary>
		LVS_EX_CHECKBOXES = 0x00000004,

		/// <summary>
		/// Enables hottrack for items as the cursor pauses over an item. However, you must explicitly set text to underline by also using LVS_EX_UNDERLINECOLD or LVS_EX_UNDERLINEHOT.
		/// </summary>
		LVS_EX_TRACKSELECT = 0x00000008,

		/// <summary>
		/// Allows headers to be dragged and reordered.
		/// </summary>
		LVS_EX_HEADERDRAGDROP = 0x00000010,

		/// <summary>
		/// Enables full-row selection for List-View report view: when an item is selected, the item and all its subitems are highlighted.
		/// </summary>
		LVS_EX_FULLROWSELECT = 0x00000020,

		/// <summary>
		/// The List-View control activates an item when the user clicks it once.
		/// </summary>
		LVS_EX_ONECLICKACTIVATE = 0x00000040,

		/// <summary>
		/// The List-View control activates an item when the user double-clicks it.
		/// </summary>
		LVS_EX_TWOCLICKACTIVATE = 0x000000080,

		/// <summary>
		/// Enables flat scroll bars in the List-View control.
		/// </summary>
		LVS_EX_FLATSB = 0x00000100,

		/// <summary>
		/// Switches the List-View control to regional mode, in which the window region includes only the item icons and text.
		/// </summary>
		LVS_EX_REGIONAL = 0x00000200,

		/// <summary>
		/// Enables infotips for items.
		/// </summary>
		LVS_EX_INFOTIP = 0x00000400,

		/// <summary>
		/// Enables text to be underlined as the cursor hovers over its item. For LVS_EX_UNDERLINECOLD or LVS_EX_UNDERLINEHOT to apply, LVS_EX_TRACKSELECT must be set.
		/// </summary>
		LVS_EX_UNDERLINEHOT = 0x00000800,

		/// <summary>
		/// Causes the text of items that may be activated but are not hot to be underlined.
		/// </summary>
		LVS_EX_UNDERLINECOLD = 0x00001000,

		/// <summary>
		/// Enables multiple work areas in the List-View control.
		/// </summary>
		LVS_EX_MULTIWORKAREAS = 0x00002000

		#endregion MICROSOFT_WINDOWS_LIST_VIEW_CONTROL_FLAGS

	}
}
