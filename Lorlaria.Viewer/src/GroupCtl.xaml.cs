/*
 * User control that displays a single group heading taken from its constructor argument.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lorlaria.Data;
using DalviLin.Controls;
using Allador.Util;

namespace Lorlaria.Viewer
{
    /// <summary>
    /// Interaction logic for GroupCtl.xaml
    /// </summary>
    public partial class GroupCtl : UserControl
    {
        public GroupCtl(string group)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the GroupTitle element.
            GroupTitle.Text = group;
        }
    }
}
