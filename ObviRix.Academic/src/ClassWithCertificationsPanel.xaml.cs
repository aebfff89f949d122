/*
 * Lists the certifications a class's teacher holds through product activations, each with a
 * scheduling and a report action. The list is built only once the class's exam collection is
 * valid, and the collection is refreshed first if needed. Each action looks up the class exam for
 * the chosen certification. If there is none, it sends a critical CreateOrUpdateClassExam command
 * and, after the collection refreshes, loads the new exam by the ID the command returned. The exam
 * then goes to a callback that opens its window through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DalviLin.Data;
using Allador.Util;

using Action = Allador.Util.Action;

namespace ObviRix.Academic
{
    /// <summary>
    /// Interaction logic for ClassWithCertificationsPanel.xaml
    /// </summary>
    public partial class ClassWithCertificationsPanel : UserControl
    {
        public ClassWithCertificationsPanel(Class c, params Action[] actions)
        {
            InitializeComponent();
            this.DataContext = c;
            this.LoadExams();
        }

        void LoadExams()
        {
            // The constructor sets the DataContext to the class, and every method here reads the
            // class back from it.
            Class c = (Class)this.DataContext;
            if (c.CertificationExams.IsValid) this.LoadCertifications();
            else
            {
                // The callback is registered before Refresh starts and runs on this control's
                // dispatcher.
                c.CertificationExams.InvokeOnRequestItemsCompleted(this.Dispatcher, this.OnClassCertificationExamsRequestItemsCompleted);
                c.CertificationExams.Refresh();
            }
        }

        void LoadCertifications()
        {
            Class c = (Class)this.DataContext;
            List<Certification> certifications = new List<Certification>();
            // Joins the certifications of all the teacher's product activations and drops repeats
            // by Contains.
            foreach (ProductActivation pa in c.Teacher.User.Products)
                foreach (Certification cert in pa.Product.Certifications)
                    if (!certifications.Contains(cert)) certifications.Add(cert);
            // All panels share one pair of actions, and each handler finds its certification from
            // the sender's DataContext.
            Action[] actions = new Action[]
            {
                new Action("PlanlÃ¢", this.OnActionActivity),
                new Action("Rapor", this.OnActionReport)
            };
            foreach (Certification certification in certifications)
            {
                Certification cCert = certification;
                this.CertificationPanels.Children.Add(new CertificationPanel(cCert, actions));
            }
            this.CertificationsLoadingText.Visibility = Visibility.Collapsed;
            this.ContentPanel.Visibility = Visibility.Visible;
        }

        void OnClassCertificationExamsRequestItemsCompleted(object a, EventArgs b)
        {
            this.LoadCertifications();
        }

        void OnActionActivity(object a, ActionArgs b)
        {
            // The sender's DataContext must be a Certification. The method group picks the
            // overload that opens the scheduling window.
            this.OnActionActivity((Certification)((FrameworkElement)a).DataContext, this.OnActionActivity);
        }

        void OnActionActivity(CertificationExam e)
        {
            // Queued on the dispatcher, so the modal window opens from the UI thread after the
            // current call returns.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(()=>
            {
                ScheduleExamWnd wnd = new ScheduleExamWnd(e);
                wnd.ShowDialog();
            }));
        }

        void OnActionReport(object a, ActionArgs b)
        {
            this.OnActionActivity((Certification)((FrameworkElement)a).DataContext, this.OnActionReport);
        }

        void OnActionReport(CertificationExam e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(()=>
            {
                ExamReportWnd wnd = new ExamReportWnd(e);
                wnd.ShowDialog();
            }));
        }

        void OnActionActivity(Certification c, Action<CertificationExam> action)
        {
            // Uses the first class exam whose certification ID matches. If the collection is valid
            // and empty it creates one at once. Otherwise it refreshes and searches again,
            // creating the exam only if it is still missing.
            Class d = (Class)this.DataContext;
            CertificationExam e = null;
            foreach (CertificationExam ee in d.CertificationExams)
                if (ee.Certification != null && ee.Certification.ID == c.ID)
                {
                    action(ee);
                    return;
                }

            if (d.CertificationExams.IsValid && d.CertificationExams.IsEmpty)
            {
                this.OnActionReport(c, action);
                return;
            }
            d.CertificationExams.InvokeOnRequestItemsCompleted(this.Dispatcher, (a, b) =>
            {
                foreach (CertificationExam ee in d.CertificationExams)
                    if (ee.Certification != null && ee.Certification.ID == c.ID)
                    {
                        e = ee;
                        break;
                    }
                if (e == null) this.OnActionReport(c, action);
                else action(e);
            });
            d.CertificationExams.Refresh();
        }

        void OnActionReport(Certification c, Action<CertificationExam> action)
        {
            Class d = (Class)this.DataContext;

            // Sent as critical and at critical priority.
            DalviLin.WCF.PortalService.Command command = new DalviLin.WCF.PortalService.Command()
            {
                Critical = true,
                Priority = DalviLin.WCF.PortalService.CommandPriority.Critical,
                CommandType = DalviLin.WCF.PortalService.CommandType.CreateOrUpdateClassExam
            };            
            command.SetParamByName("certificationId", c.ID.ToString());
            command.SetParamByName("classId", d.ID.ToString());
            command.SetParamByName("activityDate", "1971-01-01");
            command.SetParamByName("expiryDate", "1971-01-01");
            // The callback acts only on Completed status, so for any other status no window opens.
            DataClientQueue.Add(command, (cmd) =>
            {
                if (cmd.Status == DalviLin.WCF.PortalService.CommandStatus.Completed)
                {
                    d.CertificationExams.InvokeOnRequestItemsCompleted(this.Dispatcher, (a, b) =>
                        {
                            // The first object returned by the command is taken as the new exam,
                            // and its ID is parsed as a Guid after the collection has refreshed.
                            CertificationExam exam = CertificationExam.LoadById(new Guid(cmd.Objects[0].ID));
                            action(exam);
                        });
                    d.CertificationExams.Refresh();
                }
            });
        }
    }
}
