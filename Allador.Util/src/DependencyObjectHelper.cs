/*
 * Walks a WPF visual tree depth first and disposes every child that implements IDisposable,
 * deepest children before their parents; the root itself is never disposed.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Allador.Util
{
	public static class DependencyObjectHelper
	{
		//Ensures that all FrameworkElements are destroyed on closing
		public static void DisposeChildren(DependencyObject o)
		{
			int childCount = VisualTreeHelper.GetChildrenCount(o);
			for ( int i = 0; i < childCount; i++ )
			{
				DependencyObject child = VisualTreeHelper.GetChild(o, i);
				DisposeChildren(child);
				if ( child is IDisposable )
					((IDisposable)child).Dispose();
			}	
		}
	}
}
