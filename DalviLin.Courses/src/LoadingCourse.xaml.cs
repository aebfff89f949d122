/*
 * A WPF user control that shows or hides itself by starting the MakeVisible or MakeInvisible
 * storyboard from its own resources.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalviLin.Runtime;

namespace DalviLin.Courses {
    
    
    /// <summary>
    /// LoadingCourse
    /// </summary>
    public partial class LoadingCourse : UserControl, IAvailableOffline, IVisibilityTransition {
        
        public LoadingCourse() {
            InitializeComponent();
        }
        
        /// <summary>
        /// Needs a Storyboard under this key in Resources; Begin(this) runs it against this
        /// control.
        /// </summary>
        public void MakeVisible() {
            ((Storyboard)this.Resources["MakeVisible"]).Begin(this);
        }
        
        public void MakeInvisible() {
            ((Storyboard)this.Resources["MakeInvisible"]).Begin(this);
        }
    }
}
