/*
 * Contract for a question view: answer state, randomizing, image-loading status, layout to a width
 * and a correctness comparison.
 */
namespace Lorlaria.Data
{
    public interface IQuestionViewer
    {
        bool ShowCorrectAnswer { get; set; }
        string CurrentAnswer { get; set; }
        bool AllowRandomized { get; set; }
        bool IsWaitingForImages { get; }

        void UpdateViewerLayout(double ctlWidth);
        void ShowComparison(bool isCorrect);
    }
}
