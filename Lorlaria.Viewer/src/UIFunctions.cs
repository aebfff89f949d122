/*
 * Finds, for a mouse event, the nearest element of a requested type under the pointer in the
 * window that hosts a given control.
 */
using System;
using Lorlaria.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalviLin;
using DalviLin.Controls;

namespace Lorlaria.Viewer
{
    public static class UIFunctions
    {
        public static object WindowHitTest(System.Windows.FrameworkElement sourceCtl, MouseEventArgs e, Type targetCtlType)
        {
            System.Windows.FrameworkElement sourceWindow = sourceCtl;
            // Climbs logical parents, falling back to the templated parent, until a Window is
            // reached; no window means null.
            while (sourceWindow != null && !(sourceWindow is System.Windows.Window))
                sourceWindow = ((sourceWindow.Parent as System.Windows.FrameworkElement) != null ? sourceWindow.Parent as System.Windows.FrameworkElement : sourceWindow.TemplatedParent as System.Windows.FrameworkElement);

            if (sourceWindow is System.Windows.Window)
            {
                // If you have your own windows that don't inherit Window, well, tough luck!
                object hit = sourceWindow.InputHitTest(e.GetPosition(sourceWindow));
                // Document content elements such as text runs are not FrameworkElements, so their
                // parent chain is followed out to the hosting element.
                if (hit is System.Windows.FrameworkContentElement)
                {
                    while (hit != null && hit is System.Windows.FrameworkContentElement)
                        hit = ((System.Windows.FrameworkContentElement)hit).Parent;
                }

                if (hit is System.Windows.FrameworkElement)
                {
                    sourceWindow = (System.Windows.FrameworkElement)hit;
                    // The hit element itself counts if it matches; otherwise ancestors are climbed
                    // the same way, giving null when none is of the type.
                    while (sourceWindow != null && !targetCtlType.IsInstanceOfType(sourceWindow))
                        sourceWindow = ((sourceWindow.Parent as System.Windows.FrameworkElement) != null ? sourceWindow.Parent as System.Windows.FrameworkElement : sourceWindow.TemplatedParent as System.Windows.FrameworkElement);

                    return sourceWindow;
                }
            }
            return null;
        }
    }
}
