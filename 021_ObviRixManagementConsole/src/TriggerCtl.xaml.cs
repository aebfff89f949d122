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
using AlladorWinForms=System.Windows.Forms;
#pragma warning disable 618

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for TriggerCtl.xaml
    /// </summary>
    public partial class CommunicationTriggers : UserControl, IClosableControl, IVisibilityTransition
    {
        private bool _dirty;
        /// <summary>
        /// Triggers changed since the last save or refresh; cleared whenever Dirty is set to false.
        /// </summary>
        private readonly List<CommunicationTrigger> _dirtyTriggers = new List<CommunicationTrigger>();

        public CommunicationTriggers()
        {
            InitializeComponent();
            
            Tabs.Visibility = Visibility.Collapsed;
            Tabs.SelectedIndex = 0;
            TeachUI.Visibility = Visibility.Collapsed;
            StudentUI.Visibility = Visibility.Collapsed;

            // Also clears the dirty list and refreshes the tab state through CommitTab.
            Dirty = false;

            ((Storyboard) Resources["HoverOn"]).Completed += HoverOffCompleted;
        }

        void HoverOffCompleted(object a, EventArgs b)
        {
            HoverOffCompleted();
        }


        #region IVisibilityTransition Members

        /// <summary>
        /// Registers the save handler and refresh event before starting the refresh, so the load
        /// result is not missed.
        /// </summary>
        public void MakeVisible()
        {
            DataClientQueue.RegisterCommandHandler(CommandType.SaveCmTrigger, this, OnUploadComplete);
            CommunicationTrigger.TriggersRefreshed += OnTriggersRefreshed;
            ((Storyboard) Resources["HoverOn"]).Begin(this);
            OnRefreshTriggers();
        }

        /// <summary>
        /// Undoes everything MakeVisible attached and drops the cached triggers, so the next
        /// MakeVisible loads fresh data.
        /// </summary>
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

        void OnUploadComplete(Command cmd)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(OnSaveFinished));
        }

        void OnTriggersRefreshed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(OnTriggersLoaded));
        }

        /// <summary>
        /// Ignored when the control has been hidden in the meantime.
        /// </summary>
        private void HoverOffCompleted()
        {
            if (!IsVisible) return;
            TeachUI.Visibility = Visibility.Visible;
            StudentUI.Visibility = Visibility.Visible;
        }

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

                if (!value)
                    _dirtyTriggers.Clear();

                CommitTab();
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            OnSaveTriggers();
        }

        /// <summary>
        /// Posts only the changed triggers, then resets Dirty, which empties the list.
        /// </summary>
        void OnSaveTriggers()
        {
            CommunicationTrigger.PostTriggers(_dirtyTriggers.AsEnumerable());
            Dirty = false;   
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            OnRefreshTriggers();
        }

        /// <summary>
        /// Editors stay disabled until TriggersRefreshed leads to OnTriggersLoaded.
        /// </summary>
        void OnRefreshTriggers()
        {
            PleaseWait.Visibility = Visibility.Visible;
            SetEnabled(false);

            CommunicationTrigger.RefreshAll();
        }

        /// <summary>
        /// Only second-level tree items select a trigger; the key is "phase|||child" from the two
        /// headers. Top-level items give null.
        /// </summary>
        CommunicationTrigger SelectedTrigger
        {
            get
            {
                CommunicationTrigger t = null;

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

        /// <summary>
        /// Runs on the UI thread; a fresh load discards unsaved edits by resetting Dirty before the
        /// editors are enabled again.
        /// </summary>
        void OnTriggersLoaded()
        {
            PleaseWait.Visibility = Visibility.Collapsed;
            HoverOffCompleted();
            Dirty = false;
            OnLoadHtml();
            SetEnabled(true);
        }

    }
}
