/*
 * Wraps the tree leaf collection so that indexing returns ExamDBLeaf items cast from the base
 * indexer.
 */
using DalviLin.Legacy.TreeData;

namespace DalviLin.ExamEngine
{
    public class ExamDBLeaves : TreeLeaves
    {
        public ExamDBLeaves(object aOwner)
            : base(aOwner)
        {
        }

        public new ExamDBLeaf this[System.Int32 index] { get { return (ExamDBLeaf)base[index]; } }
    }
}
