// Stand-in for the Context.WS, User.WS and Course.WS proxies of Blackboard's client library (not served by any
// registry), in the form of the generated proxies in BbWsClient: only the operations the Blackboard export calls,
// with their value objects and filters (fields as far as the export uses them).
namespace BbWsClient {
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    [System.Web.Services.WebServiceBindingAttribute(Name="Context.WSSOAP11Binding", Namespace="http://context.ws.blackboard/")]
    public class ContextWS : Microsoft.Web.Services2.WebServicesClientProtocol {
        
        public ContextWS() {
            this.Url = "https://lms.example:80/webapps/ws/services/Context.WS";
        }
        
        [SoapDocumentMethodAttribute("initialize", RequestNamespace="http://context.ws.blackboard", ResponseNamespace="http://context.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return", IsNullable=true)]
        public string initialize() {
            object[] results = this.Invoke("initialize", new object[0]);
            return ((string)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("registerTool", RequestNamespace="http://context.ws.blackboard", ResponseNamespace="http://context.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return", IsNullable=true)]
        public RegisterToolResultVO registerTool([XmlElementAttribute(IsNullable=true)] string clientVendorId, [XmlElementAttribute(IsNullable=true)] string clientProgramId, [XmlElementAttribute(IsNullable=true)] string registrationPassword, [XmlElementAttribute(IsNullable=true)] string description, [XmlElementAttribute(IsNullable=true)] string initialSharedSecret, [XmlElementAttribute("requiredToolMethods", IsNullable=true)] string[] requiredToolMethods, [XmlElementAttribute("requiredTicketMethods", IsNullable=true)] string[] requiredTicketMethods) {
            object[] results = this.Invoke("registerTool", new object[] {
                        clientVendorId,
                        clientProgramId,
                        registrationPassword,
                        description,
                        initialSharedSecret,
                        requiredToolMethods,
                        requiredTicketMethods});
            return ((RegisterToolResultVO)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("loginTool", RequestNamespace="http://context.ws.blackboard", ResponseNamespace="http://context.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return")]
        public bool loginTool([XmlElementAttribute(IsNullable=true)] string password, [XmlElementAttribute(IsNullable=true)] string clientVendorId, [XmlElementAttribute(IsNullable=true)] string clientProgramId, [XmlElementAttribute(IsNullable=true)] string loginExtraInfo, long expectedLifeSeconds) {
            object[] results = this.Invoke("loginTool", new object[] {
                        password,
                        clientVendorId,
                        clientProgramId,
                        loginExtraInfo,
                        expectedLifeSeconds});
            return ((bool)(results[0]));
        }
        
        [SoapDocumentMethodAttribute("login", RequestNamespace="http://context.ws.blackboard", ResponseNamespace="http://context.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return")]
        public bool login([XmlElementAttribute(IsNullable=true)] string userid, [XmlElementAttribute(IsNullable=true)] string password, [XmlElementAttribute(IsNullable=true)] string clientVendorId, [XmlElementAttribute(IsNullable=true)] string clientProgramId, [XmlElementAttribute(IsNullable=true)] string loginExtraInfo, long expectedLifeSeconds) {
            object[] results = this.Invoke("login", new object[] {
                        userid,
                        password,
                        clientVendorId,
                        clientProgramId,
                        loginExtraInfo,
                        expectedLifeSeconds});
            return ((bool)(results[0]));
        }
    }
    
    [System.Web.Services.WebServiceBindingAttribute(Name="User.WSSOAP11Binding", Namespace="http://user.ws.blackboard/")]
    public class UserWS : Microsoft.Web.Services2.WebServicesClientProtocol {
        
        public UserWS() {
            this.Url = "https://lms.example:80/webapps/ws/services/User.WS";
        }
        
        [SoapDocumentMethodAttribute("initializeUserWS", RequestNamespace="http://user.ws.blackboard", ResponseNamespace="http://user.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void initializeUserWS(bool ignore, [XmlIgnoreAttribute()] bool ignoreSpecified, out bool @return, [XmlIgnoreAttribute()] out bool returnSpecified) {
            object[] results = this.Invoke("initializeUserWS", new object[] {
                        ignore,
                        ignoreSpecified});
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        [SoapDocumentMethodAttribute("getUser", RequestNamespace="http://user.ws.blackboard", ResponseNamespace="http://user.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return", IsNullable=true)]
        public UserVO[] getUser([XmlElementAttribute(IsNullable=true)] UserFilter filter) {
            object[] results = this.Invoke("getUser", new object[] {
                        filter});
            return ((UserVO[])(results[0]));
        }
    }
    
    [System.Web.Services.WebServiceBindingAttribute(Name="Course.WSSOAP11Binding", Namespace="http://course.ws.blackboard/")]
    public class CourseWS : Microsoft.Web.Services2.WebServicesClientProtocol {
        
        public CourseWS() {
            this.Url = "https://lms.example:80/webapps/ws/services/Course.WS";
        }
        
        [SoapDocumentMethodAttribute("initializeCourseWS", RequestNamespace="http://course.ws.blackboard", ResponseNamespace="http://course.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void initializeCourseWS(bool ignore, [XmlIgnoreAttribute()] bool ignoreSpecified, out bool @return, [XmlIgnoreAttribute()] out bool returnSpecified) {
            object[] results = this.Invoke("initializeCourseWS", new object[] {
                        ignore,
                        ignoreSpecified});
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        [SoapDocumentMethodAttribute("getCourse", RequestNamespace="http://course.ws.blackboard", ResponseNamespace="http://course.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElementAttribute("return", IsNullable=true)]
        public CourseVO[] getCourse([XmlElementAttribute(IsNullable=true)] CourseFilter filter) {
            object[] results = this.Invoke("getCourse", new object[] {
                        filter});
            return ((CourseVO[])(results[0]));
        }
    }
    
    [XmlTypeAttribute(Namespace="http://context.ws.blackboard")]
    public partial class RegisterToolResultVO {
        [XmlElementAttribute("failureErrors", IsNullable=true)]
        public string[] failureErrors;
        
        public bool status;
    }
    
    [XmlTypeAttribute(Namespace="http://user.ws.blackboard")]
    public partial class UserFilter {
        [XmlElementAttribute("batchId", IsNullable=true)]
        public string[] batchId;
        
        [XmlElementAttribute("courseId", IsNullable=true)]
        public string[] courseId;
        
        public int filterType;
        [XmlIgnoreAttribute()]
        public bool filterTypeSpecified;
        
        [XmlElementAttribute("groupId", IsNullable=true)]
        public string[] groupId;
        
        [XmlElementAttribute("id", IsNullable=true)]
        public string[] id;
        
        public bool available;
        [XmlIgnoreAttribute()]
        public bool availableSpecified;
        
        [XmlElementAttribute("name", IsNullable=true)]
        public string[] name;
        
        [XmlElementAttribute("systemRoles", IsNullable=true)]
        public string[] systemRoles;
    }
    
    [XmlTypeAttribute(Namespace="http://user.ws.blackboard")]
    public partial class UserVO {
        [XmlElementAttribute(IsNullable=true)]
        public string id;
        
        [XmlElementAttribute(IsNullable=true)]
        public string name;
        
        [XmlElementAttribute(IsNullable=true)]
        public UserExtendedInfoVO extendedInfo;
    }
    
    [XmlTypeAttribute(Namespace="http://user.ws.blackboard")]
    public partial class UserExtendedInfoVO {
        [XmlElementAttribute(IsNullable=true)]
        public string familyName;
        
        [XmlElementAttribute(IsNullable=true)]
        public string givenName;
    }
    
    [XmlTypeAttribute(Namespace="http://course.ws.blackboard")]
    public partial class CourseFilter {
        public int available;
        [XmlIgnoreAttribute()]
        public bool availableSpecified;
        
        [XmlElementAttribute("batchUids", IsNullable=true)]
        public string[] batchUids;
        
        [XmlElementAttribute("categoryIds", IsNullable=true)]
        public string[] categoryIds;
        
        [XmlElementAttribute("courseIds", IsNullable=true)]
        public string[] courseIds;
        
        [XmlElementAttribute("courseTemplates", IsNullable=true)]
        public string[] courseTemplates;
        
        [XmlElementAttribute("dataSourceIds", IsNullable=true)]
        public string[] dataSourceIds;
        
        public int filterType;
        [XmlIgnoreAttribute()]
        public bool filterTypeSpecified;
        
        [XmlElementAttribute("ids", IsNullable=true)]
        public string[] ids;
        
        public long searchDate;
        [XmlIgnoreAttribute()]
        public bool searchDateSpecified;
        
        [XmlElementAttribute(IsNullable=true)]
        public string searchDateOperator;
        
        [XmlElementAttribute(IsNullable=true)]
        public string searchKey;
        
        [XmlElementAttribute(IsNullable=true)]
        public string searchOperator;
        
        [XmlElementAttribute(IsNullable=true)]
        public string searchValue;
        
        [XmlElementAttribute("sourceBatchUids", IsNullable=true)]
        public string[] sourceBatchUids;
        
        [XmlElementAttribute("userIds", IsNullable=true)]
        public string[] userIds;
    }
    
    [XmlTypeAttribute(Namespace="http://course.ws.blackboard")]
    public partial class CourseVO {
        [XmlElementAttribute(IsNullable=true)]
        public string id;
        
        [XmlElementAttribute(IsNullable=true)]
        public string name;
    }
}
