/*
 * Collects report output options in a borderless WPF dialog: printer, page layout, margin and
 * header shading, and whether to preview, print or export to PDF. The printer list is filled from
 * the installed printers, with the system default selected when present. Callers read the choices
 * through read-only properties after the dialog closes, and can adjust the dialog's wording and
 * which options are visible before showing it. The PDF path comes from a save-file dialog, and the
 * displayed path is cleared whenever another option changes.
 */
using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using DalviLin.Controls;

namespace DalviLin
{
	/// <summary>
	/// Interaction logic for ReportWindow.xaml
	/// </summary>
	public partial class ReportWindow
	{
		/// <summary>
		/// Last file chosen in the save dialog; cancelling or changing options does not reset it.
		/// </summary>
		string _pdfFilename = string.Empty;
		
		public ReportWindow()
		{
			InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 23, false, null, null, null);
			// Any error while listing printers is swallowed, leaving the list empty or partly
			// filled.
			try
			{
				foreach (string printerName in PrinterSettings.InstalledPrinters)
					comboBox.Items.Add(printerName);
			}
			catch
			{
			}
			// A fresh PrinterSettings carries the default printer's name; if that name is not in
			// the list, nothing is selected and the first printer is used.
			comboBox.SelectedItem = new PrinterSettings().PrinterName;
			if (comboBox.SelectedIndex == -1 && comboBox.Items.Count > 0)
				comboBox.SelectedIndex = 0;
		}
		
		public bool WideLeftMargin
		{
			// IsChecked is nullable, so an indeterminate state counts as false.
			get { return wideLeftMargin.IsChecked.HasValue && wideLeftMargin.IsChecked.Value; }
		}

		public bool ShadedHeaders
		{
			get { return shadedHeaders.IsChecked.HasValue && shadedHeaders.IsChecked.Value; }
		}

		public string PageLayout
		{
			get {
				// Landscape is tested first, so it wins over two-pages-across; if neither is
				// checked, the result is portrait.
				if (landscape.IsChecked.HasValue && landscape.IsChecked.Value)
					return T.U(115);
				if (twoPagesAcross.IsChecked.HasValue && twoPagesAcross.IsChecked.Value)
					return T.U(3);
				return T.U(116); // portrait
			}
		}

		public bool PDF
		{
			get { return exportToPDF.IsChecked.HasValue && exportToPDF.IsChecked.Value; }
		}

		public string PDFFilename
		{
			get { return _pdfFilename; }
		}

		public bool Preview
		{
			get { return preview.IsChecked.HasValue && preview.IsChecked.Value; }
		}

		public string SelectedPrinter
		{
			// Requires a selected printer; with an empty printer list there is none.
			get { return comboBox.SelectedItem.ToString(); }
		}

		public bool AllowPDF
		{
			get { return exportToPDF.Visibility == Visibility.Visible; }
			set
			{
				this.exportToPDF.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
				// The PDF icon follows the checkbox's visibility, and the getter reads only the
				// checkbox.
				this.pdfImage.Visibility = this.exportToPDF.Visibility;
			}
		}

		public bool ShowAdvancedOptions
		{
			// The getter reads only the wide-margin checkbox; the setter shows or hides both
			// options together.
			get { return wideLeftMargin.Visibility == Visibility.Visible; }
			set
			{
				this.wideLeftMargin.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
				this.shadedHeaders.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
			}
		}

		public void SetReportTypeString(string reportTypeString)
		{
			// Requires at least one character. For example, "report" gives cap "Report" and lower
			// "report".
			string cap = reportTypeString.Substring(0, 1).ToUpper() + reportTypeString.Substring(1);
			string lower = reportTypeString.Substring(0, 1).ToLower() + reportTypeString.Substring(1);
			this.infoTextBlock.Text = string.Format(T.U(107), cap);
			this.preview.Content = string.Format(T.U(108), lower);
			this.print.Content = string.Format(T.U(109), lower);
			this.exportToPDF.Content = string.Format(T.U(110), lower);
			this.btnOK.Content = string.Format(T.U(111), cap);
		}

		void OnSaveButtonClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		void OnCancelButtonClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		void OnBrowseButtonClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			using (SaveFileDialog fd = new SaveFileDialog())
			{
				fd.DefaultExt = T.U(112);
				fd.AddExtension = true;
				fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				fd.Filter = T.U(113);
				fd.FilterIndex = 0;
				// On cancel, the dialog switches back to preview and keeps the earlier filename.
				if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					_pdfFilename = fd.FileName;
				else
					preview.IsChecked = true;
				// This runs after any option change above, so the box shows the stored filename,
				// which is the previous one after a cancel.
				this.pdfPath.Text = _pdfFilename;
			}
		}
		
		void OnOptionChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			// This can fire during InitializeComponent before pdfPath exists. Only the displayed
			// text is cleared, so PDFFilename still returns the last chosen file.
			if (this.pdfPath != null)
				this.pdfPath.Text = string.Empty;
		}
	}
}
