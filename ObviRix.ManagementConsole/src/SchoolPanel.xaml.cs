/*
 * Shows one school's type, its address and a row of action links, and adds a gold glow when the
 * school is the account selected in ManageAccountLookup. The address text is rebuilt whenever the
 * school raises PropertyChanged, posted through the Dispatcher, but only while the panel is
 * loaded. Each link keeps its Action in Tag and, when clicked, calls the action's handler with
 * this panel and the school.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using DalviLin.Controls;
using DalviLin.Data;
using Allador.Util;
using Action = Allador.Util.Action;

namespace ObviRix.ManagementConsole
{
	/// <summary>
	/// Interaction logic for SchoolPanel.xaml
	/// </summary>
	public partial class SchoolPanel : UserControl
	{
		readonly School school;

		public SchoolPanel(School s, params Action[] actions)
		{
			InitializeComponent();

			this.DataContext = school = s;

			if (ManageAccountLookup.SelectedAccount == school)
			{
				System.Windows.Media.Effects.OuterGlowBitmapEffect effect = new System.Windows.Media.Effects.OuterGlowBitmapEffect();
				effect.GlowColor = System.Windows.Media.Color.FromRgb(255, 215, 0);
				effect.GlowSize = 15d;
				label2.BitmapEffect = effect;
			}

			label1.Text = (school.HigherEd ? Properties.Resources.COLLEGE : Properties.Resources.SCHOOL);

			// Subscribed while the panel is loaded, so the school does not keep a discarded panel
			// alive.
			this.Loaded += delegate
			{
				// Removing the handler before adding it stops a repeated Loaded event from
				// attaching it twice.
				school.PropertyChanged -= new PropertyChangedEventHandler(school_PropertyChanged);
				school.PropertyChanged += new PropertyChangedEventHandler(school_PropertyChanged);
				UpdateAddress();
			};
			this.Unloaded += delegate
			{
				school.PropertyChanged -= new PropertyChangedEventHandler(school_PropertyChanged);
			};

			// Filled in once now so the text is present before the first Loaded event.
			UpdateAddress();

			// Links
			foreach (Action action in actions)
			{
				LinkLabel hyperlink = new LinkLabel();
				hyperlink.Tag = action;
				hyperlink.Text = action.Title;
				hyperlink.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				hyperlink.Width = Double.NaN;
				hyperlink.Height = Double.NaN;
				hyperlink.Margin = new System.Windows.Thickness( 0, 0, 0, 0 );
				hyperlink.Padding = new System.Windows.Thickness( 0, 0, 0, 0 );
				hyperlink.Click += (object sender, System.EventArgs e)=>
				{
					LinkLabel hyperlink1 = (LinkLabel)sender;
					Action action1 = (Action)hyperlink1.Tag;
					if (action1.ActionHandler != null)
						action1.ActionHandler( this, new ActionArgs(action1, school) );
				};

				stackPanel1.Children.Add(hyperlink);
			}

			// The link area is hidden when no actions were passed in.
			stackPanel1.Visibility = (stackPanel1.Children.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
		}

		~SchoolPanel()
		{
			school.PropertyChanged -= new PropertyChangedEventHandler(school_PropertyChanged);
		}

		/// <summary>
		/// Any exception while reading or formatting the address is swallowed, which leaves the
		/// label's previous text in place.
		/// </summary>
		private void UpdateAddress()
		{
			try
			{
				School s = (School)this.DataContext;
				label3.Text = String.Format(Properties.Resources.CITY_TEXT_0_1_2_3, s.Address, s.City, s.State, s.Zip);
			}
			catch {}
		}

		void school_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The update is queued to the panel's Dispatcher so label3 is only touched on its own
			// thread.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				new System.Threading.ThreadStart(UpdateAddress));
		}
	}
}
