/*
 * Shows a scrollable, filterable and searchable window into an IManagedCollection, creating one
 * panel per visible item from a given panel type. The constructors store the panel type, actions,
 * panel creation handler and filters, then call Update. Update is the central routine. It filters
 * the items when needed, then fills the visible height starting from the scroll bar position,
 * reusing panels that already show an item. Collection events, search changes, filter toggles,
 * scrolling and resizing all lead back into Update. IsRefreshing and RefreshPending make nested
 * calls run once, after the current pass.
 */
using System;
using System.Collections.Generic;
using DalviLin.Data;
using Allador.Util;

namespace DalviLin.Controls
{
	//============================================================================

	///<summary>
	///Panel showing a scrollable 'window' into a <see cref="IManagedCollection"/>, using one panel per visible item,
	///with search, filters and selection support.
	///</summary>
	public partial class CollectionPanel:System.Windows.Controls.UserControl,IDisposable
	{
		#region Fields

		private readonly IManagedCollection ItemSource;
		private readonly Type ItemPanelType;
		/// <summary>
		/// Chooses which constructor signature GetSetPanel calls, and whether the mouse handlers
		/// cast every child to IDataPanel.
		/// </summary>
		private readonly bool IsDataPanel;
		/// <summary>
		/// Null when no filters were given; when it is null or empty and the search box is empty,
		/// FilteredItems is bypassed and ItemSource is indexed directly.
		/// </summary>
		private readonly Filter[] Filters;
		private readonly PanelCreationHandler PanelCreator;
		/// <summary>
		/// True only while Filter_Checked runs, so that Update filters again even though the search
		/// text is unchanged.
		/// </summary>
		private bool IsApplyingFilter;
		/// <summary>
		/// Search text from the last filtering pass; filtering is skipped while the current text
		/// equals it, so setting it to null forces the next pass.
		/// </summary>
		private string LastSearchText;
		private bool IsRefreshing;
		private bool RefreshPending;
		private bool CommandsSuspended;
		private bool RebuildRequested;
		/// <summary>
		/// Item to bring to the top on the next Update; it is cleared once it is found.
		/// </summary>
		private object ScrollTarget;
		private bool IsDisposed;
		private readonly Allador.Util.Action[] Actions=new Allador.Util.Action[0];
		private readonly List<object> FilteredItems=new List<object>();

		#endregion

		#region Constructor

		/// <summary>
		/// Subscribes to the collection's three loading events, which Dispose undoes. The public
		/// overloads pass false so that Update only runs after Actions, PanelCreator and Filters
		/// are set, because creating panels uses them.
		/// </summary>
		private CollectionPanel(IManagedCollection collection,Type panelType,bool doUpdate)
		{
			InitializeComponent();
			this.ItemSource=collection;
			this.ItemPanelType=panelType;
			this.IsDataPanel=(panelType.GetInterface(T.U(2))!=null);
			this.ItemSource.RequestItemsStarted+=this.UpdateProgress_Started;
			this.ItemSource.UpdateProgressChanged+=this.UpdateProgress_Changed;
			this.ItemSource.RequestItemsCompleted+=this.RequestItem_Stopped;
			if(doUpdate) Update();
		}

		public CollectionPanel(IManagedCollection collection,Type panelType):this(collection,panelType,true)
		{
		}

		public CollectionPanel(
			IManagedCollection collection,
			Type panelType,
			params Allador.Util.Action[] actions
			):this(collection,panelType,false)
		{
			this.Actions=actions;
			// A params call with a single null argument arrives as an array holding one null, so
			// that case and a null array both become an empty array.
			if(this.Actions==null||(this.Actions.Length==1&&this.Actions[0]==null)) this.Actions=new Allador.Util.Action[0];
			Update();
		}

		public CollectionPanel(
			IManagedCollection collection,
			Type panelType,
			PanelCreationHandler panelCreationHandler
			):this(collection,panelType,false)
		{
			this.PanelCreator=panelCreationHandler;
			Update();
		}

		public CollectionPanel(
			IManagedCollection collection,
			Type panelType,
			PanelCreationHandler panelCreationHandler,
			params Allador.Util.Action[] actions
			):this(collection,panelType,false)
		{
			this.PanelCreator=panelCreationHandler;
			this.Actions=actions;
			if(this.Actions==null||(this.Actions.Length==1&&this.Actions[0]==null)) this.Actions=new Allador.Util.Action[0];
			Update();
		}

		///<summary>
		///Initializes a new instance.
		///</summary>
		///<param name="collection">The collection to display.</param>
		///<param name="panelType">
		///The type of panel to create for the items, which:
		///1) Must inherit from <c>System.Windows.Controls.UserControl</c>.
		///2) Must have a public constructor with parameters of type <c>object</c> and an <see cref="Allador.Util.Action"/> array,
		///or, when it implements <see cref="IDataPanel"/>, of type <c>object</c>, <c>bool</c> and an <see cref="Allador.Util.Action"/> array.
		///</param>
		///<param name="panelCreationHandler">(Optional) Handler called for each newly created panel.</param>
		///<param name="filters">(Optional) Array of filters.</param>
		public CollectionPanel(
			IManagedCollection collection,
			Type panelType,
			PanelCreationHandler panelCreationHandler,
			params Filter[] filters
			):this(collection,panelType,false)
		{
			this.PanelCreator=panelCreationHandler;
			this.Filters=filters;
			CreateFilters();
			Update();
		}

		public CollectionPanel(
			IManagedCollection collection,
			Type panelType,
			Allador.Util.Action[] actions,
			params Filter[] filters
			):this(collection,panelType,false)
		{
			this.Actions=actions;
			if(this.Actions==null||(this.Actions.Length==1&&this.Actions[0]==null)) this.Actions=new Allador.Util.Action[0];
			this.Filters=filters;
			CreateFilters();
			Update();
		}

		/// <summary>
		/// Adds one toggle per filter, with the filter in Tag. Exclusive filters become
		/// RadioButtons; with no GroupName, WPF makes all radio buttons in FilterPanel mutually
		/// exclusive. Both Checked and Unchecked go to Filter_Checked.
		/// </summary>
		private void CreateFilters()
		{
			if(this.Filters==null) return;
			foreach(var filter in this.Filters)
			{
				System.Windows.Controls.Primitives.ToggleButton toggle;
				if(filter.ExclusiveFilter) toggle=new System.Windows.Controls.RadioButton();
				else toggle=new System.Windows.Controls.CheckBox();
				toggle.Content=filter.Title;
				toggle.IsChecked=filter.Enabled;
				toggle.Margin=new System.Windows.Thickness(4,0,0,0);
				toggle.Tag=filter;
				toggle.Checked+=this.Filter_Checked;
				toggle.Unchecked+=this.Filter_Checked;
				toggle.Foreground=System.Windows.Media.Brushes.White;
				this.FilterPanel.Children.Add(toggle);
			}
		}

	#endregion

	#region Other Properties

		///<summary>
		///Whether to show the status message, filters and search tools.
		///</summary>
		public bool ShowSearchAndStatus
		{
			get
			{
				return this.SearchAndStatusGrid.Visibility==System.Windows.Visibility.Visible;
			}
			set
			{
				if(value) this.SearchAndStatusGrid.Visibility=System.Windows.Visibility.Visible;
				else this.SearchAndStatusGrid.Visibility=System.Windows.Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Copies the toggle state into the filter, treating an indeterminate (null) state as
		/// disabled, then updates with IsApplyingFilter set so the list is filtered again.
		/// </summary>
		private void Filter_Checked(object sender,System.Windows.RoutedEventArgs eventArgs)
		{
			this.IsApplyingFilter=true;
			try
			{
				Filter filter=(Filter)((System.Windows.Controls.Primitives.ToggleButton)sender).Tag;
				filter.Enabled=
					((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked.HasValue
					&&((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked.Value;
				Update();
			}
			finally
			{
				this.IsApplyingFilter=false;
			}
		}

		///<summary>
		///Gets the underlying collection.
		///</summary>
		public IManagedCollection Collection{get{return ItemSource;}}

		#endregion

		#region Event Handlers

		/// <summary>
		/// The collection may raise these events off the UI thread, so each handler marshals its
		/// work to the Dispatcher before touching controls.
		/// </summary>
		private void UpdateProgress_Started(object sender,EventArgs eventArgs)
		{
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,new System.Threading.ThreadStart(UpdateProgress_Started));
		}

		private void UpdateProgress_Started()
		{
			this.StatusText.Text=T.U(7);
		}

		private void UpdateProgress_Changed(object sender,ProgressArgs eventArgs)
		{
			// The progress fraction is scaled and truncated, so 0.456 shows as 45.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,new System.Threading.ThreadStart(()=>this.StatusText.Text=string.Format(T.U(1),(int)(eventArgs.UpdateProgress*100f))));
		}

		private void RequestItem_Stopped(object sender,EventArgs eventArgs)
		{
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,new System.Threading.ThreadStart(RequestItem_Stopped));
		}

		/// <summary>
		/// Clearing LastSearchText forces a new filtering pass over the reloaded items.
		/// RebuildRequested drops every current panel, so each visible item gets a fresh one.
		/// </summary>
		private void RequestItem_Stopped()
		{
			this.LastSearchText=null;
			this.RebuildRequested=true;
			Update();
		}

	#endregion

	#region Primary Functionality and Debug

		/// <summary>
		/// A call made while a pass runs, such as one from a handler fired by a change made here,
		/// only sets RefreshPending; the pass then repeats once at the end.
		/// </summary>
		private void Update()
		{
			if(IsRefreshing)
			{
				RefreshPending=true;
			}
			else
			{
				IsRefreshing=true;
				bool hasSelect=false;
				try
				{
					if(RebuildRequested)
					{
						this.ItemsPanel.Children.Clear();
						RebuildRequested=false;
					}

					// Subtracts 27 for the fixed chrome plus 18 when the selection bar shows; an
					// ActualHeight of 300 gives 255, or 273 without the bar. Before the first
					// layout ActualHeight is 0, so the constructor's call takes the empty branch
					// below.
					var pageHeight=(this.ActualHeight-(27+(this.SelectionGrid.Visibility==System.Windows.Visibility.Visible?18:0)));
					var search=this.SearchControl.SearchValue.Trim().ToLower();
					bool filterAndSearch=(search.Length>0||(this.Filters!=null&&this.Filters.Length>0));
					// Filtering is redone only when the search text changed, a filter toggle is
					// being applied or a scroll target is pending. The scroll position resets to
					// the top in that case.
					if(filterAndSearch&&(search!=LastSearchText||IsApplyingFilter||(this.ScrollTarget!=null)))
					{
						this.ItemsScrollBar.Value=0;
						this.FilteredItems.Clear();
						foreach(var dataItem in ItemSource)
						{
							bool isMatch=true;
							// An item must pass every enabled filter; disabled filters are
							// skipped.
							if(this.Filters!=null&&this.Filters.Length>0)
							{
								foreach(var filter in Filters)
								{
									if(!filter.Enabled) continue;
									isMatch=filter.FilterMatchHandler(dataItem);
									if(!isMatch) break;
								}
							}
							if(isMatch)
							{
								//check for and split out individual search (sub-)terms
								foreach(var searchTerm in search.Split(' '))
								{
									if(dataItem is ISearchMatch) isMatch=((ISearchMatch)dataItem).IsMatch(searchTerm);
									else isMatch=dataItem.ToString().ToLower().Contains(searchTerm);
									if(!isMatch) break;
								}
							}
							if(isMatch)
							{
								this.FilteredItems.Add(dataItem);
								// Puts a pending scroll target at the top of the page, using its
								// index among the matches.
								if(dataItem==this.ScrollTarget) this.ItemsScrollBar.Value=((double)this.FilteredItems.Count-1);
							}
						}
						LastSearchText=search;
						this.ScrollTarget=null;
					}
					else if(ScrollTarget!=null)
					{
						int position=0;
						foreach(var dataItem in ItemSource)
						{
							if(dataItem==this.ScrollTarget)
							{
								this.ScrollTarget=null;
								this.ItemsScrollBar.Value=position;
								break;
							}
							position++;
						}
					}

					//update scrolling
					var matchCount=(filterAndSearch?FilteredItems.Count:ItemSource.Count);
					var totalItemCount=ItemSource.Count;
					// Fills downward from the scroll value until the heights exceed the page or
					// the matches run out; existing panels are taken out first so only reused or
					// new ones return.
					if(pageHeight>0)
					{
						//add new panels at the bottom, then at the top, until
						//1. no more matches
						//2. panel height >= page height
						var existingPanels=new List<System.Windows.FrameworkElement>();
						foreach(System.Windows.FrameworkElement existingPanel in this.ItemsPanel.Children)
							existingPanels.Add(existingPanel);
						this.ItemsPanel.Children.Clear();
						bool descend=false;
						bool ascend=false;
						int scrollValue=(int)ItemsScrollBar.Value;
						try
						{
							double panelHeightTotal=0;
							while(scrollValue<matchCount)
							{
								var dataItem=(filterAndSearch?FilteredItems[scrollValue]:ItemSource.GetItem(scrollValue));
								var panel=this.GetSetPanel(existingPanels,dataItem);
								this.ItemsPanel.Children.Add(panel);
								if(panel is ISelectPanel) hasSelect=true;
								panel.Measure(new System.Windows.Size(this.ItemsPanel.ActualWidth,double.PositiveInfinity));
								panelHeightTotal+=panel.DesiredSize.Height;
								scrollValue++;
								// The panel that crosses the page height is only partly visible;
								// descend records it for the scroll maximum.
								if(panelHeightTotal>pageHeight)
								{
									descend=true;
									break;
								}
							}
							// At the end of the list with space left, earlier items are inserted
							// above. The one that overflows gets a negative top margin so its
							// lower part shows.
							if((scrollValue==matchCount)&&(panelHeightTotal<pageHeight)&&(ItemsScrollBar.Value>0))
							{
								int index=(int)this.ItemsScrollBar.Value-1;
								while(index>=0&&panelHeightTotal<pageHeight)
								{
									var dataItem=(filterAndSearch?FilteredItems[index]:ItemSource.GetItem(index));
									var panel=this.GetSetPanel(existingPanels,dataItem);
									this.ItemsPanel.Children.Insert(0,panel);
									panel.Measure(new System.Windows.Size(this.ItemsPanel.ActualWidth,double.PositiveInfinity));
									panelHeightTotal+=panel.DesiredSize.Height;
									index--;
									if(panelHeightTotal>pageHeight)
									{
										ascend=true;
										panel.Margin=new System.Windows.Thickness(0,pageHeight-panelHeightTotal,0,0);
										break;
									}
								}
							}
						}catch{}
						scrollValue--;
						// Maximum counts fully visible panels. With 10 matches and 4 panels whose
						// last is clipped, Maximum is 10−3=7, so the last item can reach the page.
						ItemsScrollBar.Maximum=matchCount-(this.ItemsPanel.Children.Count-(ascend?1:0)-(descend?1:0));
						ItemsScrollBar.LargeChange=(this.ItemsPanel.Children.Count>1?this.ItemsPanel.Children.Count-1:1);
						var barVisibility=(ItemsScrollBar.Maximum>0);
						if(barVisibility) this.ItemsScrollBar.Visibility=System.Windows.Visibility.Visible;
						else this.ItemsScrollBar.Visibility=System.Windows.Visibility.Collapsed;
						// Keeps panels from lying under the scroll bar when it is visible.
						this.ItemsPanel.Margin=new System.Windows.Thickness(0,0,(barVisibility?ItemsScrollBar.Width:0),0);
						//Update status if all items are loaded
						if(!this.ItemSource.IsLoading)
						{
							if(matchCount!=totalItemCount)
								this.StatusText.Text=string.Format(T.U(5),matchCount,totalItemCount,(totalItemCount==1?"":T.U(4)));
							else
								this.StatusText.Text=string.Format(T.U(3),matchCount,(matchCount==1?"":T.U(4)));
						}
						//else use the status set in UpdateProgress_Changed(..)
					}
					else
					{
						this.ItemsPanel.Children.Clear();
						this.ItemsScrollBar.Visibility=System.Windows.Visibility.Collapsed;
						this.StatusText.Text="";
					}
				}
				finally
				{
					IsRefreshing=false;
				}
				// The selection bar depends on whether any panel placed in the downward fill
				// implements ISelectPanel, which also changes pageHeight on the next pass.
				this.SelectionGrid.Visibility=(hasSelect?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed);
				if(this.RefreshPending)
				{
					this.RefreshPending=false;
					Update();
				}
			}
		}

		/// <summary>
		/// Returns the panel whose DataContext is the same object as the item, or else creates one
		/// through the panel type's constructor. Only new panels reach PanelCreator. Data panels
		/// also get the current CommandsSuspended state.
		/// </summary>
		private System.Windows.FrameworkElement GetSetPanel(IEnumerable<System.Windows.FrameworkElement> existingPanels,object dataItem)
		{
			System.Windows.FrameworkElement panel=null;
			if(existingPanels!=null)
			{
				foreach(System.Windows.FrameworkElement existingPanel in existingPanels)
				{
					if(existingPanel.DataContext==dataItem)
					{
						panel=existingPanel;
						break;
					}
				}
			}
			if(panel==null)
			{
				#region Create panel
				if(this.IsDataPanel)
				{
					panel=(System.Windows.FrameworkElement)Activator.CreateInstance(
						this.ItemPanelType,
						dataItem,
						CommandsSuspended,
						this.Actions
					);
				}
				else
				{
					panel=(System.Windows.FrameworkElement)Activator.CreateInstance(
						this.ItemPanelType,
						dataItem,
						this.Actions
					);
				}
				if(this.PanelCreator!=null) this.PanelCreator(this,new PanelCreationArgs(panel));
				#endregion
			}
			// Clears any negative top margin left from being the clipped top panel in an earlier
			// pass.
			panel.Margin=new System.Windows.Thickness(0,0,0,0);
			return panel;
		}

		private void searchCtl_SearchChanged(object sender,EventArgs eventArgs)
		{
			Update();
		}

		private void MainScrollBar_ValueChanged(object sender,System.Windows.RoutedEventArgs eventArgs)
		{
			Update();
		}

		void Root_SizeChanged(object sender,System.Windows.SizeChangedEventArgs eventArgs)
		{
			Update();
		}

		/// <summary>
		/// While the left button is held, every data panel has its commands suspended, and panels
		/// created meanwhile start suspended through CommandsSuspended.
		/// </summary>
		void Root_PreviewMouseLeftButtonDown(object sender,System.Windows.Input.MouseButtonEventArgs eventArgs)
		{
			if(IsDataPanel)
			{
				CommandsSuspended=true;
				foreach(System.Windows.FrameworkElement elem in this.ItemsPanel.Children)
					((IDataPanel)elem).SuspendCommands();
			}
		}

		void Root_PreviewMouseLeftButtonUp(object sender,System.Windows.Input.MouseButtonEventArgs eventArgs)
		{
			if(IsDataPanel)
			{
				CommandsSuspended=false;
				foreach(System.Windows.FrameworkElement elem in this.ItemsPanel.Children)
					((IDataPanel)elem).ResumeCommands();
			}
		}

		void MainContainer_PreviewMouseWheel(object sender,System.Windows.Input.MouseWheelEventArgs eventArgs)
		{
			// Moves one item per wheel event, whatever the delta's size; a zero delta counts as
			// upward.
			if(eventArgs.Delta<0) ItemsScrollBar.Value+=1;
			else ItemsScrollBar.Value-=1;
		}

		void MainContainer_SizeChanged(object sender,System.Windows.SizeChangedEventArgs eventArgs)
		{
			Update();
		}

		/// <summary>
		/// Does nothing if a shown panel already holds the item (reference comparison); otherwise
		/// it marks the item as the scroll target and updates.
		/// </summary>
		public void ScrollIntoView(object dataItem)
		{
			foreach(System.Windows.FrameworkElement elem in this.ItemsPanel.Children)
				if(elem.DataContext==dataItem) return;
			this.ScrollTarget=dataItem;
			Update();
		}

		/// <summary>
		/// Update is not called here. RequestItem_Stopped runs it when the collection raises
		/// RequestItemsCompleted.
		/// </summary>
		public void Refresh()
		{
			this.RebuildRequested=true;
			this.ItemSource.Refresh();
		}

		public void Refresh(object scrollIntoViewItem)
		{
			// Unlike Refresh(), this sets no rebuild flag itself; RequestItem_Stopped sets it when
			// loading completes.
			this.ScrollTarget=scrollIntoViewItem;
			this.ItemSource.Refresh();
		}

	#endregion

	#region Dispose

		~CollectionPanel()
		{
			Dispose();
		}

		/// <summary>
		/// IsDisposed makes the unsubscription happen once, whether Dispose is called directly or
		/// from the finalizer.
		/// </summary>
		public void Dispose()
		{
			if(!this.IsDisposed&&this.ItemSource!=null)
			{
				ItemSource.RequestItemsStarted-=this.UpdateProgress_Started;
				ItemSource.UpdateProgressChanged-=this.UpdateProgress_Changed;
				ItemSource.RequestItemsCompleted-=this.RequestItem_Stopped;
			}
			this.IsDisposed=true;
			GC.SuppressFinalize(this);
		}

	#endregion

	#region Select Panel Support

		///<summary>
		///Gets the data item of the first panel at the top, if there are any panels.
		///</summary>
		public object TopItem
		{
			get
			{
				// When the top panel was clipped by the upward fill, its item is still returned.
				if(ItemsPanel.Children.Count>0) return ((System.Windows.FrameworkElement)this.ItemsPanel.Children[0]).DataContext;
				return null;
			}
		}

		private void llSelectAll_Click(object sender,EventArgs eventArgs)
		{
			SetSelection(true);
		}

		private void llDeselectAll_Click(object sender,EventArgs eventArgs)
		{
			SetSelection(false);
		}

		/// <summary>
		/// Applies to all matching items, or to every item when there is no search or filter.
		/// Passing null to GetSetPanel creates a new panel for each item, and PanelCreator runs for
		/// each. The rebuild then replaces the visible panels.
		/// </summary>
		private void SetSelection(bool selected)
		{
			var search=this.SearchControl.SearchValue.Trim().ToLower();
			System.Collections.IEnumerable items;
			if(search.Length<=0&&(this.Filters==null||this.Filters.Length<=0)) items=this.ItemSource;
			else items=this.FilteredItems;
			foreach(object dataItem in items)
			{
				var selectPanel=this.GetSetPanel(null,dataItem) as ISelectPanel;
				if(selectPanel!=null) selectPanel.Selected=selected;
			}
			this.RebuildRequested=true;
			Update();
		}

	#endregion

	#region Possible Future Enhancements

		///<summary>
		///Forces the panels to be rebuilt in <see cref="Update"/>.
		///</summary>
		public void RebuildPanels()
		{
			// Visible panels are discarded and recreated in the Update that follows.
			this.RebuildRequested=true;
			Update();
		}

	#endregion
	}

	//============================================================================
}
