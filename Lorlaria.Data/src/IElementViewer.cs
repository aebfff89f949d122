/*
 * Exposes an element view's current answer and whether it shows the correct one.
 */
namespace Lorlaria.Data
{
    public interface IElementViewer
    {
        bool ShowCorrectAnswer { get; set; }
        string CurrentAnswer { get; set; }
    }
}
