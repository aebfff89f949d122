using System.Windows;
using System.Windows.Controls;

using DalviLin.Data;

namespace ObviRix.Setup
{
    /// <summary>
    /// Interaction logic for CoursePanel.xaml
    /// </summary>

    public partial class CoursePanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CoursePanel"/> class.
        /// </summary>
        /// <param name="p">The product shown by the panel.</param>
        public CoursePanel(Product p)
        {
            // The panel binds to the given product. InitializeComponent must run first so the
            // bindings exist when DataContext is set.
            InitializeComponent();
            
            DataContext = p;
        }
    }
}
