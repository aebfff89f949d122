// The value objects, filters and <op>Completed events of CourseMembershipWS, in the form wsdl gives them beside the proxy;
// VO fields only as far as the Blackboard export uses them.
namespace BbWsClient {

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://coursemembership.ws.blackboard")]
    public partial class CourseMembershipRoleVO {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://coursemembership.ws.blackboard")]
    public partial class CourseMembershipVO {
        /// <summary>
        /// XmlSerializer writes a null id as an element marked xsi:nil="true" rather than leaving
        /// it out. The other IsNullable strings behave the same way.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string id;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string courseId;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string userId;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string roleId;

        /// <summary>
        /// A nullable bool carries its own absence, because null is written as xsi:nil. So this
        /// field needs no availableSpecified flag, unlike the int field of MembershipFilter.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public bool? available;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://coursemembership.ws.blackboard")]
    public partial class GroupMembershipVO {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://coursemembership.ws.blackboard")]
    public partial class MembershipFilter {
        /// <summary>
        /// Each entry is written as its own courseIds element, with no wrapping element around the
        /// list. A null entry is written with xsi:nil.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("courseIds", IsNullable=true)]
        public string[] courseIds;

        [System.Xml.Serialization.XmlElementAttribute("courseMembershipIds", IsNullable=true)]
        public string[] courseMembershipIds;

        /// <summary>
        /// filterType goes into the request only while filterTypeSpecified is true, so assigning
        /// filterType alone sends nothing. After a read, the flag tells whether the element was
        /// present.
        /// </summary>
        public int filterType;
        /// <summary>
        /// XmlIgnore keeps the flag itself out of the XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool filterTypeSpecified;

        /// <summary>
        /// groupIds, groupMembershipIds, roleIds and userIds follow the same repeated-element rule
        /// as courseIds.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("groupIds", IsNullable=true)]
        public string[] groupIds;

        [System.Xml.Serialization.XmlElementAttribute("groupMembershipIds", IsNullable=true)]
        public string[] groupMembershipIds;

        [System.Xml.Serialization.XmlElementAttribute("roleIds", IsNullable=true)]
        public string[] roleIds;

        [System.Xml.Serialization.XmlElementAttribute("userIds", IsNullable=true)]
        public string[] userIds;
    }

    /// <summary>
    /// Handler type for the initializeCourseMembershipWS completion event. The other delegates here
    /// follow the same pattern, one per operation.
    /// </summary>
    public delegate void initializeCourseMembershipWSCompletedEventHandler(object sender, initializeCourseMembershipWSCompletedEventArgs e);

    public partial class initializeCourseMembershipWSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Holds the call's output values in response order. Each property reads its own fixed
        /// slot.
        /// </summary>
        private object[] results;
        
        /// <summary>
        /// Internal, so instances can only be created from inside this assembly.
        /// </summary>
        internal initializeCourseMembershipWSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// The @ escapes the keyword, so the member is named return. Reading it after a failed call
        /// throws TargetInvocationException wrapping Error. After a cancelled call it throws
        /// InvalidOperationException.
        /// </summary>
        public bool @return {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
        
        public bool returnSpecified {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[1]));
            }
        }
    }

    public delegate void saveCourseMembershipCompletedEventHandler(object sender, saveCourseMembershipCompletedEventArgs e);

    public partial class saveCourseMembershipCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal saveCourseMembershipCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    public delegate void getCourseMembershipCompletedEventHandler(object sender, getCourseMembershipCompletedEventArgs e);

    public partial class getCourseMembershipCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getCourseMembershipCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Like every Result here, this getter throws on failure or cancellation instead of
        /// returning null. Check Error and Cancelled first.
        /// </summary>
        public CourseMembershipVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CourseMembershipVO[])(this.results[0]));
            }
        }
    }

    public delegate void saveGroupMembershipCompletedEventHandler(object sender, saveGroupMembershipCompletedEventArgs e);

    public partial class saveGroupMembershipCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal saveGroupMembershipCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// The CourseMembership infix keeps this handler apart from the Gradebook getServerVersion
    /// handler of the same shape.
    /// </summary>
    public delegate void getServerVersionCompletedEventCourseMembershipHandler(object sender, getServerVersionCompletedEventCourseMembershipArgs e);

    public partial class getServerVersionCompletedEventCourseMembershipArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getServerVersionCompletedEventCourseMembershipArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public VersionVO Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((VersionVO)(this.results[0]));
            }
        }
    }

    public delegate void deleteCourseMembershipCompletedEventHandler(object sender, deleteCourseMembershipCompletedEventArgs e);

    public partial class deleteCourseMembershipCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal deleteCourseMembershipCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    public delegate void deleteGroupMembershipCompletedEventHandler(object sender, deleteGroupMembershipCompletedEventArgs e);

    public partial class deleteGroupMembershipCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal deleteGroupMembershipCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }

    public delegate void getGroupMembershipCompletedEventHandler(object sender, getGroupMembershipCompletedEventArgs e);

    public partial class getGroupMembershipCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getGroupMembershipCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public GroupMembershipVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GroupMembershipVO[])(this.results[0]));
            }
        }
    }

    public delegate void getCourseRolesCompletedEventHandler(object sender, getCourseRolesCompletedEventArgs e);

    public partial class getCourseRolesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getCourseRolesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public CourseMembershipRoleVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CourseMembershipRoleVO[])(this.results[0]));
            }
        }
    }

}
