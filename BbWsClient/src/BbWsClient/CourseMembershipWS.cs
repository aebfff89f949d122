namespace BbWsClient {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using Microsoft.Web.Services2;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CourseMembership.WSSOAP11Binding", Namespace="http://coursemembership.ws.blackboard/")]
    public class CourseMembershipWS : Microsoft.Web.Services2.WebServicesClientProtocol {
        
        private System.Threading.SendOrPostCallback initializeCourseMembershipWSOperationCompleted;
        
        private System.Threading.SendOrPostCallback saveCourseMembershipOperationCompleted;
        
        private System.Threading.SendOrPostCallback getCourseMembershipOperationCompleted;
        
        private System.Threading.SendOrPostCallback saveGroupMembershipOperationCompleted;
        
        private System.Threading.SendOrPostCallback getServerVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteCourseMembershipOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteGroupMembershipOperationCompleted;
        
        private System.Threading.SendOrPostCallback getGroupMembershipOperationCompleted;
        
        private System.Threading.SendOrPostCallback getCourseRolesOperationCompleted;
        
        /// <remarks/>
        public CourseMembershipWS() {
            this.Url = "https://lms.example:80/webapps/ws/services/CourseMembership.WS";
        }
        
        /// <remarks/>
        public event initializeCourseMembershipWSCompletedEventHandler initializeCourseMembershipWSCompleted;
        
        /// <remarks/>
        public event saveCourseMembershipCompletedEventHandler saveCourseMembershipCompleted;
        
        /// <remarks/>
        public event getCourseMembershipCompletedEventHandler getCourseMembershipCompleted;
        
        /// <remarks/>
        public event saveGroupMembershipCompletedEventHandler saveGroupMembershipCompleted;
        
        /// <remarks/>
        public event getServerVersionCompletedEventCourseMembershipHandler getServerVersionCompleted;
        
        /// <remarks/>
        public event deleteCourseMembershipCompletedEventHandler deleteCourseMembershipCompleted;
        
        /// <remarks/>
        public event deleteGroupMembershipCompletedEventHandler deleteGroupMembershipCompleted;
        
        /// <remarks/>
        public event getGroupMembershipCompletedEventHandler getGroupMembershipCompleted;
        
        /// <remarks/>
        public event getCourseRolesCompletedEventHandler getCourseRolesCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("initializeCourseMembershipWS", RequestNamespace="http://coursemembership.ws.blackboard", ResponseNamespace="http://coursemembership.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void initializeCourseMembershipWS(bool ignore, [System.Xml.Serialization.XmlIgnoreAttribute()] bool ignoreSpecified, out bool @return, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool returnSpecified) {
            object[] results = this.Invoke("initializeCourseMembershipWS", new object[] {
                        ignore,
                        ignoreSpecified});
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegininitializeCourseMembershipWS(bool ignore, bool ignoreSpecified, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("initializeCourseMembershipWS", new object[] {
                        ignore,
                        ignoreSpecified}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndinitializeCourseMembershipWS(System.IAsyncResult asyncResult, out bool @return, out bool returnSpecified) {
            object[] results = this.EndInvoke(asyncResult);
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        /// <remarks/>
        public void initializeCourseMembershipWSAsync(bool ignore, bool ignoreSpecified) {
            this.initializeCourseMembershipWSAsync(ignore, ignoreSpecified, null);
        }
        
        /// <remarks/>
        public void initializeCourseMembershipWSAsync(bool ignore, bool ignoreSpecified, object userState) {
            if ((this.initializeCourseMembershipWSOperationCompleted == null)) {
                this.initializeCourseMembershipWSOperationCompleted = new System.Threading.SendOrPostCallback(this.OninitializeCourseMembershipWSOperationCompleted);
            }
            this.InvokeAsync("initializeCourseMembershipWS", new object[] {
                        ignore,
                        ignoreSpecified}, this.initializeCourseMembershipWSOperationCompleted, userState);
        }
        
        private void OninitializeCourseMembershipWSOperationCompleted(object arg) {
            if ((this.initializeCourseMembershipWSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.initializeCourseMembershipWSCompleted(this, new initializeCourseMembershipWSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveCourseMembership", RequestNamespace="http://coursemembership.ws.blackboard", ResponseNamespace="http://coursemembership.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string[] saveCourseMembership([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("cmArray", IsNullable=true)] CourseMembershipVO[] cmArray) {
            object[] results = this.Invoke("saveCourseMembership", new object[] {
                        courseId,
                        cmArray});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsaveCourseMembership(string courseId, CourseMembershipVO[] cmArray, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("saveCourseMembership", new object[] {
                        courseId,
                        cmArray}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndsaveCourseMembership(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void saveCourseMembershipAsync(string courseId, CourseMembershipVO[] cmArray) {
            this.saveCourseMembershipAsync(courseId, cmArray, null);
        }
        
        /// <remarks/>
        public void saveCourseMembershipAsync(string courseId, CourseMembershipVO[] cmArray, object userState) {
            if ((this.saveCourseMembershipOperationCompleted == null)) {
                this.saveCourseMembershipOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveCourseMembershipOperationCompleted);
            }
            this.InvokeAsync("saveCourseMembership", new object[] {
                        courseId,
                        cmArray}, this.saveCourseMembershipOperationCompleted, userState);
        }
        
        private void OnsaveCourseMembershipOperationCompleted(object arg) {
            if ((this.saveCourseMembershipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.saveCourseMembershipCompleted(this, new saveCourseMembershipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getCourseMembership", RequestNamespace="http://coursemembership.ws.blackboard", ResponseNamespace="http://coursemembership.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public CourseMembershipVO[] getCourseMembership([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] MembershipFilter f) {
            object[] results = this.Invoke("getCourseMembership", new object[] {
                        courseId,
                        f});
            return ((CourseMembershipVO[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetCourseMembership(string courseId, MembershipFilter f, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCourseMembership", new object[] {
                        courseId,
                        f}, callback, asyncState);
        }
        
        /// <remarks/>
        public CourseMembershipVO[] EndgetCourseMembership(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CourseMembershipVO[])(results[0]));
        }
        
        /// <remarks/>
        public void getCourseMembershipAsync(string courseId, MembershipFilter f) {
            this.getCourseMembershipAsync(courseId, f, null);
        }
        
        /// <remarks/>
        public void getCourseMembershipAsync(string courseId, MembershipFilter f, object userState) {
            if ((this.getCourseMembershipOperationCompleted == null)) {
                this.getCourseMembershipOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCourseMembershipOperationCompleted);
            }
            this.InvokeAsync("getCourseMembership", new object[] {
                        courseId,
                        f}, this.getCourseMembershipOperationCompleted, userState);
        }
        
        private void OngetCourseMembershipOperationCompleted(object arg) {
            if ((this.getCourseMembershipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getCourseMembershipCompleted(this, new getCourseMembershipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveGroupMembership", RequestNamespace="http://coursemembership.ws.blackboard", ResponseNamespace="http://coursemembership.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string[] saveGroupMembership([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("g", IsNullable=true)] GroupMembershipVO[] g) {
            object[] results = this.Invoke("saveGroupMembership", new object[] {
                        courseId,
                        g});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsaveGroupMembership(string courseId, GroupMembershipVO[] g, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("saveGroupMembership", new object[] {
                        courseId,
                        g}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EndsaveGroupMembership(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void saveGroupMembershipAsync(string courseId, GroupMembershipVO[] g) {
            this.saveGroupMembershipAsync(courseId, g, null);
        }
        
        /// <remarks/>
        public void saveGroupMembershipAsync(string courseId, GroupMembershipVO[] g, object userState) {
            if ((this.saveGroupMembershipOperationCompleted == null)) {
                this.saveGroupMembershipOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveGroupMembershipOperationCompleted);
            }
            this.InvokeAsync("saveGroupMembership", new object[] {
                        courseId,
                        g}, this.saveGroupMembershipOperationCompleted, userState);
        }
        
        private void OnsaveGroupMembershipOperationCompleted(object arg) {
            if ((this.saveGroupMembershipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.saveGroupMembershipCompleted(this, new saveGroupMembershipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getServerVersion", RequestNamespace="http://coursemembership.ws.blackboard", ResponseNamespace="http://coursemembership.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public VersionVO getServerVersion([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] VersionVO unused) {
            object[] results = this.Invoke("getServerVersion", new object[] {
                        unused});
            return ((VersionVO)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetServerVersion(VersionVO unused, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getServerVersion", new object[] {
                        unused}, callback, asyncState);
        }
        
        /// <remarks/>
        public VersionVO EndgetServerVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((VersionVO)(results[0]));
        }
        
        /// <remarks/>
        public void getServerVersionAsync(VersionVO unused) {
            this.getServerVersionAsync(unused, null);
        }
        
        /// <remarks/>
        public void getServerVersionAsync(VersionVO unused, object userState) {
            if ((this.getServerVersionOperationCompleted == null)) {
                this.getServerVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetServerVersionOperationCompleted);
            }
            this.InvokeAsync("getServerVersion", new object[] {
                        unused}, this.getServerVersionOperationCompleted, userState);
        }
        
        private void OngetServerVersionOperationCompleted(object arg) {
            if ((this.getServerVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getServerVersionCompleted(this, new getServerVersionCompletedEventCourseMembershipArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteCourseMembership", RequestNamespace="http://coursemembership.ws.blackboard", ResponseNamespace="http://coursemembership.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string[] deleteCourseMembership([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("ids", IsNullable=true)] string[] ids) {
            object[] results = this.Invoke("deleteCourseMembership", new object[] {
                        courseId,
                        ids});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegindeleteCourseMembership(string courseId, string[] ids, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteCourseMembership", new object[] {
                        courseId,
                        ids}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EnddeleteCourseMembership(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void deleteCourseMembershipAsync(string courseId, string[] ids) {
            this.deleteCourseMembershipAsync(courseId, ids, null);
        }
        
        /// <remarks/>
        public void deleteCourseMembershipAsync(string courseId, string[] ids, object userState) {
            if ((this.deleteCourseMembershipOperationCompleted == null)) {
                this.deleteCourseMembershipOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteCourseMembershipOperationCompleted);
            }
            this.InvokeAsync("deleteCourseMembership", new object[] {
                        courseId,
                        ids}, this.deleteCourseMembershipOperationCompleted, userState);
        }
        
        private void OndeleteCourseMembershipOperationCompleted(object arg) {
            if ((this.deleteCourseMembershipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteCourseMembershipCompleted(this, new deleteCourseMembershipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteGroupMembership", RequestNamespace="http://coursemembership.ws.blackboard", ResponseNamespace="http://coursemembership.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string[] deleteGroupMembership([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("ids", IsNullable=true)] string[] ids) {
            object[] results = this.Invoke("deleteGroupMembership", new object[] {
                        courseId,
                        ids});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegindeleteGroupMembership(string courseId, string[] ids, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteGroupMembership", new object[] {
                        courseId,
                        ids}, callback, asyncState);
        }
        
        /// <remarks/>
        public string[] EnddeleteGroupMembership(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void deleteGroupMembershipAsync(string courseId, string[] ids) {
            this.deleteGroupMembershipAsync(courseId, ids, null);
        }
        
        /// <remarks/>
        public void deleteGroupMembershipAsync(string courseId, string[] ids, object userState) {
            if ((this.deleteGroupMembershipOperationCompleted == null)) {
                this.deleteGroupMembershipOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteGroupMembershipOperationCompleted);
            }
            this.InvokeAsync("deleteGroupMembership", new object[] {
                        courseId,
                        ids}, this.deleteGroupMembershipOperationCompleted, userState);
        }
        
        private void OndeleteGroupMembershipOperationCompleted(object arg) {
            if ((this.deleteGroupMembershipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteGroupMembershipCompleted(this, new deleteGroupMembershipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getGroupMembership", RequestNamespace="http://coursemembership.ws.blackboard", ResponseNamespace="http://coursemembership.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public GroupMembershipVO[] getGroupMembership([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] MembershipFilter f) {
            object[] results = this.Invoke("getGroupMembership", new object[] {
                        courseId,
                        f});
            return ((GroupMembershipVO[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetGroupMembership(string courseId, MembershipFilter f, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getGroupMembership", new object[] {
                        courseId,
                        f}, callback, asyncState);
        }
        
        /// <remarks/>
        public GroupMembershipVO[] EndgetGroupMembership(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GroupMembershipVO[])(results[0]));
        }
        
        /// <remarks/>
        public void getGroupMembershipAsync(string courseId, MembershipFilter f) {
            this.getGroupMembershipAsync(courseId, f, null);
        }
        
        /// <remarks/>
        public void getGroupMembershipAsync(string courseId, MembershipFilter f, object userState) {
            if ((this.getGroupMembershipOperationCompleted == null)) {
                this.getGroupMembershipOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetGroupMembershipOperationCompleted);
            }
            this.InvokeAsync("getGroupMembership", new object[] {
                        courseId,
                        f}, this.getGroupMembershipOperationCompleted, userState);
        }
        
        private void OngetGroupMembershipOperationCompleted(object arg) {
            if ((this.getGroupMembershipCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getGroupMembershipCompleted(this, new getGroupMembershipCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getCourseRoles", RequestNamespace="http://coursemembership.ws.blackboard", ResponseNamespace="http://coursemembership.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public CourseMembershipRoleVO[] getCourseRoles([System.Xml.Serialization.XmlArrayItemAttribute("roleIds", Namespace="http://coursemembership.ws.blackboard/xsd")] [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] string[] f) {
            object[] results = this.Invoke("getCourseRoles", new object[] {
                        f});
            return ((CourseMembershipRoleVO[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetCourseRoles(string[] f, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCourseRoles", new object[] {
                        f}, callback, asyncState);
        }
        
        /// <remarks/>
        public CourseMembershipRoleVO[] EndgetCourseRoles(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CourseMembershipRoleVO[])(results[0]));
        }
        
        /// <remarks/>
        public void getCourseRolesAsync(string[] f) {
            this.getCourseRolesAsync(f, null);
        }
        
        /// <remarks/>
        public void getCourseRolesAsync(string[] f, object userState) {
            if ((this.getCourseRolesOperationCompleted == null)) {
                this.getCourseRolesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCourseRolesOperationCompleted);
            }
            this.InvokeAsync("getCourseRoles", new object[] {
                        f}, this.getCourseRolesOperationCompleted, userState);
        }
        
        private void OngetCourseRolesOperationCompleted(object arg) {
            if ((this.getCourseRolesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getCourseRolesCompleted(this, new getCourseRolesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
