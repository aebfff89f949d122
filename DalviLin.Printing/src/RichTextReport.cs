/*
 * Loads text into a RichTextBox, either from an embedded resource or from a given string. While
 * building the report, it adds the box's plain text as one text element.
 */
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

namespace DalviLin.Printing
{
	public class RichTextReport : PrintReportBase
	{
		private readonly RichTextBox _rtb;

		public RichTextReport(string resourcePath)
		{
			this._rtb = new RichTextBox();
            // The resource is looked up in the assembly that called this constructor, so a
            // resource path must name a resource embedded there.
            using (System.IO.Stream s = Assembly.GetCallingAssembly().GetManifestResourceStream(resourcePath))
            {
                this._rtb.LoadFile(s, RichTextBoxStreamType.RichText);
            }

		}

		public RichTextReport(string value, RichTextSource source)
		{
			this._rtb = new RichTextBox();
			if (source == RichTextSource.Resource)
			{
				using (System.IO.Stream s = Assembly.GetCallingAssembly().GetManifestResourceStream(value))
				{
					this._rtb.LoadFile(s, RichTextBoxStreamType.RichText);
				}
			}
			else
				this._rtb.Text = value;
		}

		public override void BuildReport(object reportData, string title, Hashtable options)
		{
			base.BuildReport (reportData, title, options);

			// Only the box's unformatted Text is taken, so the report drops any rich-text
			// formatting.
			TextElement el = new TextElement(this._rtb.Text);
			this.Builder.Elements.Add(el);
		}
	}
}
