/*
 * Shows a print preview of a DocBuilder's document in a borderless WPF window, hosting the Windows
 * Forms PrintPreviewControl. The constructor puts the builder into preview mode and subscribes to
 * the document's page events before handing the document to the preview. Each page-settings query
 * while the preview renders adds one page to the count, and the "page X of Y" label is refreshed
 * then and whenever the visible start page moves. The close and print buttons unsubscribe and end
 * the dialog, with DialogResult telling the caller whether to print.
 */
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System;
using DalviLin.Controls;

namespace DalviLin
{
	/// <summary>
	/// Interaction logic for PrintPreviewWindow.xaml
	/// </summary>
	public partial class PrintPreviewWindow : Window
	{
		private readonly Printing.DocBuilder _builder;
		/// <summary>
		/// Number of pages seen so far in the preview pass; grows by one per QueryPageSettings
		/// event and is never reset here.
		/// </summary>
		internal int pageCount = 0;
		readonly PrintPreviewControl printPreview;
		
		public PrintPreviewWindow(Printing.DocBuilder builder)
		{
			this.InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 23, true, null, null, null);
			
			_builder = builder;
			// Preview mode stays on until EndPrint switches it off at the end of the preview's
			// rendering pass.
			_builder.BuildForPreview = true;
			printPreview = new PrintPreviewControl();
			win.Child = printPreview;
			// Handlers are attached before the document is assigned, so that page queries raised
			// while the preview renders are counted.
			AddEventHandlers();
			printPreview.Document = (_builder.Document as Printing.PrintDocumentAdapter).PrintDocument;
		}
		
		private void AddEventHandlers()
		{
			printPreview.StartPageChanged += printPreview_StartPageChanged;
			_builder.Document.QueryPageSettings += Document_QueryPageSettings;
			_builder.Document.EndPrint += Document_EndPrint;
		}
		
		private void RemoveEventHandlers()
		{
			printPreview.StartPageChanged -= printPreview_StartPageChanged;
			_builder.Document.QueryPageSettings -= Document_QueryPageSettings;
			_builder.Document.EndPrint -= Document_EndPrint;
		}
		
		private void printPreview_StartPageChanged(object sender, EventArgs e)
		{
			updatePageNumberInfo();
		}

		void updatePageNumberInfo()
		{
			// StartPage is zero-based, so the first page shows as 1 of pageCount.
			pageNumber.Text = string.Format(T.U(105), printPreview.StartPage + 1, pageCount);
		}
		
		private void Document_QueryPageSettings(object sender, Printing.RedirectedQueryPageSettingsEventArgs e)
		{
			// Each page queried during rendering counts once, so the total keeps rising as the
			// preview lays out pages.
			pageCount++;
			updatePageNumberInfo();
		}

		private void Document_EndPrint(object sender, PrintEventArgs e)
		{
			this._builder.BuildForPreview = false;
		}

		void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			// Handlers are detached before the dialog ends so that a later real print of the same
			// document doesn't update this window's counter or label.
			RemoveEventHandlers();
			DialogResult = false;
		}

		void OnPrintButtonClick(object sender, RoutedEventArgs e)
		{
			RemoveEventHandlers();
			DialogResult = true;
		}

		void OnPreviousButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (printPreview.StartPage > 0)
				printPreview.StartPage -= 1;
		}

		void OnNextButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// No upper bound is checked here, unlike the lower bound in the previous-button
			// handler.
			printPreview.StartPage += 1;
		}
		
		void OnZoomSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged can fire during InitializeComponent, before the preview control is
			// created in the constructor.
			if (printPreview != null)
			{
				// Entry 0 means automatic zoom; other entries are percentages, e.g. "150%" gives a
				// zoom of 1.5.
				if (zoomCombo.SelectedIndex == 0)
					printPreview.AutoZoom = true;
				else
					printPreview.Zoom = System.Convert.ToDouble(zoomCombo.SelectedItem.ToString().TrimEnd('%')) / 100;
			}
		}
		
		void OnSingleViewClicked(object sender, EventArgs e)
		{
			printPreview.Columns = 1;
		}
		
		void OnTwoPageViewClicked(object sender, EventArgs e)
		{
			printPreview.Columns = 2;
		}
	}
}
