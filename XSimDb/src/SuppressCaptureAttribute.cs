using System;

namespace XSimDb
{
    /// <summary>
    /// This is used to prevent properties from being auto-captured
    /// when used as data display points by the EvalId dialogs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SuppressCaptureAttribute : Attribute
    {
        public SuppressCaptureAttribute()
        {
        }
    }
}
