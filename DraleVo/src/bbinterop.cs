/*
 * Connects to a Blackboard web-service endpoint so that tools and users can log in, look up users,
 * courses and students, and export gradebook columns and scores. A BbInterop instance stores the
 * base URL given to its constructor. RegisterTool works on its own short-lived wrapper, while
 * LoginAsTool and LoginAsUser replace the shared _ws field that every lookup and export method
 * uses afterwards, so one of those logins has to run first. After each remote call the code checks
 * the wrapper's last error: lookups turn an error into null or false, while registration, tool
 * login and connection failures raise the nested exception types. The export method reads the
 * existing columns and scores, merges in the best local result for each resource, and saves only
 * the grades that changed, reporting progress through a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BbWsClient;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using System.Threading;

namespace DraleVo
{
    /// <summary>
    /// Holds the base URL and the logged-in wrapper, so one instance serves one host and, at any
    /// time, one login session.
    /// </summary>
    public class BbInterop
    {
        #region Exceptions
        /// <summary>
        /// Thrown by RegisterTool when the wrapper reports an error, or when registration fails
        /// with a message that does not mention "reregister".
        /// </summary>
        public class BbRegisterException : Exception
        {
            public BbRegisterException(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// Thrown by LoginAsTool when the wrapper's last error is set after the tool login.
        /// </summary>
        public class BbLoginException : Exception
        {
            public BbLoginException(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// Thrown by the four-argument getWS when construction yields null or when initialization
        /// leaves an error. Callers of getWS do not catch it, so it reaches the public method's
        /// caller.
        /// </summary>
        public class BbConnectException : Exception
        {
            public BbConnectException(string message)
                : base(message)
            {
            }
        }
        #endregion

        #region Public Helper Classes
        /// <summary>
        /// Pairs a course display name with its Blackboard id as built by FindCoursesForTeacher.
        /// ToString returns only Name, so formatting a Course as text shows just the name.
        /// </summary>
        public class Course
        {
            public string Name;
            public string Id;
            public override string ToString()
            {
                return this.Name;
            }
        }

        /// <summary>
        /// One student row from FindStudentsNameByCourseId, where Name is built as "family, given".
        /// ToString then gives "Family, Given (login)".
        /// </summary>
        public class BBUser
        {
            public string Name;
            public string Login;
            public string BBUserId;

            public override string ToString()
            {
                return string.Format( "{0} ({1})", this.Name, this.Login );
            }
        }

        /// <summary>
        /// Describes one column to export. ColumnName is the key matched against existing gradebook
        /// columns, Points is the maximum, ResourceId links to local results, and bbColId is filled
        /// in after the columns are saved.
        /// </summary>
        public class BbGradebookColumn
        {
            public string ColumnName;
            public string Title;
            public int Points;
            public System.Guid ResourceId;
            public string bbColId;
        }
        #endregion

        #region Helper Classes
        /// <summary>
        /// Orders courses by name, then by id, so courses with the same name still sort in a fixed
        /// order. It uses culture-sensitive string.CompareTo, and x's Name and Id must not be null.
        /// </summary>
        private class CourseComparer : IComparer<BbInterop.Course>
        {
            #region IComparer Members

            public int Compare(BbInterop.Course x, BbInterop.Course y)
            {
                int res = x.Name.CompareTo( y.Name );
                if (res == 0)
                    res = x.Id.CompareTo( y.Id );
                return res;
            }

            #endregion
        }

        /// <summary>
        /// Same ordering rule for students: display name first, then login as the tie-breaker.
        /// </summary>
        public class BBUserComparer : IComparer<BbInterop.BBUser>
        {
            #region IComparer Members

            public int Compare(BbInterop.BBUser x, BbInterop.BBUser y)
            {
                int res = x.Name.CompareTo( y.Name );
                if (res == 0)
                    res = x.Login.CompareTo( y.Login );
                return res;
            }

            #endregion
        }
        #endregion

        private string _host;
        /// <summary>
        /// Wrapper from the most recent LoginAsTool or LoginAsUser. It is null until one of them
        /// runs, and every lookup and export method dereferences it.
        /// </summary>
        private WebserviceWrapper _ws;

        public BbInterop(bool ssl, string host)
        {
            _host = (ssl ? "https://" : "http://") + host;
        }

        /// <summary>
        /// Builds and initializes its own wrapper rather than using _ws, then asks the server to
        /// register the tool with the description, password, shared secret and permission list
        /// below. It returns quietly on success or on the tolerated "reregister" failure, and
        /// throws otherwise.
        /// </summary>
        public void RegisterTool(string toolRegPassword, string sharedSecret)
        {
            WebserviceWrapper ws = getWS( _host );

            string description = "LabSim Blackboard Link allows data to be expored from the LabSim Learning environment to Blackboard Learn 9.";

            // These are the specific permissions our code will require to run
            string[] httpMethods = new string[] 
            { 
                "Course.WS:getCourse", "Course.WS:getGroup", "Course.WS:getOrg", "Course.WS:getStaffInfo",
                "CourseMembership.WS:getCourseMembership", "CourseMembership.WS:getCourseRoles", "CourseMembership.WS:getGroupMembership",
                "Gradebook.WS:getAttempts", "Gradebook.WS:getGradebookColumns", "Gradebook.WS:getGradebookTypes", "Gradebook.WS:getGrades",
                "Gradebook.WS:getGradingSchemas", "Gradebook.WS:saveAttempts", "Gradebook.WS:saveColumns", "Gradebook.WS:saveGradebookTypes",
                "Gradebook.WS:saveGrades", "Gradebook.WS:saveGradingSchemas", "Gradebook.WS:updateColumnAttribute", 
                "User.WS:getUser" 
            };

            string[] consumerNames = null;

            // The wrapper's last error is read right after this call, because it reflects only the
            // latest operation.
            RegisterToolResultVO res = ws.registerTool( description, toolRegPassword, sharedSecret, httpMethods, consumerNames );
            string error = ws.getLastError();

            // Traced: with no error, status false and a first failure text containing
            // "ReRegister", the lowercased text matches and nothing is thrown. With status false
            // and no failure texts, it throws with an empty message. A wrapper error always takes
            // priority in the message.
            if (error != null || (!res.status && (res.failureErrors.Length < 1 || !res.failureErrors[0].ToLower().Contains( "reregister" ))))
                throw new BbRegisterException( error ?? (res.failureErrors.Length > 0 ? res.failureErrors[0] : "") );
        }

        /// <summary>
        /// Replaces _ws with a fresh initialized wrapper and logs in with the shared secret. On
        /// error it throws, and _ws keeps the wrapper whose login failed.
        /// </summary>
        public void LoginAsTool(string sharedSecret)
        {
            _ws = getWS( _host );
            _ws.loginTool( sharedSecret );

            string error = _ws.getLastError();
            if (error != null)
                throw new BbLoginException( error );
        }

        /// <summary>
        /// Unlike LoginAsTool, a login error here returns false instead of throwing. Connection or
        /// initialization errors from getWS still throw BbConnectException.
        /// </summary>
        public bool LoginAsUser(string userId, string password)
        {
            _ws = getWS( _host );
            if (_ws == null)
                return false;

            _ws.loginUser( userId, password );

            if (hadError( _ws ))
                return false;

            return true;
        }

        /// <summary>
        /// The overload chain fills in defaults, with initialize true and an expected life of 3600,
        /// and every overload ends in the four-argument version.
        /// </summary>
        private static WebserviceWrapper getWS(string host)
        {
            return getWS( host, true );
        }

        private static WebserviceWrapper getWS(string host, bool initialize)
        {
            return getWS( host, 3600, initialize );
        }

        private static WebserviceWrapper getWS(string host, long expectedLife)
        {
            return getWS( host, expectedLife, true );
        }

        /// <summary>
        /// Creates the wrapper with fixed vendor and application names. When initialize is set, it
        /// runs the v1 initialization and turns any resulting error into BbConnectException, so
        /// callers receive either a ready wrapper or an exception.
        /// </summary>
        private static WebserviceWrapper getWS(string host, long expectedLife, bool initialize)
        {
            string appVendor = "ValroDex Corporation";
            string appName = "LabSim Blackboard Link";

            WebserviceWrapper ws = new WebserviceWrapper( host, appVendor, appName, expectedLife );

            if (ws == null)
                throw new BbConnectException( "Unable to create Blackboard Web Service wrapper" );

            if (initialize)
            {
                ws.initialize_v1(); // Initialize the old API
                string error = ws.getLastError();
                if (error != null)
                    throw new BbConnectException( error );
            }

            return ws;
        }

        /// <summary>
        /// A null wrapper counts as an error, and so does any non-null last-error value. Callers
        /// must check right after each remote call, before the next call replaces the error.
        /// </summary>
        private static bool hadError(WebserviceWrapper ws)
        {
            if (ws == null)
                return true;

            string error = ws.getLastError();
            if (error != null)
                return true;

            return false;
        }

        /// <summary>
        /// Builds a user filter that selects by name and availability. Every other list is set to a
        /// parsed empty value, and systemRoles is set explicitly, so no field is sent unset.
        /// </summary>
        private UserFilter populateUserFilter(string username)
        {
            UserFilter userFilter = new UserFilter();

            userFilter.batchId = Helper.parseCommaList( string.Empty );
            userFilter.courseId = Helper.parseCommaList( string.Empty );
            userFilter.filterType = Helper.parseFilterType( "6: by name and isavailable" );
            userFilter.filterTypeSpecified = true;
            userFilter.groupId = Helper.parseCommaList( string.Empty );
            userFilter.id = Helper.parseCommaList( string.Empty );
            userFilter.available = true;
            userFilter.availableSpecified = true;
            userFilter.name = Helper.parseCommaList( username );
            userFilter.systemRoles = new string[] { }; // This is a hidden property on system roles which defaults to null instead of just creating an empty array

            return userFilter;
        }

        /// <summary>
        /// Same shape as populateUserFilter, but the id list carries the user id and the name list
        /// is empty, with the filter type set to lookup by id and availability.
        /// </summary>
        private UserFilter populateUserFilterForBBUserId(string bbUserId)
        {
            UserFilter userFilter = new UserFilter();

            userFilter.batchId = Helper.parseCommaList( string.Empty );
            userFilter.courseId = Helper.parseCommaList( string.Empty );
            userFilter.filterType = Helper.parseFilterType( "2: By Id and available" );
            userFilter.filterTypeSpecified = true;
            userFilter.groupId = Helper.parseCommaList( string.Empty );
            userFilter.id = Helper.parseCommaList( bbUserId );
            userFilter.available = true;
            userFilter.availableSpecified = true;
            userFilter.name = Helper.parseCommaList( string.Empty );
            userFilter.systemRoles = new string[] { }; // This is a hidden property on system roles which defaults to null instead of just creating an empty array

            return userFilter;
        }

        /// <summary>
        /// Returns the id only when exactly one available user matches the name. No match, several
        /// matches or a wrapper error all give null, so an ambiguous name cannot be told apart from
        /// an unknown one.
        /// </summary>
        public string FindBBUserId(string username)
        {
            UserWrapper wrapper = _ws.getUserWrapper();
            if (hadError( _ws ))
                return null;

            UserFilter filter = this.populateUserFilter( username );
            UserVO[] users = wrapper.getUser( filter );
            if (!hadError( _ws ))
            {
                if (users != null && users.Length == 1)
                    return users[0].id;
            }

            return null;
        }

        /// <summary>
        /// Looks up a user by id with the same exactly-one rule as FindBBUserId, returning the
        /// whole UserVO so that callers can read its name and extended info.
        /// </summary>
        private UserVO FindUserByBBUserId(string bbUserId)
        {
            UserWrapper wrapper = _ws.getUserWrapper();
            if (hadError( _ws ))
                return null;

            UserFilter filter = this.populateUserFilterForBBUserId( bbUserId );
            UserVO[] users = wrapper.getUser( filter );
            if (!hadError( _ws ))
            {
                if (users != null && users.Length == 1)
                    return users[0];
            }

            return null;
        }

        /// <summary>
        /// Passes a failed lookup through as null.
        /// </summary>
        public string FindUserNameByBBUserId(string bbUserId)
        {
            UserVO user = this.FindUserByBBUserId( bbUserId );
            return user != null ? user.name : null;
        }

        /// <summary>
        /// Builds a course search where the CourseInstructor key equals the given name, limited by
        /// the availability filter. The search date is 0 with the GreaterThan operator, and the
        /// remaining id lists are empty.
        /// </summary>
        private CourseFilter populateCourseFilter(string courseInstructor)
        {
            CourseFilter courseFilter = new CourseFilter();

            courseFilter.available = Helper.parseFilterType( "1:Available" );
            courseFilter.availableSpecified = true;
            courseFilter.batchUids = Helper.parseCommaList( string.Empty );
            courseFilter.courseIds = Helper.parseCommaList( string.Empty );
            courseFilter.courseTemplates = null;
            courseFilter.dataSourceIds = Helper.parseCommaList( string.Empty );
            courseFilter.filterType = Helper.parseFilterType( "5:By Search key,value, etc. (course/org as per radio)" );
            courseFilter.filterTypeSpecified = true;
            courseFilter.ids = Helper.parseCommaList( string.Empty );
            courseFilter.sourceBatchUids = null;
            courseFilter.userIds = Helper.parseCommaList( string.Empty ); ;

            courseFilter.categoryIds = Helper.parseCommaList( string.Empty );
            courseFilter.searchDate = Helper.parseInt( "0" );
            courseFilter.searchDateSpecified = true;
            courseFilter.searchDateOperator = "GreaterThan";
            courseFilter.searchKey = "CourseInstructor";
            courseFilter.searchValue = courseInstructor;
            courseFilter.searchOperator = "Equals";

            return courseFilter;
        }

        /// <summary>
        /// Returns the teacher's courses sorted by CourseComparer, skipping null entries. A wrapper
        /// error or a null result gives null, while an empty server result gives an empty array.
        /// </summary>
        public Course[] FindCoursesForTeacher(string userName)
        {
            CourseFilter courseFilter = populateCourseFilter( userName );

            CourseVO[] courses = _ws.getCourseWrapper().loadCourses( courseFilter );
            if (!hadError( _ws ))
            {
                if (courses != null)
                {
                    List<Course> set = new List<Course>();
                    for (int i = 0; i < courses.Length; i++)
                    {
                        if (courses[i] == null)
                            continue;
                        set.Add( new Course() { Name = courses[i].name, Id = courses[i].id } );
                    }
                    set.Sort( new CourseComparer() );
                    return set.ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Passes an empty user id, which selects the by-course filter type in the two-argument
        /// overload.
        /// </summary>
        private static MembershipFilter populateMembershipFilter(string bbCourseId)
        {
            return populateMembershipFilter( bbCourseId, string.Empty );
        }

        private static MembershipFilter populateMembershipFilter(string bbCourseId, string bbUserId)
        {
            MembershipFilter memberFilter = new MembershipFilter();

            memberFilter.courseIds = Helper.parseCommaList( bbCourseId );
            memberFilter.userIds = Helper.parseCommaList( bbUserId );
            memberFilter.groupIds = Helper.parseCommaList( string.Empty );
            memberFilter.courseMembershipIds = Helper.parseCommaList( string.Empty );
            memberFilter.groupMembershipIds = Helper.parseCommaList( string.Empty );
            memberFilter.roleIds = Helper.parseCommaList( string.Empty );
            // Example: a null or empty user id gives the "By Course Id" type, returning every
            // membership in the course. A user id gives the member-ID type, which narrows the
            // result to that user.
            memberFilter.filterType = Helper.parseFilterType( string.IsNullOrEmpty( bbUserId ) ? "2: By Course Id" : "6:By Member ID" );
            memberFilter.filterTypeSpecified = true;

            return memberFilter;
        }

        /// <summary>
        /// Loads every membership of the course, keeps the available students, resolves each one to
        /// a user record and returns them sorted by BBUserComparer. A wrapper error or a null
        /// membership list gives null.
        /// </summary>
        public BBUser[] FindStudentsNameByCourseId(string bbCourseId)
        {
            MembershipFilter memberFilter = populateMembershipFilter( bbCourseId );

            CourseMembershipVO[] currMembers = _ws.getCourseMembershipWrapper().loadCourseMembership( bbCourseId, memberFilter );
            if (!hadError( _ws ))
            {
                if (currMembers != null)
                {
                    List<BBUser> students = new List<BBUser>();
                    foreach (CourseMembershipVO member in currMembers)
                    {
                        // Keeps a member only when roleId is exactly "S" (case-sensitive) and the
                        // available flag is either missing or true. For example, "S" with a null
                        // flag is kept, while "S" with false is dropped.
                        if (string.Compare( member.roleId, "S" ) == 0 && (!member.available.HasValue || member.available.Value))
                        {
                            // Each student needs a separate user lookup. If the lookup finds
                            // nothing, it returns null, and that student is skipped.
                            UserVO user = this.FindUserByBBUserId( member.userId );
                            if (user != null)
                            students.Add( new BBUser() { Name = user.extendedInfo.familyName + ", " + user.extendedInfo.givenName, Login = user.name, BBUserId = user.id } );
                        }
                    }
                    students.Sort( new BBUserComparer() );
                    return students.ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Column filter by course id, with the external-grade flag sent explicitly as false.
        /// </summary>
        private static ColumnFilter populateColumnFilter()
        {
            ColumnFilter columnFilter = new ColumnFilter();

            columnFilter.filterType = Helper.parseFilterType( "1:By Course ID" );
            columnFilter.filterTypeSpecified = true;
            columnFilter.ids = Helper.parseCommaList( "" );
            columnFilter.names = Helper.parseCommaList( "" );
            columnFilter.externalGrade = false;
            columnFilter.externalGradeSpecified = true;

            return columnFilter;
        }

        /// <summary>
        /// Score filter for one course-membership id, asking for raw scores. The id is the
        /// membership id, not the user id.
        /// </summary>
        private static ScoreFilter populateScoreFilter(string memberId)
        {
            ScoreFilter scoreFilter = new ScoreFilter();

            scoreFilter.columnFilters = null;
            scoreFilter.columnId = string.Empty;
            scoreFilter.filterType = Helper.parseFilterType( "6:By Member ID" );
            scoreFilter.filterTypeSpecified = true;
            scoreFilter.memberIds = Helper.parseCommaList( memberId );
            scoreFilter.rawScore = true;
            scoreFilter.rawScoreSpecified = true;
            scoreFilter.userIds = Helper.parseCommaList( string.Empty );
            scoreFilter.id = string.Empty;

            return scoreFilter;
        }

        /// <summary>
        /// Runs the export in order: read the existing columns, create or update one column per
        /// source column, save them and record the returned ids, then for each student merge local
        /// best scores into that student's existing grades and save the changes. It returns false
        /// at once if a column step fails; otherwise it returns true only when every student's save
        /// succeeded.
        /// </summary>
        public bool CreateGradebookColumnsAndScores(int cdid, string bbCourseId, List<BbGradebookColumn> sourceCols, List<User> scoreStudents, ManualResetEvent cancelEvent, EportStatusCallback callback)
        {

            // Keyed by columnName, so source columns are matched to existing gradebook columns by
            // name.
            Dictionary<string, ColumnVO> dest = new Dictionary<string, ColumnVO>();

            callback.Invoke( 0, "Connecting to Blackboard..." );

            ColumnFilter columns = populateColumnFilter();
            BbWsClient.GradebookWrapper gbWrapper = _ws.getGradebookWrapper();
            if (hadError( _ws ))
                return false;

            callback.Invoke( 0, "Retrieving current gradebook columns..." );

            ColumnVO[] bbColumns = gbWrapper.getColumns( bbCourseId, columns );
            if (hadError( _ws ))
                return false;

            if (bbColumns != null)
            {
                // If two existing columns share a name, the later one in the array replaces the
                // earlier one.
                foreach (ColumnVO c in bbColumns)
                    dest[c.columnName] = c;
            }

            callback.Invoke( 0, "Saving updated gradbook columns..." );

            List<ColumnVO> columnVos = new List<ColumnVO>();
            foreach (BbGradebookColumn column in sourceCols)
            {
                ColumnVO vo;
                // Reusing the existing ColumnVO makes the save update that column rather than add
                // a second one. Only new columns receive the source title; existing titles are
                // left as they are.
                if (!dest.TryGetValue( column.ColumnName, out vo ))
                {
                    vo = new ColumnVO()
                    {
                        columnName = column.ColumnName,
                        columnDisplayName = column.Title
                    };
                }
                // These settings are applied to new and existing columns alike, so every save
                // rewrites the maximum points and the visibility flags.
                vo.possible = column.Points;
                vo.possibleSpecified = true;
                vo.externalGrade = true;
                vo.externalGradeSpecified = true;
                vo.scorable = true;
                vo.scorableSpecified = true;
                vo.visible = true;
                vo.visibleSpecified = true;
                vo.visibleInBook = true;
                vo.visibleInBookSpecified = true;

                columnVos.Add(vo);
            }

            string[] columnIds = gbWrapper.saveColumns(bbCourseId, columnVos.ToArray());
            if (hadError(_ws))
                return false;

            // Ids are paired by position: sourceCols[i] receives columnIds[i], matching the order
            // in which columnVos were built.
            for (int colNum = 0; colNum < columnIds.Length; colNum++)
                sourceCols[colNum].bbColId = columnIds[colNum];

            bool overallSuccess = true;
            int count = 0;

            foreach (User student in scoreStudents)
            {
                bool success = false;

                // Example: student 3 of 8 gives 3 / 8 * 100 = 37.5, truncated to 37. The first
                // student reports 0, and the loop never reports 100. An empty student list skips
                // the loop, so the division never runs.
                int progress = (int)Math.Truncate( (double)count / scoreStudents.Count * 100 );

                callback.Invoke( progress, "Preparing to export scores for: " + student.DisplayName );

                // Passing the student's Blackboard user id switches the filter to the member-ID
                // type, returning that student's membership in this course.
                MembershipFilter memberFilter = populateMembershipFilter( bbCourseId, student.BbUserId );

                CourseMembershipVO[] currMembers = _ws.getCourseMembershipWrapper().loadCourseMembership( bbCourseId, memberFilter );
                // If the membership lookup fails, success stays false for this student and the
                // loop moves on to the next student.
                if (!hadError( _ws ) && currMembers != null)
                {
                    // Scores are keyed by course-membership id, so the first returned membership's
                    // id is used for both reading and writing grades.
                    string memberId = currMembers[0].id;
                    callback.Invoke( progress, "Retrieving previous LabSim scores from blackboard for: " + student.DisplayName );

                    ScoreFilter scoreFilter = populateScoreFilter( memberId );
                    ScoreVO[] currScores = _ws.getGradebookWrapper().getGrades( bbCourseId, scoreFilter );

                    if (!hadError( _ws ))
                    {
                        // Existing scores keyed by column id. It also collects newly created
                        // ScoreVOs so that later source columns see them.
                        Dictionary<string, ScoreVO> scoreDest = new Dictionary<string, ScoreVO>();

                        if (currScores != null)
                        {
                            foreach (ScoreVO curr in currScores)
                            {
                                ScoreVO curVo = curr;
                                scoreDest[curVo.columnId] = curVo;
                            }
                        }

                        callback.Invoke( progress, "Retrieving current LabSim scores for: " + student.DisplayName );

                        CommandType scoreReportCommandType = CommandType.ScoreHistory;
                        string resultsCDId = cdid.ToString();
                        // Loads the student's score history for this cdid synchronously through
                        // the delegate, with the character filter passed as given. The finally
                        // block disposes the collection even if merging or saving throws.
                        ManagedCollection<ResourceResult> results = new ManagedCollection<ResourceResult>(scoreReportCommandType, student.ID.ToString(), delegate { return Resource.LoadResourceResultsByCDId(student.ID, cdid, null, true, new char[] { 'V', 'D', 'T', 'A', 'E', 'S' }); }, resultsCDId, ThreadingStyle.Synchronous, null);
                        try
                        {
                            callback.Invoke( progress, "Merging scores for: " + student.DisplayName );

                            // Since a score history is used and a grade is the raw score / max possible, the scores are only being uploaded
                            // per resource and not per attempt

                            Dictionary<Guid, float> resultMap = new Dictionary<Guid, float>();
                            // Example: three results for one resource scoring 0.4, 0.9 and 0.7
                            // leave 0.9 in the map.
                            foreach (ResourceResult result in results)
                            {
                                // Simulate a group by resourceId
                                float bestScore;
                                if (resultMap.TryGetValue( result.ResourceId, out bestScore ))
                                    bestScore = bestScore > result.Score ? bestScore : result.Score;
                                else
                                    bestScore = result.Score;
                                resultMap[result.ResourceId] = bestScore;
                            }

                            List<ScoreVO> updScores = new List<ScoreVO>();

                            // Build up a list of scores
                            for (int r = 0; r < sourceCols.Count; r++)
                            {
                                float score;
                                if (resultMap.TryGetValue( sourceCols[r].ResourceId, out score ))
                                {
                                    // Example: Points 50 with a best score of 0.9 gives 45, which
                                    // "F2" formats as "45.00" under the current culture. Source
                                    // columns with no local result are skipped and their grades
                                    // are left untouched.
                                    double scaledscore = (Convert.ToDouble( sourceCols[r].Points ) * score);
                                    string value = scaledscore.ToString( "F2" );

                                    ScoreVO scoreVo;
                                    // With no stored grade, a new ScoreVO is filled and queued. It
                                    // is also put into scoreDest, so a later source column with
                                    // the same bbColId updates that object instead of creating
                                    // another one.
                                    if (!scoreDest.TryGetValue( sourceCols[r].bbColId, out scoreVo ))
                                    {
                                        scoreVo = new ScoreVO();
                                        scoreDest[sourceCols[r].bbColId] = scoreVo;

                                        scoreVo.columnId = sourceCols[r].bbColId;
                                        scoreVo.courseId = bbCourseId;
                                        scoreVo.memberId = memberId;
                                        scoreVo.grade = value;
                                        scoreVo.manualGrade = value;
                                        scoreVo.manualScore = scaledscore;
                                        scoreVo.manualScoreSpecified = true;
                                        scoreVo.schemaGradeValue = value;
                                        scoreVo.averageScore = scaledscore;
                                        scoreVo.averageScoreSpecified = true;
                                        updScores.Add( scoreVo );
                                    }
                                    else
                                    {
                                        // A stored grade is queued only when its manualGrade text
                                        // differs. A stored "45.00" with a new "45.00" is not
                                        // resent, because the comparison is on the formatted
                                        // strings.
                                        if (scoreVo.manualGrade != value)
                                        {
                                            scoreVo.grade = value;
                                            scoreVo.manualGrade = value;
                                            scoreVo.manualScore = scaledscore;
                                            scoreVo.manualScoreSpecified = true;
                                            scoreVo.schemaGradeValue = value;
                                            scoreVo.averageScore = scaledscore;
                                            scoreVo.averageScoreSpecified = true;
                                            updScores.Add( scoreVo );
                                        }
                                    }
                                }
                            }

                            // The save is sent even when updScores is empty. An error from this
                            // call counts the student as a failure.
                            _ws.getGradebookWrapper().saveGrades( bbCourseId, updScores.ToArray(), false );

                            success = !hadError( _ws );
                            callback.Invoke( progress, "Saving scores to Blackboard for: " + student.DisplayName );
                        }
                        finally
                        {
                            if (results != null)
                                results.Dispose();
                        }
                    }
                }

                count++;
                // Once any student fails, overallSuccess stays false for the rest of the loop.
                overallSuccess = overallSuccess ? success : false;
            }

            // Sent once the loop ends, even if some students failed. The early returns for column
            // errors skip it.
            callback.Invoke( 100, "Export completed." );

            return overallSuccess;
        }
    }
}
