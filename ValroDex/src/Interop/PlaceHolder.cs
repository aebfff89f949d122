/*
 * Holds a type label and a string value, and ToString returns only the value.
 */
namespace ValroDex.Interop
{
	public class PlaceHolder
	{
		public string PlaceHolderType;
		public string Value;

		public PlaceHolder(string placeHolderType, string valueStr)
		{
			PlaceHolderType = placeHolderType;
			Value = valueStr;
		}

		public override string ToString()
		{
			return Value;
		}

	}
}
