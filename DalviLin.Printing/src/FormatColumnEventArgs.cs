/*
 * Carries a data row, one of its columns and that cell's text. Text is a writable field.
 */
using System.Data;

namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for FormatColumnEventArgs.
	/// </summary>
	public class FormatColumnEventArgs
	{
		public string Text;
		public DataRow Row;
		public DataColumn Col;
		public FormatColumnEventArgs(DataRow row, DataColumn col, string text)
		{
			this.Row = row;
			this.Col = col;
			this.Text = text;
		}
	}
}
