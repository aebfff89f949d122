/*
 * This is the base for per-resource score summaries. It holds the resource name and a settable
 * invalidation flag, and subclasses supply Passed.
 */
namespace DalviLin.Viewers
{
    public abstract class ScoreInfoBase
    {
        readonly string resourceName;

        protected ScoreInfoBase(string resourceName)
        {
            this.resourceName = resourceName;
        }

        public string ResourceName
        {
            get { return resourceName; }
        }

        /// <summary>
        /// A new instance starts as invalidated.
        /// </summary>
        bool invalidated = true;

        public bool Invalidated
        {
            get { return invalidated; }
            set { invalidated = value; }
        }

        public abstract bool? Passed
        {
            get;
        }
    }
}
