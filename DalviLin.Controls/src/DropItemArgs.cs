namespace DalviLin.Controls
{
    /// <summary>
    /// Provides data for item drop events.
    /// </summary>
    public class DropItemArgs : System.Windows.RoutedEventArgs
    {
        #region .ctors

        /// <summary>
        /// Initializes an instance of <see cref="DropItemArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The routed event identifier for this instance of System.Windows.RoutedEventArgs class.</param>
        /// <param name="source">The System.Object to set as the source of the System.Windows.RoutedEventArg.</param>
        /// <param name="dragItem">The object that being dragged.</param>
        /// <param name="sourceIndex">Drag item's index.</param>
        /// <param name="targetIndex">Item's index the drag item is over</param>
        public DropItemArgs(System.Windows.RoutedEvent routedEvent, object source, object dragItem, int sourceIndex, int targetIndex)
            : base(routedEvent, source)
        {
            // All three values are fixed at construction; the public properties only read them.
            this.DragItemValue = dragItem;
            // Indexes are stored as given with no range check, so handlers receive -1 or any other
            // value unchanged.
            this.SourceIndexValue = sourceIndex;
            this.TargetIndexValue = targetIndex;
        }

        #endregion .ctors

        #region fields

        /// <summary>
        /// Internal readonly fields behind the properties: code in this assembly can read them
        /// directly but cannot reassign them.
        /// </summary>
        internal readonly object DragItemValue;
        internal readonly int SourceIndexValue;
        internal readonly int TargetIndexValue;

        #endregion fields

        #region Properties

        /// <summary>
        /// Gets object being dragged.
        /// </summary>
        public object DragItem
        {
            get
            {
                return this.DragItemValue;
            }
        }

        /// <summary>
        /// Gets index of the item being dragged.
        /// </summary>
        public int SourceIndex
        {
            get
            {
                return this.SourceIndexValue;
            }
        }

        /// <summary>
        /// Gets index of the item of the Owner ListBox which the dragged item is over.
        /// </summary>
        public int TargetIndex
        {
            get
            {
                return this.TargetIndexValue;
            }
        }
        #endregion Properties
    }
}
