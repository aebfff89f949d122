using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Allador.Util;
using DalviLin.Data;
using DalviLin.WCF.PortalService;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Whose content sources a ContentSourceScope shows.
    /// </summary>
    public enum ScopeType
    {
        Machine,
        User,
        School,
        HigherEd,
        Company,
        LastResort
    }

    /// <summary>
    /// The content sources of one owner (this machine, a user, a school or a company), in the
    /// order they are tried, with editing unless read-only. Changes are sent to the portal as the
    /// owner's whole list.
    /// </summary>
    public partial class ContentSourceScope : UserControl
    {
        Guid ownerGuid;
        bool readOnly;
        /// <summary>
        /// Local copy of the owner's list. Its order is the try order, and every edit saves it
        /// whole.
        /// </summary>
        readonly List<ContentSource> sources = new List<ContentSource>();

        public ContentSourceScope()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The last resort scope is the download source that is used when no other source holds
        /// the content; it is always read-only.
        /// </summary>
        public void Populate(Guid ownerGuid, string ownerName, ScopeType scopeType, bool visible, bool readOnly)
        {
            this.ownerGuid = ownerGuid;
            this.readOnly = readOnly;
            Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            title.Text = ownerName ?? scopeType.ToString();
            addLink.Visibility = readOnly ? Visibility.Collapsed : Visibility.Visible;

            // A hidden scope loads nothing and keeps its previous panels.
            if (!visible)
                return;
            // The last resort scope is a single URL source built locally, so nothing is fetched.
            if (scopeType == ScopeType.LastResort)
                Show(new ContentSource[] { new ContentSource { SourceType = ContentSourceType.Url } });
            else
                ContentSource.GetContentSources(ownerGuid, delegate(IEnumerable<ContentSource> list, bool isDefault)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate { Show(list); }));
                });
        }

        void Show(IEnumerable<ContentSource> list)
        {
            sources.Clear();
            sources.AddRange(list);
            sourcePanels.Children.Clear();
            for (int i = 0; i < sources.Count; i++)
            {
                ContentSourcePanel panel = new ContentSourcePanel { DataContext = sources[i], ReadOnly = readOnly };
                if (!readOnly)
                {
                    // While editable, the first row cannot move up and the last cannot move down.
                    // This keeps the index Move inserts at within 0 and the shortened list's
                    // count.
                    panel.AllowMoveUp = i > 0;
                    panel.AllowMoveDown = i < sources.Count - 1;
                }
                panel.EditClick += OnEditClick;
                panel.RemoveClick += OnRemoveClick;
                panel.MoveUpClick += delegate(object sender, EventArgs e) { Move((ContentSource)((ContentSourcePanel)sender).DataContext, -1); };
                panel.MoveDownClick += delegate(object sender, EventArgs e) { Move((ContentSource)((ContentSourcePanel)sender).DataContext, 1); };
                sourcePanels.Children.Add(panel);
            }
        }

        void OnAddClick(object sender, EventArgs e)
        {
            ContentSourceEditor editor = new ContentSourceEditor(ownerGuid);
            if (editor.ShowDialog() == true)
            {
                // A new source goes to the end of the list, so it is tried last.
                sources.Add(editor.ContentSource);
                Save();
            }
        }

        void OnEditClick(object sender, EventArgs e)
        {
            ContentSource source = (ContentSource)((ContentSourcePanel)sender).DataContext;
            ContentSourceEditor editor = new ContentSourceEditor(ownerGuid, source);
            if (editor.ShowDialog() == true)
            {
                // The edited source replaces the old one at its index, so it keeps its place in
                // the order.
                sources[sources.IndexOf(source)] = editor.ContentSource;
                Save();
            }
        }

        void OnRemoveClick(object sender, EventArgs e)
        {
            sources.Remove((ContentSource)((ContentSourcePanel)sender).DataContext);
            Save();
        }

        /// <summary>
        /// Example: with [A, B, C], Move(B, 1) removes index 1 to give [A, C], then inserts at 2
        /// for [A, C, B].
        /// </summary>
        void Move(ContentSource source, int offset)
        {
            int i = sources.IndexOf(source);
            sources.RemoveAt(i);
            sources.Insert(i + offset, source);
            Save();
        }

        /// <summary>
        /// Shows the new order at once and sends the owner's whole list.
        /// </summary>
        void Save()
        {
            Command command = new Command { CommandType = CommandType.SetContentSources, Critical = true };
            command.SetParamByName("ID", ownerGuid.ToString());
            foreach (ContentSource source in sources)
            {
                // Every object carries the owner's ID. The order they are added is the order the
                // sources keep.
                PortalObject po = new PortalObject { ObjectType = PortalObjectType.ContentSource, ID = ownerGuid.ToString() };
                po.SetProperty("SourceType", source.SourceType.ToString());
                po.SetProperty("Path", source.Path);
                po.SetProperty("Network", source.Network);
                po.SetProperty("Options", source.Options);
                po.SetProperty("Username", source.Username);
                po.SetProperty("Password", source.Password);
                po.SetProperty("Domain", source.Domain);
                command.AddObject(po);
            }
            DataClientQueue.Add(command);
            // ToArray is needed because Show clears the list before adding from it, and passing
            // the list itself would leave it empty. The display updates without waiting for the
            // queued command.
            Show(sources.ToArray());
        }
    }
}
