namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for ContainerElement.
	/// </summary>
	public abstract class ContainerElement : DocElement
	{
		protected ContainerElement()
		{
		}

		public DocElementCollection Elements
		{
			get{ return this._elements; }
		}
	}
}
