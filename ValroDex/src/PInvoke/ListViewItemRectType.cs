using System.Collections.Generic;
namespace ValroDex.PInvoke
{
	/// <summary>
	/// Value specifying the portion of the List-View item to return.
	/// </summary>
	public enum ListViewItemRectType : int
	{
		/// <summary>
		/// Returns the bounding rectangle of the entire item, including the icon and label.
		/// </summary>
		LVIR_BOUNDS = 0,
		/// <summary>
		/// Returns the bounding rectangle of the icon or small icon.
		/// </summary>
		LVIR_ICON = 1,
		/// <summary>
		/// Returns the bounding rectangle of the item text.
		/// </summary>
		LVIR_LABEL = 2,
		/// <summary>
		/// Returns the union of the LVIR_ICON and LVIR_LABEL rectangles, but excludes columns in report view.
		/// </summary>
		LVIR_SELECTBOUNDS = 3
	}
}
