/*
 * Builds the report actions offered for each account found by an account lookup control, and opens
 * the chosen report. The constructor hands GenerateActions to the lookup as its action generator.
 * Every action it returns calls OpenReport, which maps the action and the account to a ReportType
 * and passes both to ReportBrowser.Display. Student-like accounts get one action and all other
 * accounts get two. Both methods decide this with the same classification test.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

using Allador.Util;
using DalviLin.Controls;
using DalviLin.Data;
using DalviLin.Runtime;
using DalviLin.WCF.PortalService;

using ObviRix.Messages;
using ObviRix.Reports;

namespace ObviRix.ManagementConsole
{
    /// <summary>
    /// Interaction logic for Page.Reports.xaml
    /// </summary>
    public partial class ReportAccountLookup : UserControl, IVisibilityTransition
    {
        public ReportAccountLookup()
        {
            InitializeComponent();
            mAccountLookup.GenerateActionsHandler = GenerateActions;
            mAccountLookup.SetSearchTypes(T.U(11), T.U(12), T.U(13), T.U(15), T.U(17));
        }
        //=============================================================================================================================
        public void MakeVisible()
        {
            ((Storyboard)this.Resources[T.U(112)]).Begin(this);
        }

        public void MakeInvisible()
        {
            ((Storyboard)this.Resources[T.U(113)]).Begin(this);
        }
        //=============================================================================================================================
        private static Allador.Util.Action[] GenerateActions(object context)
        {
            // A context that is not a User, including null, counts as not student-like, so it gets
            // the two-action set.
            User user = context as User;
            // Student-like means one of three things: a Student or Personal user; an academic user
            // who is not a Teacher, school admin or org admin; or a professional user who is not
            // Corporate and not a company admin. For example, an academic Teacher is not
            // student-like.
            bool bolStudentAccount = user != null ? user.UserType == UserType.Student || user.UserType == UserType.Personal ||
                                                    (user.IsAcademicUser && user.UserType != UserType.Teacher && !user.AsAcademicUser.IsSchoolAdmin && !user.AsAcademicUser.IsOrgAdmin) ||
                                                    (user.IsProfessionalUser && user.UserType != UserType.Corporate && !user.AsProfessionalUser.IsCompanyAdmin) :
                                                    false;

            if (bolStudentAccount)
            {
                return new Allador.Util.Action[]{
                    new Allador.Util.Action(T.U(434), OpenReport)
                };
            }
            else
            {
                return new Allador.Util.Action[]{
                    new Allador.Util.Action(T.U(435), OpenReport),
                    new Allador.Util.Action(T.U(436), OpenReport)
                };
            }
        }
        //=============================================================================================================================
        private static void OpenReport(object sender, ActionArgs args)
        {
            ReportType reportType = ReportType.AccountReport;
            // The action title is checked first: a title containing the T.U(437) text always opens
            // the activity report, whatever the account.
            if (args.Action.Title.Contains(T.U(437)))
                reportType = ReportType.ActivityReport;
            else
            {
                User u = args.DataContext as User;
                // This is the same test as in GenerateActions. A student-like account opens the
                // activity report from any action, while other accounts get the account report
                // unless the title matched above.
                bool bolStudentAccount = u != null ? u.UserType == UserType.Student || u.UserType == UserType.Personal ||
                                                          (u.IsAcademicUser && u.UserType != UserType.Teacher && !u.AsAcademicUser.IsSchoolAdmin && !u.AsAcademicUser.IsOrgAdmin) ||
                                                          (u.IsProfessionalUser && u.UserType != UserType.Corporate && !u.AsProfessionalUser.IsCompanyAdmin) :
                                                          false;
                if (bolStudentAccount)
                    reportType = ReportType.ActivityReport;
            }

            ReportBrowser.Display(args.DataContext, reportType);
        }
    }
}
