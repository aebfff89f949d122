/*
 * Hosts one question by picking a viewer type from the runtime type name of the QuestionBase in
 * contentHost's data context, then creating it by reflection and passing the display flags to it.
 * When an explanation is requested or the question has an exhibit, the viewer is stacked in a
 * panel between the exhibit and the explanation, objective, references and source sections. Those
 * text sections are parsed from XAML. ShowCorrectAnswer, IsCorrect and ShowComparison rebuild at
 * once; ShowExplanation and AllowRandomized only take effect at the next build. BeginUpdate and
 * EndUpdate fold several changes into one rebuild.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Text;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Web;
using Lorlaria.Data;

namespace Lorlaria.Viewer
{
	/// <summary>
	/// Interaction logic for QuestionRenderer.xaml
	/// </summary>
	public partial class QuestionRenderer : UserControl, Lorlaria.Data.IQuestionRenderer
	{
		public QuestionRenderer()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Each data context change rebuilds the viewer for the new question.
		/// </summary>
		private void ctl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			BuildContent();
		}

		private bool showExplanation;
		public bool ShowExplanation
		{
			get { return showExplanation; }
			set { showExplanation = value; }
		}

		/// <summary>
		/// Counts nested BeginUpdate calls; BuildContent does nothing while this is above zero.
		/// </summary>
		private int updateDepth = 0;

		private IQuestionViewer currentViewer = null;
		public IQuestionViewer Viewer
		{
			get
			{
				return currentViewer;
			}
		}

		public void BeginUpdate()
		{
			updateDepth++;
		}

		public void EndUpdate()
		{
			updateDepth--;
			// Only the outermost EndUpdate rebuilds: after two BeginUpdate calls, the first
			// EndUpdate leaves 1 and skips, and the second reaches 0 and builds.
			if (updateDepth == 0)
				BuildContent();
		}

		public void BuildContent()
		{
			if (updateDepth > 0)
			{ return; }

			if (contentHost.DataContext != null)
			{
				// The cast throws if the data context is not a QuestionBase.
				QuestionBase question = (QuestionBase)contentHost.DataContext;
				Type type = null;

				// An unmatched type name leaves both the hosted content and currentViewer as they
				// were.
				string typeName = question.GetType().ToString();
				if (typeName == global::T.U(86))
					type = typeof(MultiChoiceQuestionViewer);
				else if (typeName == global::T.U(87))
					type = typeof(FillInBlankQuestionViewer);
				else if (typeName == global::T.U(88))
					type = typeof(SimQuestionViewer);
				else if (typeName == global::T.U(89))
					type = typeof(DragDropQuestionViewer);

				if (type != null)
				{
					// Every build creates a fresh viewer, so nothing from the previous viewer,
					// including its current answer, is carried over.
					currentViewer = (IQuestionViewer)Activator.CreateInstance(type);
					currentViewer.AllowRandomized = AllowRandomized;
					// Comparison mode takes precedence, and ShowCorrectAnswer is not passed in
					// that case.
					if (ShowComparison)
						currentViewer.ShowComparison(IsCorrect);
					else
						currentViewer.ShowCorrectAnswer = ShowCorrectAnswer;
					// Applied again because the new viewer starts with its own default state.
					ApplyReadOnly();

					if (ShowExplanation || !string.IsNullOrEmpty(question.Exhibit))
					{
						StackPanel panel = new StackPanel
						{
							Width = double.NaN,
							HorizontalAlignment = HorizontalAlignment.Stretch,
							VerticalAlignment = VerticalAlignment.Top,
							Orientation = Orientation.Vertical
						};

						if (!string.IsNullOrEmpty(question.Exhibit))
						{
							ExhibitCtl exhibit = new ExhibitCtl { DataContext = question, Margin = new Thickness(0, 0, 0, 8) };
							panel.Children.Add(exhibit);
						}

						panel.Children.Add((UIElement)currentViewer);

						if (ShowExplanation && !Exam.IsEmptyFlowDocument(question.Explanation))
							AddDocumentSection(panel, global::T.U(90), question.Explanation, 0);

						if (ShowExplanation && question.ObjectiveId != Guid.Empty)
						{
							Objective objective = Exam.Current.Objectives.LoadObjective(question.ObjectiveId);
							if (objective != null)
								AddDocumentSection(panel, global::T.U(91), string.Format(global::T.U(92), HttpUtility.HtmlEncode(objective.Description)), 10);
						}

						// References are also left out when the exam hides them.
						if (ShowExplanation && !Exam.IsEmptyFlowDocument(question.References) && !Exam.Current.HideReferences)
							AddDocumentSection(panel, global::T.U(93), question.References, 10);

						if (ShowExplanation)
						{
							// Trimmed so that a missing database file name leaves no stray leading
							// space.
							TextBlock source = new TextBlock
							{
								Text = string.Format(global::T.U(94),
									question.Database != null ? Path.GetFileName(Exam.GetPathFromDB(question.Database)) : "",
									question.Name).Trim(),
								Foreground = Brushes.DarkGray,
								Padding = new Thickness(0, 10, 0, 0)
							};
							panel.Children.Add(source);
						}

						contentHost.Content = panel;
					}
					else
						contentHost.Content = currentViewer;

					((FrameworkElement)contentHost.Content).DataContext = question;
				}
			}
			else
				contentHost.Content = null;
		}

		/// <summary>
		/// Adds a bold header, then a read-only RichTextBox whose FlowDocument is parsed from a
		/// XAML string; topMargin is 0 for the first section and 10 for later ones.
		/// </summary>
		private void AddDocumentSection(Panel panel, string title, string documentXaml, double topMargin)
		{
			TextBlock header = new TextBlock
			{
				Text = title,
				FontSize = 16,
				FontWeight = FontWeights.Bold,
				Margin = new Thickness(0, topMargin, 0, 5)
			};
			panel.Children.Add(header);

			RichTextBox box = new RichTextBox
			{
				Width = double.NaN,
				Height = double.NaN,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Top,
				IsReadOnly = true,
				Style = (Style)this.Resources[global::T.U(95)]
			};

			FlowDocument document;
			// XamlReader.Load reads a stream, so the string goes through UTF-8 bytes; a root
			// element other than FlowDocument makes the cast throw.
			byte[] bytes = Encoding.UTF8.GetBytes(documentXaml);
			using (MemoryStream stream = new MemoryStream(bytes))
			{
				document = (FlowDocument)XamlReader.Load(stream);
			}
			box.Document = document;
			panel.Children.Add(box);
		}

		private bool showCorrectAnswer;
		public bool ShowCorrectAnswer
		{
			get
			{
				return showCorrectAnswer;
			}
			set
			{
				showCorrectAnswer = value;
				BuildContent();
			}
		}

		private bool isCorrect;
		public bool IsCorrect
		{
			get
			{
				return isCorrect;
			}
			set
			{
				isCorrect = value;
				BuildContent();
			}
		}

		private bool showComparison;
		public bool ShowComparison
		{
			get
			{
				return showComparison;
			}
			set
			{
				// Writes the field rather than the property, so only one rebuild follows; turning
				// comparison off leaves showCorrectAnswer true.
				showComparison = value;
				if (showComparison)
					showCorrectAnswer = true;
				BuildContent();
			}
		}

		public string CurrentAnswer
		{
			get
			{
				// Builds on demand, but this needs a data context with a recognised question type
				// so that a viewer exists.
				if (currentViewer == null)
					BuildContent();
				return currentViewer.CurrentAnswer;
			}
			set
			{
				if (currentViewer == null)
					BuildContent();
				currentViewer.CurrentAnswer = value;
			}
		}

		public bool ScrollEnabled
		{
			get
			{
				return contentHost.VerticalScrollBarVisibility == ScrollBarVisibility.Auto;
			}
			set
			{
				contentHost.VerticalScrollBarVisibility = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
			}
		}

		private bool readOnly;
		public bool ReadOnly
		{
			get
			{
				return readOnly;
			}
			set
			{
				readOnly = value;
				ApplyReadOnly();
			}
		}

		private void ApplyReadOnly()
		{
			// Only these two viewer types take read-only directly; other viewers depend on the
			// preview handlers swallowing their input.
			if (currentViewer != null && currentViewer is FillInBlankQuestionViewer)
				((FillInBlankQuestionViewer)currentViewer).ReadOnly = ReadOnly;
			else if (currentViewer != null && currentViewer is SimQuestionViewer)
				((SimQuestionViewer)currentViewer).PreventLaunch = ReadOnly;
		}

		private bool allowRandomized;
		public bool AllowRandomized
		{
			get { return allowRandomized; }
			set { allowRandomized = value; }
		}

		private void rootElement_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// In debug mode, mouse input stays live even when read-only.
			if (Exam.Current != null && Exam.Current.DebugMode)
				return;
			if (currentViewer != null && currentViewer is SimQuestionViewer)
				return;
			// Scroll chrome clicks and elements without a logical parent pass through, so
			// read-only content can still scroll.
			if (ReadOnly && !(e.OriginalSource is Microsoft.Windows.Themes.ScrollChrome)
				&& (!(e.OriginalSource is FrameworkElement) || ((FrameworkElement)e.OriginalSource).Parent != null))
				e.Handled = true;
		}

		private void rootElement_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// The simulation viewer never has its keyboard input blocked.
			if (currentViewer != null && currentViewer is SimQuestionViewer)
				return;
			if (ReadOnly)
				e.Handled = true;
		}

		private void rootElement_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (currentViewer != null && currentViewer is SimQuestionViewer)
				return;
			if (ReadOnly)
				e.Handled = true;
		}

		public void RebuildContent()
		{
			// Clearing first makes currentViewer end up null when no viewer can be built, instead
			// of keeping the old one.
			currentViewer = null;
			BuildContent();
		}

		public void UpdateViewerLayout(double ctlWidth)
		{
			// Does nothing until a viewer exists, so call it after setting the data context.
			if (currentViewer != null)
				currentViewer.UpdateViewerLayout(ctlWidth);
		}
	}
}
