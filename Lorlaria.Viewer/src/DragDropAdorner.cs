/*
 * Draws a dragged element as a half-transparent snapshot in a grey border over another element.
 * The constructor renders the element to a bitmap once, so later changes to that element do not
 * show. LeftOffset and TopOffset move the snapshot; each set asks the enclosing AdornerLayer to
 * update, and WPF then calls GetDesiredTransform to place it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace Lorlaria.Viewer
{
  public class DragDropAdorner : Adorner
  {
    readonly UIElement adornerBorder;

    public DragDropAdorner(UIElement adornedElement, FrameworkElement adorningElement, Point offset) : base(adornedElement)
    {
      // Stores the negated grab point, so the point where the element was grabbed stays under the
      // cursor rather than the snapshot's top-left corner.
      negatedOffset = new System.Windows.Point(-offset.X, -offset.Y);

      // Draw the element as image...

      RenderTargetBitmap rtb = new RenderTargetBitmap((int)adorningElement.ActualWidth,
                                              (int)adorningElement.ActualHeight,
                                              96,
                                              96,
                                              PixelFormats.Pbgra32);

      rtb.Render( adorningElement );

      Image imageAdorningElement = new Image { Source = rtb, Width = adorningElement.ActualWidth, Height = adorningElement.ActualHeight };

      Border b = new Border()
      {
          Background = new SolidColorBrush(Color.FromRgb(235, 235, 235)),
          BorderBrush = new SolidColorBrush(Color.FromRgb(130, 130, 130)),
          BorderThickness = new Thickness(1, 1, 1, 1),
          Padding = new Thickness(2, 2, 2, 2),
          CornerRadius = new CornerRadius(0, 0, 0, 0),
          Child = imageAdorningElement
      };

      adornerBorder = b;
      adornerBorder.Opacity = 0.5;
    }

    public double LeftOffset
    {
      get { return leftOffset; }
      set
      {
        leftOffset = value;
        UpdatePosition();
      }
    }

    public double TopOffset
    {
      get { return topOffset; }
      set
      {
        topOffset = value;
        UpdatePosition();
      }
    }

    /// <summary>
    /// The border is the only visual child, so GetVisualChild returns it for any index.
    /// </summary>
    protected override int VisualChildrenCount
    {
      get { return 1; }
    }

    public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
    {
      GeneralTransformGroup result = new GeneralTransformGroup();
      result.Children.Add(base.GetDesiredTransform(transform));
      // The translation adds the offsets to the negated grab point; for example, a grab offset of
      // (10, 5) with LeftOffset 100 and TopOffset 50 gives a shift of (90, 45).
      result.Children.Add(new TranslateTransform(leftOffset + this.negatedOffset.X, topOffset + this.negatedOffset.Y));
      return result;
    }

    protected override Size MeasureOverride(Size constraint)
    {
      adornerBorder.Measure(constraint);
      return adornerBorder.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      adornerBorder.Arrange(new Rect(finalSize));
      return finalSize;
    }

    protected override Visual GetVisualChild(int index)
    {
      return adornerBorder;
    }

    private void UpdatePosition()
    {
      // Before the adorner is added to an adorner layer, Parent is not an AdornerLayer, so
      // changing an offset only stores the value.
      AdornerLayer adornerLayer = this.Parent as AdornerLayer;
      if (adornerLayer != null)
      {
        adornerLayer.Update(AdornedElement);
      }
    }

    double leftOffset;
    double topOffset;
    Point negatedOffset;
  }
}
