/*
 * Abstract base giving each exam item a description and a numeric ID.
 */
namespace DalviLin.ExamEngine
{
    public abstract class ExamItem
    {
        public abstract string Description { get; }
        public abstract int ID { get; }
    }
}
