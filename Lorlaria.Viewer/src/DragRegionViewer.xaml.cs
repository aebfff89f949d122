/*
 * Lets an answer element be dragged onto a drop region. Pressing the mouse stores the start point,
 * arms the drag and captures the mouse on the handle. Moving more than 4 units adds a floating
 * adorner that follows the pointer and makes the drop region under it glow. Releasing removes the
 * adorner and assigns this element to the drop region under the pointer. When items are
 * single-use, this element is hidden and the one it replaced is shown again. IsDragArmed,
 * IsDragging, DragStartPoint and _overlayElement carry the drag state across the three handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lorlaria.Data;
using XSimDb;
namespace Lorlaria.Viewer
{
	/// <summary>
	/// This control is used to display a drag answer region in a question section.
	/// </summary>
	public partial class DragRegionViewer : UserControl
	{
		protected DragDropAdorner _overlayElement;
		protected AdornerLayer _adornerLayer;
		internal bool IsDragArmed;
		internal bool IsDragging;
		internal Point DragStartPoint;
		public DragRegionViewer()
		{
            InitializeComponent();
		}

        public bool IsWaitingForImages
        {
            get
            {
                return this.TextRegion.IsWaitingForImages;
            }
        }

		public Size GetDesiredSize(double maxWidth)
		{
			// The text is measured 18 units narrower, then the 18 is added back, and the result is
			// at least 10 by 20. For example, maxWidth 200 measures at 182, and text of 100 by 12
			// returns 118 by 20.
			Size textSize = this.TextRegion.GetDesiredSize(maxWidth - 18);
			textSize.Width += 18;
			if (textSize.Width < 10) textSize.Width = 10;
			if (textSize.Height < 20) textSize.Height = 20;

			return textSize;
		}

		public void SetTextMinHeight(double minHeight)
		{
			this.TextRegion.MinHeight = minHeight;
		}

		public void UpdateImageLayout(double ctlWidth)
		{
			this.TextRegion.UpdateImageLayout(ctlWidth - 8);
		}

		private void DragRegion_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				IsDragArmed = false;
				DragStartPoint = e.GetPosition(this);
				IsDragArmed = true;
				// With capture on the handle, moves and the release still arrive while the pointer
				// is outside this region, so the drag can end and release capture below.
				this.DragHandle.CaptureMouse();
			}
		}

		public AdornerLayer AdornerLayer
		{
			get 
			{
				// The layer is looked up once and cached, and the result is null if no adorner
				// layer exists above this control.
				if (_adornerLayer != null) return _adornerLayer;
				
				_adornerLayer = AdornerLayer.GetAdornerLayer(this);
				return _adornerLayer; 
			}
		}
		private void DragRegion_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if ((e.LeftButton == MouseButtonState.Pressed) && IsDragArmed)
			{
				if (!IsDragging)
				{
					Point mousePos = e.GetPosition(this);
					// A drag starts only past 4 units on either axis. From (10,10), a move to
					// (13,15) starts it because Y changed by 5.
					if ((Math.Abs(mousePos.X - DragStartPoint.X) > 4) || (Math.Abs(mousePos.Y - DragStartPoint.Y) > 4))
					{
						_overlayElement = new DragDropAdorner(this, this.TextRegion,  DragStartPoint);
						AdornerLayer.Add(_overlayElement);
						IsDragging = true;
					}
				}

				if (_overlayElement != null)
				{					
					Point mousePos = e.GetPosition(this);
					_overlayElement.LeftOffset = mousePos.X;
					_overlayElement.TopOffset = mousePos.Y;
					
					object drv = UIFunctions.WindowHitTest(
						this, 
						e, 
						typeof(DropRegionViewer));
					if (drv is DropRegionViewer)
						DropRegionViewer.Glow((DropRegionViewer)drv);
					else
						DropRegionViewer.UnGlow();
				}
			}
		}
		private void DragRegion_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (IsDragging)
			{
				IsDragging = false;
				_adornerLayer.Remove(_overlayElement);

				DropRegionViewer drv = UIFunctions.WindowHitTest(
					this,
					e,
					typeof(DropRegionViewer)) as DropRegionViewer;
				if (drv is DropRegionViewer)
				{
					DragDropQuestion q = (DragDropQuestion)((DragElement)DataContext).Owner;
					
					// Single-use items return to the panel: the element this drop region held
					// before is made visible again. The parent must be a WrapPanel whose children
					// are all DragRegionViewer, or the casts throw.
					if (!q.AllowItemMultiUse)
					{
						if (drv.CurrentAnswerElement != null)
						{
							WrapPanel wp = (WrapPanel)this.Parent;
							foreach (DragRegionViewer drv0 in wp.Children)
							{
								if (drv0.DataContext == drv.CurrentAnswerElement)
								{
									drv0.Visibility = Visibility.Visible;
									break;
								}
							}
						}
					}

					drv.CurrentAnswerElement = (DragElement)DataContext;
					
					// Hidden keeps the element's slot in the panel layout.
					if (!q.AllowItemMultiUse)
						this.Visibility = Visibility.Hidden;
						
				}
			}

			// This runs on every release, so a click without a drag also disarms and frees
			// capture.
			IsDragArmed = false;
			if (DragHandle.IsMouseCaptured) DragHandle.ReleaseMouseCapture();
		}
	}
}
