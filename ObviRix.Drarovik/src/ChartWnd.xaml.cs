/*
 * Shows the rows of a DataView as a single pie chart in a window, with one slice per row and each
 * slice marked with its percentage share. The constructor builds a WinForms TeeChart with its
 * titles hidden, zero margins and zooming turned off, then places it in ChartHost. The OK button
 * closes the window with a positive result.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Data;
using ObviRix.Reports;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using DalviLin.Controls;
using DalviLin.Data;

namespace ObviRix.Drarovik {
    public partial class ChartWnd : Window {
        public ChartWnd(string title, DataView view, CellValueConverter cellValueConverter) {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, LogoImage);

            // Docking to Fill makes the chart take up the whole host area.
            var chart = new TChart {Dock = System.Windows.Forms.DockStyle.Fill};
            chart.Header.AdjustFrame = false;
            chart.Header.Visible = false;
            chart.Footer.AdjustFrame = false;
            chart.Footer.Visible = false;
            chart.SubHeader.AdjustFrame = false;
            chart.SubHeader.Visible = false;
            chart.SubFooter.AdjustFrame = false;
            chart.SubFooter.Visible = false;
            chart.Text = "";
            chart.Zoom.Allow = false;
            chart.Panel.MarginLeft = 0;
            chart.Panel.MarginTop = 0;
            chart.Panel.MarginRight = 0;
            chart.Panel.MarginBottom = 0;
            chart.Legend.Shadow.Visible = false;
            // Clearing the series leaves the pie as the chart's only series.
            chart.Series.Clear();

            var series1 = new Pie {Circled = false, Depth = 0};
            series1.Marks.Shadow.Visible = false;
            series1.Marks.Style = MarksStyles.Percent;
            series1.Marks.Transparent = true;
            series1.Marks.Visible = true;
            series1.Title = title;
            // An empty view adds no slices, so the pie is blank.
            for (var i = 0; i < view.Count; i++) {
                var rowView = view[i];
                // Column 1 must hold a boxed int, because an unboxing cast fails on long, decimal
                // or DBNull values.
                var value = (int)rowView[1];
                // The slice label is the converter's text for column 0 of row i when a converter
                // is given, or else column 0 cast to string.
                series1.Add(value, cellValueConverter != null ? cellValueConverter(view, i, 0) : (string)rowView[0]);
            }
            chart.Series.Add(series1);
            ChartHost.Child = chart;
        }

        private void Ok_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the window, and ShowDialog then returns true.
            DialogResult = true;
        }
    }
}
