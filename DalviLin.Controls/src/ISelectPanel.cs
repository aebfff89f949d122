using System;

namespace DalviLin.Controls
{
	/// <summary>
	/// Decides whether the panel of a data item may be selected.
	/// </summary>
	public delegate bool AllowSelectionHandler(object dataItem);

	/// <summary>
	/// Item panel of a <see cref="CollectionPanel"/> that can be selected; its presence shows the
	/// select-all links.
	/// </summary>
	public interface ISelectPanel
	{
		bool Selected{get;set;}
		event EventHandler SelectedChanged;
		AllowSelectionHandler AllowSelectionHandler{get;set;}
	}
}
