/*
 * Maps a string of type letters to four check boxes and back. The constructor checks a box for
 * each letter it recognises, and Value rebuilds a char array from whichever boxes are checked. A,
 * D and V share one group box: any of them in the input checks it, and a checked group yields all
 * three letters. Initialize ignores the previous filter, so this control does not depend on an
 * upstream one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ObviRix.Reports;

namespace ObviRix
{
    public partial class ResourceTypeFilter : UserControl, IFilter
    {
        public ResourceTypeFilter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Letters are matched case-sensitively, and B, C, U and any other letter change nothing.
        /// For example, "SV" checks codeS and the group box, and Value then returns S, V, D, A.
        /// </summary>
        public ResourceTypeFilter(string initialValue)
            : this()
        {
            if (!String.IsNullOrEmpty(initialValue))
            {
                char[] array = initialValue.ToCharArray();
                foreach (char letter in array)
                    switch (letter)
                    {
                        case 'S':
                            codeSCheckBox.IsChecked = true;
                            break;
                        case 'E':
                            codeECheckBox.IsChecked = true;
                            break;
                        case 'T':
                            codeTCheckBox.IsChecked = true;
                            break;
                        case 'A':
                        case 'D':
                        case 'V':
                            groupCheckBox.IsChecked = true;
                            break;
                        case 'B':
                            break;
                        case 'C':
                            break;
                        case 'U':
                            break;
                        default:
                            break;
                    }
            }
        }


        public void Initialize(IFilter previousFilter)
        {
        }

        public event EventHandler ValueChanged;

        public object Value
        {
            get
            {
                // The order is fixed as E, S, T, then V, D, A, whatever the input order was; with
                // no box checked the result is an empty array, not null.
                List<char> r = new List<char>();

                if (codeECheckBox.IsChecked.Value)
                    r.Add('E');

                if (codeSCheckBox.IsChecked.Value)
                    r.Add('S');

                if (codeTCheckBox.IsChecked.Value)
                {
                    r.Add('T');
                }

                if (groupCheckBox.IsChecked.Value)
                {
                    r.Add('V');
                    r.Add('D');
                    r.Add('A');
                }

                return r.ToArray();
            }
        }

        /// <summary>
        /// This is the only place ValueChanged is raised; listeners are expected to read Value
        /// again.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }
    }
}
