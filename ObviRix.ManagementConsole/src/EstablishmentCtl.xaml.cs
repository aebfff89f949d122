/*
 * Wraps a child editor, schoolEditCtl, with a save button and permission gating. When the data
 * context is set, editing and the save button are enabled only for system users, school
 * administrators or company administrators. Saving calls the child's DoApply, and the
 * ApplyCompleted handler shows a confirmation message. Both Refresh overloads reload the child
 * editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DalviLin.Runtime;
using DalviLin.Data;
using DalviLin.WCF;

namespace ObviRix.ManagementConsole
{
  /// <summary>
  /// Interaction logic for EstablishmentCtl.xaml
  /// </summary>
  public partial class EstablishmentCtl : UserControl, IDataControl
  {
    public EstablishmentCtl()
    {
      InitializeComponent();
    }

    void WorkingSchoolCtl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // A null DataContext skips the check, so the previous enabled and visible state stays in
      // place.
      if (DataContext != null)
      {
        bool edEnabled = (User.Current.UserType == UserType.SystemUser) || (User.Current.IsAcademicUser && User.Current.AsAcademicUser.IsSchoolAdmin) ||
          (User.Current.IsProfessionalUser && User.Current.AsProfessionalUser.IsCompanyAdmin);
        schoolEditCtl.IsEnabled = edEnabled;
        bnSaveData.Visibility = edEnabled ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    void RefreshControls()
    {
      schoolEditCtl.RefreshControls();
    }

    void bnSaveData_Click(object sender, RoutedEventArgs e)
    {
      schoolEditCtl.DoApply();
    }

    #region IDataControl Members

    public void Refresh()
    {
      Refresh(null);
    }

    /// <summary>
    /// scrollIntoViewItem is ignored here.
    /// </summary>
    public void Refresh(object scrollIntoViewItem)
    {
      RefreshControls();
    }

    #endregion


    private void schoolEditCtl_ApplyCompleted(object sender, EventArgs e)
    {
      // Uses the Windows Forms message box rather than the WPF one, with localized resource text.
      System.Windows.Forms.MessageBox.Show(Properties.Resources.MessageData_Saved, Properties.Resources.Caption,
        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
    }
  }
}
