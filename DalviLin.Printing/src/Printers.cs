/*
 * Checks that at least one printer is installed and warns the user in a message box when none is.
 */
using System.Drawing.Printing;
using System.Windows.Forms;
using DalviLin.Controls;

namespace DalviLin.Printing
{
	public class Printers
	{
		private Printers()
		{}

		public static bool AssertPrinters()
		{
			bool havePrinters;
			// An exception while reading the installed printer list is treated the same as finding
			// no printers.
			try
			{
				havePrinters = PrinterSettings.InstalledPrinters.Count > 0;
			}
			catch
			{
				havePrinters = false;
			}

			if (!havePrinters)
			{
				MessageBox.Show(null, "This computer does not have any printers installed.", "AlladorNet", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return havePrinters;
		}
	}
}
