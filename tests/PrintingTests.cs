using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DalviLin.Printing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace DalviLin.Tests
{
	public class PrintingTests
	{
		static string NewPdfName()
		{
			return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
		}

		// PDFsharp writes plain text into the page content as literal strings, each after its position.
		static string PageContent(PdfDocument pdf, int page)
		{
			// CreateSingleContent joins the page's content streams, and UnfilteredValue gives them
			// decoded.
			return Encoding.ASCII.GetString(pdf.Pages[page].Contents.CreateSingleContent().Stream.UnfilteredValue);
		}

		static double Left(string content, string text)
		{
			// text goes into the pattern as is, so it must hold no regex special characters. The
			// captured group is the x position of the Td before the string.
			return double.Parse(Regex.Match(content, @"([\d.]+) [\d.]+ Td\s*\(" + text + @"\)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
		}

		[Fact]
		public void DocumentPrintsToPdfWithItsBreaks()
		{
			string file = NewPdfName();
			DocBuilder builder = new DocBuilder(file);
			builder.Elements.Add(new TextElement("Opening text"));
			TableElement table = new TableElement(new[] { new[] { "A1", "B1" }, new[] { "A2", "B2" } });
			table.AddColumn("Left", 0.5f);
			table.AddColumn("Right", 0.5f);
			builder.Elements.Add(table);
			builder.Elements.Add(new ImageElement(new Bitmap(40, 20), 40, 20));
			ColumnsContainer columns = new ColumnsContainer(2);
			columns.Elements.Add(new TextElement("First column"));
			columns.Elements.Add(new ColumnBreakElement());
			columns.Elements.Add(new TextElement("Second column"));
			builder.Elements.Add(columns);
			builder.Elements.Add(new PageBreakElement());
			builder.Elements.Add(new TextElement("Closing text"));
			builder.Document.Print();

			PdfDocument pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import);
			Assert.Equal(2, pdf.PageCount);
			string first = PageContent(pdf, 0);
			// " Do" is the PDF operator that draws the image.
			foreach (string text in new[] { "(Opening text)", "(Right)", "(B2)", " Do" })
				Assert.Contains(text, first);
			// The column break moves the second text to the right.
			Assert.True(Left(first, "Second column") > Left(first, "First column"));
			Assert.Contains("(Closing text)", PageContent(pdf, 1));
		}

		[Fact]
		public void PlainTextReportSplitsLinesAndItsHeaderStopsAtTheHiddenPageToken()
		{
			// Both "\r\n" and the form feed end a line.
			PlainTextReport report = new PlainTextReport("line one\r\nline two\fline three");
			report.BuildReport(null, "Title", new Hashtable { { PrintReportBase.PDFFilenameOption, NewPdfName() } });
			Assert.Equal(new[] { "line one", "line two", "line three" }, report.Builder.Elements.Cast<TextElement>().Select(e => e.Text));
			// The page number replaces a token that comes from the hidden string table, which holds
			// no data here: replacing "" throws.
			Assert.Throws<ArgumentException>(() => report.Builder.Document.Print());
		}

		[Fact]
		public void RichTextReportPrintsTheTextOfItsBox()
		{
			// The rich text box is a Windows Forms control, so it needs an X display.
			XDisplay.Ensure();
			RichTextReport report = new RichTextReport("first\nsecond", RichTextSource.Text);
			report.BuildReport(null, "Title", null);
			Assert.Equal("first\nsecond", ((TextElement)report.Builder.Elements[0]).Text);
		}
	}

	/// <summary>
	/// Windows Forms controls need an X display under Mono: without one, a private Xvfb is started,
	/// which ends when the test run lets go of it.
	/// </summary>
	static class XDisplay
	{
		static readonly object Gate = new object();

		internal static void Ensure()
		{
			// The lock makes parallel tests start at most one Xvfb.
			lock (Gate)
			{
				if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
					return;
				int number = 90;
				// Display numbers that already have a lock file are skipped.
				while (File.Exists("/tmp/.X" + number + "-lock"))
					number++;
				// -terminate makes Xvfb exit when its last client disconnects.
				Process xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + number + " -nolisten tcp -terminate") { UseShellExecute = false, RedirectStandardError = true });
				// Standard error is drained asynchronously so a full pipe never blocks Xvfb.
				xvfb.BeginErrorReadLine();
				// This waits up to 10 s for the display's socket.
				for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + number); i++)
					Thread.Sleep(100);
				// Setting DISPLAY in this process makes later calls return early.
				Environment.SetEnvironmentVariable("DISPLAY", ":" + number);
			}
		}
	}
}
