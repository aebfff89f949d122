using System;

namespace XSimDb
{
    /// <summary>
    /// This is used to set the selector on a property
    /// when used as data display points by the EvalId dialogs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TitlePropertyAttribute : Attribute
    {
        public TitlePropertyAttribute()
        {
        }
    }
}
