/*
 * Edits a drag-and-drop question made of a question text region, a panel of drag regions, a panel
 * of drop regions and a footer text region. LoadQuestion clones the incoming question, copies its
 * settings into the properties and hands each element to a region editor. GenerateQuestion walks
 * the same editors to build a new question in the order question text, drag elements, drop
 * elements, footer. Count and layout properties rebuild or re-lay out the panels when set and
 * raise PropertyChanged, which the options control listens to. ArrangeRegions gives every region
 * in both panels a shared width and height, using CachedLayoutWidth and IsArranging to avoid
 * repeated or nested passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Microsoft.Win32;

using Lorlaria.Data;
using Lorlaria.Viewer;

namespace Lorlaria.Creator
{
	public partial class DragDropEditCtl : UserControl, IQuestionEditor, INotifyPropertyChanged
	{
		internal DragDropOptionsCtl OptionsView;
		/// <summary>
		/// Backing fields for the region counts; the setters keep these within 1 to 50.
		/// </summary>
		int DragRegionCountValue = 4;
		int DropRegionCountValue = 4;
		bool AllowPartialValue;
		bool AllowItemMultiUseValue;
		bool DragStackHorizontalValue = true;
		bool DropStackHorizontalValue = true;
		public DragDropEditCtl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates the options control once and returns the same instance afterwards; Drag_Delete
		/// and Drop_Delete write to it only when it exists.
		/// </summary>
		public UIElement GetOptionsControl()
		{
			if (OptionsView == null)
				OptionsView = new DragDropOptionsCtl(this);
			return OptionsView;
		}

		public void LoadQuestion(QuestionBase question)
		{
			if (question is DragDropQuestion)
			{
				// Working on a clone keeps edits away from the caller's question until
				// GenerateQuestion builds a new one.
				question = CloneQuestion(question);
				DragDropQuestion ddq = (DragDropQuestion)question;

				AllowPartial = ddq.AllowPartial;
				AllowItemMultiUse = ddq.AllowItemMultiUse;
				SideBySide = ddq.SideBySide;
				DragStackHorizontal = ddq.DragStackHorizontal;
				DropStackHorizontal = ddq.DropStackHorizontal;
				DragZoneWidthPercentage = ddq.DragZoneWidthPercentage;

				int dragRegionCount = 0;
				int dropRegionCount = 0;

				foreach (ElementBase e in ddq.Elements)
				{
					if (e is DragElement)
						dragRegionCount++;
					if (e is DropElement)
						dropRegionCount++;
				}

				// Setting the counts rebuilds both panels with that many region controls, so the
				// index-based loads below have a control for every element.
				DragRegionCount = dragRegionCount;
				DropRegionCount = dropRegionCount;

				// Question
				QuestionTextRegion.LoadElement(ddq.Elements[0]);

				int currentDragRegionCtl = 0;
				int currentDropRegionCtl = 0;

				// Element 0 is the question text and the last element is the footer, so only the
				// ones between are regions; each goes to the next free drag or drop control in its
				// panel, in list order.
				for (int currentElement = 1; currentElement < ddq.Elements.Count - 1; currentElement++)
				{
					if (ddq.Elements[currentElement] is DragElement)
					{
						((IQuestionElementEditor) DragRegionPanel.Children[currentDragRegionCtl]).LoadElement(ddq.Elements[currentElement]);
						currentDragRegionCtl++;
					}
					else
					{
						((IQuestionElementEditor) DropRegionPanel.Children[currentDropRegionCtl]).LoadElement(ddq.Elements[currentElement]);
						currentDropRegionCtl++;
					}
				}

				// Feedback
				FooterTextRegion.LoadElement(ddq.Elements[ddq.Elements.Count - 1]);
			}

			// Rebuilding at the end keeps each loaded element and, for drop regions, groups them
			// and adds group headers; for any other question type it just rebuilds from the
			// current state.
			BuildDragRegions();
			BuildDropRegions();
		}

		/// <summary>
		/// Creates a new instance of each element's own type. Copied drop elements still point at
		/// the original drag elements, so the second pass swaps each CorrectElement for the copy
		/// found in dragMatch; a target that is not among the question's elements keeps its
		/// original reference.
		/// </summary>
		static DragDropQuestion CloneQuestion(QuestionBase question)
		{
			DragDropQuestion ddq = new DragDropQuestion();
			question.ShallowFieldCopy(ddq);

			Dictionary<ElementBase, ElementBase> dragMatch = new Dictionary<ElementBase, ElementBase>();

			foreach (ElementBase element in question.Elements)
			{
				ElementBase newElement = (ElementBase) Activator.CreateInstance(element.GetType());
				element.ShallowFieldCopy(newElement);
				ddq.Elements.Add(newElement);

				if (element is DragElement)
				{
					dragMatch[element] = newElement;
				}
				else if (element is DropElement)
				{
					((DropElement) newElement).CorrectElement = ((DropElement) element).CorrectElement;
				}
			}

			foreach (ElementBase element in ddq.Elements)
			{
				if (element is DropElement && ((DropElement) element).CorrectElement != null)
				{
					ElementBase newElement;
					if (dragMatch.TryGetValue(((DropElement) element).CorrectElement, out newElement))
						((DropElement) element).CorrectElement = (DragElement) newElement;
				}
			}

			return ddq;
		}

		public QuestionBase GenerateQuestion()
		{
			// Builds a fresh question from the editors' current state instead of changing the
			// loaded one.
			DragDropQuestion ddq = new DragDropQuestion
			{
				AllowPartial = AllowPartial,
				AllowItemMultiUse = AllowItemMultiUse,
				DragStackHorizontal = DragStackHorizontal,
				DropStackHorizontal = DropStackHorizontal,
				DragZoneWidthPercentage = DragZoneWidthPercentage,
				SideBySide = SideBySide
			};

			// Generate question
			ElementBase e = QuestionTextRegion.GenerateElement();
			ddq.Elements.Add(e);

			// Generate drag elements
			Dictionary<DragElement, DragElement> dragElementCorrection = new Dictionary<DragElement, DragElement>();

			foreach (DragRegionCtl currentElement in DragRegionPanel.Children)
			{
				DragElement drag = currentElement.Element;
				DragElement ge = (DragElement) currentElement.GenerateElement();
				// A drag region that never loaded an element has nothing to map, so only loaded
				// ones are recorded.
				if (drag != null)
					dragElementCorrection[drag] = ge;
				ddq.Elements.Add(ge);
			}

			// Generate drop elements
			foreach (FrameworkElement currentElement in DropRegionPanel.Children)
			{
				// Only children implementing IQuestionElementEditor become elements; other
				// children of the drop panel are skipped.
				if (currentElement is IQuestionElementEditor)
				{
					IQuestionElementEditor editor = (IQuestionElementEditor) currentElement;
					DropElement de = (DropElement) editor.GenerateElement();
					if (de.CorrectElement != null)
					{
						DragElement e2;
						// Redirects the answer to the generated drag element; an answer with no
						// match is left as it was.
						if (dragElementCorrection.TryGetValue(de.CorrectElement, out e2))
							de.CorrectElement = e2;
					}
					ddq.Elements.Add(de);
				}
			}

			// Generate feedback
			e = FooterTextRegion.GenerateElement();
			ddq.Elements.Add(e);

			return ddq;
		}

		public bool Validate()
		{
			// Only drag regions are checked; the first one with empty text shows a warning and
			// stops validation.
			foreach (IQuestionElementEditor drag in DragRegionPanel.Children)
			{
				if (Exam.IsEmptyFlowDocument(((DragRegionCtl) drag).Element.Text))
				{
					System.Windows.Forms.MessageBox.Show(T.U(40), T.U(7), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
					return false;
				}
			}
			return true;
		}
		public bool AllowExhibit
		{
			get { return true; }
		}
		public bool AllowPartial
		{
			get { return AllowPartialValue; }
			set { AllowPartialValue = value; OnPropertyChanged(T.U(44)); }
		}
		public bool AllowItemMultiUse
		{
			get { return AllowItemMultiUseValue; }
			set { AllowItemMultiUseValue = value; OnPropertyChanged(T.U(45)); }
		}
		public int DragRegionCount
		{
			get { return DragRegionCountValue; }
			set
			{
				// Clamps before rebuilding: 0 becomes 1 and 75 becomes 50, so the rebuilt panel
				// holds between 1 and 50 drag regions.
				DragRegionCountValue = value;
				if (DragRegionCountValue < 1)
					DragRegionCountValue = 1;
				if (DragRegionCountValue > 50)
					DragRegionCountValue = 50;
				BuildDragRegions();
				OnPropertyChanged(T.U(46));
			}
		}
		public int DropRegionCount
		{
			get { return DropRegionCountValue; }
			set
			{
				// Same 1 to 50 clamp as DragRegionCount; group headers added by BuildDropRegions
				// are not counted.
				DropRegionCountValue = value;
				if (DropRegionCountValue < 1)
					DropRegionCountValue = 1;
				if (DropRegionCountValue > 50)
					DropRegionCountValue = 50;
				BuildDropRegions();
				OnPropertyChanged(T.U(47));
			}
		}
		public bool DragStackHorizontal
		{
			get { return DragStackHorizontalValue; }
			set
			{
				DragStackHorizontalValue = value;
				// Clearing the cached width forces ArrangeRegions to do a full pass even though
				// the panel width hasn't changed.
				CachedLayoutWidth = null;
				ArrangeRegions();
				OnPropertyChanged(T.U(48));
			}
		}
		public bool DropStackHorizontal
		{
			get { return DropStackHorizontalValue; }
			set
			{
				DropStackHorizontalValue = value;
				CachedLayoutWidth = null;
				ArrangeRegions();
				OnPropertyChanged(T.U(49));
			}
		}
		double? CachedLayoutWidth;
		bool IsArranging = false;
		private void ArrangeRegions()
		{
			// Setting sizes and margins below can raise SizeChanged, which calls back into this
			// method; the flag stops that nested pass.
			if (IsArranging)
			{
				return;
			}

			// Skips the pass when CachedLayoutWidth equals the drag panel's current width; setting
			// it to null elsewhere forces a pass.
			if (CachedLayoutWidth != null && CachedLayoutWidth.Value == DragRegionPanel.ActualWidth) return;
			CachedLayoutWidth = DropRegionPanel.ActualWidth;

			IsArranging = true;
			try
			{
				// Determine size
				double maxWidth = 72;
				double maxHeight = 0;

				foreach (DragRegionCtl drc in DragRegionPanel.Children)
				{
					// Each drag region is measured against the narrower of the two panels, and the
					// widest and tallest results are kept.
					Size s = drc.GetDesiredSize(DragRegionPanel.ActualWidth < DropRegionPanel.ActualWidth ? DragRegionPanel.ActualWidth : DropRegionPanel.ActualWidth);
					if (s.Width > maxWidth)
						maxWidth = s.Width;
					if (maxHeight < s.Height)
						maxHeight = s.Height;
				}

				// The shared width can't exceed either panel, so a region fits in both the drag
				// and the drop panel.
				if (maxWidth > DropRegionPanel.ActualWidth)
					maxWidth = DropRegionPanel.ActualWidth;
				if (maxWidth > DragRegionPanel.ActualWidth)
					maxWidth = DragRegionPanel.ActualWidth;

				// Both panels get the same width and height so drag and drop regions match in
				// size.
				ApplyRegionSizes(DragRegionPanel, DragStackHorizontal, maxWidth, maxHeight);
				ApplyRegionSizes(DropRegionPanel, DropStackHorizontal, maxWidth, maxHeight);
			}
			finally
			{
				IsArranging = false;
			}
		}
		/// <summary>
		/// Sizes each child by type: group headers span the panel, drag regions get exactly
		/// maxWidth, and drop regions get maxWidth plus a second width that depends on the stack
		/// direction.
		/// </summary>
		private static void ApplyRegionSizes(Panel panel, bool horizontalStack, double maxWidth, double maxHeight)
		{
			foreach (FrameworkElement element in panel.Children)
			{
				if (element is GroupCtl)
				{
					element.MinWidth = panel.ActualWidth;
					element.MaxWidth = panel.ActualWidth;
				}
				else if (element is DragRegionCtl)
				{
					DragRegionCtl drc = (DragRegionCtl) element;
					drc.SetTextMinHeight(maxHeight);
					element.MinWidth = maxWidth;
					element.MaxWidth = maxWidth;
					// When not stacking horizontally the right margin fills the rest of the row:
					// with a 400 wide panel and maxWidth 150 the margin is 250, so region plus
					// margin take the panel's full width.
					element.Margin = horizontalStack ? new Thickness(0, 0, 0, 0) : new Thickness(0, 0, panel.ActualWidth - maxWidth, 0);
				}
				else if (element is DropRegionCtl)
				{
					element.Margin = new Thickness(0, 0, 0, 0);
					DropRegionCtl drc = (DropRegionCtl) element;
					drc.SetTextMinHeight(maxHeight);
					if (!horizontalStack)
						drc.SetFixedWidth(maxWidth, panel.ActualWidth);
					else
						drc.SetFixedWidth(maxWidth, maxWidth);
				}
			}
		}

		/// <summary>
		/// Maps a 0 to 1 value onto a star width between 0.2 and 0.8 for the drag column, the drop
		/// column taking the rest: 0.5 gives 0.5 and 0.5, 1 gives 0.8 and 0.2. The getter inverts
		/// this, so (0.8 - 0.2) / 0.6 reads back as 1.
		/// </summary>
		public double DragZoneWidthPercentage
		{
			get
			{
				double dw = RootGrid.ColumnDefinitions[0].Width.Value;
				return (dw - 0.2) / 0.6;
			}
			set
			{
				double dw = 0.2;
				dw += 0.6 * value;
				double dd = 1 - dw;

				RootGrid.ColumnDefinitions[0].Width = new GridLength(dw, GridUnitType.Star);
				RootGrid.ColumnDefinitions[1].Width = new GridLength(dd, GridUnitType.Star);
				OnPropertyChanged(T.U(50));
			}
		}

		/// <summary>
		/// Read back from the drop zone's row: row 0 means the zones share a row in two columns,
		/// otherwise the drop zone sits in row 1 below the drag zone and both span two columns.
		/// </summary>
		public bool SideBySide
		{
			get { return Grid.GetRow(DropZoneBorder) == 0; }
			set
			{
				if (value)
				{
					Grid.SetColumn(DragZoneBorder, 0);
					Grid.SetColumn(DropZoneBorder, 1);
					Grid.SetColumnSpan(DragZoneBorder, 1);
					Grid.SetColumnSpan(DropZoneBorder, 1);
					Grid.SetRow(DragZoneBorder, 0);
					Grid.SetRow(DropZoneBorder, 0);
				}
				else
				{
					Grid.SetColumn(DragZoneBorder, 0);
					Grid.SetColumn(DropZoneBorder, 0);
					Grid.SetColumnSpan(DragZoneBorder, 2);
					Grid.SetColumnSpan(DropZoneBorder, 2);
					Grid.SetRow(DragZoneBorder, 0);
					Grid.SetRow(DropZoneBorder, 1);
				}
				OnPropertyChanged(T.U(51));
			}
		}

		/// <summary>
		/// Replaces every drag control with a new one, keeping the elements of the first
		/// DragRegionCount old controls; extra old ones are dropped and missing ones start empty.
		/// Handlers are attached to each new control here.
		/// </summary>
		private void BuildDragRegions()
		{
			List<UIElement> existingRegions = new List<UIElement>();
			foreach (UIElement e in DragRegionPanel.Children)
				existingRegions.Add(e);

			DragRegionPanel.Children.Clear();

			for (int i = 0; i < DragRegionCount; i++)
			{
				DragElement de = null;
				if (i < existingRegions.Count)
					de = ((DragRegionCtl) existingRegions[i]).Element;

				DragRegionCtl drc = new DragRegionCtl();
				drc.Edited += DragRegion_Edited;
				drc.Delete += Drag_Delete;
				if (de != null)
					drc.LoadElement(de);

				DragRegionPanel.Children.Add(drc);
			}

			ArrangeRegions();
		}

		/// <summary>
		/// Rebuilds the drop panel so regions with the same group sit together, each run headed by
		/// a GroupCtl.
		/// </summary>
		private void BuildDropRegions()
		{
			List<FrameworkElement> existingRegions = new List<FrameworkElement>();
			foreach (FrameworkElement e in DropRegionPanel.Children)
			{
				// Old group headers are discarded here and recreated below.
				if (!(e is GroupCtl))
					existingRegions.Add(e);
			}

			// Sort relavent drop region by group
			for (int outerLoop = 0; outerLoop < existingRegions.Count - 1; outerLoop++)
			{
				string outerLoopGroup = existingRegions[outerLoop].DataContext == null ? "" : ((DropElement) existingRegions[outerLoop].DataContext).Group ?? "";
				int nextLastGroupElementCount = outerLoop + 1;

				for (int innerLoop = (outerLoop + 1); innerLoop < existingRegions.Count; innerLoop++)
				{
					string innerLoopGroup = existingRegions[innerLoop].DataContext == null ? "" : ((DropElement) existingRegions[innerLoop].DataContext).Group ?? "";

					if (string.Compare(outerLoopGroup, innerLoopGroup, true) == 0)
					{
						if (innerLoop == nextLastGroupElementCount)
						{
							break;
						}

						// Shift elements
						FrameworkElement e = existingRegions[innerLoop];
						existingRegions.RemoveAt(innerLoop);
						existingRegions.Insert(nextLastGroupElementCount, e);

						nextLastGroupElementCount++;
					}
				}
			}

			// Generate controls
			string lastGroup = "";
			DropRegionPanel.Children.Clear();
			for (int i = 0; i < DropRegionCount; i++)
			{
				DropElement de = null;
				if (i < existingRegions.Count)
				{
					de = ((DropRegionCtl) existingRegions[i]).Element;

					// A header is added when the group changes: a named group gets its own name,
					// and leaving a named group for an ungrouped region adds a header whose text
					// comes from T.U(41). Regions past the existing count start empty with no
					// header.
					if (string.Compare(de.Group ?? "", lastGroup ?? "", true) != 0)
					{
						if (!string.IsNullOrEmpty(de.Group))
						{
							GroupCtl gc = new GroupCtl(de.Group);
							DropRegionPanel.Children.Add(gc);
						}
						else if (!string.IsNullOrEmpty(lastGroup))
						{
							GroupCtl gc = new GroupCtl(T.U(41));
							DropRegionPanel.Children.Add(gc);

						}

						lastGroup = de.Group;
					}
				}

				DropRegionCtl drc = new DropRegionCtl();
				drc.Edited += new EventHandler(DropRegion_Edited);
				drc.Delete += Drop_Delete;
				if (de != null)
					drc.LoadElement(de);

				DropRegionPanel.Children.Add(drc);
			}

			ArrangeRegions();
		}
		void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Re-lays out regions when the drag panel is resized; the cached width check skips passes
		/// at the same width.
		/// </summary>
		private void DragRegionPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ArrangeRegions();
		}

		/// <summary>
		/// Builds a new list on each call from the drag controls in panel order.
		/// </summary>
		public System.Collections.Generic.IEnumerable<DragElement> DragElements
		{
			get
			{
				List<DragElement> l = new List<DragElement>();
				foreach (DragRegionCtl drc in DragRegionPanel.Children)
					l.Add(drc.Element);
				return l;
			}
		}
		private void Element_Edited(object sender, EventArgs e)
		{
			OnPropertyChanged(T.U(42));
		}
		/// <summary>
		/// Drop regions whose correct answer is the deleted drag element lose that answer and
		/// reload before the control is removed.
		/// </summary>
		private void Drag_Delete(object sender, EventArgs e)
		{
			DragRegionCtl drc = (DragRegionCtl) sender;
			foreach (UIElement child in DropRegionPanel.Children)
			{
				DropRegionCtl r = child as DropRegionCtl;
				if (r != null && r.Element.CorrectElement == drc.Element)
				{
					r.Element.CorrectElement = null;
					r.Reload();
				}
			}

			CachedLayoutWidth = null;
			DragRegionPanel.Children.Remove((UIElement) sender);
			// Decrementing rebuilds the drag panel through the setter; deleting the only region
			// leaves one empty region, as the count clamps at 1.
			DragRegionCount--;
			if (OptionsView != null)
				OptionsView.DragCountText.Text = DragRegionCount.ToString();
		}
		private void Drop_Delete(object sender, EventArgs e)
		{
			CachedLayoutWidth = null;
			DropRegionPanel.Children.Remove((UIElement) sender);
			DropRegionCount--;
			if (OptionsView != null)
				OptionsView.DropCountText.Text = DropRegionCount.ToString();
		}
		/// <summary>
		/// Editing a drag region also rebuilds the drop panel, recreating every drop control from
		/// its element.
		/// </summary>
		private void DragRegion_Edited(object sender, EventArgs e)
		{
			CachedLayoutWidth = null;
			BuildDropRegions();
			OnPropertyChanged(T.U(42));
		}
		/// <summary>
		/// Rebuilding after a drop edit re-sorts regions and headers, so a changed group moves the
		/// region into its run.
		/// </summary>
		private void DropRegion_Edited(object sender, EventArgs e)
		{
			CachedLayoutWidth = null;
			BuildDropRegions();
			OnPropertyChanged(T.U(42));
		}
	}
}
