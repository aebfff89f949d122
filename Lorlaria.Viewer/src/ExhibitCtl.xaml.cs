using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Lorlaria.Data;

namespace Lorlaria.Viewer
{
    /// <summary>
    /// A button for each exhibit of the question (its Exhibit holds image files split by '|'),
    /// opening the image in an ImageWindow beside the exam.
    /// </summary>
    public partial class ExhibitCtl : UserControl
    {
        /// <summary>
        /// The exhibit windows open now; CloseExhibits closes them when the exam ends.
        /// </summary>
        static readonly List<Window> OpenExhibits = new List<Window>();

        public ExhibitCtl()
        {
            InitializeComponent();
        }

        private void ExhibitCtl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ExhibitPanel.Children.Clear();
            QuestionBase question = DataContext as QuestionBase;
            if (question == null || string.IsNullOrEmpty(question.Exhibit))
                return;
            int number = 0;
            foreach (string file in question.Exhibit.Split('|'))
            {
                Button button = new Button { Content = "Exhibit " + ++number, Tag = file, Margin = new Thickness(0, 0, 4, 0), Padding = new Thickness(8, 2, 8, 2) };
                button.Click += ExhibitButton_Click;
                ExhibitPanel.Children.Add(button);
            }
        }

        private void ExhibitButton_Click(object sender, RoutedEventArgs e)
        {
            // A relative name is in the folder of the question's exam file, as its images are.
            QuestionBase question = (QuestionBase)DataContext;
            string file = (string)((Button)sender).Tag;
            if (!Path.IsPathRooted(file))
            {
                string examFilename = question.Database != null ? Exam.GetPathFromDB(question.Database) : Exam.Current.Filename;
                if (examFilename != null)
                    file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(examFilename)), file);
            }
            ImageWindow window = new ImageWindow(Path.GetFullPath(file)) { Title = Path.GetFileName(file), Owner = Window.GetWindow(this) };
            window.Closed += delegate { OpenExhibits.Remove(window); };
            OpenExhibits.Add(window);
            window.Show();
        }

        public static void CloseExhibits()
        {
            foreach (Window window in OpenExhibits.ToArray())
                window.Close();
        }
    }
}
