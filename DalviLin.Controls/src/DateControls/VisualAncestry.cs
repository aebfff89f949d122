/*
 * Reports whether one visual lies on the parent chain of another, walking upward from the
 * descendant until it meets the ancestor or runs out of parents. A visual counts as its own
 * ancestor, and a null descendant gives false.
 */
namespace DalviLin.Controls.DateControls
{
    internal static class VisualAncestry
    {
        internal static bool IsAncestorOf(
            System.Windows.Media.Visual ancestor,
            System.Windows.Media.Visual descendant)
        {
            bool result = false;

            System.Windows.Media.Visual current = descendant;
            while (current != null)
            {
                if (current == ancestor)
                {
                    result = true;
                    break;
                }

                System.Windows.FrameworkElement element = current as System.Windows.FrameworkElement;
                System.Windows.Media.Visual parent = null;
                if (element != null)
                {
                    // The logical Parent is tried first. When it is null or not a Visual, the walk
                    // falls back to the visual-tree parent.
                    parent = element.Parent as System.Windows.Media.Visual;
                }

                if (parent != null)
                {
                    current = parent;
                }
                else
                {
                    current = System.Windows.Media.VisualTreeHelper.GetParent(current) as System.Windows.Media.Visual;
                }
            }

            return result;
        }
    }
}
