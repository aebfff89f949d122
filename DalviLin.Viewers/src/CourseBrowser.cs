/*
 * Forwards two static calls, Refresh and InvokePrerequisites, by reflection to a type loaded by
 * assembly-qualified name, so this assembly needs no compile-time reference to it; when that type
 * cannot be resolved, both calls do nothing.
 */
using System;
using System.Reflection;

namespace DalviLin.Viewers
{
    public class CourseBrowser
    {
        public CourseBrowser()
        {
        }

        public static void Refresh()
        {
            Type type;
            type = Type.GetType("DalviLin.Courses.CourseBrowserCtl, DalviLin.Courses");
            if (type != null)
            {
                MethodInfo kvp = type.GetMethod("Refresh", BindingFlags.Public | BindingFlags.Static);
                // A null target and no arguments invoke the public static parameterless method.
                kvp.Invoke(null, null);
            }
        }

        public static void InvokePrerequisites()
        {
            Type type;
            type = Type.GetType("DalviLin.Courses.CourseBrowserCtl, DalviLin.Courses");
            if (type != null)
            {
                MethodInfo kvp = type.GetMethod("InvokePrerequisites", BindingFlags.Public | BindingFlags.Static);
                kvp.Invoke(null, null);
            }
        }
    }
}
