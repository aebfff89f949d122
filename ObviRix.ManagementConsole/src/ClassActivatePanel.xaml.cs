/*
 * Shows a class as a selectable row, with a checkbox bound to Selected and a count of the students
 * that AllowSelectionHandler accepts. The count is recomputed on the dispatcher whenever the
 * handler is set or the class's student list finishes loading. One of two storyboards from the
 * control's resources then plays, depending on whether every student is selectable. The
 * student-list subscription made in the constructor is removed when the panel unloads.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DalviLin.Controls;
using DalviLin.Data;

namespace ObviRix.ManagementConsole
{
    public partial class ClassActivatePanel : UserControl, ISelectPanel
    {
        private AllowSelectionHandler _allowSelectionHandler;

        public ClassActivatePanel(Class c, params Allador.Util.Action[] actions)
        {
            InitializeComponent();
            DataContext = c;
            c.Students.RequestItemsCompleted += new EventHandler(Students_RequestItemsCompleted);
        }

        public AllowSelectionHandler AllowSelectionHandler
        {
            get { return _allowSelectionHandler; }
            set
            {
                _allowSelectionHandler = value;
                RefreshSelectableCount();
            }
        }

        private void Students_RequestItemsCompleted(object sender, EventArgs e)
        {
            RefreshSelectableCount();
        }

        private void RefreshSelectableCount()
        {
            // The count is queued onto the dispatcher, so it runs on the UI thread after the
            // current work finishes.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(UpdateSelectableCount));
        }

        public bool Selected
        {
            get { return Select_chk.IsChecked == true; }
            set { Select_chk.IsChecked = value; }
        }

        public event EventHandler SelectedChanged;

        private void Select_chk_Checked(object sender, RoutedEventArgs e)
        {
            if (SelectedChanged != null)
                SelectedChanged(this, new EventArgs());
        }

        private void LayoutRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            ((Class)DataContext).Students.RequestItemsCompleted -= new EventHandler(Students_RequestItemsCompleted);
        }

        private void UpdateSelectableCount()
        {
            Class cls = (Class)DataContext;
            int count = 0;
            foreach (User student in cls.Students)
            {
                // Calls the handler once per student, so AllowSelectionHandler has to be assigned
                // before this runs.
                if (_allowSelectionHandler(student))
                    count++;
            }

            if (count > 0)
                SelectedText.Text = string.Format(global::T.U(63), count);
            else
                SelectedText.Text = "";

            // For example, 5 students with 3 accepted plays the first storyboard, while all 5
            // accepted plays the second. A class with no students shows empty text and plays the
            // second storyboard.
            if (count < cls.Students.Count)
                ((Storyboard)Resources[global::T.U(64)]).Begin(this);
            else
                ((Storyboard)Resources[global::T.U(65)]).Begin(this);
        }
    }
}
