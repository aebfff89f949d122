/*
 * A user control that shows one student as a checkable button labelled with the name, plus text
 * blocks for two yes/no flags, a creation date and a last-login date. Apart from StudentGuid,
 * every property keeps its value only in the displayed text, so each getter parses back what its
 * setter wrote. The flag getters throw on any text other than TXT.YES or TXT.NO.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// RemoveStudentCheckCtl.xaml 的交互逻辑
    /// </summary>
    public partial class RemoveStudentCheckCtl : UserControl
    {
        public RemoveStudentCheckCtl()
        {
            InitializeComponent();
        }

        public string StudentName
        {
            get { return this.btnStudentName.Content.ToString(); }
            set { this.btnStudentName.Content = value; }
        }

        /// <summary>
        /// Plain auto-property, not bound to any element; it holds only what the caller assigns.
        /// </summary>
        public Guid StudentGuid
        {
            get;
            set;
        }

        public Boolean IsChecked
        {
            get
            {
                // An indeterminate (null) check state reads as false.
                if (this.btnStudentName.IsChecked.HasValue)
                    return this.btnStudentName.IsChecked.Value;
                else
                    return false;
            }
            set { this.btnStudentName.IsChecked = value; }
        }

        public Boolean HasActiveCourseware
        {
            get 
            {
                // Round-trips only through the setter: text equal to neither TXT.YES nor TXT.NO
                // lands in the default branch and throws.
                switch (this.tbkHasActiveCourseware.Text)
                {
                    case TXT.YES:
                        {
                            return true;
                        }
                    case TXT.NO:
                        {
                            return false;
                        }
                    default:
                        {
                            throw new Exception("Invalid value for HasActiveCourseware");
                        }
                }
            }
            set
            {
                if(value)
                {
                    tbkHasActiveCourseware.Text = TXT.YES;
                }
                else
                {
                    tbkHasActiveCourseware.Text = TXT.NO;
                }
            }
        }

        public Boolean IsInClass
        {
            get
            {
                // Same text-to-bool mapping as HasActiveCourseware, so the same throw applies to
                // unexpected text.
                switch (this.tbkIsInClass.Text)
                {
                    case TXT.YES:
                        {
                            return true;
                        }
                    case TXT.NO:
                        {
                            return false;
                        }
                    default:
                        {
                            throw new Exception("Invalid value for IsInClass");
                        }
                }
            }
            set
            {
                if(value)
                {
                    tbkIsInClass.Text = TXT.YES;
                }
                else
                {
                    tbkIsInClass.Text = TXT.NO;
                }
            }
        }

        public Nullable<DateTime> CreationDate
        {
            get
            {
                DateTime tryConvertTo;
                // Parsing uses the current culture; "(unknown)" or other unparseable text yields
                // null instead of throwing.
                if (DateTime.TryParse(this.tbkCreationDate.Text, out tryConvertTo))
                    return tryConvertTo;
                else
                    return null;
            }
            set
            {
                try
                {
                    // For a null value, .Value throws InvalidOperationException, which the catch
                    // turns into the "(unknown)" text.
                    DateTime newValue = value.Value;
                    // Seconds are dropped: under en-US, 14:37:52 on 4 March 2015 shows as
                    // "2015-03-04 14:37" and reads back as 14:37:00.
                    this.tbkCreationDate.Text = newValue.ToString("yyyy-MM-dd HH:mm");
                }
                catch
                {
                    this.tbkCreationDate.Text = "(unknown)";
                }
            }
        }

        public Nullable<DateTime> LastLoginDate
        {
            get
            {
                // "Never" is the marker the setter writes for null; any other text goes to
                // DateTime.Parse, which throws if it cannot be read.
                if (tbkLastLoginDate.Text == "Never")
                    return null;
                else
                    return DateTime.Parse(this.tbkLastLoginDate.Text);
            }
            set
            {
                // Uses the same minute-precision format as CreationDate, so seconds are lost here
                // too.
                this.tbkLastLoginDate.Text = value == null ? "Never" : value.Value.ToString("yyyy-MM-dd HH:mm");
            }
        }
    }
}
