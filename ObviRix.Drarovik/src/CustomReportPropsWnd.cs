/*
 * A dialog that edits a report definition's name and data source. Once a source is chosen, it
 * builds a tab of filter, grouping and column controls for that source, each loaded from the
 * definition's report XML. The constructors and the type-picker handlers put the type into
 * txtTipoReporte and then call SetDataContext, which rebuilds the tabs. Each tab is nested as
 * TabItem, Border, ScrollViewer, control, and btnAceptar_Click casts down that exact chain to
 * validate each control and apply its settings before saving and queuing an update command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalviLin.Controls;
using DalviLin.Data;

namespace ObviRix.Drarovik
{
    /// <summary>
    /// Interaction logic for CustomReportPropsWnd.xaml
    /// </summary>
    public partial class CustomReportPropsWnd : Window
    {
        public CustomReportPropsWnd()
        {
            InitializeComponent();
            WindowUtils.FixBorderlessWindow(this, 28, false, null, null, img);

            tabControl.SelectedIndex = 0;
            txtName.Focus();
            // With no definition yet, DataContext is null, so any tabs built here start blank; if
            // the text matches no known type, the picker buttons show instead.
            this.SetDataContext();
        }

        /// <summary>
        /// this() runs first, so SetDataContext runs twice: once before DataContext is set and
        /// again after the stored type is known.
        /// </summary>
        public CustomReportPropsWnd(ReportDefinition rdef) : this()
        {
            DataContext = rdef;
            Allador.Util.ReportXml reportXml = new Allador.Util.ReportXml(rdef.ReportXml);
            // An empty DataSource falls back to the LabSimUser type, so a definition without a
            // stored source opens with those tabs.
            txtTipoReporte.Text = string.IsNullOrEmpty(reportXml.DataSource) ? Orbis.Reports.ReportLabSimUser.TipoReporte : reportXml.DataSource;
            this.SetDataContext();
        }

        private void SetDataContext()
        {
            // Everything is hidden first; the known-type branches then show the tabs, and the
            // default branch shows only the picker buttons.
            grdBotones.Visibility = Visibility.Collapsed;
            tabControl.Visibility = Visibility.Collapsed;
            grdTipoReporte.Visibility = Visibility.Visible;
            switch (txtTipoReporte.Text)
            {
                case Orbis.Reports.ReportLabSimUser.TipoReporte:
                    // The XML is parsed once per rebuild and shared by all three tabs; without a
                    // definition it is null and the controls are not loaded.
                    var rdefUser = DataContext != null ? new Allador.Util.ReportXml(((DalviLin.Data.ReportDefinition)DataContext).ReportXml) : null;
                    // Clearing first keeps tabs from piling up when the type changes or this
                    // method runs a second time.
                    tabControl.Items.Clear();

                    AddTabPage(rdefUser, "Filtros", typeof(LabSimUserFilterCtl));
                    AddTabPage(rdefUser, "Agrupamientos", typeof(LabSimUserGroupingsCtl));
                    AddTabPage(rdefUser, "Columnas", typeof(LabSimUserReportColumnsCtl));

                    tabControl.Visibility = Visibility.Visible;
                    break;
                // The three CRM types share one set of controls; the controls learn which type
                // they serve through IReportCtl.TipoReporte in AddTabPage.
                case Orbis.Reports.ReportCrmAccount.TipoReporte:
                case Orbis.Reports.ReportCrmDetail.TipoReporte:
                case Orbis.Reports.ReportCRMSchedule.TipoReporte:
                    var rdefAccount = DataContext != null ? new Allador.Util.ReportXml(((DalviLin.Data.ReportDefinition)DataContext).ReportXml) : null;
                    tabControl.Items.Clear();

                    AddTabPage(rdefAccount, txtTipoReporte.Text + " - Filtros", typeof(CrmAccountFilterCtl));
                    AddTabPage(rdefAccount, txtTipoReporte.Text + " - Agrupamientos", typeof(CrmAccountGroupingCtl));
                    AddTabPage(rdefAccount, "Columnas", typeof(CrmAccountReportColumnsCtl));

                    tabControl.Visibility = Visibility.Visible;
                    break;
                default:
                    grdBotones.Visibility = Visibility.Visible;
                    // Hidden, unlike Collapsed, keeps the type bar's layout space.
                    grdTipoReporte.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// The control type must have a public parameterless constructor, derive from UserControl
        /// and implement IReportDefinitionCtl, or the casts here and in btnAceptar_Click throw.
        /// </summary>
        private void AddTabPage(Allador.Util.ReportXml rdef, string header, System.Type type)
        {
            TabItem tabPage = new TabItem()
            {
                Header = header,
                Template = (ControlTemplate)Resources["TabPageTemplate"]
            };
            Border border = new Border()
            {
                Background = (Brush)Resources["BrushFondoTab"],
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0x94, 0x94, 0x94)),
                BorderThickness = new Thickness(1, 1, 1, 0),
                Padding = new Thickness(10, 10, 0, 10),
                CornerRadius = new CornerRadius(10, 10, 0, 0)
            };
            tabPage.Content = border;
            ScrollViewer viewer = new ScrollViewer()
            {
                Padding = new Thickness(0, 0, 10, 0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };

            border.Child = viewer;
            UserControl pnl = (UserControl)type.GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
            // IReportCtl is optional, so a control without it is not told the report type.
            if (pnl is IReportCtl)
                ((IReportCtl)pnl).TipoReporte = txtTipoReporte.Text;
            viewer.Content = pnl;
            if ((rdef) != null)
                ((IReportDefinitionCtl)pnl).Load(rdef);

            tabControl.Items.Add(tabPage);
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult=false;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {

            // A name made only of spaces counts as empty.
            if (txtName.Text.Trim().Length == 0)
            {
                System.Windows.Forms.MessageBox.Show("Debe especificar el nombre del reporte", "Customization", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                txtName.Focus();
                return;
            }
            // The literal "Tipo de Reporte" is treated the same as an empty type.
            if (txtTipoReporte.Text.Length == 0 || txtTipoReporte.Text == "Tipo de Reporte")
            {
                System.Windows.Forms.MessageBox.Show("Debe especificar la fuente de datos del reporte", "Customization", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }

            bool b1 = true;
            // Validation stops at the first tab that fails. With no tabs, b1 stays true and the
            // definition saves with only its name and source.
            foreach (System.Windows.Controls.TabItem tabPage in tabControl.Items)
            {
                Border border = (Border)tabPage.Content;
                ScrollViewer viewer = (ScrollViewer)border.Child;
                IReportDefinitionCtl pnl = (IReportDefinitionCtl)viewer.Content;
                b1 = pnl.Validate();
                if (!b1) break;
            }

            if (b1)
            {
                // Without a definition, a new one is created here, and ReportId takes its ID as it
                // stands before Save.
                ReportDefinition rdef = DataContext != null ? (ReportDefinition)DataContext : new ReportDefinition();
                ReportId = rdef.ID;
                rdef.ReportName = txtName.Text.Trim();
                rdef.OwnerGuid = User.Current.ID;
                // A definition with no XML starts from an empty ReportData root.
                Allador.Util.ReportXml reportXml = new Allador.Util.ReportXml(rdef.ReportXml ?? "<ReportData/>");
                reportXml.DataSource = txtTipoReporte.Text;
                Allador.Util.ReportXml repxml = reportXml;
                // Every tab writes into the same XML object, in tab order, before it is stored
                // back on the definition.
                foreach (System.Windows.Controls.TabItem tabPage in tabControl.Items)
                {
                    Border border = (Border)tabPage.Content;
                    ScrollViewer viewer = (ScrollViewer)border.Child;
                    IReportDefinitionCtl pnl = (IReportDefinitionCtl)viewer.Content;
                    pnl.Apply(repxml);
                }
                rdef.ReportXml = repxml.Xml;
                rdef.Save();

                // After the local save, the change is sent on as a critical, almost-immediate
                // UpdateObject command through the client queue.
                DalviLin.WCF.PortalService.Command cmd = new DalviLin.WCF.PortalService.Command()
                {
                    CommandType = DalviLin.WCF.PortalService.CommandType.UpdateObject,
                    Critical = true,
                    Priority = DalviLin.WCF.PortalService.CommandPriority.AlmostImmediate
                };
                cmd.AddObject(PortalObjectConverter.ToPortalObject(rdef, new string[]
                {
                    Orbis.Services.PresentationService.PresentationResourcesRES,
                    Orbis.Services.PresentationService.PresentationResourcesDAT,
                    Orbis.Services.PresentationService.PresentationResourcesPNG,
                    Orbis.Services.PresentationService.PresentationResourcesXML
                }));
                DataClientQueue.Add(cmd);
                // Setting DialogResult closes a window shown with ShowDialog and tells the caller
                // the save happened.
                DialogResult=true;
            }
        }

        public Guid ReportId { get; private set; }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // DataContext is cast straight to ReportDefinition, so a null or other value throws
            // here.
            ReportDefinition rdef = (ReportDefinition)DataContext;
            ReportId = rdef.ID;
            txtName.Text = rdef.ReportName;
        }

        /// <summary>
        /// Going back to the picker only hides the tabs. They stay in the collection, and
        /// btnAceptar_Click still validates and applies them until a new type rebuilds them.
        /// </summary>
        private void btnTipoReporte_Click(object sender, RoutedEventArgs e)
        {
            tabControl.Visibility=Visibility.Collapsed;
            grdBotones.Visibility = Visibility.Visible;
            grdTipoReporte.Visibility = Visibility.Hidden;
        }

        private void selectLabSimUser(object sender, RoutedEventArgs e)
        {
            AcceptTemplate(Orbis.Reports.ReportLabSimUser.TipoReporte);
        }
        private void selectCrmAccount(object sender, RoutedEventArgs e)
        {
            AcceptTemplate(Orbis.Reports.ReportCrmAccount.TipoReporte);
        }
        private void selectCrmDetail(object sender, RoutedEventArgs e)
        {
            AcceptTemplate(Orbis.Reports.ReportCrmDetail.TipoReporte);
        }
        private void selectCrmSchedule(object sender, RoutedEventArgs e)
        {
            AcceptTemplate(Orbis.Reports.ReportCRMSchedule.TipoReporte);
        }

        /// <summary>
        /// Rebuilding reloads the tabs from the definition's stored XML, so edits made in the tabs
        /// before the type changed are lost.
        /// </summary>
        private void AcceptTemplate(string sReport)
        {
            txtTipoReporte.Text = sReport;
            SetDataContext();
        }
    }
}
