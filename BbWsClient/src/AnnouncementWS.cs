using System.Diagnostics;
using System.CodeDom.Compiler;
using System.ComponentModel;

[GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[DebuggerStepThroughAttribute()]
[DesignerCategoryAttribute("code")]
[System.Web.Services.WebServiceBindingAttribute(Name="Announcement.WSSOAP11Binding", Namespace="http://announcement.ws.blackboard/")]
public class AnnouncementWS : Microsoft.Web.Services2.WebServicesClientProtocol {
    
    private System.Threading.SendOrPostCallback createCourseAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback deleteOrgAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback initializeAnnouncementWSOperationCompleted;
    
    private System.Threading.SendOrPostCallback deleteSystemAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback getCourseAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback updateCourseAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback createOrgAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback updateOrgAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback createSystemAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback getSystemAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback getServerVersionOperationCompleted;
    
    private System.Threading.SendOrPostCallback updateSystemAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback getOrgAnnouncementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback deleteCourseAnnouncementsOperationCompleted;
    
    public AnnouncementWS() {
        this.Url = "https://blackboard.school.example:80/webapps/ws/services/Announcement.WS";
    }
    
    public event createCourseAnnouncementsCompletedEventHandler createCourseAnnouncementsCompleted;
    
    public event deleteOrgAnnouncementsCompletedEventHandler deleteOrgAnnouncementsCompleted;
    
    public event initializeAnnouncementWSCompletedEventHandler initializeAnnouncementWSCompleted;
    
    public event deleteSystemAnnouncementsCompletedEventHandler deleteSystemAnnouncementsCompleted;
    
    public event getCourseAnnouncementsCompletedEventHandler getCourseAnnouncementsCompleted;
    
    public event updateCourseAnnouncementsCompletedEventHandler updateCourseAnnouncementsCompleted;
    
    public event createOrgAnnouncementsCompletedEventHandler createOrgAnnouncementsCompleted;
    
    public event updateOrgAnnouncementsCompletedEventHandler updateOrgAnnouncementsCompleted;
    
    public event createSystemAnnouncementsCompletedEventHandler createSystemAnnouncementsCompleted;
    
    public event getSystemAnnouncementsCompletedEventHandler getSystemAnnouncementsCompleted;
    
    public event getServerVersionCompletedEventAnnouncementHandler getServerVersionCompleted;
    
    public event updateSystemAnnouncementsCompletedEventHandler updateSystemAnnouncementsCompleted;
    
    public event getOrgAnnouncementsCompletedEventHandler getOrgAnnouncementsCompleted;
    
    public event deleteCourseAnnouncementsCompletedEventHandler deleteCourseAnnouncementsCompleted;
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("createCourseAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] createCourseAnnouncements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("announcements", IsNullable=true)] AnnouncementVO[] announcements) {
        object[] results = this.Invoke("createCourseAnnouncements", new object[] {
                    courseId,
                    announcements});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegincreateCourseAnnouncements(string courseId, AnnouncementVO[] announcements, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("createCourseAnnouncements", new object[] {
                    courseId,
                    announcements}, callback, asyncState);
    }
    
    public string[] EndcreateCourseAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void createCourseAnnouncementsAsync(string courseId, AnnouncementVO[] announcements) {
        this.createCourseAnnouncementsAsync(courseId, announcements, null);
    }
    
    public void createCourseAnnouncementsAsync(string courseId, AnnouncementVO[] announcements, object userState) {
        if ((this.createCourseAnnouncementsOperationCompleted == null)) {
            this.createCourseAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OncreateCourseAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("createCourseAnnouncements", new object[] {
                    courseId,
                    announcements}, this.createCourseAnnouncementsOperationCompleted, userState);
    }
    
    private void OncreateCourseAnnouncementsOperationCompleted(object arg) {
        if ((this.createCourseAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.createCourseAnnouncementsCompleted(this, new createCourseAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteOrgAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] deleteOrgAnnouncements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("announcementIds", IsNullable=true)] string[] announcementIds) {
        object[] results = this.Invoke("deleteOrgAnnouncements", new object[] {
                    courseId,
                    announcementIds});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegindeleteOrgAnnouncements(string courseId, string[] announcementIds, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("deleteOrgAnnouncements", new object[] {
                    courseId,
                    announcementIds}, callback, asyncState);
    }
    
    public string[] EnddeleteOrgAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void deleteOrgAnnouncementsAsync(string courseId, string[] announcementIds) {
        this.deleteOrgAnnouncementsAsync(courseId, announcementIds, null);
    }
    
    public void deleteOrgAnnouncementsAsync(string courseId, string[] announcementIds, object userState) {
        if ((this.deleteOrgAnnouncementsOperationCompleted == null)) {
            this.deleteOrgAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteOrgAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("deleteOrgAnnouncements", new object[] {
                    courseId,
                    announcementIds}, this.deleteOrgAnnouncementsOperationCompleted, userState);
    }
    
    private void OndeleteOrgAnnouncementsOperationCompleted(object arg) {
        if ((this.deleteOrgAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.deleteOrgAnnouncementsCompleted(this, new deleteOrgAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("initializeAnnouncementWS", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void initializeAnnouncementWS(bool ignore, [System.Xml.Serialization.XmlIgnoreAttribute()] bool ignoreSpecified, out bool @return, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool returnSpecified) {
        object[] results = this.Invoke("initializeAnnouncementWS", new object[] {
                    ignore,
                    ignoreSpecified});
        @return = ((bool)(results[0]));
        returnSpecified = ((bool)(results[1]));
    }
    
    public System.IAsyncResult BegininitializeAnnouncementWS(bool ignore, bool ignoreSpecified, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("initializeAnnouncementWS", new object[] {
                    ignore,
                    ignoreSpecified}, callback, asyncState);
    }
    
    public void EndinitializeAnnouncementWS(System.IAsyncResult asyncResult, out bool @return, out bool returnSpecified) {
        object[] results = this.EndInvoke(asyncResult);
        @return = ((bool)(results[0]));
        returnSpecified = ((bool)(results[1]));
    }
    
    public void initializeAnnouncementWSAsync(bool ignore, bool ignoreSpecified) {
        this.initializeAnnouncementWSAsync(ignore, ignoreSpecified, null);
    }
    
    public void initializeAnnouncementWSAsync(bool ignore, bool ignoreSpecified, object userState) {
        if ((this.initializeAnnouncementWSOperationCompleted == null)) {
            this.initializeAnnouncementWSOperationCompleted = new System.Threading.SendOrPostCallback(this.OninitializeAnnouncementWSOperationCompleted);
        }
        this.InvokeAsync("initializeAnnouncementWS", new object[] {
                    ignore,
                    ignoreSpecified}, this.initializeAnnouncementWSOperationCompleted, userState);
    }
    
    private void OninitializeAnnouncementWSOperationCompleted(object arg) {
        if ((this.initializeAnnouncementWSCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.initializeAnnouncementWSCompleted(this, new initializeAnnouncementWSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteSystemAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] deleteSystemAnnouncements([System.Xml.Serialization.XmlElementAttribute("announcementIds", IsNullable=true)] string[] announcementIds) {
        object[] results = this.Invoke("deleteSystemAnnouncements", new object[] {
                    announcementIds});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegindeleteSystemAnnouncements(string[] announcementIds, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("deleteSystemAnnouncements", new object[] {
                    announcementIds}, callback, asyncState);
    }
    
    public string[] EnddeleteSystemAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void deleteSystemAnnouncementsAsync(string[] announcementIds) {
        this.deleteSystemAnnouncementsAsync(announcementIds, null);
    }
    
    public void deleteSystemAnnouncementsAsync(string[] announcementIds, object userState) {
        if ((this.deleteSystemAnnouncementsOperationCompleted == null)) {
            this.deleteSystemAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteSystemAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("deleteSystemAnnouncements", new object[] {
                    announcementIds}, this.deleteSystemAnnouncementsOperationCompleted, userState);
    }
    
    private void OndeleteSystemAnnouncementsOperationCompleted(object arg) {
        if ((this.deleteSystemAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.deleteSystemAnnouncementsCompleted(this, new deleteSystemAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getCourseAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public AnnouncementVO[] getCourseAnnouncements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] AnnouncementAttributeFilter filter) {
        object[] results = this.Invoke("getCourseAnnouncements", new object[] {
                    courseId,
                    filter});
        return ((AnnouncementVO[])(results[0]));
    }
    
    public System.IAsyncResult BegingetCourseAnnouncements(string courseId, AnnouncementAttributeFilter filter, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getCourseAnnouncements", new object[] {
                    courseId,
                    filter}, callback, asyncState);
    }
    
    public AnnouncementVO[] EndgetCourseAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((AnnouncementVO[])(results[0]));
    }
    
    public void getCourseAnnouncementsAsync(string courseId, AnnouncementAttributeFilter filter) {
        this.getCourseAnnouncementsAsync(courseId, filter, null);
    }
    
    public void getCourseAnnouncementsAsync(string courseId, AnnouncementAttributeFilter filter, object userState) {
        if ((this.getCourseAnnouncementsOperationCompleted == null)) {
            this.getCourseAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCourseAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("getCourseAnnouncements", new object[] {
                    courseId,
                    filter}, this.getCourseAnnouncementsOperationCompleted, userState);
    }
    
    private void OngetCourseAnnouncementsOperationCompleted(object arg) {
        if ((this.getCourseAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getCourseAnnouncementsCompleted(this, new getCourseAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("updateCourseAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] updateCourseAnnouncements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("announcements", IsNullable=true)] AnnouncementVO[] announcements) {
        object[] results = this.Invoke("updateCourseAnnouncements", new object[] {
                    courseId,
                    announcements});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BeginupdateCourseAnnouncements(string courseId, AnnouncementVO[] announcements, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("updateCourseAnnouncements", new object[] {
                    courseId,
                    announcements}, callback, asyncState);
    }
    
    public string[] EndupdateCourseAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void updateCourseAnnouncementsAsync(string courseId, AnnouncementVO[] announcements) {
        this.updateCourseAnnouncementsAsync(courseId, announcements, null);
    }
    
    public void updateCourseAnnouncementsAsync(string courseId, AnnouncementVO[] announcements, object userState) {
        if ((this.updateCourseAnnouncementsOperationCompleted == null)) {
            this.updateCourseAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateCourseAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("updateCourseAnnouncements", new object[] {
                    courseId,
                    announcements}, this.updateCourseAnnouncementsOperationCompleted, userState);
    }
    
    private void OnupdateCourseAnnouncementsOperationCompleted(object arg) {
        if ((this.updateCourseAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.updateCourseAnnouncementsCompleted(this, new updateCourseAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("createOrgAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] createOrgAnnouncements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("announcements", IsNullable=true)] AnnouncementVO[] announcements) {
        object[] results = this.Invoke("createOrgAnnouncements", new object[] {
                    courseId,
                    announcements});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegincreateOrgAnnouncements(string courseId, AnnouncementVO[] announcements, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("createOrgAnnouncements", new object[] {
                    courseId,
                    announcements}, callback, asyncState);
    }
    
    public string[] EndcreateOrgAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void createOrgAnnouncementsAsync(string courseId, AnnouncementVO[] announcements) {
        this.createOrgAnnouncementsAsync(courseId, announcements, null);
    }
    
    public void createOrgAnnouncementsAsync(string courseId, AnnouncementVO[] announcements, object userState) {
        if ((this.createOrgAnnouncementsOperationCompleted == null)) {
            this.createOrgAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OncreateOrgAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("createOrgAnnouncements", new object[] {
                    courseId,
                    announcements}, this.createOrgAnnouncementsOperationCompleted, userState);
    }
    
    private void OncreateOrgAnnouncementsOperationCompleted(object arg) {
        if ((this.createOrgAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.createOrgAnnouncementsCompleted(this, new createOrgAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("updateOrgAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] updateOrgAnnouncements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("announcements", IsNullable=true)] AnnouncementVO[] announcements) {
        object[] results = this.Invoke("updateOrgAnnouncements", new object[] {
                    courseId,
                    announcements});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BeginupdateOrgAnnouncements(string courseId, AnnouncementVO[] announcements, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("updateOrgAnnouncements", new object[] {
                    courseId,
                    announcements}, callback, asyncState);
    }
    
    public string[] EndupdateOrgAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void updateOrgAnnouncementsAsync(string courseId, AnnouncementVO[] announcements) {
        this.updateOrgAnnouncementsAsync(courseId, announcements, null);
    }
    
    public void updateOrgAnnouncementsAsync(string courseId, AnnouncementVO[] announcements, object userState) {
        if ((this.updateOrgAnnouncementsOperationCompleted == null)) {
            this.updateOrgAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateOrgAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("updateOrgAnnouncements", new object[] {
                    courseId,
                    announcements}, this.updateOrgAnnouncementsOperationCompleted, userState);
    }
    
    private void OnupdateOrgAnnouncementsOperationCompleted(object arg) {
        if ((this.updateOrgAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.updateOrgAnnouncementsCompleted(this, new updateOrgAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("createSystemAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] createSystemAnnouncements([System.Xml.Serialization.XmlElementAttribute("announcements", IsNullable=true)] AnnouncementVO[] announcements) {
        object[] results = this.Invoke("createSystemAnnouncements", new object[] {
                    announcements});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegincreateSystemAnnouncements(AnnouncementVO[] announcements, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("createSystemAnnouncements", new object[] {
                    announcements}, callback, asyncState);
    }
    
    public string[] EndcreateSystemAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void createSystemAnnouncementsAsync(AnnouncementVO[] announcements) {
        this.createSystemAnnouncementsAsync(announcements, null);
    }
    
    public void createSystemAnnouncementsAsync(AnnouncementVO[] announcements, object userState) {
        if ((this.createSystemAnnouncementsOperationCompleted == null)) {
            this.createSystemAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OncreateSystemAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("createSystemAnnouncements", new object[] {
                    announcements}, this.createSystemAnnouncementsOperationCompleted, userState);
    }
    
    private void OncreateSystemAnnouncementsOperationCompleted(object arg) {
        if ((this.createSystemAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.createSystemAnnouncementsCompleted(this, new createSystemAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getSystemAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public AnnouncementVO[] getSystemAnnouncements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] AnnouncementAttributeFilter filter) {
        object[] results = this.Invoke("getSystemAnnouncements", new object[] {
                    filter});
        return ((AnnouncementVO[])(results[0]));
    }
    
    public System.IAsyncResult BegingetSystemAnnouncements(AnnouncementAttributeFilter filter, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getSystemAnnouncements", new object[] {
                    filter}, callback, asyncState);
    }
    
    public AnnouncementVO[] EndgetSystemAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((AnnouncementVO[])(results[0]));
    }
    
    public void getSystemAnnouncementsAsync(AnnouncementAttributeFilter filter) {
        this.getSystemAnnouncementsAsync(filter, null);
    }
    
    public void getSystemAnnouncementsAsync(AnnouncementAttributeFilter filter, object userState) {
        if ((this.getSystemAnnouncementsOperationCompleted == null)) {
            this.getSystemAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSystemAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("getSystemAnnouncements", new object[] {
                    filter}, this.getSystemAnnouncementsOperationCompleted, userState);
    }
    
    private void OngetSystemAnnouncementsOperationCompleted(object arg) {
        if ((this.getSystemAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getSystemAnnouncementsCompleted(this, new getSystemAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getServerVersion", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public VersionVO getServerVersion([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] VersionVO unused) {
        object[] results = this.Invoke("getServerVersion", new object[] {
                    unused});
        return ((VersionVO)(results[0]));
    }
    
    public System.IAsyncResult BegingetServerVersion(VersionVO unused, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getServerVersion", new object[] {
                    unused}, callback, asyncState);
    }
    
    public VersionVO EndgetServerVersion(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((VersionVO)(results[0]));
    }
    
    public void getServerVersionAsync(VersionVO unused) {
        this.getServerVersionAsync(unused, null);
    }
    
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
            this.getServerVersionCompleted(this, new getServerVersionCompletedEventAnnouncementArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("updateSystemAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] updateSystemAnnouncements([System.Xml.Serialization.XmlElementAttribute("announcements", IsNullable=true)] AnnouncementVO[] announcements) {
        object[] results = this.Invoke("updateSystemAnnouncements", new object[] {
                    announcements});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BeginupdateSystemAnnouncements(AnnouncementVO[] announcements, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("updateSystemAnnouncements", new object[] {
                    announcements}, callback, asyncState);
    }
    
    public string[] EndupdateSystemAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void updateSystemAnnouncementsAsync(AnnouncementVO[] announcements) {
        this.updateSystemAnnouncementsAsync(announcements, null);
    }
    
    public void updateSystemAnnouncementsAsync(AnnouncementVO[] announcements, object userState) {
        if ((this.updateSystemAnnouncementsOperationCompleted == null)) {
            this.updateSystemAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateSystemAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("updateSystemAnnouncements", new object[] {
                    announcements}, this.updateSystemAnnouncementsOperationCompleted, userState);
    }
    
    private void OnupdateSystemAnnouncementsOperationCompleted(object arg) {
        if ((this.updateSystemAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.updateSystemAnnouncementsCompleted(this, new updateSystemAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getOrgAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public AnnouncementVO[] getOrgAnnouncements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string orgId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] AnnouncementAttributeFilter filter) {
        object[] results = this.Invoke("getOrgAnnouncements", new object[] {
                    orgId,
                    filter});
        return ((AnnouncementVO[])(results[0]));
    }
    
    public System.IAsyncResult BegingetOrgAnnouncements(string orgId, AnnouncementAttributeFilter filter, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getOrgAnnouncements", new object[] {
                    orgId,
                    filter}, callback, asyncState);
    }
    
    public AnnouncementVO[] EndgetOrgAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((AnnouncementVO[])(results[0]));
    }
    
    public void getOrgAnnouncementsAsync(string orgId, AnnouncementAttributeFilter filter) {
        this.getOrgAnnouncementsAsync(orgId, filter, null);
    }
    
    public void getOrgAnnouncementsAsync(string orgId, AnnouncementAttributeFilter filter, object userState) {
        if ((this.getOrgAnnouncementsOperationCompleted == null)) {
            this.getOrgAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetOrgAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("getOrgAnnouncements", new object[] {
                    orgId,
                    filter}, this.getOrgAnnouncementsOperationCompleted, userState);
    }
    
    private void OngetOrgAnnouncementsOperationCompleted(object arg) {
        if ((this.getOrgAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getOrgAnnouncementsCompleted(this, new getOrgAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteCourseAnnouncements", RequestNamespace="http://announcement.ws.blackboard", ResponseNamespace="http://announcement.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] deleteCourseAnnouncements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("announcementIds", IsNullable=true)] string[] announcementIds) {
        object[] results = this.Invoke("deleteCourseAnnouncements", new object[] {
                    courseId,
                    announcementIds});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegindeleteCourseAnnouncements(string courseId, string[] announcementIds, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("deleteCourseAnnouncements", new object[] {
                    courseId,
                    announcementIds}, callback, asyncState);
    }
    
    public string[] EnddeleteCourseAnnouncements(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void deleteCourseAnnouncementsAsync(string courseId, string[] announcementIds) {
        this.deleteCourseAnnouncementsAsync(courseId, announcementIds, null);
    }
    
    public void deleteCourseAnnouncementsAsync(string courseId, string[] announcementIds, object userState) {
        if ((this.deleteCourseAnnouncementsOperationCompleted == null)) {
            this.deleteCourseAnnouncementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteCourseAnnouncementsOperationCompleted);
        }
        this.InvokeAsync("deleteCourseAnnouncements", new object[] {
                    courseId,
                    announcementIds}, this.deleteCourseAnnouncementsOperationCompleted, userState);
    }
    
    private void OndeleteCourseAnnouncementsOperationCompleted(object arg) {
        if ((this.deleteCourseAnnouncementsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.deleteCourseAnnouncementsCompleted(this, new deleteCourseAnnouncementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}
