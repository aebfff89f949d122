// Stand-in for Steema TeeChart's pie series (Steema.TeeChart.Styles.Pie) and its marks, with the members callers use.
// It keeps the points that are added; the chart (TChart) draws them. Depth is kept as set: pies are drawn flat.
using System.Collections.Generic;

namespace Steema.TeeChart.Styles
{
	// What the mark of a point shows: its share of the total.
	public enum MarksStyles
	{
		Percent
	}

	public class Pie
	{
		internal readonly List<double> values = new List<double>();
		internal readonly List<string> labels = new List<string>();

		public bool Circled { get; set; } = true;

		public int Depth { get; set; }

		public string Title { get; set; }

		public SeriesMarks Marks { get; } = new SeriesMarks();

		public void Add(double value, string label)
		{
			this.values.Add(value);
			this.labels.Add(label);
		}
	}

	public class SeriesMarks
	{
		public Shadow Shadow { get; } = new Shadow();

		public MarksStyles Style { get; set; }

		public bool Transparent { get; set; }

		public bool Visible { get; set; } = true;
	}
}
