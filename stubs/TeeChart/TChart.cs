// Stand-in for Steema TeeChart's chart control (Steema.TeeChart.TChart), with the members its callers use. It draws its
// pie series plainly with System.Drawing: the slices with their marks and a legend of the points at the right, inside
// the panel margins. Titles, zoom and shadows keep what callers set; they are not drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart
{
	public class TChart : Control
	{
		// Slice colours, taken in turn.
		private static readonly Color[] Colors = { Color.Red, Color.Green, Color.Yellow, Color.Blue, Color.White, Color.Gray, Color.Fuchsia, Color.Teal, Color.Navy, Color.Maroon, Color.Lime, Color.Olive };

		public TChart()
		{
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
		}

		public ChartTitle Header { get; } = new ChartTitle();

		public ChartTitle SubHeader { get; } = new ChartTitle();

		public ChartTitle Footer { get; } = new ChartTitle();

		public ChartTitle SubFooter { get; } = new ChartTitle();

		public ChartZoom Zoom { get; } = new ChartZoom();

		public ChartPanel Panel { get; } = new ChartPanel();

		public ChartLegend Legend { get; } = new ChartLegend();

		public List<Pie> Series { get; } = new List<Pie>();

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			Rectangle area = Rectangle.FromLTRB(this.Panel.MarginLeft, this.Panel.MarginTop, this.Width - this.Panel.MarginRight, this.Height - this.Panel.MarginBottom);
			foreach (Pie pie in this.Series)
			{
				// The legend: a coloured box and the label of each point, one a line, in a column at the right.
				int legendWidth = 0;
				foreach (string label in pie.labels)
					legendWidth = Math.Max(legendWidth, (int)g.MeasureString(label, this.Font).Width + 24);
				for (int i = 0; i < pie.labels.Count; i++)
				{
					int y = area.Top + 4 + i * (this.Font.Height + 4);
					using (Brush brush = new SolidBrush(Colors[i % Colors.Length]))
						g.FillRectangle(brush, area.Right - legendWidth, y, this.Font.Height, this.Font.Height);
					g.DrawString(pie.labels[i], this.Font, Brushes.Black, area.Right - legendWidth + this.Font.Height + 4, y);
				}

				// The pie leaves room around it for the marks; a circled pie is kept round.
				Rectangle bounds = Rectangle.FromLTRB(area.Left, area.Top, area.Right - legendWidth, area.Bottom);
				bounds.Inflate(-3 * this.Font.Height, -2 * this.Font.Height);
				if (pie.Circled)
				{
					int side = Math.Min(bounds.Width, bounds.Height);
					bounds = new Rectangle(bounds.Left + (bounds.Width - side) / 2, bounds.Top + (bounds.Height - side) / 2, side, side);
				}
				double total = 0;
				foreach (double value in pie.values)
					total += value;
				if (total <= 0 || bounds.Width <= 0 || bounds.Height <= 0)
					continue;

				// Slices go clockwise from the top. A percent mark stands just outside the middle of its slice.
				double start = -90;
				for (int i = 0; i < pie.values.Count; i++)
				{
					double sweep = pie.values[i] / total * 360;
					using (Brush brush = new SolidBrush(Colors[i % Colors.Length]))
						g.FillPie(brush, bounds.X, bounds.Y, bounds.Width, bounds.Height, (float)start, (float)sweep);
					if (pie.Marks.Visible)
					{
						double angle = (start + sweep / 2) * Math.PI / 180;
						string mark = (pie.values[i] / total).ToString("0%");
						SizeF size = g.MeasureString(mark, this.Font);
						float x = (float)(bounds.X + bounds.Width / 2.0 + Math.Cos(angle) * (bounds.Width / 2.0 + size.Width / 2 + 4) - size.Width / 2);
						float y = (float)(bounds.Y + bounds.Height / 2.0 + Math.Sin(angle) * (bounds.Height / 2.0 + size.Height / 2 + 4) - size.Height / 2);
						if (!pie.Marks.Transparent)
						{
							g.FillRectangle(Brushes.White, x, y, size.Width, size.Height);
							g.DrawRectangle(Pens.Black, x, y, size.Width, size.Height);
						}
						g.DrawString(mark, this.Font, Brushes.Black, x, y);
					}
					start += sweep;
				}
			}
		}
	}

	public class ChartTitle
	{
		public bool AdjustFrame { get; set; } = true;

		public bool Visible { get; set; } = true;
	}

	public class ChartZoom
	{
		public bool Allow { get; set; } = true;
	}

	// Margins in pixels.
	public class ChartPanel
	{
		public int MarginLeft { get; set; }

		public int MarginTop { get; set; }

		public int MarginRight { get; set; }

		public int MarginBottom { get; set; }
	}

	public class ChartLegend
	{
		public Shadow Shadow { get; } = new Shadow();
	}

	public class Shadow
	{
		public bool Visible { get; set; } = true;
	}
}
