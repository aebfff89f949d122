using System.Windows;

namespace Lorlaria.Viewer
{
    /// <summary>
    /// The plain full-screen window an assessment runs in front of, hiding the desktop.
    /// </summary>
    public partial class Backdrop : Window
    {
        public Backdrop()
        {
            InitializeComponent();
        }
    }
}
