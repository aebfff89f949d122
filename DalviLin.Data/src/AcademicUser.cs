/*
 * Wraps a portal User for the academic views, lazily loading and caching its School and
 * Organization from the local database and deriving admin flags from them. Both lazy getters take
 * the LocalDB.Current lock before the instance lock, so other code that takes both locks must take
 * them in the same order. BuildReportsCollection uses the school admin flag to decide which group
 * reports a user is offered.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Threading;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data 
{
    public class AcademicUser : NotifyClass
    {
        protected User _user;
        /// <summary>
        /// Filled on first read by School and Organization. Null means not loaded yet, so a lookup
        /// that returns null is tried again on every access.
        /// </summary>
        internal School _school;
        internal Organization _organization;

        public AcademicUser(User academicUser)
        {
            _user = academicUser;
        }

        public Guid ID
        {
            get { return _user.ID; }
        }

        public User User
        {
            get { return _user; }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name so bindings re-read a property whose value
        /// changed outside this object.
        /// </summary>
        public void InvalidateProperty(string property)
        {
            DoPropertyChanged(property);
        }

        /// <summary>
        /// Drops the cached school so the next School read loads it again by the user's OwnerGuid.
        /// </summary>
        public void ClearCachedSchool()
        {
            _school = null;
        }

        public School School
        {
            get
            {
                // The database lock keeps the load from interleaving with other database work. The
                // instance lock makes threads that race here share one loaded School instead of
                // each loading its own.
                lock (LocalDB.Current)
                {
                    lock (this)
                    {
                        if (_school == null)
                            _school = School.LoadById(_user.OwnerGuid);
                    }
                }
                return _school;
            }
        }

        public Organization Organization
        {
            get
            {
                lock (LocalDB.Current)
                {
                    lock (this)
                    {
                        if (_organization == null)
                            _organization = Organization.LoadById(_user.OrganizationGuid);
                    }
                }
                return _organization;
            }
        }

        public bool IsOrgAdmin
        {
            get
            {
                // A user with no organization gets false instead of an exception.
                return Organization != null ? Organization.IsOrgAdmin(User) : false;
            }
        }

        public bool IsSchoolAdmin
        {
            get
            {
                return School != null ? School.IsSchoolAdmin(User) : false;
            }
        }

        /// <summary>
        /// Adds the reports the user may run for the given type to the caller's collection. Each
        /// Report gets a title, a description, a builder method and the names of its filters.
        /// Personal adds three reports and Group adds three only for a school admin. A Group
        /// request from a non-admin, or any other type, adds nothing. The method is virtual so
        /// subclasses can offer more.
        /// </summary>
        public virtual void BuildReportsCollection(ICollection<Report> reports, ReportType reportType)
        {
            if (ReportType.Personal == reportType)
            {
                reports.Add(new Report("Scores Report", "Shows your input values for the selected school year.", PersonalReports.BuildScoresReport, "Product", "ResourceType", "DateRange", "Bool:Show possible points"));
                reports.Add(new Report("Product Usage Report", "Shows your product usage for the selected school year.", PersonalReports.BuildProductUsageReport, "Product", "DateRange"));
                reports.Add(new Report("Product Activations Report", "Shows your product activations for the selected school year.", PersonalReports.BuildProductActivationsReport, "Bool:Show expired"));
            }
            // A school's administrator also reports on the school as a whole.
            else if (ReportType.Group == reportType && IsSchoolAdmin)
            {
                reports.Add(new Report("New Registrations", "Counts new registrations at your school per day, month or year.", PersonalReports.BuildSchoolProductActivationsReport, "DateRange", "DateType"));
                reports.Add(new Report("Accounts by Product", "Lists the accounts at your school for one product.", PersonalReports.BuildAccountsByProductReport, "ExpandedProduct", "DateRange", "Bool:Current accounts only"));
                reports.Add(new Report("Unique Registrations", "Lists the student accounts registered at your school.", PersonalReports.BuildUniqueRegistrationsReport, "DateRange"));
            }
        }
    }
}
