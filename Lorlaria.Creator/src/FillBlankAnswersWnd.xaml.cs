/*
 * Dialog that edits a list of answers for one blank, one per line. Answers converts between a
 * string array and the multi-line text box, ForDropDown only switches the hint text, and OK and
 * Cancel set DialogResult.
 */
using System.Text;
using System.Windows;

using DalviLin.Controls;

namespace Lorlaria.Creator
{
    /// <summary>
    /// Interaction logic for FillBlankAnswersWnd.xaml
    /// </summary>
    public partial class FillBlankAnswersWnd : Window
    {
        bool isDropDown = false;

        public FillBlankAnswersWnd() : base()
        {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, logoImage);
        }

        public bool ForDropDown { get { return isDropDown; } set { isDropDown = value; hintText.Text = isDropDown ? "Please enter one drop-down right answer per line:" : "Please enter one alternate answer per line:"; } }

        public string[] Answers
        {
            set
            {
                StringBuilder sb=new StringBuilder();
                // AppendLine ends every entry with a line break, including the last. An array
                // {"a","b"} therefore reads back from the getter as {"a","b",""}.
                foreach (string s in value) sb.AppendLine(s);
                answersBox.Text = sb.ToString();
            }
            // CRLF and lone CR are turned into LF before splitting, so every line-ending style
            // yields the same entries. Blank lines stay as empty strings.
            get { return answersBox.Text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n'); }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
