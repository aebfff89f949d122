/*
 * Shows the current user's unexpired activations, each with an "Öffnen" action, and returns the CD
 * the user picks. Picking the CD already set as the current preload is refused with a message. Any
 * other pick stores its CDId in SelectedCDID and closes with true; Cancel closes with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DalviLin.Controls;
using DalviLin.Data;
using Allador.Util;

namespace ObviRix.Setup
{
	public partial class SelectPreloadWnd : Window
	{
		/// <summary>
		/// Null means no preload is set, so every CD can be picked.
		/// </summary>
		Nullable<int> CurrentPreloadCDID;

		int SelectedCdId;
		public int SelectedCDID
		{
			get { return SelectedCdId; }
			set { SelectedCdId = value; }
		}

		public SelectPreloadWnd(Nullable<int> currentPreloadCDID)
		{
			this.InitializeComponent();
			WindowUtils.FixBorderlessWindow(this, 26, false, null, null, LogoImage);

			this.CurrentPreloadCDID = currentPreloadCDID;

			this.PanelHost.Child = new CollectionPanel(User.Current.UnexpiredActivations, typeof(CourseActivationPanel),
				new Allador.Util.Action[] { new Allador.Util.Action("Öffnen", ManageAction) });
		}

		void ManageAction(object V, ActionArgs e)
		{
			ProductActivation management = (ProductActivation)e.DataContext;

			// A refused pick leaves the dialog open, and SelectedCDID keeps its previous value.
			if (CurrentPreloadCDID.HasValue && CurrentPreloadCDID.Value == management.CDId)
				System.Windows.Forms.MessageBox.Show("Bitte wählen Sie zum Prüfen eine andere CD.", "Allador Client", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
			else
			{
				SelectedCDID = management.CDId;
				DialogResult = true;
			}
		}

		void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
