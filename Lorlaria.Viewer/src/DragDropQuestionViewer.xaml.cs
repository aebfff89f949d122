using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Lorlaria.Data;

namespace Lorlaria.Viewer
{
	/// <summary>
	/// Shows a drag and drop question as the creator lays it out: its text, the drag items in
	/// DragZone, the drop zones (under a header for each group) and the closing text.
	/// </summary>
	public partial class DragDropQuestionViewer : UserControl, IQuestionViewer
	{
		internal bool RandomizeOrder;
		internal bool AnswersRevealed;
		double LastLayoutWidth = -1;

		public DragDropQuestionViewer()
		{
			InitializeComponent();
		}

		public bool AllowRandomized
		{
			get { return RandomizeOrder; }
			set { RandomizeOrder = value; }
		}

		public bool ShowCorrectAnswer
		{
			get { return AnswersRevealed; }
			set
			{
				AnswersRevealed = value;
				UpdateUI();
			}
		}

		private void RootPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateUI();
		}

		private void UpdateUI()
		{
			HeaderPanel.Children.Clear();
			FooterPanel.Children.Clear();
			DragZone.Children.Clear();
			DropZone.Children.Clear();
			LastLayoutWidth = -1;

			DragDropQuestion question = RootPanel.DataContext as DragDropQuestion;
			if (question == null)
				return;

			// Side by side the drag zone takes 20% to 80% of the width, as in the editor.
			double dragWidth = 0.2 + 0.6 * question.DragZoneWidthPercentage;
			ZoneGrid.ColumnDefinitions[0].Width = new GridLength(dragWidth, GridUnitType.Star);
			ZoneGrid.ColumnDefinitions[1].Width = new GridLength(1 - dragWidth, GridUnitType.Star);
			Grid.SetRow(DropZoneBorder, question.SideBySide ? 0 : 1);
			Grid.SetColumn(DropZoneBorder, question.SideBySide ? 1 : 0);
			Grid.SetColumnSpan(DragZoneBorder, question.SideBySide ? 1 : 2);
			Grid.SetColumnSpan(DropZoneBorder, question.SideBySide ? 1 : 2);

			List<DragElement> dragElements = new List<DragElement>();
			string lastGroup = "";
			foreach (ElementBase element in question.Elements)
			{
				if (element is DragElement)
					dragElements.Add((DragElement)element);
				else if (element is DropElement)
				{
					// A header starts each run of zones of one group, and an unnamed one follows a group.
					DropElement drop = (DropElement)element;
					if (string.Compare(drop.Group ?? "", lastGroup ?? "", true) != 0)
					{
						DropZone.Children.Add(new GroupCtl(drop.Group ?? ""));
						lastGroup = drop.Group;
					}
					DropRegionViewer viewer = new DropRegionViewer { DataContext = drop, Margin = new Thickness(0, 0, 4, 4) };
					viewer.ShowCorrectAnswer = AnswersRevealed;
					DropZone.Children.Add(viewer);
				}
				else if (element is TextElement && !Exam.IsEmptyFlowDocument(((TextElement)element).Text))
				{
					// Text before the first drag item or drop zone heads the question; the rest closes it.
					Panel panel = dragElements.Count == 0 && DropZone.Children.Count == 0 ? HeaderPanel : FooterPanel;
					panel.Children.Add(new TextRegionViewer { DataContext = element, Margin = new Thickness(0, 4, 0, 4) });
				}
			}

			IEnumerable<int> order = AllowRandomized ? Randomizer.GenerateRandomIndexes(dragElements.Count) : Enumerable.Range(0, dragElements.Count);
			foreach (int i in order)
				DragZone.Children.Add(new DragRegionViewer { DataContext = dragElements[i], Margin = new Thickness(0, 0, 4, 4) });
		}

		#region CurrentAnswer

		/// <summary>
		/// One entry per drop zone, in element order, split by '¯': the persistent id of the item
		/// dropped there, or empty. Null while no zone holds an item.
		/// </summary>
		public string CurrentAnswer
		{
			get
			{
				List<DropRegionViewer> drops = DropZone.Children.OfType<DropRegionViewer>().ToList();
				if (!drops.Any(d => d.CurrentAnswerElement != null))
					return null;
				return string.Join("¯", drops.Select(d => d.CurrentAnswerElement != null ? d.CurrentAnswerElement.PersistentId.ToString() : "").ToArray());
			}
			set
			{
				// The zones show the right items while the correct answer is shown.
				if (AnswersRevealed)
					return;
				string[] answers = (value ?? "").Split('¯');
				int i = 0;
				foreach (DropRegionViewer drop in DropZone.Children.OfType<DropRegionViewer>())
				{
					string answer = i < answers.Length ? answers[i] : "";
					drop.CurrentAnswerElement = DragZone.Children.OfType<DragRegionViewer>().Select(d => (DragElement)d.DataContext)
						.FirstOrDefault(d => answer != "" && d.PersistentId.ToString() == answer);
					i++;
				}

				// Items used once are taken from the pool, as a drop does.
				DragDropQuestion question = (DragDropQuestion)RootPanel.DataContext;
				foreach (DragRegionViewer drag in DragZone.Children)
					drag.Visibility = !question.AllowItemMultiUse && DropZone.Children.OfType<DropRegionViewer>().Any(d => d.CurrentAnswerElement == drag.DataContext)
						? Visibility.Hidden : Visibility.Visible;
			}
		}

		#endregion CurrentAnswer

		#region Layout

		private void DragDropQuestionViewer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (ActualWidth != LastLayoutWidth)
				UpdateViewerLayout(ActualWidth);
		}

		/// <summary>
		/// Gives every drag item and drop zone the size of the largest item, at least 72 wide and
		/// never wider than a zone; items of a vertical stack take a row each.
		/// </summary>
		public void UpdateViewerLayout(double ctlWidth)
		{
			LastLayoutWidth = ctlWidth;
			DragDropQuestion question = RootPanel.DataContext as DragDropQuestion;
			if (question == null)
				return;

			foreach (TextRegionViewer text in HeaderPanel.Children.OfType<TextRegionViewer>().Concat(FooterPanel.Children.OfType<TextRegionViewer>()))
				text.UpdateImageLayout(ctlWidth);

			// Each zone loses 14 to its border, padding and margin.
			double dragWidth = (question.SideBySide ? ctlWidth * (0.2 + 0.6 * question.DragZoneWidthPercentage) : ctlWidth) - 14;
			double dropWidth = (question.SideBySide ? ctlWidth - dragWidth - 14 : ctlWidth) - 14;
			double zoneWidth = Math.Max(0, Math.Min(dragWidth, dropWidth));

			double maxWidth = 72;
			double maxHeight = 0;
			foreach (DragRegionViewer drag in DragZone.Children)
			{
				drag.UpdateImageLayout(zoneWidth);
				Size size = drag.GetDesiredSize(zoneWidth);
				maxWidth = Math.Max(maxWidth, size.Width);
				maxHeight = Math.Max(maxHeight, size.Height);
			}
			maxWidth = Math.Min(maxWidth, zoneWidth);

			foreach (DragRegionViewer drag in DragZone.Children)
			{
				drag.SetTextMinHeight(maxHeight);
				drag.MinWidth = drag.MaxWidth = maxWidth;
				drag.Margin = new Thickness(0, 0, question.DragStackHorizontal ? 4 : Math.Max(0, dragWidth - maxWidth), 4);
			}
			foreach (FrameworkElement element in DropZone.Children)
			{
				if (element is GroupCtl)
					element.MinWidth = element.MaxWidth = Math.Max(0, dropWidth);
				else
				{
					DropRegionViewer drop = (DropRegionViewer)element;
					drop.SetTextMinHeight(maxHeight);
					drop.UpdateImageLayout(maxWidth);
					drop.SetFixedWidth(maxWidth, question.DropStackHorizontal ? maxWidth : dropWidth);
				}
			}
		}

		public bool IsWaitingForImages
		{
			get
			{
				return HeaderPanel.Children.OfType<TextRegionViewer>().Concat(FooterPanel.Children.OfType<TextRegionViewer>()).Any(t => t.IsWaitingForImages)
					|| DragZone.Children.OfType<DragRegionViewer>().Any(d => d.IsWaitingForImages)
					|| DropZone.Children.OfType<DropRegionViewer>().Any(d => d.IsWaitingForImages);
			}
		}

		#endregion Layout

		public void ShowComparison(bool isCorrect)
		{
			ComparisonBorder.BorderThickness = new Thickness(1);
			ComparisonBorder.BorderBrush = isCorrect ? new SolidColorBrush(Color.FromRgb(0x3D, 0x9A, 0x36)) : new SolidColorBrush(Color.FromRgb(0xE8, 0x00, 0x00));
		}
	}
}
