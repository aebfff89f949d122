using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DalviLin.Viewers
{
    /// <summary>
    /// A video linked from a page, played in its own window with a play bar.
    /// </summary>
    public class VideoWindow : Window
    {
        readonly VideoViewer viewer = new VideoViewer();
        readonly VideoController controller = new VideoController();

        public VideoWindow(string videoPath)
        {
            Title = Path.GetFileNameWithoutExtension(videoPath);
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            DockPanel panel = new DockPanel();
            // The controller is docked to the bottom and added first. DockPanel lets its last
            // child fill the remaining space, so the viewer must stay the last child added.
            DockPanel.SetDock(controller, Dock.Bottom);
            panel.Children.Add(controller);
            panel.Children.Add(viewer);
            Content = panel;

            controller.Connect(viewer);
            viewer.DataContext = videoPath;

            Closing += delegate
            {
                controller.Disconnect();
                viewer.Stop();
            };
        }
    }
}
