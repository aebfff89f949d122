namespace DalviLin.Controls
{
    /// <summary>
    /// Represents a filter.
    /// </summary>
    public class Filter
    {
        #region .ctors

        /// <summary>
        /// Initializes an instance of <see cref="Filter"/> class.
        /// </summary>
        /// <param name="title">The title of the filter.</param>
        /// <param name="enabled">Specifies whether the filter is enabled or not.</param>
        /// <param name="filterMatchHandler">The delegate of the filter.</param>
        public Filter(string title, bool enabled, FilterMatchHandler filterMatchHandler)
        {
            // Title and handler stay fixed for the filter's lifetime and only Enabled can change.
            // The handler is stored as given, null included.
            this.TitleValue = title;
            this.EnabledValue = enabled;
            this.MatchHandlerValue = filterMatchHandler;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Filter"/> class.
        /// </summary>
        /// <param name="title">The title of the filter.</param>
        /// <param name="enabled">Specifies whether the filter is enabled or not.</param>
        /// <param name="filterMatchHandler">The delegate of the filter.</param>
        /// <param name="exclusiveFilter">Specifies whether only one filter can be activated at the same time or not.</param>
        public Filter(string title, bool enabled, FilterMatchHandler filterMatchHandler, bool exclusiveFilter)
            : this(title, enabled, filterMatchHandler)
        {
            // The three-argument constructor leaves ExclusiveFilter false.
            this.ExclusiveFilterValue = exclusiveFilter;
        }

        #endregion .ctors

        #region fields

        /// <summary>
        /// Readonly, so only the constructors set the exclusive flag, title and handler.
        /// </summary>
        internal readonly bool ExclusiveFilterValue;
        internal readonly string TitleValue;
        internal bool EnabledValue;
        internal readonly FilterMatchHandler MatchHandlerValue;

        #endregion fields

        #region Properties

        /// <summary>
        /// Gets the value which indicates that the filter is exclusive or not.
        /// </summary>
        /// <value> If <c>true</c>, specifies that the filter is exclusive. Others, returns <c>false</c>.</value>
        public bool ExclusiveFilter
        {
            get
            {
                return this.ExclusiveFilterValue;
            }
        }

        /// <summary>
        /// Gets the title of the filter.
        /// </summary>
        public string Title
        {
            get
            {
                return this.TitleValue;
            }
        }

        /// <summary>
        /// Gets or sets the value which indicates that the filter is enabled or not.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.EnabledValue;
            }
            set
            {
                // Changing Enabled raises no notification; anything that shows or applies the
                // filter has to read it again.
                this.EnabledValue = value;
            }
        }

        /// <summary>
        /// Gets the delegate of the filter.
        /// </summary>
        public FilterMatchHandler FilterMatchHandler
        {
            get
            {
                return this.MatchHandlerValue;
            }
        }

        #endregion Properties
    }
}
