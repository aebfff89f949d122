/*
 * Shows one Resource, taken from the DataContext, as a 24x24 icon picked by its one-letter
 * ResourceType and its Name, next to an export checkbox. Each time the DataContext changes, the
 * icon and text are set again, and IsChecked reads and writes the checkbox state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DalviLin.Data;

namespace DraleVo
{
    /// <summary>
    /// Interaction logic for ResourcePanel.xaml
    /// </summary>
    public partial class ResourcePanel : UserControl
    {
        public ResourcePanel()
        {
            InitializeComponent();
        }
        public bool IsChecked
        {
            // An indeterminate (null) checkbox reads as false, so callers only ever see two
            // states.
            get { return cbxExport.IsChecked.HasValue && cbxExport.IsChecked.Value; }
            set { cbxExport.IsChecked = value; }
        }
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The DataContext must be a Resource, because the cast throws for any other type.
            Resource r = (Resource)DataContext;
            switch (r.ResourceType)
            {
                case 'V':
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/24x24/teacher.png"));
                    break;
                case 'A':
                case 'D':
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/24x24/monitor.png"));
                    break;
                case 'T':
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/24x24/text_rich.png"));
                    break;
                case 'E':
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/24x24/exam.png"));
                    break;
                case 'S':
                    img.Source = new BitmapImage(new Uri("pack://application:,,,/DalviLin.Theme;Component/Images/24x24/mouse.png"));
                    break;
                // For 'B', 'C' and 'U', and for any letter not listed, the image source is left as
                // it was.
                case 'B':
                    break;
                case 'C':
                    break;
                case 'U':
                    break;
            }
            // The name is set after the switch, so it changes for every type, including those that
            // get no icon.
            lResource.Text = r.Name;
        }
    }
}
