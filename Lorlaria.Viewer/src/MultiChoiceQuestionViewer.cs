/*
 * Builds and drives the answer area of a multiple-choice question view, rebuilding every child
 * control in UpdateUI whenever the data context, the reveal flag or the comparison state changes.
 * Choices are grouped in one grid placed where the first choice element appears among the options,
 * with non-empty text elements shown around it. When a comparison is shown as incorrect, the grid
 * gets a second column that repeats the choices with their correct answers marked. CurrentAnswer
 * reads and writes the user's picks as one separator-joined string ordered by the question's
 * original element order, so it does not depend on the randomized display order.
 */
namespace Lorlaria.Viewer
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Resources;

	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using Lorlaria.Data;

	/// <summary>
	/// Interaction logic for MultiChoiceQuestionViewer.xaml
	/// </summary>
	/// <remarks>
	/// نمایشگر پرسش های چند جوابی
	/// </remarks>
	public partial class MultiChoiceQuestionViewer : UserControl, IQuestionViewer
	{
		/// <summary>
		/// Separator between per-choice answers in the CurrentAnswer string.
		/// </summary>
		private const char ANS_BLOCK_SEP = '¯';

		internal bool IsComparisonCorrect;
		internal bool IsComparisonShown;
		/// <summary>
		/// Read by UpdateUI only, so changing it through AllowRandomized has no effect until the
		/// next rebuild.
		/// </summary>
		internal bool RandomizeOrder;

		public MultiChoiceQuestionViewer()
		{
			InitializeComponent();
		}

		private void RootCtl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateUI();
		}

		public bool AllowRandomized
		{
			get { return RandomizeOrder; }
			set { RandomizeOrder = value; }
		}

		#region UpdateUI

		private void UpdateUI()
		{
			// create list of sub-controls

			AnswerPanel.Children.Clear();

			Grid rootGrid = null;

			StackPanel correctSP = null;
			StackPanel incorrectSP = null;

			if (AnswerPanel.DataContext != null)
			{
				var question = (MultiChoiceQuestion) AnswerPanel.DataContext;
				// Picks the display order for both passes below; CurrentAnswer always uses
				// question.Elements instead.
				IEnumerable<ElementBase> options = AllowRandomized ? question.RandomizedElements : question.Elements;

				// create items

				foreach (ElementBase element in options)
				{
					if (element is TextChoiceElement)
					{
						// Only the first choice element creates the grid and its panels; later
						// choices are added in the second pass, so text elements listed after it
						// appear below the whole grid.
						if (rootGrid == null)
						{
                            rootGrid = new Grid { Width = double.NaN, Height = double.NaN, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top };
							AnswerPanel.Children.Add(rootGrid);

                            var stackpanel = new StackPanel { Width = double.NaN, Height = double.NaN, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top, Margin = IsComparisonShown ? new Thickness(4, 4, 4, 4) : new Thickness(0, 0, 0, 0) };
							correctSP = stackpanel;

							if (IsComparisonShown)
							{
                                var border = new Border { Width = double.NaN, Height = double.NaN, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top, BorderThickness = new Thickness(1, 1, 1, 1), BorderBrush = IsComparisonCorrect ? new SolidColorBrush(Color.FromRgb(0x3D, 0x9A, 0x36)) : new SolidColorBrush(Color.FromRgb(0xE8, 0x00, 0x00)), Margin = new Thickness(0, 4, 0, 0), Child = stackpanel };

								stackpanel.Children.Add(new TextBlock
								                          	{
								                          		Background = IsComparisonCorrect ? new SolidColorBrush(Color.FromRgb(0x3D, 0x9A, 0x36)) : new SolidColorBrush(Color.FromRgb(0xE8, 0x00, 0x00)),
								                          		Foreground = new SolidColorBrush(Color.FromRgb(0xE6, 0xE6, 0xE6)),
																Padding = new Thickness(5, 0, 0, 2), Margin = new Thickness(-4, -4, -4, 2),
								                          		Text = IsComparisonCorrect ? "پاسخ درست" : "پاسخ نادرست",
																FontWeight = FontWeights.Bold
								                          	});

								rootGrid.Children.Add(border);

								// An incorrect comparison splits the grid into two equal star
								// columns: the user's panel in column 0 and a corrected panel in
								// column 1.
								if (!IsComparisonCorrect)
								{
									rootGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Star) });
									rootGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Star) });

									Margin = border.Margin = new Thickness(0, 4, 4, 0);
									Grid.SetColumn(border, 0);
									Grid.SetColumnSpan(border, 1);

									var m_SP = new StackPanel { Width = double.NaN, Height = double.NaN, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(4, 4, 4, 4) };
									incorrectSP = m_SP;

									var m_B = new Border { Width = double.NaN, Height = double.NaN, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Top, BorderThickness = new Thickness(1, 1, 1, 1), BorderBrush = new SolidColorBrush(Color.FromRgb(0x3D, 0x9A, 0x36)), Margin = new Thickness(4, 4, 0, 0), Child = incorrectSP };

									incorrectSP.Children.Add(new TextBlock
									                       	{
									                       		Background = new SolidColorBrush(Color.FromRgb(0x3D, 0x9A, 0x36)),
									                       		Foreground = new SolidColorBrush(Color.FromRgb(0xE6, 0xE6, 0xE6)),
																Padding = new Thickness(5, 0, 0, 2),
																Margin = new Thickness(-4, -4, -4, 2),
									                       		Text = "پاسخ تصحیح شده",										
																FontWeight = FontWeights.Bold
									                       	});

									rootGrid.Children.Add(m_B);

									Grid.SetColumn(m_B, 1);
									Grid.SetColumnSpan(m_B, 1);
								}
							}
							else
								rootGrid.Children.Add(correctSP);
						}
					}
					else if (element is TextElement)
					{
						if (!Exam.IsEmptyFlowDocument(((TextElement)element).Text))
						{
							FrameworkElement newText = new TextRegionViewer
							                           	{
							                           		DataContext = element,
							                           		Margin = new Thickness(0, 4, 0, 0)
							                           	};

							AnswerPanel.Children.Add(newText);
						}
					}
				}

				// correct/incorrect panel

				if (rootGrid != null)
				{
					// Pass 0 fills the corrected column and runs only for an incorrect comparison;
					// pass 1 always fills the user's panel. For example, after
					// ShowComparison(true) only pass 1 runs.
					for (int run = IsComparisonShown && !IsComparisonCorrect ? 0 : 1; run <= 1; run++)
					{
						foreach (ElementBase element in options)
						{
							if (element is TextChoiceElement)
							{
								FrameworkElement newText;

								if (question.MultiAnswer)
									newText = new CheckboxTextRegionViewer();
								else
								{
									// The group name includes the pass number so selecting a radio
									// in one column does not clear the other column's selection.
									newText = new RadioTextRegionViewer { GroupName = question.ID + "gr" + run };
								}

								// Viewers in the corrected column always mark the correct answers,
								// and in the user's column only while answers are revealed;
								// FindElementViewers skips marked viewers, so they never feed
								// CurrentAnswer.
								if (run == 0 ||
                                     ShowCorrectAnswer) // if showing incorrect answers, make a mark which answers are correct.
									((IElementViewer)newText).ShowCorrectAnswer = true;

								newText.DataContext = element;
								newText.Margin = new Thickness(0, 4, 0, 0);

								if (run == 1)
									correctSP.Children.Add(newText);
								else if (incorrectSP != null)
									incorrectSP.Children.Add(newText);
							}
						}
					}
				}

				// Removes the 4-unit top margin from whichever child ended up first, so the panel
				// starts flush.
				if (AnswerPanel.Children.Count > 0)
					((FrameworkElement)AnswerPanel.Children[0]).Margin = new Thickness(0, 0, 0, 0);
			}
		}

		#endregion UpdateUI

		#region ShowCorrectAnswer

		internal bool AnswersRevealed;

		/// <summary>
		/// Setting this rebuilds the whole UI, which discards any choices the user had made in the
		/// old controls.
		/// </summary>
		public bool ShowCorrectAnswer
		{
			get { return AnswersRevealed; }

			set
			{
				AnswersRevealed = value;
				UpdateUI();
			}
		}

		#endregion ShowCorrectAnswer

		#region CurrentAnswer

		/// <summary>
		/// Enumerate children controls recursively to find ones with IElementViewer interface.
		/// </summary>
        private static void FindElementViewers(Panel parentControl, ICollection<IElementViewer> list)
		{
			foreach (object child in parentControl.Children)
			{
				// Recurses through nested panels and border children to reach the choice viewers
				// inside the grid; viewers showing correct answers are left out.
				if (child is IElementViewer && !((IElementViewer)child).ShowCorrectAnswer)
					list.Add((IElementViewer)child);
				else if (child is Panel)
					FindElementViewers((Panel)child, list);
				else if (child is Border)
					FindElementViewers((Panel)((Border)child).Child, list);
			}
		}

		private List<IElementViewer> GetElementViewers()
		{
			var ret = new List<IElementViewer>();

            FindElementViewers(AnswerPanel, ret);

			return ret;
		}

		public string CurrentAnswer
		{
			get
			{
				// Returns null when no collected viewer holds an answer, including when answers
				// are revealed and every viewer was skipped.
				bool foundAnAnswer = false;
				List<IElementViewer> childElementViewers = GetElementViewers();
				foreach (IElementViewer child in childElementViewers)
				{
					var childFE = (FrameworkElement)child;
					if (childFE is IElementViewer && ((IElementViewer)childFE).CurrentAnswer != null)
					{
						foundAnAnswer = true;
						break;
					}
				}
				if (!foundAnAnswer)
					return null;

				var question = (MultiChoiceQuestion)AnswerPanel.DataContext;
				var ret = string.Empty;

				// Walks the original element order and, for each choice, appends the matching
				// viewer's answer or the T.U(11) value when it is null, followed by the separator.
				// With three choices answered "a", null, "c" the result is "a", then T.U(11), then
				// "c", joined by the separator.
				foreach (ElementBase element in question.Elements)
				{
					if (element is TextChoiceElement)
					{
						foreach (IElementViewer child in childElementViewers)
						{
							var childFE = (FrameworkElement)child;
							if (childFE is IElementViewer && childFE.DataContext == element)
							{
								var currentAns = ((IElementViewer)childFE).CurrentAnswer ?? global::T.U(11);

								ret += currentAns + ANS_BLOCK_SEP;
							}
						}
					}
				}

				// Trims every trailing separator, so empty answers at the end leave no separator
				// behind.
				return ret.TrimEnd(ANS_BLOCK_SEP);
			}
			set
			{
				// Clears every collected viewer first, so a null value leaves all choices
				// unanswered.
				List<IElementViewer> childElementViewers = GetElementViewers();
				foreach (IElementViewer child in childElementViewers)
				{
					var childFE = (FrameworkElement)child;
					if (childFE is IElementViewer)
						((IElementViewer)childFE).CurrentAnswer = null;
				}

				if (value != null)
				{
					var answers = value.Split(ANS_BLOCK_SEP);

					var question = (MultiChoiceQuestion)AnswerPanel.DataContext;
					int i = 0;
					// Answers are matched by position among choice elements in the original order;
					// i advances for each choice even when no viewer matches it, keeping later
					// positions aligned.
					foreach (ElementBase element in question.Elements)
					{
						if (element is TextChoiceElement)
						{
							foreach (IElementViewer child in childElementViewers)
							{
								var childFE = (FrameworkElement)child;
								if (childFE is IElementViewer && childFE.DataContext == element)
								{
									((IElementViewer)childFE).CurrentAnswer = answers[i];
									break;
								}
							}
							i++;
						}
					}
				}
			}
		}

		#endregion CurrentAnswer

		#region UpdateViewerLayout

		/// <summary>
		/// Only top-level text viewers get the width; choice viewers nested in the grid are not
		/// updated here.
		/// </summary>
		public void UpdateViewerLayout(double ctlWidth)
		{
			foreach (object child in AnswerPanel.Children)
			{
				if (child is TextRegionViewer)
					((TextRegionViewer)child).UpdateImageLayout(ctlWidth);
			}
		}

		#endregion UpdateViewerLayout

		#region IsWaitingForImages

		/// <summary>
		/// Checks only the top-level text viewers, in the same way as UpdateViewerLayout.
		/// </summary>
		public bool IsWaitingForImages
		{
			get
			{
				foreach (object child in AnswerPanel.Children)
				{
					if (child is TextRegionViewer && ((TextRegionViewer)child).IsWaitingForImages)
						return true;
				}
                return false;
			}
		}

		#endregion IsWaitingForImages

		#region ShowComparison

		/// <summary>
		/// Nothing in the shown code sets IsComparisonShown back to false, so later rebuilds keep
		/// the comparison layout.
		/// </summary>
		public void ShowComparison(bool isCorrect)
		{
			IsComparisonCorrect = isCorrect;
			IsComparisonShown = true;
			UpdateUI();
		}

		#endregion ShowComparison
	}
}
