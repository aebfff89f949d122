namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for ColumnBreakElement.
	/// </summary>
	public class ColumnBreakElement : DocElement
    {
        public ColumnBreakElement()
        {
            this._elementType = ElementType.ColumnBreak;
        }
    }
}
