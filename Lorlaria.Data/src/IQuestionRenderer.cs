/*
 * Contract for a question display: it exposes its IQuestionViewer, the answer and display flags,
 * and methods to rebuild content, lay out to a width and bracket updates.
 */
namespace Lorlaria.Data
{
    public interface IQuestionRenderer
    {
        IQuestionViewer Viewer { get; }

        bool ShowCorrectAnswer { get; set; }
        bool ShowExplanation { get; set; }
        string CurrentAnswer { get; set; }
        bool ReadOnly { get; set; }

        void RebuildContent();
        void UpdateViewerLayout(double ctlWidth);
        void BeginUpdate();
        void EndUpdate();
        bool AllowRandomized { get; set; }
        bool ShowComparison { get; set; }
        bool IsCorrect { get; set; }
    }
}
