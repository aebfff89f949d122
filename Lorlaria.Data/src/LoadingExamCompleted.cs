/*
 * Delegate type that passes a single Exam to its handler, returning nothing.
 */
namespace Lorlaria.Data
{
    public delegate void LoadingExamCompleted(Exam exam);
}
