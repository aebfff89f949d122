/*
 * Handler signature taking the referencing exam, a file name and an ApplyStreamCallback.
 */
namespace Lorlaria.Data
{
    public delegate void LoadReferencedFileHandler(Exam referencedByExam, string filename, ApplyStreamCallback applyStreamCallback);
}
