/*
 * Displays one drop target of a drag-and-drop question. It shows an optional label and an answer
 * area holding either the dropped element or, from its DropElement data, the correct answer or a
 * placeholder text. A placed answer can be dragged out again: mouse down arms the drag and
 * captures the mouse, and a move past a 4-unit threshold creates a DragDropAdorner that follows
 * the cursor and highlights the hovered drop region or the question's drag zone. Mouse up then
 * moves, swaps or returns the answer. A static field tracks the single viewer that glows on hover.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;

using Lorlaria.Data;
using Lorlaria.Viewer.T;

namespace Lorlaria.Viewer
{
	public partial class DropRegionViewer : System.Windows.Controls.UserControl, IElementViewer
	{
		/// <summary>
		/// Filled lazily by the AdornerLayer property; mouse-up removes the adorner through this
		/// field, which the property has set by the time a drag has begun.
		/// </summary>
		protected AdornerLayer _adornerLayer;
		/// <summary>
		/// Copy of answerViewer drawn under the cursor, created only once the drag passes the
		/// movement threshold.
		/// </summary>
		protected DragDropAdorner _overlayElement;

        public DropRegionViewer()
		{
			InitializeComponent();
		}

        public bool IsWaitingForImages
        {
            get { return answerViewer.IsWaitingForImages; }
        }

        /// <summary>
        /// Reserves 18 units of width for the chrome around answerViewer and enforces a 10x20
        /// minimum; e.g. maxWidth 200 gives the answer 182, and a 120x15 answer yields 138x20.
        /// </summary>
        public System.Windows.Size GetDesiredSize(double maxWidth)
        {
            System.Windows.Size desiredSize = answerViewer.GetDesiredSize(maxWidth - 18.0);
            desiredSize.Width = desiredSize.Width + 18.0;
            if (desiredSize.Width < 10.0) desiredSize.Width = 10.0;
            if (desiredSize.Height < 20.0) desiredSize.Height = 20.0;
            return desiredSize;
        }
        public void SetTextMinHeight(double minHeight) { answerViewer.MinHeight = minHeight; }

        public void UpdateImageLayout(double ctlWidth)
        {
            answerViewer.UpdateImageLayout(ctlWidth - 8);
        }

        /// <summary>
        /// Expects DataContext to be a DropElement; the label collapses when empty, and the answer
        /// area gets the correct element or, if none, a placeholder TextElement with the default
        /// drop text.
        /// </summary>
        private void _RegionViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            labelBlock.Text = ((DropElement)DataContext).Label;
            labelBlock.Visibility = !String.IsNullOrEmpty(labelBlock.Text) ? Visibility.Visible : Visibility.Collapsed;
            answerViewer.DataContext = ((DropElement)DataContext).CorrectElement == null ?
                (object)(new Lorlaria.Data.TextElement() { Text = ResourceText.DefaultDropRegionText }) :
                ((DropElement)DataContext).CorrectElement;
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the answer's space in the layout when it is not
        /// shown.
        /// </summary>
        public bool ShowCorrectAnswer
        {
            get { return (answerViewer.Visibility == Visibility.Visible); }
            set { answerViewer.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }
        /// <summary>
        /// Always returns null and ignores assignment.
        /// </summary>
        public string CurrentAnswer { get { return null; } set { } }
        DragElement answerElement;
        public DragElement CurrentAnswerElement
        {
            get { return answerElement; }
            // Shows the placed element in answerViewer and hides the area (keeping its space) when
            // null; drag and glow handlers act only while this is non-null.
            set
            {
                answerElement = value;
                answerViewer.DataContext = value;
                answerViewer.Visibility = value == null ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Shared across all instances so at most one viewer glows from hovering; Glow clears the
        /// previous one before lighting the new one.
        /// </summary>
        static DropRegionViewer glowingViewer;
        public static void Glow(DropRegionViewer viewer)
        {
            if (glowingViewer != null) glowingViewer.RemoveGlow();
            glowingViewer = viewer;
            if (glowingViewer != null) glowingViewer.ApplyGlow();
        }
        /// <summary>
        /// Removes the glow but leaves glowingViewer set, so the next Glow call removes it again
        /// before switching.
        /// </summary>
        public static void UnGlow()
        {
            if (glowingViewer != null) glowingViewer.RemoveGlow();
        }

        bool glowAllowed = true;
        public bool AllowGlow { get { return glowAllowed; } set { glowAllowed = value; } }

        /// <summary>
        /// Honours AllowGlow; RemoveGlow does not check it, so a glow can always be cleared. Both
        /// expect dropBorder.BitmapEffect to be an OuterGlowBitmapEffect.
        /// </summary>
        void ApplyGlow()
        {
            if (!AllowGlow)
                return;

            (dropBorder.BitmapEffect as System.Windows.Media.Effects.OuterGlowBitmapEffect).Opacity = 100;
        }

        void RemoveGlow()
        {
            (dropBorder.BitmapEffect as System.Windows.Media.Effects.OuterGlowBitmapEffect).Opacity = 0;
        }


		bool isDragging = false;
		/// <summary>
		/// Set on mouse down over a placed answer and cleared on mouse up; moves are ignored unless
		/// it is set.
		/// </summary>
		bool dragArmed;
		Point dragStartPoint;
		/// <summary>
		/// Drag zone and other drop region currently highlighted during a drag, tracked so the
		/// highlight can be moved or cleared.
		/// </summary>
		WrapPanel hoverZone;
		DropRegionViewer hoverViewer;


        private void dropBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			if (e.LeftButton == MouseButtonState.Pressed && CurrentAnswerElement != null)
			{
				dragArmed = false;
				dragStartPoint = e.GetPosition(this);
				dragArmed = true;
				// Capturing keeps move and up events coming to dropBorder even after the cursor
				// leaves this control.
				dropBorder.CaptureMouse();
			}
		}

        public AdornerLayer AdornerLayer
        {
            get
            {
                if (_adornerLayer != null)
                    return _adornerLayer;

                _adornerLayer = AdornerLayer.GetAdornerLayer(this);
                return _adornerLayer;
            }
        }

        private void dropBorder_MouseMove(object sender, MouseEventArgs e)
        {
			if (e.LeftButton == MouseButtonState.Pressed && dragArmed && CurrentAnswerElement != null)
			{
				if (!isDragging)
				{
					Point position = e.GetPosition(this);

					// A drag starts only after moving more than 4 units on either axis; e.g. from
					// (10,10) to (13,15) starts it because the Y change is 5.
					if (Math.Abs(position.X - dragStartPoint.X) > 4 ||
						Math.Abs(position.Y - dragStartPoint.Y) > 4)
					{
						_overlayElement = new DragDropAdorner(this, answerViewer, dragStartPoint);
						AdornerLayer.Add(_overlayElement);
						isDragging = true;
					}
				}

				if (_overlayElement != null)
				{
					// Just update the top and left offsets inside the adorner
					Point position = e.GetPosition(this);
					_overlayElement.LeftOffset = position.X;
					_overlayElement.TopOffset = position.Y;

					// Hovering another drop region glows it, unglows any previous one and clears
					// the drag-zone glow; otherwise only the question's own drag zone may glow.
					object target = UIFunctions.WindowHitTest(this, e, typeof(DropRegionViewer));

					if (target is DropRegionViewer && target != this)
					{
						if (hoverViewer != null && hoverViewer != target)
							hoverViewer.RemoveGlow();

						hoverViewer = (DropRegionViewer)target;
						hoverViewer.ApplyGlow();

						if (hoverZone != null)
							(hoverZone.BitmapEffect as System.Windows.Media.Effects.OuterGlowBitmapEffect).Opacity = 0;
					}
					else
					{
						if (hoverViewer != null)
							hoverViewer.RemoveGlow();

						hoverViewer = null;
						target = UIFunctions.WindowHitTest(this, e, typeof(WrapPanel));
						if (target is WrapPanel && IsValidDragTarget((WrapPanel)target))
						{
							hoverZone = (WrapPanel)target;
							(hoverZone.BitmapEffect as System.Windows.Media.Effects.OuterGlowBitmapEffect).Opacity = 100;
						}
						else
						{
							if (hoverZone != null)
								(hoverZone.BitmapEffect as System.Windows.Media.Effects.OuterGlowBitmapEffect).Opacity = 0;
						}
					}
				}
			}
		}
		/// <summary>
		/// Reference comparison with the DragZone of the enclosing question; false when no such
		/// question is found.
		/// </summary>
		private bool IsValidDragTarget(WrapPanel dropTarget)
		{
			DragDropQuestionViewer drAndDrQuestion = GetDragAndDropQuestion();

			return (drAndDrQuestion != null && drAndDrQuestion.DragZone == dropTarget);
		}

        /// <summary>
        /// Makes visible again the drag-zone item whose DataContext is this exact label object;
        /// each child is cast to DragRegionViewer.
        /// </summary>
        void ReturnLabelToGroup(DragElement label)
        {
            DragDropQuestionViewer questionControl = GetDragAndDropQuestion();
            if (questionControl == null) return;
            foreach (DragRegionViewer dragItem in questionControl.DragZone.Children)
            {
                if (dragItem.DataContext == label)
                {
                    dragItem.Visibility = Visibility.Visible;
                    break;
                }
            }
        }
        /// <summary>
        /// Walks the logical Parent chain upward, returning null if no DragDropQuestionViewer
        /// encloses this control.
        /// </summary>
        DragDropQuestionViewer GetDragAndDropQuestion()
        {

            FrameworkElement parent = (FrameworkElement)this.Parent;
            for (; parent != null && !(parent is DragDropQuestionViewer); parent = (FrameworkElement)parent.Parent) { }
            return parent as DragDropQuestionViewer;
        }

		private void dropBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (isDragging)
			{
				isDragging = false;
				// On another drop region, that region's old answer goes back to the drag zone and
				// this answer replaces it; dropping on itself keeps the answer; dropping anywhere
				// else returns it to the drag zone.
				_adornerLayer.Remove(_overlayElement);

				object target = UIFunctions.WindowHitTest(this, e, typeof(DropRegionViewer));
				if (target is DropRegionViewer)
				{
					if (target != this)
					{
						if (((DropRegionViewer)target).CurrentAnswerElement != null)
							ReturnLabelToGroup(((DropRegionViewer)target).CurrentAnswerElement);

						((DropRegionViewer)target).CurrentAnswerElement = CurrentAnswerElement;
						CurrentAnswerElement = null;
					}
				}
				else
				{
					ReturnLabelToGroup(CurrentAnswerElement);
					CurrentAnswerElement = null;
				}
			}

			// This cleanup runs on every button release, including a click that never became a
			// drag.
			dragArmed = false;

			if (dropBorder.IsMouseCaptured)
				dropBorder.ReleaseMouseCapture();

			if (hoverZone != null)
			{
				(hoverZone.BitmapEffect as System.Windows.Media.Effects.OuterGlowBitmapEffect).Opacity = 0;
			}

			// Keeps the glow when the pointer is still over this control, matching MouseEnter
			// behaviour.
			if (!this.IsMouseOver)
				RemoveGlow();
		}

        /// <summary>
        /// Only a control holding an answer glows on hover, which signals that it can be dragged.
        /// </summary>
        private void dropBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            if (CurrentAnswerElement != null)
                DropRegionViewer.Glow(this);
        }

        private void dropBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            if (CurrentAnswerElement != null)
                DropRegionViewer.UnGlow();
        }

        /// <summary>
        /// Sizes the control to labelWidth, the label 8 units narrower and the drop border 4 units
        /// narrower, each floored at zero; e.g. labelWidth 100 and dropWidth 60 give label 92 and
        /// border 56, and labelWidth 5 gives a label width of 0.
        /// </summary>
        public void SetFixedWidth(double dropWidth, double labelWidth)
        {
            // The control's own width is pinned to labelWidth before the values are clamped, so a
            // negative width is floored at zero here.
            MinWidth = Math.Max(0.0, labelWidth);
            MaxWidth = Math.Max(0.0, labelWidth);
			if (dropWidth < 0)
				dropWidth = 0;
			if (labelWidth < 0)
				labelWidth = 0;
            labelBlock.MinWidth = labelWidth >= 8 ? labelWidth - 8 : 0;
            labelBlock.MaxWidth = labelWidth >= 8 ? labelWidth - 8 : 0;
            dropBorder.MinWidth = dropWidth >= 4 ? dropWidth - 4 : 0;
            dropBorder.MaxWidth = dropWidth >= 4 ? dropWidth - 4 : 0;
        }
    }
}
