// Stand-in for Blackboard's WebserviceWrapper and its UserWrapper, CourseWrapper, CourseMembershipWrapper and
// GradebookWrapper (Blackboard's .NET client library, which no registry serves). It opens a session with Context.WS,
// logs in as a proxy tool or as a user, and hands out the wrappers of the other web services, whose proxies send the
// session in a WS-Security username token. A failed call returns null/false and leaves its message for getLastError.
// Called members only.
using System;
using Microsoft.Web.Services2;
using Microsoft.Web.Services2.Security.Tokens;

namespace BbWsClient
{
    public class WebserviceWrapper
    {
        private readonly string host;
        private readonly string vendorId;
        private readonly string programId;
        private readonly long expectedLife;
        private string sessionId;
        private string lastError;
        private ContextWS context;

        public WebserviceWrapper(string host, string vendorId, string programId, long expectedLife)
        {
            this.host = host;
            this.vendorId = vendorId;
            this.programId = programId;
            this.expectedLife = expectedLife;
        }

        /// <summary>
        /// The message of the last call's failure, or null when it succeeded.
        /// </summary>
        public string getLastError()
        {
            return lastError;
        }

        /// <summary>
        /// Opens a session; every proxy made afterwards sends it.
        /// </summary>
        public void initialize_v1()
        {
            ContextWS ws = getProxy( new ContextWS(), "Context.WS" );
            sessionId = call( () => ws.initialize() );
            context = getProxy( new ContextWS(), "Context.WS" );
        }

        public RegisterToolResultVO registerTool(string description, string registrationPassword, string initialSharedSecret, string[] requiredToolMethods, string[] requiredTicketMethods)
        {
            return call( () => context.registerTool( vendorId, programId, registrationPassword, description, initialSharedSecret, requiredToolMethods, requiredTicketMethods ) );
        }

        public bool loginTool(string password)
        {
            return login( () => context.loginTool( password, vendorId, programId, null, expectedLife ) );
        }

        public bool loginUser(string userId, string password)
        {
            return login( () => context.login( userId, password, vendorId, programId, null, expectedLife ) );
        }

        private bool login(Func<bool> op)
        {
            bool loggedIn = call( op );
            if (!loggedIn && lastError == null)
                lastError = "Blackboard login failed";
            return loggedIn;
        }

        public UserWrapper getUserWrapper()
        {
            UserWS ws = getProxy( new UserWS(), "User.WS" );
            initialize( (out bool r, out bool s) => ws.initializeUserWS( true, true, out r, out s ) );
            return new UserWrapper( this, ws );
        }

        public CourseWrapper getCourseWrapper()
        {
            CourseWS ws = getProxy( new CourseWS(), "Course.WS" );
            initialize( (out bool r, out bool s) => ws.initializeCourseWS( true, true, out r, out s ) );
            return new CourseWrapper( this, ws );
        }

        public CourseMembershipWrapper getCourseMembershipWrapper()
        {
            CourseMembershipWS ws = getProxy( new CourseMembershipWS(), "CourseMembership.WS" );
            initialize( (out bool r, out bool s) => ws.initializeCourseMembershipWS( true, true, out r, out s ) );
            return new CourseMembershipWrapper( this, ws );
        }

        public GradebookWrapper getGradebookWrapper()
        {
            GradebookWS ws = getProxy( new GradebookWS(), "Gradebook.WS" );
            initialize( (out bool r, out bool s) => ws.initializeGradebookWS( true, true, out r, out s ) );
            return new GradebookWrapper( this, ws );
        }

        private delegate void Initializer(out bool initialized, out bool initializedSpecified);

        private void initialize(Initializer op)
        {
            bool initialized = false, initializedSpecified;
            call( () => { op( out initialized, out initializedSpecified ); return initialized; } );
            if (!initialized && lastError == null)
                lastError = "Blackboard web service failed to initialize";
        }

        private P getProxy<P>(P ws, string service) where P : WebServicesClientProtocol
        {
            ws.Url = host + "/webapps/ws/services/" + service;
            if (sessionId != null)
                ws.RequestSoapContext.Security.Tokens.Add( new UsernameToken( "session", sessionId, PasswordOption.SendPlainText ) );
            return ws;
        }

        internal T call<T>(Func<T> op)
        {
            lastError = null;
            try
            {
                return op();
            }
            catch (Exception e)
            {
                lastError = e.Message;
                return default( T );
            }
        }
    }

    /// <summary>
    /// A web service's proxy, whose calls leave their errors with the WebserviceWrapper that made it.
    /// </summary>
    public abstract class ServiceWrapper<P>
    {
        protected readonly WebserviceWrapper wrapper;
        protected readonly P ws;

        internal ServiceWrapper(WebserviceWrapper wrapper, P ws)
        {
            this.wrapper = wrapper;
            this.ws = ws;
        }
    }

    public class UserWrapper : ServiceWrapper<UserWS>
    {
        internal UserWrapper(WebserviceWrapper wrapper, UserWS ws) : base( wrapper, ws )
        {
        }

        public UserVO[] getUser(UserFilter filter)
        {
            return wrapper.call( () => ws.getUser( filter ) );
        }
    }

    public class CourseWrapper : ServiceWrapper<CourseWS>
    {
        internal CourseWrapper(WebserviceWrapper wrapper, CourseWS ws) : base( wrapper, ws )
        {
        }

        public CourseVO[] loadCourses(CourseFilter filter)
        {
            return wrapper.call( () => ws.getCourse( filter ) );
        }
    }

    public class CourseMembershipWrapper : ServiceWrapper<CourseMembershipWS>
    {
        internal CourseMembershipWrapper(WebserviceWrapper wrapper, CourseMembershipWS ws) : base( wrapper, ws )
        {
        }

        public CourseMembershipVO[] loadCourseMembership(string courseId, MembershipFilter filter)
        {
            return wrapper.call( () => ws.getCourseMembership( courseId, filter ) );
        }
    }

    public class GradebookWrapper : ServiceWrapper<GradebookWS>
    {
        internal GradebookWrapper(WebserviceWrapper wrapper, GradebookWS ws) : base( wrapper, ws )
        {
        }

        public ColumnVO[] getColumns(string courseId, ColumnFilter filter)
        {
            return wrapper.call( () => ws.getGradebookColumns( courseId, filter ) );
        }

        public string[] saveColumns(string courseId, ColumnVO[] columns)
        {
            return wrapper.call( () => ws.saveColumns( courseId, columns ) );
        }

        public ScoreVO[] getGrades(string courseId, ScoreFilter filter)
        {
            return wrapper.call( () => ws.getGrades( courseId, filter ) );
        }

        public string[] saveGrades(string courseId, ScoreVO[] grades, bool overrideIfManual)
        {
            return wrapper.call( () => ws.saveGrades( courseId, grades, overrideIfManual, true ) );
        }
    }
}
