/*
 * Hands out two shared boxed objects, one for true and one for false, so boxing the same bool
 * value always yields the same object.
 */
namespace DalviLin.Controls.DateControls
{
    internal static class BoxedBooleans
    {
        internal static object TrueObject = true;
        internal static object FalseObject = false;
        internal static object BoxBoolean(bool value)
        {
            if (value)
            {
                return TrueObject;
            }
            else
            {
                return FalseObject;
            }
        }
    }
}
