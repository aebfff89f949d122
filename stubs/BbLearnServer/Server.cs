// Stand-in for a Blackboard Learn 9 server (which can't be had here). It answers, over HTTP on 127.0.0.1, the SOAP
// operations of Context.WS, User.WS, Course.WS, CourseMembership.WS and Gradebook.WS that the Blackboard export calls,
// with the value objects of the BbWsClient proxies, and keeps registered tools, sessions, gradebook columns and scores
// in memory. Users, courses and memberships come from its BbLearnData: set by a test, or read from the XML file named
// after the port on the command line. Start: mono bin/BbLearnServer.exe <port> [data.xml]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using BbWsClient;

namespace BbLearnServer
{
    public class Account
    {
        public string Id;
        public string Login;
        public string Password;
        public string GivenName;
        public string FamilyName;
        public bool Available = true;
    }

    public class Course
    {
        public string Id;
        public string Name;
    }

    /// <summary>
    /// A user's membership of a course; Role "P" is an instructor, "S" a student.
    /// </summary>
    public class Member
    {
        public string Id;
        public string CourseId;
        public string UserId;
        public string Role;
    }

    public class Tool
    {
        public string Vendor;
        public string Program;
        public string SharedSecret;
        public string[] Methods;
    }

    public class BbLearnData
    {
        public string ToolRegistrationPassword;
        public List<Account> Users = new List<Account>();
        public List<Course> Courses = new List<Course>();
        public List<Member> Members = new List<Member>();
        public List<Tool> Tools = new List<Tool>();
        public List<ColumnVO> Columns = new List<ColumnVO>();
        public List<ScoreVO> Scores = new List<ScoreVO>();
    }

    public class Server
    {
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        public readonly BbLearnData Data;
        // session id -> who logged in with it (null until a login succeeds)
        private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, XmlSerializer> serializers = new Dictionary<string, XmlSerializer>();
        private HttpListener listener;
        private int nextId;

        public Server(BbLearnData data)
        {
            Data = data;
        }

        public static void Main(string[] args)
        {
            BbLearnData data = new BbLearnData();
            if (args.Length > 1)
                using (Stream file = File.OpenRead( args[1] ))
                    data = (BbLearnData)new XmlSerializer( typeof( BbLearnData ) ).Deserialize( file );
            new Server( data ).Start( int.Parse( args[0] ) );
            Console.WriteLine( "Blackboard Learn stand-in on http://127.0.0.1:" + args[0] + "/webapps/ws/services/" );
            Thread.Sleep( Timeout.Infinite );
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add( "http://127.0.0.1:" + port + "/" );
            listener.Start();
            new Thread( () =>
            {
                try
                {
                    while (true)
                        Serve( listener.GetContext() );
                }
                catch (Exception) when (!listener.IsListening)
                {
                }
            } ) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            context.Response.ContentType = "text/xml; charset=utf-8";
            XmlElement op = null;
            object[] results = null;
            string fault = null;
            try
            {
                // A request that is no SOAP call gets a fault like any failed operation.
                XmlDocument request = new XmlDocument();
                request.Load( context.Request.InputStream );
                op = request.GetElementsByTagName( "Body", SoapNamespace )[0].ChildNodes.OfType<XmlElement>().First();
                XmlNode token = request.GetElementsByTagName( "Password", Microsoft.Web.Services2.Security.Security.Namespace ).Item( 0 );
                lock (Data)
                    results = Answer( op, token == null ? null : token.InnerText );
            }
            catch (Exception e)
            {
                fault = e.Message;
                context.Response.StatusCode = 500;
            }

            using (XmlWriter writer = XmlWriter.Create( context.Response.OutputStream ))
            {
                writer.WriteStartElement( "soapenv", "Envelope", SoapNamespace );
                writer.WriteStartElement( "soapenv", "Body", SoapNamespace );
                if (fault != null)
                {
                    writer.WriteStartElement( "soapenv", "Fault", SoapNamespace );
                    writer.WriteElementString( "faultcode", "soapenv:Server" );
                    writer.WriteElementString( "faultstring", fault );
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteStartElement( op.LocalName + "Response", op.NamespaceURI );
                    foreach (object result in results)
                        foreach (object item in result is Array ? (IEnumerable<object>)result : new[] { result })
                            WriteReturn( writer, item, op.NamespaceURI );
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            context.Response.Close();
        }

        private object[] Answer(XmlElement op, string session)
        {
            if (op.LocalName == "initialize")
            {
                string id = Guid.NewGuid().ToString( "N" );
                sessions[id] = null;
                return new object[] { id };
            }
            string user;
            if (session == null || !sessions.TryGetValue( session, out user ))
                throw new InvalidOperationException( "No session: call Context.WS initialize first" );

            switch (op.LocalName)
            {
                case "registerTool":
                    return new object[] { RegisterTool( Text( op, "clientVendorId" ), Text( op, "clientProgramId" ), Text( op, "registrationPassword" ), Text( op, "initialSharedSecret" ), Texts( op, "requiredToolMethods" ) ) };
                case "loginTool":
                    Tool tool = Data.Tools.Find( t => t.Vendor == Text( op, "clientVendorId" ) && t.Program == Text( op, "clientProgramId" ) );
                    return new object[] { Login( session, tool != null && tool.SharedSecret == Text( op, "password" ), tool == null ? null : tool.Program ) };
                case "login":
                    Account account = Data.Users.Find( u => u.Login == Text( op, "userid" ) && u.Available );
                    return new object[] { Login( session, account != null && account.Password == Text( op, "password" ), Text( op, "userid" ) ) };
            }

            if (user == null)
                throw new InvalidOperationException( "Not logged in" );
            string courseId = Text( op, "courseId" );
            switch (op.LocalName)
            {
                case "initializeUserWS":
                case "initializeCourseWS":
                case "initializeCourseMembershipWS":
                case "initializeGradebookWS":
                    return new object[] { true };
                case "getUser":
                    UserFilter userFilter = Read<UserFilter>( op, "filter" ).First();
                    return new object[] { Data.Users.Where( u => In( u.Id, userFilter.id ) && In( u.Login, userFilter.name ) && (!userFilter.availableSpecified || u.Available == userFilter.available) )
                        .Select( u => new UserVO() { id = u.Id, name = u.Login, extendedInfo = new UserExtendedInfoVO() { givenName = u.GivenName, familyName = u.FamilyName } } ).ToArray() };
                case "getCourse":
                    CourseFilter courseFilter = Read<CourseFilter>( op, "filter" ).First();
                    // The only search the export makes: courses whose instructor has the given user name.
                    Func<Course, bool> teaches = c => Data.Members.Any( m => m.CourseId == c.Id && m.Role == "P" && Data.Users.Any( u => u.Id == m.UserId && u.Login == courseFilter.searchValue ) );
                    // Only the CourseInstructor search key narrows the result here; any other key
                    // is ignored, while Learn filters by it.
                    return new object[] { Data.Courses.Where( c => In( c.Id, courseFilter.ids ) && (courseFilter.searchKey != "CourseInstructor" || teaches( c )) )
                        .Select( c => new CourseVO() { id = c.Id, name = c.Name } ).ToArray() };
                case "getCourseMembership":
                    MembershipFilter memberFilter = Read<MembershipFilter>( op, "f" ).First();
                    return new object[] { Data.Members.Where( m => m.CourseId == courseId && In( m.UserId, memberFilter.userIds ) && In( m.Role, memberFilter.roleIds ) )
                        .Select( m => new CourseMembershipVO() { id = m.Id, courseId = m.CourseId, userId = m.UserId, roleId = m.Role, available = true } ).ToArray() };
                case "getGradebookColumns":
                    ColumnFilter columnFilter = Read<ColumnFilter>( op, "filter" ).First();
                    return new object[] { Data.Columns.Where( c => c.courseId == courseId && In( c.id, columnFilter.ids ) && In( c.columnName, columnFilter.names ) ).ToArray() };
                case "saveColumns":
                    return new object[] { Save( Data.Columns, Read<ColumnVO>( op, "columns" ), c => c.id, (c, id) => { c.id = id; c.courseId = courseId; }, null ) };
                case "getGrades":
                    ScoreFilter scoreFilter = Read<ScoreFilter>( op, "filter" ).First();
                    return new object[] { Data.Scores.Where( s => s.courseId == courseId && In( s.memberId, scoreFilter.memberIds ) && (string.IsNullOrEmpty( scoreFilter.columnId ) || s.columnId == scoreFilter.columnId) ).ToArray() };
                case "saveGrades":
                    // A score without an id replaces the member's score in the same column.
                    return new object[] { Save( Data.Scores, Read<ScoreVO>( op, "grades" ), s => s.id, (s, id) => { s.id = id; s.courseId = courseId; }, (s, t) => s.columnId == t.columnId && s.memberId == t.memberId ) };
            }
            // Operations not listed above always fault here, though a Learn server answers them.
            throw new NotSupportedException( op.LocalName + " is not answered by this Blackboard Learn stand-in" );
        }

        private RegisterToolResultVO RegisterTool(string vendor, string program, string password, string sharedSecret, string[] methods)
        {
            RegisterToolResultVO result = new RegisterToolResultVO();
            if (password != Data.ToolRegistrationPassword)
                result.failureErrors = new[] { "Invalid tool registration password" };
            else if (Data.Tools.Exists( t => t.Vendor == vendor && t.Program == program ))
                result.failureErrors = new[] { "Tool is already registered: an administrator must reregister it" };
            else
            {
                Data.Tools.Add( new Tool() { Vendor = vendor, Program = program, SharedSecret = sharedSecret, Methods = methods } );
                result.status = true;
                result.failureErrors = new string[0];
            }
            return result;
        }

        private bool Login(string session, bool valid, string who)
        {
            sessions[session] = valid ? who : null;
            return valid;
        }

        private string[] Save<T>(List<T> store, T[] items, Func<T, string> id, Action<T, string> place, Func<T, T, bool> same)
        {
            List<string> ids = new List<string>();
            foreach (T item in items)
            {
                int at = store.FindIndex( s => id( s ) == id( item ) && id( item ) != null || same != null && same( s, item ) );
                place( item, at < 0 ? "_" + ++nextId + "_1" : id( store[at] ) );
                if (at < 0)
                    store.Add( item );
                else
                    store[at] = item;
                ids.Add( id( item ) );
            }
            return ids.ToArray();
        }

        /// <summary>
        /// A filter list left null matches everything.
        /// </summary>
        private static bool In(string value, string[] list)
        {
            return list == null || list.Contains( value );
        }

        private static bool Nil(XmlElement e)
        {
            return e.GetAttribute( "nil", XsiNamespace ) == "true";
        }

        private static IEnumerable<XmlElement> Params(XmlElement op, string name)
        {
            return op.ChildNodes.OfType<XmlElement>().Where( e => e.LocalName == name && !Nil( e ) );
        }

        private static string Text(XmlElement op, string name)
        {
            XmlElement e = Params( op, name ).FirstOrDefault();
            return e == null ? null : e.InnerText;
        }

        private static string[] Texts(XmlElement op, string name)
        {
            return Params( op, name ).Select( e => e.InnerText ).ToArray();
        }

        private T[] Read<T>(XmlElement op, string name)
        {
            return Params( op, name ).Select( e => (T)Serializer( typeof( T ), e.LocalName, e.NamespaceURI ).Deserialize( new XmlNodeReader( e ) ) ).ToArray();
        }

        private void WriteReturn(XmlWriter writer, object value, string ns)
        {
            if (value == null)
            {
                writer.WriteStartElement( "return", ns );
                writer.WriteAttributeString( "xsi", "nil", XsiNamespace, "true" );
                writer.WriteEndElement();
            }
            else if (value is string || value is bool)
                writer.WriteElementString( "return", ns, value is bool ? XmlConvert.ToString( (bool)value ) : (string)value );
            else
                Serializer( value.GetType(), "return", ns ).Serialize( writer, value );
        }

        private XmlSerializer Serializer(Type type, string element, string ns)
        {
            string key = type + " " + element + " " + ns;
            XmlSerializer serializer;
            if (!serializers.TryGetValue( key, out serializer ))
                serializers[key] = serializer = new XmlSerializer( type, null, new Type[0], new XmlRootAttribute( element ) { Namespace = ns }, ns );
            return serializer;
        }
    }
}
