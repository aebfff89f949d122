/*
 * Edits an existing school or company, or creates a new one. With an Establishment data context,
 * the fields are loaded on the dispatcher; DoApply writes the changes to the object, saves it
 * locally, and queues an UpdateEstablishment command. With no data context, NewObjectType (School
 * or Company) and the optional Organization decide which insert command DoApply queues. Command
 * completion arrives in commandCompleted, which switches to the UI thread, adopts a newly inserted
 * object as the data context, and raises ApplyCompleted. Several inputs are shown or sent only for
 * OASIS administrators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for EstablishmentEditCtl.xaml
    /// </summary>
    public partial class EstablishmentEditCtl : UserControl, IDataControl
    {
        /// <summary>
        /// Parent organization for a new school; null for companies or independent schools.
        /// </summary>
        Organization org;
        /// <summary>
        /// Backing field for NewObjectType.
        /// </summary>
        Type type;

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public EstablishmentEditCtl()
        {
            InitializeComponent();
            // Hidden here; the establishment constructor shows it again for OASIS administrators.
            chkDisableProductUsage.Visibility = Visibility.Collapsed;
            if (User.Current.UserType != UserType.OASIS_Administrator)
                stackAllowNh.Visibility = Visibility.Collapsed;

            // The customer ID is editable only by an OASIS administrator whose own CustomerId is
            // empty.
            if (User.Current.UserType != UserType.OASIS_Administrator || !string.IsNullOrEmpty(User.Current.CustomerId))
            {
                lblCustomerID.Visibility = Visibility.Collapsed;
                txtCustomerID.Visibility = Visibility.Collapsed;
            }
            // Exam printing applies only to schools, so it starts hidden until a School is known.
            chkDisableExamPrinting.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows edit form for the given establishment.
        /// </summary>
        public EstablishmentEditCtl(Establishment est) : this()
        {
            this.DataContext = est;
            if (User.Current.UserType == UserType.OASIS_Administrator)
            {
                chkDisableProductUsage.Visibility = Visibility.Visible;
            }
            // Exam printing is shown only when the establishment being edited is a School.
            chkDisableExamPrinting.Visibility = est is School ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the organization the new school belongs to.
        /// </summary>
        public Organization Organization
        {
            get { return org; }
            set
            {
                // A school inside an organization inherits the organization's higher-ed flag, so
                // the college checkbox is set from it and hidden, along with exam printing.
                org = value;
                if (org != null)
                {
                    foreColleges.IsChecked = org.HigherEd;
                    foreColleges.Visibility = Visibility.Collapsed;
                    chkDisableExamPrinting.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region Methods

        // Called when data context changes.
        private void dataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // School admins count here regardless of which school they administer, unlike the
                // stricter per-school check used for the administrators list.
                bool isAdmin = User.Current.UserType == UserType.OASIS_Administrator
                    || (User.Current.IsAcademicUser
                       && (User.Current.AsAcademicUser.IsSchoolAdmin))
                    || (User.Current.IsProfessionalUser
                       && User.Current.AsProfessionalUser.IsCompanyAdmin);

                // Loading the fields is queued on the dispatcher at Normal priority; the enable
                // states below apply immediately.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(this.RefreshControls));

                // Non-admins can view but not edit the name, messaging flag and address.
                txtName.IsEnabled = isAdmin;
                chkUseMessages.IsEnabled = isAdmin;
                txtAddress.IsEnabled = isAdmin;
            }
        }
        public void RefreshControls()
        {
            // Requires a non-null Establishment context; a null context would fail at the property
            // reads below.
            Establishment est = (Establishment)DataContext;
            updateEstablishmentType();
            txtName.Text = est.Name;
            foreColleges.Visibility = Visibility.Collapsed;
            chkDisableExamPrinting.Visibility = est is School ? Visibility.Visible : Visibility.Collapsed;
            txtCustomerID.Text = est.CustomerId;
            chkUseMessages.IsChecked = est.UseMessages;
            chkDisableProductUsage.IsChecked = est.DisableProductUsage;
            chkDisableProductUsage.Visibility = User.Current.UserType == UserType.OASIS_Administrator
                   ? Visibility.Visible
                   : Visibility.Collapsed;
            stackAllowNh.Visibility = User.Current.UserType == UserType.OASIS_Administrator
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Address.
            txtAddress.Country = est.Country;
            string[] parts = est.Address.Split('\r');
            txtAddress.AddressLine1 = parts.Length > 0 ? parts[0] : "";
            txtAddress.AddressLine2 = parts.Length > 1 ? parts[1] : "";
            txtAddress.City = est.City;
            txtAddress.State = est.State;
            txtAddress.PostalCode = est.Zip;
            txtAddress.PhoneNumber = est.Phone;

            //email domain
            if (string.IsNullOrEmpty(est.RequiredEmailDomain))
            {
                // An empty domain means no requirement, so the checkbox is cleared.
                txtEmailDomain.Text = "";
                chkRequireCorpEmail.IsChecked = false;
            }
            else
            {
                // The domain is stored without "@" and shown with it: "example.com" is displayed
                // as "@example.com", which is the form the DoApply check expects.
                txtEmailDomain.Text = "@" + est.RequiredEmailDomain;
                chkRequireCorpEmail.IsChecked = true;
            }
        }

        // Updates the controls that depend on the kind of establishment.
        private void updateEstablishmentType()
        {
            // For a new object, the label follows NewObjectType and the college checkbox; with no
            // type set, the label is left unchanged.
            if (DataContext == null)
            {
                if (NewObjectType != null)
                {
                    if (NewObjectType == typeof(Company))
                        lblEstablishment.Text = Strings.TXT_COMPANY + ":";
                    else
                        lblEstablishment.Text = foreColleges.IsChecked.HasValue && foreColleges.IsChecked.Value ? "School:" : Strings.TXT_SCHOOL + ":";
                }
            }
            else
            {
                // Companies have no college or exam-printing options.
                if (DataContext is Company)
                {
                    lblEstablishment.Text = Strings.TXT_COMPANY + ":";
                    foreColleges.Visibility = Visibility.Collapsed;
                    chkDisableExamPrinting.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Any non-Company context is cast to School and must be one.
                    lblEstablishment.Text = ((School)DataContext).HigherEd ? "School:" : Strings.TXT_SCHOOL + ":";
                    foreColleges.IsChecked = ((School)DataContext).HigherEd;
                    chkDisableExamPrinting.IsChecked = ((School)DataContext).DisableExamPrinting;
                }
            }
        }

        /// <summary>
        /// Raised on the UI thread after the queued command has been processed.
        /// </summary>
        public event EventHandler ApplyCompleted;

        /// <summary>
        /// Gets or sets the type of the new organization being created.
        /// e.g. 'Company', 'Organization', or 'School'.
        /// </summary>
        public Type NewObjectType
        {
            get { return type; }
            set
            {
                // Setting the type refreshes the label immediately.
                type = value;
                updateEstablishmentType();
            }
        }
        #endregion

        #region IDataControl

        /// <summary>
        /// Applies any pending changes. Must be called before switching to another tab.
        /// </summary>
        public void DoApply()
        {
            // Checked only when an OASIS administrator requires a corporate email domain: the text
            // must start with "@" and contain ".". For example, "@example.com" passes, but
            // "example.com" shows the message and returns without saving anything.
            if ((User.Current.UserType == UserType.OASIS_Administrator && chkRequireCorpEmail.IsChecked.Value) 
                && (!txtEmailDomain.Text.StartsWith("@") || 
                !txtEmailDomain.Text.Contains(".")))
                {
                    System.Windows.Forms.MessageBox.Show("You have incorrectly typed an email domain.  Please enter in the correct format and try again",
                            Strings.STR_TITLE, System.Windows.Forms.MessageBoxButtons.OK);
                    return;
                }

            Establishment est = (Establishment)DataContext;
            // A null context means a new establishment is inserted rather than updated.
            if (est == null)
            {
                #region Create new
                Command cmd = new Command();
                if (NewObjectType == typeof(School))
                {
                    cmd.CommandType = CommandType.InsertSchool;
                    if (Organization != null)
                        cmd.SetParamByName("OrgID", Organization.ID.ToString());
                    // Boolean parameters are sent as "1" or "0".
                    cmd.SetParamByName("HigherEd", foreColleges.IsChecked.HasValue && foreColleges.IsChecked.Value ? "1" : "0");
                }
                else if (NewObjectType == typeof(Company))
                    cmd.CommandType = CommandType.InsertCompany;
                else
                    throw new Exception(Strings.STR_INVALIDERROR);
                cmd.SetParamByName("Name", txtName.Text.Trim());
                // Customer ID is sent only by OASIS administrators, who are the only users it is
                // shown to.
                if (User.Current.UserType == UserType.OASIS_Administrator)
                    cmd.SetParamByName("CustomerID", txtCustomerID.Text.Trim());
                cmd.Priority = CommandPriority.Normal;
                cmd.SetParamByName("UseMessages", chkUseMessages.IsChecked.HasValue && chkUseMessages.IsChecked.Value ? "1" : "0");

                cmd.SetParamByName("Country", txtAddress.Country);
                cmd.SetParamByName("Address", (txtAddress.AddressLine1 + "\r" + txtAddress.AddressLine2).Trim());
                cmd.SetParamByName("City", txtAddress.City);
                cmd.SetParamByName("State", txtAddress.State);
                cmd.SetParamByName("Zip", txtAddress.PostalCode);
                cmd.SetParamByName("UseRequiredEmailDomain", "0");
                // Sent without "@", matching the update path which strips
                // every "@".
                cmd.SetParamByName("RequiredEmailDomain", chkRequireCorpEmail.IsChecked.HasValue && chkRequireCorpEmail.IsChecked.Value ? txtEmailDomain.Text.Replace("@", "") : "");
                cmd.SetParamByName("Phone", txtAddress.PhoneNumber);

                // Queued with commandCompleted as its callback.
                DalviLin.Data.DataClientQueue.Add(cmd, new DalviLin.Data.CommandHandler(commandCompleted));
                #endregion
            }
            else
            {
                #region Update existing

                // Every field is copied onto the object, but only the properties listed below are
                // sent to the server.
                est.Name = txtName.Text.Trim();
                est.CustomerId = txtCustomerID.Text.Trim();
                est.UseMessages = chkUseMessages.IsChecked.Value;
                est.DisableProductUsage = chkDisableProductUsage.IsChecked.Value;

                est.Country = txtAddress.Country;
                est.Address = (txtAddress.AddressLine1 + "\r" + txtAddress.AddressLine2).Trim();
                est.City = txtAddress.City;
                est.State = txtAddress.State;
                est.Zip = txtAddress.PostalCode;
                est.Phone = txtAddress.PhoneNumber;

                // Exam printing is written only when its checkbox was visible, so a hidden,
                // unloaded value is never applied.
                if (est is School && chkDisableExamPrinting.Visibility == Visibility.Visible)
                    ((School)est).DisableExamPrinting = chkDisableExamPrinting.IsChecked.HasValue && chkDisableExamPrinting.IsChecked.Value;

                // With the requirement off, the stored domain is cleared to an empty string.
                if (chkRequireCorpEmail.IsChecked.Value)
                    est.RequiredEmailDomain = txtEmailDomain.Text.Replace("@", "");
                else
                    est.RequiredEmailDomain = String.Empty;

                // Saved locally before the server update is queued.
                est.Save();

                // Update server too...
                Command cmd = new Command();
                cmd.CommandType = CommandType.UpdateEstablishment;
                List<string> props = new List<string>();
                props.AddRange(new string[] { "Name", "Status", "UseMessages", "Address", "City", "State", "Zip", "Country", "Phone" });
                // Customer, email-domain and product-usage properties are sent only for OASIS
                // administrators, so those edits by other users stay local.
                if (User.Current.UserType == UserType.OASIS_Administrator)
                    props.AddRange(new string[] { "CustomerId", "RequiredEmailDomain", "UseRequiredEmailDomain", "DisableProductUsage" });
                // Exam printing is sent under the same visibility condition it was written under.
                if (est is School && chkDisableExamPrinting.Visibility == Visibility.Visible)
                    props.Add("DisableExamPrinting");
                // Only the listed properties are converted into the command object.
                cmd.AddObject(PortalObjectConverter.ToPortalObject(est, props.ToArray()));
                cmd.Critical = true;

                DalviLin.Data.DataClientQueue.Add(cmd, new DalviLin.Data.CommandHandler(commandCompleted));

                #endregion
            }
        }

        // Called when the server has processed a command.
        private void commandCompleted(DalviLin.WCF.PortalService.Command cmdResult)
        {
            // The callback's work is marshalled onto the UI thread through the dispatcher before
            // it touches controls.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                // After an insert, the first returned object becomes the data context, so the
                // control switches to editing the created establishment.
                if (cmdResult.CommandType == CommandType.InsertSchool
                    || cmdResult.CommandType == CommandType.InsertCompany)
                    this.DataContext = PortalObjectConverter.ToLocalObject(cmdResult.Objects[0], null);
                if (ApplyCompleted != null)
                    this.ApplyCompleted(this, new EventArgs());
            }
            ));
        }

        /// <summary>
        /// Refreshes the control's data.
        /// </summary>
        public void Refresh()
        {
            // Reloads every field from the current establishment.
            RefreshControls();
        }
        /// <summary>
        /// Refreshes the control's data.
        /// </summary>
        public void Refresh(object scrollIntoViewItem)
        {
            // The scroll item is ignored; a full reload is done instead.
            RefreshControls();
        }

        #endregion

        #region Events

        // Called when a property value changes.
        private void updateProperty(object sender, RoutedEventArgs e)
        {
            // Recomputes the establishment label whenever a bound input, such as the college
            // checkbox, changes.
            updateEstablishmentType();
        }

        // Puts the focus on the name box once the form is loaded.
        private void foreColleges_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the name box keyboard focus once the form has loaded.
            txtName.Focus();
        }

        // Called when "registered institution" link is clicked.
        private void hyperRegOnly_Click(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.MessageBox.Show(
                Strings.STR_EXAMINSTITUTIONINFO,
                Strings.STR_TITLE, System.Windows.Forms.MessageBoxButtons.OK);
        }

        #endregion
        // Turn email domain requirement on/off
        private void chkRequireCorpEmail_Checked(object sender, RoutedEventArgs e)
        {
            // The domain box is editable only while the requirement is checked.
            txtEmailDomain.IsEnabled = chkRequireCorpEmail.IsChecked.Value;
        }
    }
}
