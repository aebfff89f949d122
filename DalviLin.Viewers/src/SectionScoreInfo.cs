/*
 * Holds fixed section totals built by Scores.GetScoreInfo: counts for direct children and for
 * nested children across the whole subtree. Passed turns the nested counts into true, false or
 * null.
 */
namespace DalviLin.Viewers
{
    public class SectionScoreInfo : ScoreInfoBase
    {
        internal readonly int children;
        internal readonly int childrenPassed;
        internal readonly int childrenAttempted;

        internal readonly int nestedChildren;
        internal readonly int nestedChildrenAttempted;
        internal readonly int nestedChildrenPassed;

        public SectionScoreInfo(string resourceName,
            int children, int childrenPassed, int childrenAttempted, int nestedChildren, int nestedChildrenPassed, int nestedChildrenAttempted)
            : base(resourceName)
        {
            this.children = children;
            this.childrenPassed = childrenPassed;
            this.childrenAttempted = childrenAttempted;

            this.nestedChildren = nestedChildren;
            this.nestedChildrenPassed = nestedChildrenPassed;
            this.nestedChildrenAttempted = nestedChildrenAttempted;
        }

        public int Children { get { return children; } }
        public int ChildrenPassed { get { return childrenPassed; } }
        public int ChildrenAttempted { get { return childrenAttempted; } }

        public int NestedChildren { get { return nestedChildren; } }
        public int NestedChildrenAttempted { get { return nestedChildrenAttempted; } }
        public int NestedChildrenPassed { get { return nestedChildrenPassed; } }

        /// <summary>
        /// Returns true when every nested child was attempted and passed, and false when any
        /// attempted child failed. It returns null when results are missing but nothing has failed.
        /// For example, nested 4, attempted 2, passed 1 gives false, while passed 2 gives null.
        /// With no nested children, 0 equals 0, so the result is true.
        /// </summary>
        public override bool? Passed
        {
            get
            {
                if (nestedChildrenAttempted == nestedChildren) // nested children can include child sections
                    return nestedChildrenPassed == nestedChildren;
                else if (nestedChildrenPassed < nestedChildrenAttempted)
                    return false;

                return null;
            }
        }
    }
}
