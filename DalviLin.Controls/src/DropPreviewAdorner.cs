namespace DalviLin.Controls
{
    /// <summary>
    /// Provides an adorning for drop preview.
    /// </summary>
    public class DropPreviewAdorner : System.Windows.Documents.Adorner
    {
        #region .ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="DropPreviewAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The element being adorned. </param>
        /// <param name="adorningElement">The adorning element.</param>
        public DropPreviewAdorner(System.Windows.UIElement adornedElement, System.Windows.FrameworkElement adorningElement)
            : base(adornedElement)
        {
            // The adorned element must be a ListBox with an ItemTemplate; anything else fails at
            // the cast or at LoadContent.
            System.Windows.Controls.ListBoxItem item = new System.Windows.Controls.ListBoxItem();
            // LoadContent builds a fresh copy of the template, so the preview shares no visuals
            // with the list's real items. Wrapping it in a ListBoxItem gives it the item look, and
            // copying the dragged element's DataContext makes the template's bindings show that
            // item's data.
            System.Windows.FrameworkElement clone = (System.Windows.FrameworkElement)
                ((System.Windows.Controls.ListBox)adornedElement).ItemTemplate.LoadContent();
            item.Content = clone;
            item.DataContext = adorningElement.DataContext;

            this.AdornerContent = new System.Windows.Controls.Border()
            {
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray),
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Silver),
                BorderThickness = new System.Windows.Thickness(1, 1, 1, 1),
                Padding = new System.Windows.Thickness(10, 10, 10, 10),
                CornerRadius = new System.Windows.CornerRadius(10, 10, 10, 10),
                Child = item
            };

            // Half opacity lets the list show through the preview.
            this.AdornerContent.Opacity = 0.5;
        }

        #endregion .ctors

        #region fields

        /// <summary>
        /// The single visual child. The offsets are kept in fields so the transform can be rebuilt
        /// on every update.
        /// </summary>
        internal readonly System.Windows.UIElement AdornerContent;
        internal double LeftOffsetValue;
        internal double TopOffsetValue;

        #endregion fields

        #region Properties

        /// <summary>
        /// Gets or sets the distance between the left border of the adorned element and the adorning element.
        /// </summary>
        public double LeftOffset
        {
            get
            {
                return this.LeftOffsetValue;
            }
            set
            {
                this.LeftOffsetValue = value;
                // Moving the preview needs only a new transform, not a new layout; UpdateLocation
                // asks the adorner layer for it.
                this.UpdateLocation();
            }
        }

        /// <summary>
        /// Gets or sets the distance between the top border of the adorned element and the adorning element.
        /// </summary>
        public double TopOffset
        {
            get
            {
                return this.TopOffsetValue;
            }
            set
            {
                this.TopOffsetValue = value;
                this.UpdateLocation();
            }
        }

        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                // Exactly one child, the bordered preview; GetVisualChild returns it for any
                // index.
                return 1;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Implements any custom measuring behavior for the adorner.
        /// </summary>
        /// <param name="transform">A <see cref="System.Windows.Media.GeneralTransform"/> object to be used during measurement for calculating positioning.</param>
        /// <returns>A <see cref="System.Windows.Media.GeneralTransform"/> object that has the new offset in it.</returns>
        public override System.Windows.Media.GeneralTransform GetDesiredTransform(System.Windows.Media.GeneralTransform transform)
        {
            System.Windows.Media.GeneralTransformGroup result = new System.Windows.Media.GeneralTransformGroup();
            // Base transform first, then the offset, so LeftOffset 20 and TopOffset 30 move the
            // preview 20 right and 30 down from the adorned list's top-left corner.
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new System.Windows.Media.TranslateTransform(this.LeftOffset, this.TopOffset));
            return result;
        }

        /// <summary>
        /// Measures the adorning content.
        /// </summary>
        /// <param name="constraint">The available size.</param>
        /// <returns>The desired size of the adorning content.</returns>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            this.AdornerContent.Measure(constraint);
            return this.AdornerContent.DesiredSize;
        }

        /// <summary>
        /// Arranges the adorning content.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // Content always fills the adorner at its own origin; where it appears comes only from
            // GetDesiredTransform.
            this.AdornerContent.Arrange(new System.Windows.Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// Overrides <see cref="System.Windows.Media.Visual.GetVisualChild"/>, and returns a child at the specified
        /// index from a collection of child elements.
        /// </summary>
        /// <param name="index">index.</param>
        /// <returns>the requested child element.</returns>
        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return this.AdornerContent;
        }

        /// <summary>
        /// Update the position and the visibility status of the adorner.
        /// </summary>
        private void UpdateLocation()
        {
            // Before the adorner is added to a layer Parent is null and nothing happens here; the
            // stored offsets still apply once it is placed.
            System.Windows.Documents.AdornerLayer adorner = this.Parent as System.Windows.Documents.AdornerLayer;
            if (adorner != null)
            {
                adorner.Update(this.AdornedElement);
            }
        }
        #endregion Methods
    }
}
