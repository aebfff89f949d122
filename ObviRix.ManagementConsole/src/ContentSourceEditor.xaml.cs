/*
 * Dialog that creates or edits a content source of one of three types: local drive, Windows test
 * or network. Checking a type radio calls ShowPanel, which shows that type's panel and enables OK.
 * OkClick checks the fields of the visible panel. If they pass, BuildContentSource fills a new
 * ContentSource from the radio states and the dialog closes with DialogResult true, so the caller
 * reads the result through the ContentSource property. A source passed to the constructor
 * pre-fills the controls through the same radios.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Animation;
using DalviLin;
using DalviLin.Controls;
using DalviLin.Data;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ObviRix.ManagementConsole
{
  public partial class ContentSourceEditor : Window
  {
    /// <summary>
    /// Stays null unless OK passes validation, so a cancelled dialog leaves it null; each
    /// successful OK replaces it with a new object.
    /// </summary>
    internal ContentSource contentSource;

    public ContentSourceEditor(Guid scopeGuid)
      : this(scopeGuid, null)
    {
    }

    public ContentSourceEditor(Guid scopeGuid, Allador.Util.IContentSource cs)
    {
      this.InitializeComponent();
      WindowUtils.FixBorderlessWindow(this, 28, false, null, null, this.closeImage);

      foreach (string s in Allador.Util.Networks.AvailableNetworks)
        this.networkCombo.Items.Add(s);

      // Selects the first network so the combo starts with a value whenever networks exist.
      if (networkCombo.Items.Count > 0) networkCombo.SelectedIndex = 0;
      if (cs != null)
      {
        switch (cs.SourceType)
        {
          case Allador.Util.ContentSourceType.LocalDrive:
            this.localDriveRadio.IsChecked = true;
            // A non-empty path selects the custom path option and shows the path; an empty path
            // leaves the default local-drive choice.
            if (cs.Path.Length > 0)
            {
              this.customPathRadio.IsChecked = true;
              this.customPathText.Text = cs.Path;
            }
            break;
          case Allador.Util.ContentSourceType.WindowsTest:
            this.windowsTestRadio.IsChecked = true;
            break;
          case Allador.Util.ContentSourceType.Network:
            this.networkRadio.IsChecked = true;
            this.networkCombo.Text = cs.Network;
            this.networkPathText.Text = cs.Path;

            // Credentials are recognised by a case-insensitive "credentials=" substring in the
            // options. The current-user box is ticked when both username and password are empty,
            // which is the form BuildContentSource writes for the current user.
            if (cs.Options.ToLower().Contains("credentials="))
            {
              this.useCredentialsRadio.IsChecked = true;

              this.usernameText.Text = cs.Username;
              this.passwordBox.Password = cs.Password;
              this.domainText.Text = cs.Domain;
              this.currentUserCheck.IsChecked = string.IsNullOrEmpty(cs.Username) &&
                                  string.IsNullOrEmpty(cs.Password);
            }

            break;
          default:
            // Any other source type ends construction with an exception, so no dialog exists for
            // it.
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Network paths must match the pattern built from T.U(171).
    /// </summary>
    private readonly Regex pathPattern = new Regex(T.U(171));

    private void CancelClick(object a, RoutedEventArgs b)
    {
      this.DialogResult = false;
    }

    /// <summary>
    /// Null shows the select-type hint and disables OK; any other argument shows only the matching
    /// panel.
    /// </summary>
    private void ShowPanel(FrameworkElement a)
    {
      selectTypeHint.Visibility = a == null ? Visibility.Visible : Visibility.Collapsed;
      localDrivePanel.Visibility = a == localDrivePanel ? Visibility.Visible : Visibility.Collapsed;
      windowsTestPanel.Visibility = a == windowsTestPanel ? Visibility.Visible : Visibility.Collapsed;
      networkPanel.Visibility = a == networkPanel ? Visibility.Visible : Visibility.Collapsed;
      this.okButton.IsEnabled = a != null;
    }

    private void LocalDriveChecked(object a, RoutedEventArgs b)
    {
      this.ShowPanel(localDrivePanel);
    }

    private void WindowsTestChecked(object a, RoutedEventArgs b)
    {
      this.ShowPanel(windowsTestPanel);
    }

    private void NetworkChecked(object a, RoutedEventArgs b)
    {
      this.ShowPanel(networkPanel);
    }

    private void OkClick(object a, RoutedEventArgs b)
    {
      string error = string.Empty;
      // Validation follows panel visibility, and only the first failing check is reported.
      // Example: on the network panel with both the network and the path empty, only T.U(174) is
      // shown. The Windows test panel has no checks.
      if (localDrivePanel.IsVisible)
      {
        if (this.customPathRadio.IsChecked.HasValue && this.customPathRadio.IsChecked.Value)
        {
          if (customPathText.Text.Trim().Length == 0)
            error = T.U(172);
          else if (!System.IO.Path.IsPathRooted(customPathText.Text.Trim()))
            error = T.U(173);
        }
      }
      else if (networkPanel.IsVisible)
      {
        if (networkCombo.Text.Trim().Length == 0)
          error = T.U(174);
        else if (networkPathText.Text.Trim().Length == 0)
          error = T.U(175);
        else if (!this.pathPattern.IsMatch(networkPathText.Text.Trim()))
          error = T.U(176);
        else if (this.useCredentialsRadio.IsChecked.HasValue && this.useCredentialsRadio.IsChecked.Value 
              && !(this.currentUserCheck.IsChecked.HasValue && this.currentUserCheck.IsChecked.Value))
        {
          if (usernameText.Text.Length == 0)
            error = T.U(177);
          else if (passwordBox.Password.Length == 0)
            error = T.U(178);
        }
      }

      // On an error the dialog stays open and shows the message box.
      if (error.Length == 0)
      {
        this.BuildContentSource();
        DialogResult = true;
      }
      else
        MessageBox.Show(error, T.U(24), System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Exclamation);
    }

    /// <summary>
    /// Unlike OkClick, this decides by radio state, not panel visibility, and it throws if no type
    /// radio is checked.
    /// </summary>
    private void BuildContentSource()
    {
      this.contentSource = new ContentSource();

      if (this.localDriveRadio.IsChecked.HasValue && this.localDriveRadio.IsChecked.Value)
      {
        this.contentSource.SourceType = Allador.Util.ContentSourceType.LocalDrive;
        if (this.customPathRadio.IsChecked.HasValue && this.customPathRadio.IsChecked.Value)
          this.contentSource.Path = customPathText.Text.Trim();
      }
      else if (this.windowsTestRadio.IsChecked.HasValue && this.windowsTestRadio.IsChecked.Value)
        this.contentSource.SourceType = Allador.Util.ContentSourceType.WindowsTest;
      else if (this.networkRadio.IsChecked.HasValue && this.networkRadio.IsChecked.Value)
      {
        this.contentSource.SourceType = Allador.Util.ContentSourceType.Network;
        this.contentSource.Network = networkCombo.Text.Trim();
        this.contentSource.Path = networkPathText.Text.Trim();

        if (this.useCredentialsRadio.IsChecked.HasValue && this.useCredentialsRadio.IsChecked.Value)
        {
          // With the current user chosen, the credentials are stored as empty strings. When the
          // source is edited again, the constructor reads two empty values as the current user.
          this.contentSource.Options = T.U(179);
          if (this.currentUserCheck.IsChecked.HasValue && this.currentUserCheck.IsChecked.Value)
          {
            this.contentSource.Username = string.Empty;
            this.contentSource.Password = string.Empty;
            this.contentSource.Domain = string.Empty;
          }
          else
          {
            this.contentSource.Username = usernameText.Text.Trim();
            // The password is trimmed, so leading and trailing spaces are not kept.
            this.contentSource.Password = passwordBox.Password.Trim();
            this.contentSource.Domain = domainText.Text.Trim();
          }
        }
      }
      else
        throw new Exception(T.U(180));
    }

    public ContentSource ContentSource
    {
      get { return this.contentSource; }
    }

    private void CustomPathCheckedChanged(object a, RoutedEventArgs b)
    {
      // The custom path text can be edited only while the custom path radio is checked.
      customPathText.IsEnabled = this.customPathRadio.IsChecked.HasValue && this.customPathRadio.IsChecked.Value;
    }

    /// <summary>
    /// This handles both the credentials radio and the current-user box, so the fields are enabled
    /// only when credentials are used and the current user is not.
    /// </summary>
    private void CredentialsCheckedChanged(object a, RoutedEventArgs b)
    {
      bool enabled = this.useCredentialsRadio.IsChecked.HasValue && this.useCredentialsRadio.IsChecked.Value;
      this.currentUserCheck.IsEnabled = enabled;
      enabled = enabled && !(this.currentUserCheck.IsChecked.HasValue && this.currentUserCheck.IsChecked.Value);
      // The null checks let this run while InitializeComponent raises checked events before every
      // control field has been assigned.
      if (usernameText != null) usernameText.IsEnabled = enabled;
      if (passwordBox != null) passwordBox.IsEnabled = enabled;
      if (domainText != null) domainText.IsEnabled = enabled;
    }
  }
}
