/*
 * Lets the user edit the e-mail and popup texts of communication triggers, shown as a
 * phase-and-trigger tree, and post the changed ones. MakeVisible hooks up save results and trigger
 * refreshes and starts a refresh; MakeInvisible undoes those hookups and clears the trigger cache.
 * A refresh disables the editors, and when CommunicationTrigger reports it is done,
 * OnTriggersLoaded rebuilds the tree from LocalDB and enables them again. CommitTab moves edits
 * into the selected trigger and lists it in _dirtyTriggers; saving posts that list, and once the
 * save command comes back, a refresh reloads everything. Close asks about unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;
using Forms=System.Windows.Forms;
#pragma warning disable 618

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for TriggerCtl.xaml
    /// </summary>
    public partial class CommunicationTriggers : UserControl, IClosableControl, IVisibilityTransition
    {
        /// <summary>
        /// Backs Dirty; CommitTab sets it to true directly, because the Dirty setter itself calls
        /// CommitTab.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Triggers edited since the last save or reload, each listed once.
        /// </summary>
        private readonly List<CommunicationTrigger> _dirtyTriggers = new List<CommunicationTrigger>();

        public CommunicationTriggers()
        {
            InitializeComponent();
            
            Tabs.Visibility = Visibility.Collapsed;
            Tabs.SelectedIndex = 0;
            TeachUI.Visibility = Visibility.Collapsed;
            StudentUI.Visibility = Visibility.Collapsed;

            // Going through the setter also runs CommitTab, which hides the tabs and disables Save
            // while nothing is selected.
            Dirty = false;

            ((Storyboard) Resources["HoverOn"]).Completed += HoverOffCompleted;
        }

        void HoverOffCompleted(object a, EventArgs b)
        {
            HoverOffCompleted();
        }


        #region IVisibilityTransition Members

        public void MakeVisible()
        {
            // Results of SaveCmTrigger commands come here until MakeInvisible unregisters this
            // control.
            DataClientQueue.RegisterCommandHandler(CommandType.SaveCmTrigger, this, OnUploadComplete);
            CommunicationTrigger.TriggersRefreshed += OnTriggersRefreshed;
            ((Storyboard) Resources["HoverOn"]).Begin(this);
            OnRefreshTriggers();
        }

        public void MakeInvisible()
        {
            DataClientQueue.UnRegisterCommandHandler(CommandType.SaveCmTrigger, this);
            TeachUI.Visibility = Visibility.Collapsed;
            StudentUI.Visibility = Visibility.Collapsed;
            ((Storyboard) Resources["HoverOff"]).Begin(this);
            CommunicationTrigger.TriggersRefreshed -= OnTriggersRefreshed;
            CommunicationTrigger.ClearCache();
        }

        #endregion

        /// <summary>
        /// Runs for any finished save command, whatever its status, and hands over to the UI
        /// thread.
        /// </summary>
        void OnUploadComplete(Command cmd)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(OnSaveFinished));
        }

        void OnTriggersRefreshed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(OnTriggersLoaded));
        }

        /// <summary>
        /// Shows the editors only if the control is still visible, so an animation that ends after
        /// MakeInvisible leaves them hidden.
        /// </summary>
        private void HoverOffCompleted()
        {
            if (!IsVisible) return;
            TeachUI.Visibility = Visibility.Visible;
            StudentUI.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// CommitTab runs after the editors are switched, so pending edits are moved into the
        /// trigger even when the editors are being locked for a refresh.
        /// </summary>
        private void SetEnabled(bool value)
        {
            TeachUI.IsEnabled = value;
            StudentUI.IsEnabled = value;

            CommitTab();
        }

        private bool Dirty
        {
            get { return _dirty; }
            set
            {
                _dirty = value;

                // Clearing the flag also forgets which triggers were edited.
                if (!value)
                    _dirtyTriggers.Clear();

                CommitTab();
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            OnSaveTriggers();
        }

        void OnSaveTriggers()
        {
            // Posts the edited triggers, then clears the list through Dirty, which also disables
            // Save unless an edit is still pending.
            CommunicationTrigger.PostTriggers(_dirtyTriggers.AsEnumerable());
            Dirty = false;   
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            OnRefreshTriggers();
        }

        void OnRefreshTriggers()
        {
            // The editors stay disabled until OnTriggersLoaded runs in answer to
            // TriggersRefreshed.
            PleaseWait.Visibility = Visibility.Visible;
            SetEnabled(false);

            CommunicationTrigger.RefreshAll();
        }

        CommunicationTrigger SelectedTrigger
        {
            get
            {
                CommunicationTrigger t = null;

                // Only child items map to a trigger; a phase item has the tree itself as parent,
                // so the result stays null. The key joins both headers, so phase "A" and child "B"
                // give "A|||B".
                if (CommTriggerTree.SelectedItem != null)
                    if (((TreeViewItem) CommTriggerTree.SelectedItem).Parent is TreeViewItem)
                    {
                        var phase = ((TreeViewItem) CommTriggerTree.SelectedItem).Parent as TreeViewItem;

                        if (phase != null)
                        {
                            string p = phase.Header.ToString();
                            string c = ((TreeViewItem) CommTriggerTree.SelectedItem).Header.ToString();
                            t = CommunicationTrigger.LoadByKey(p + "|||" + c);
                        }
                    }

                return t;
            }
        }


        private void OnTreeSelectChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            OnLoadHtml();
        }

        void OnTriggersLoaded()
        {
            // Dirty is reset after the tree is rebuilt, so triggers listed as edited before the
            // refresh are dropped from _dirtyTriggers.
            PleaseWait.Visibility = Visibility.Collapsed;
            HoverOffCompleted();
            FillTree();
            Dirty = false;
            OnLoadHtml();
            SetEnabled(true);
        }

        /// <summary>
        /// One top-level item per phase and one child per trigger, from the keys "phase|||child"
        /// of the triggers kept here.
        /// </summary>
        void FillTree()
        {
            // Rows come in key order, so phases appear sorted and each phase's children are sorted
            // beneath it.
            CommTriggerTree.Items.Clear();
            var phases = new Dictionary<string, TreeViewItem>();
            // Locking LocalDB.Current keeps this read from overlapping other code that locks the
            // same object.
            lock (LocalDB.Current)
                using (var reader = LocalDB.Current.ExecuteReader("SELECT Key FROM CommunicationTriggers ORDER BY Key"))
                    while (reader.Read())
                    {
                        string[] parts = reader.GetString(0).Split(new string[] { "|||" }, StringSplitOptions.None);
                        // A key without exactly one separator is left out of the tree; "A|||B|||C"
                        // splits into three parts.
                        if (parts.Length != 2)
                            continue;
                        TreeViewItem phase;
                        if (!phases.TryGetValue(parts[0], out phase))
                        {
                            phases[parts[0]] = phase = new TreeViewItem { Header = parts[0] };
                            CommTriggerTree.Items.Add(phase);
                        }
                        phase.Items.Add(new TreeViewItem { Header = parts[1] });
                    }
        }

        /// <summary>
        /// The teacher tab edits the selected trigger's e-mail text and the student tab its popup
        /// text. An edited text is kept in the trigger, which is listed for the next save; the
        /// tabs show only while a trigger is selected.
        /// </summary>
        void CommitTab()
        {
            CommunicationTrigger t = SelectedTrigger;
            // Each modified editor writes its text into the trigger, its flag is cleared so the
            // same edit is not written again, and the trigger is saved and added to the save list.
            if (t != null && (TeachUI.IsModified || StudentUI.IsModified))
            {
                if (TeachUI.IsModified)
                    t.Email = TeachUI.HtmlText;
                if (StudentUI.IsModified)
                    t.Popup = StudentUI.HtmlText;
                TeachUI.IsModified = false;
                StudentUI.IsModified = false;
                t.Save();
                if (!_dirtyTriggers.Contains(t))
                    _dirtyTriggers.Add(t);
                _dirty = true;
            }
            Tabs.Visibility = t != null ? Visibility.Visible : Visibility.Collapsed;
            SelectionHint.Visibility = t == null ? Visibility.Visible : Visibility.Collapsed;
            // Save stays enabled once any edit was committed, until Dirty is set back to false.
            SaveButton.IsEnabled = _dirty;
        }

        /// <summary>
        /// Each edit is committed as it happens, so the text is already in the trigger when the
        /// selection changes.
        /// </summary>
        void OnHtmlModified(object sender, EventArgs e)
        {
            CommitTab();
        }

        /// <summary>
        /// Loads the selected trigger's texts and supported tags into both editors and enables each
        /// tab only for the channels the trigger supports; with nothing selected the editors keep
        /// their old text, and CommitTab hides the tabs.
        /// </summary>
        void OnLoadHtml()
        {
            CommunicationTrigger t = SelectedTrigger;
            if (t != null)
            {
                TeachUI.HtmlText = t.Email;
                StudentUI.HtmlText = t.Popup;
                TeachUI.SetSupportedTags(t.SupportedTags);
                StudentUI.SetSupportedTags(t.SupportedTags);
                TeacherTab.IsEnabled = t.IsEmailCapable;
                StudentTab.IsEnabled = t.IsPopupCapable;
            }
            CommitTab();
        }

        /// <summary>
        /// The portal's copy of the saved triggers replaces the local one.
        /// </summary>
        void OnSaveFinished()
        {
            OnRefreshTriggers();
        }

        #region IClosableControl Members

        /// <summary>
        /// Unsaved edits are offered for saving; Cancel keeps the screen open.
        /// </summary>
        public bool Close()
        {
            // With no unsaved edits the control closes without asking; No closes and discards the
            // edits.
            if (_dirty)
                switch (Forms.MessageBox.Show("Save the changed communication triggers?", "Communication Triggers", Forms.MessageBoxButtons.YesNoCancel, Forms.MessageBoxIcon.Question))
                {
                    case Forms.DialogResult.Cancel: return false;
                    // Yes posts the triggers and returns true without waiting for
                    // OnUploadComplete.
                    case Forms.DialogResult.Yes: OnSaveTriggers(); break;
                }
            return true;
        }

        #endregion
    }
}
