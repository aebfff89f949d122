/*
 * A contact picker binds its tree to the current user's contacts when a user exists, enables
 * Select only while an item is selected, and raises RecipientSelected with that item; Cancel only
 * collapses the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObviRix
{
	public delegate void RecipientSelectedHandler(object sender, RecipientSelectedArgs e);

	/// <summary>
	/// Interaction logic for SelectRecipientCtrl.xaml
	/// </summary>
	public partial class SelectRecipientCtrl : UserControl
	{
		public event RecipientSelectedHandler RecipientSelected;

		public SelectRecipientCtrl()
		{
			this.InitializeComponent();
		}

		private void CancelClick(object sender, RoutedEventArgs e)
		{
			this.Visibility = Visibility.Collapsed;
		}

		private void userControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (DalviLin.Data.User.Current != null)
				ContactsTree.ItemsSource = DalviLin.Data.User.Current.Contacts;
		}

		private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SelectButton.IsEnabled = (ContactsTree.SelectedItem != null);
		}

		/// <summary>
		/// With no subscribers nothing happens, and the control does not hide itself here.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			if (ContactsTree.SelectedItem != null)
			{
				if (RecipientSelected != null)
					RecipientSelected(this, new RecipientSelectedArgs(ContactsTree.SelectedItem));
			}
		}
	}
}
