#pragma warning disable 1591

namespace BbWsClient {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Content.WSSOAP11Binding", Namespace="http://content.ws.blackboard/")]
    public class ContentWS : Microsoft.Web.Services2.WebServicesClientProtocol {
        
        private System.Threading.SendOrPostCallback deleteContentFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback initializeContentWSOperationCompleted;
        
        private System.Threading.SendOrPostCallback updateContentFileLinkNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback saveContentOperationCompleted;
        
        private System.Threading.SendOrPostCallback getReviewStatusByCourseIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteContentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeContentOperationCompleted;
        
        private System.Threading.SendOrPostCallback saveContentsReviewedOperationCompleted;
        
        private System.Threading.SendOrPostCallback getContentFilesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getFilteredCourseStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback saveCourseTOCOperationCompleted;
        
        private System.Threading.SendOrPostCallback getTOCsByCourseIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRequiredEntitlementsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getLinksByReferrerTypeOperationCompleted;
        
        private System.Threading.SendOrPostCallback initializeVersion2ContentWSOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteCourseTOCsOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteLinksOperationCompleted;
        
        private System.Threading.SendOrPostCallback addContentFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback saveLinkOperationCompleted;
        
        private System.Threading.SendOrPostCallback getServerVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback getFilteredContentOperationCompleted;
        
        private System.Threading.SendOrPostCallback loadContentOperationCompleted;
        
        private System.Threading.SendOrPostCallback getLinksByReferredToTypeOperationCompleted;
        
        public ContentWS() {
            this.Url = "https://lms.example:80/webapps/ws/services/Content.WS";
        }

        public event deleteContentFilesCompletedEventHandler deleteContentFilesCompleted;
        
        public event initializeContentWSCompletedEventHandler initializeContentWSCompleted;
        
        public event updateContentFileLinkNameCompletedEventHandler updateContentFileLinkNameCompleted;
        
        public event saveContentCompletedEventHandler saveContentCompleted;
        
        public event getReviewStatusByCourseIdCompletedEventHandler getReviewStatusByCourseIdCompleted;
        
        public event deleteContentsCompletedEventHandler deleteContentsCompleted;
        
        public event removeContentCompletedEventHandler removeContentCompleted;
        
        public event saveContentsReviewedCompletedEventHandler saveContentsReviewedCompleted;
        
        public event getContentFilesCompletedEventHandler getContentFilesCompleted;
        
        public event getFilteredCourseStatusCompletedEventHandler getFilteredCourseStatusCompleted;
        
        public event saveCourseTOCCompletedEventHandler saveCourseTOCCompleted;
        
        public event getTOCsByCourseIdCompletedEventHandler getTOCsByCourseIdCompleted;
        
        public event getRequiredEntitlementsCompletedEventContentHandler getRequiredEntitlementsCompleted;
        
        public event getLinksByReferrerTypeCompletedEventHandler getLinksByReferrerTypeCompleted;
        
        public event initializeVersion2ContentWSCompletedEventHandler initializeVersion2ContentWSCompleted;
        
        public event deleteCourseTOCsCompletedEventHandler deleteCourseTOCsCompleted;
        
        public event deleteLinksCompletedEventHandler deleteLinksCompleted;
        
        public event addContentFileCompletedEventHandler addContentFileCompleted;
        
        public event saveLinkCompletedEventHandler saveLinkCompleted;
        
        public event getServerVersionCompletedEventContentHandler getServerVersionCompleted;
        
        public event getFilteredContentCompletedEventHandler getFilteredContentCompleted;
        
        public event loadContentCompletedEventHandler loadContentCompleted;
        
        public event getLinksByReferredToTypeCompletedEventHandler getLinksByReferredToTypeCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteContentFiles", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string[] deleteContentFiles(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute("contentFileIds", IsNullable=true)] string[] contentFileIds) {
            object[] results = this.Invoke("deleteContentFiles", new object[] {
                        courseId,
                        contentFileIds});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BegindeleteContentFiles(string courseId, string[] contentFileIds, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteContentFiles", new object[] {
                        courseId,
                        contentFileIds}, callback, asyncState);
        }
        
        public string[] EnddeleteContentFiles(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        public void deleteContentFilesAsync(string courseId, string[] contentFileIds) {
            this.deleteContentFilesAsync(courseId, contentFileIds, null);
        }
        
        public void deleteContentFilesAsync(string courseId, string[] contentFileIds, object userState) {
            if ((this.deleteContentFilesOperationCompleted == null)) {
                this.deleteContentFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteContentFilesOperationCompleted);
            }
            this.InvokeAsync("deleteContentFiles", new object[] {
                        courseId,
                        contentFileIds}, this.deleteContentFilesOperationCompleted, userState);
        }
        
        private void OndeleteContentFilesOperationCompleted(object arg) {
            if ((this.deleteContentFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteContentFilesCompleted(this, new deleteContentFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("initializeContentWS", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void initializeContentWS(bool ignore, [System.Xml.Serialization.XmlIgnoreAttribute()] bool ignoreSpecified, out bool @return, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool returnSpecified) {
            object[] results = this.Invoke("initializeContentWS", new object[] {
                        ignore,
                        ignoreSpecified});
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        public System.IAsyncResult BegininitializeContentWS(bool ignore, bool ignoreSpecified, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("initializeContentWS", new object[] {
                        ignore,
                        ignoreSpecified}, callback, asyncState);
        }
        
        public void EndinitializeContentWS(System.IAsyncResult asyncResult, out bool @return, out bool returnSpecified) {
            object[] results = this.EndInvoke(asyncResult);
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        public void initializeContentWSAsync(bool ignore, bool ignoreSpecified) {
            this.initializeContentWSAsync(ignore, ignoreSpecified, null);
        }
        
        public void initializeContentWSAsync(bool ignore, bool ignoreSpecified, object userState) {
            if ((this.initializeContentWSOperationCompleted == null)) {
                this.initializeContentWSOperationCompleted = new System.Threading.SendOrPostCallback(this.OninitializeContentWSOperationCompleted);
            }
            this.InvokeAsync("initializeContentWS", new object[] {
                        ignore,
                        ignoreSpecified}, this.initializeContentWSOperationCompleted, userState);
        }
        
        private void OninitializeContentWSOperationCompleted(object arg) {
            if ((this.initializeContentWSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.initializeContentWSCompleted(this, new initializeContentWSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("updateContentFileLinkName", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string updateContentFileLinkName(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string contentId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string contentFileId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string newLinkName) {
            object[] results = this.Invoke("updateContentFileLinkName", new object[] {
                        courseId,
                        contentId,
                        contentFileId,
                        newLinkName});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginupdateContentFileLinkName(string courseId, string contentId, string contentFileId, string newLinkName, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateContentFileLinkName", new object[] {
                        courseId,
                        contentId,
                        contentFileId,
                        newLinkName}, callback, asyncState);
        }
        
        public string EndupdateContentFileLinkName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void updateContentFileLinkNameAsync(string courseId, string contentId, string contentFileId, string newLinkName) {
            this.updateContentFileLinkNameAsync(courseId, contentId, contentFileId, newLinkName, null);
        }
        
        public void updateContentFileLinkNameAsync(string courseId, string contentId, string contentFileId, string newLinkName, object userState) {
            if ((this.updateContentFileLinkNameOperationCompleted == null)) {
                this.updateContentFileLinkNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateContentFileLinkNameOperationCompleted);
            }
            this.InvokeAsync("updateContentFileLinkName", new object[] {
                        courseId,
                        contentId,
                        contentFileId,
                        newLinkName}, this.updateContentFileLinkNameOperationCompleted, userState);
        }
        
        private void OnupdateContentFileLinkNameOperationCompleted(object arg) {
            if ((this.updateContentFileLinkNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateContentFileLinkNameCompleted(this, new updateContentFileLinkNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveContent", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string saveContent(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] CourseIdVO course, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ContentVO content) {
            object[] results = this.Invoke("saveContent", new object[] {
                        course,
                        content});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsaveContent(CourseIdVO course, ContentVO content, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("saveContent", new object[] {
                        course,
                        content}, callback, asyncState);
        }
        
        public string EndsaveContent(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void saveContentAsync(CourseIdVO course, ContentVO content) {
            this.saveContentAsync(course, content, null);
        }
        
        public void saveContentAsync(CourseIdVO course, ContentVO content, object userState) {
            if ((this.saveContentOperationCompleted == null)) {
                this.saveContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveContentOperationCompleted);
            }
            this.InvokeAsync("saveContent", new object[] {
                        course,
                        content}, this.saveContentOperationCompleted, userState);
        }
        
        private void OnsaveContentOperationCompleted(object arg) {
            if ((this.saveContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.saveContentCompleted(this, new saveContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getReviewStatusByCourseId", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public AggregateReviewStatusVO[] getReviewStatusByCourseId([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId) {
            object[] results = this.Invoke("getReviewStatusByCourseId", new object[] {
                        courseId});
            return ((AggregateReviewStatusVO[])(results[0]));
        }
        
        public System.IAsyncResult BegingetReviewStatusByCourseId(string courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getReviewStatusByCourseId", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public AggregateReviewStatusVO[] EndgetReviewStatusByCourseId(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AggregateReviewStatusVO[])(results[0]));
        }
        
        public void getReviewStatusByCourseIdAsync(string courseId) {
            this.getReviewStatusByCourseIdAsync(courseId, null);
        }
        
        public void getReviewStatusByCourseIdAsync(string courseId, object userState) {
            if ((this.getReviewStatusByCourseIdOperationCompleted == null)) {
                this.getReviewStatusByCourseIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetReviewStatusByCourseIdOperationCompleted);
            }
            this.InvokeAsync("getReviewStatusByCourseId", new object[] {
                        courseId}, this.getReviewStatusByCourseIdOperationCompleted, userState);
        }
        
        private void OngetReviewStatusByCourseIdOperationCompleted(object arg) {
            if ((this.getReviewStatusByCourseIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getReviewStatusByCourseIdCompleted(this, new getReviewStatusByCourseIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteContents", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string[] deleteContents(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute("contentIds", IsNullable=true)] string[] contentIds) {
            object[] results = this.Invoke("deleteContents", new object[] {
                        courseId,
                        contentIds});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BegindeleteContents(string courseId, string[] contentIds, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteContents", new object[] {
                        courseId,
                        contentIds}, callback, asyncState);
        }
        
        public string[] EnddeleteContents(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        public void deleteContentsAsync(string courseId, string[] contentIds) {
            this.deleteContentsAsync(courseId, contentIds, null);
        }
        
        public void deleteContentsAsync(string courseId, string[] contentIds, object userState) {
            if ((this.deleteContentsOperationCompleted == null)) {
                this.deleteContentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteContentsOperationCompleted);
            }
            this.InvokeAsync("deleteContents", new object[] {
                        courseId,
                        contentIds}, this.deleteContentsOperationCompleted, userState);
        }
        
        private void OndeleteContentsOperationCompleted(object arg) {
            if ((this.deleteContentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteContentsCompleted(this, new deleteContentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("removeContent", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void removeContent(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] CourseIdVO course, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string contentId, 
                    out bool @return, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool returnSpecified) {
            object[] results = this.Invoke("removeContent", new object[] {
                        course,
                        contentId});
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        public System.IAsyncResult BeginremoveContent(CourseIdVO course, string contentId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("removeContent", new object[] {
                        course,
                        contentId}, callback, asyncState);
        }
        
        public void EndremoveContent(System.IAsyncResult asyncResult, out bool @return, out bool returnSpecified) {
            object[] results = this.EndInvoke(asyncResult);
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        public void removeContentAsync(CourseIdVO course, string contentId) {
            this.removeContentAsync(course, contentId, null);
        }
        
        public void removeContentAsync(CourseIdVO course, string contentId, object userState) {
            if ((this.removeContentOperationCompleted == null)) {
                this.removeContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveContentOperationCompleted);
            }
            this.InvokeAsync("removeContent", new object[] {
                        course,
                        contentId}, this.removeContentOperationCompleted, userState);
        }
        
        private void OnremoveContentOperationCompleted(object arg) {
            if ((this.removeContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeContentCompleted(this, new removeContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveContentsReviewed", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string saveContentsReviewed(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ContentsReviewedVO vo) {
            object[] results = this.Invoke("saveContentsReviewed", new object[] {
                        courseId,
                        vo});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsaveContentsReviewed(string courseId, ContentsReviewedVO vo, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("saveContentsReviewed", new object[] {
                        courseId,
                        vo}, callback, asyncState);
        }
        
        public string EndsaveContentsReviewed(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void saveContentsReviewedAsync(string courseId, ContentsReviewedVO vo) {
            this.saveContentsReviewedAsync(courseId, vo, null);
        }
        
        public void saveContentsReviewedAsync(string courseId, ContentsReviewedVO vo, object userState) {
            if ((this.saveContentsReviewedOperationCompleted == null)) {
                this.saveContentsReviewedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveContentsReviewedOperationCompleted);
            }
            this.InvokeAsync("saveContentsReviewed", new object[] {
                        courseId,
                        vo}, this.saveContentsReviewedOperationCompleted, userState);
        }
        
        private void OnsaveContentsReviewedOperationCompleted(object arg) {
            if ((this.saveContentsReviewedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.saveContentsReviewedCompleted(this, new saveContentsReviewedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getContentFiles", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public ContentFileMetadataVO[] getContentFiles(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string contentId) {
            object[] results = this.Invoke("getContentFiles", new object[] {
                        courseId,
                        contentId});
            return ((ContentFileMetadataVO[])(results[0]));
        }
        
        public System.IAsyncResult BegingetContentFiles(string courseId, string contentId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getContentFiles", new object[] {
                        courseId,
                        contentId}, callback, asyncState);
        }
        
        public ContentFileMetadataVO[] EndgetContentFiles(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ContentFileMetadataVO[])(results[0]));
        }
        
        public void getContentFilesAsync(string courseId, string contentId) {
            this.getContentFilesAsync(courseId, contentId, null);
        }
        
        public void getContentFilesAsync(string courseId, string contentId, object userState) {
            if ((this.getContentFilesOperationCompleted == null)) {
                this.getContentFilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContentFilesOperationCompleted);
            }
            this.InvokeAsync("getContentFiles", new object[] {
                        courseId,
                        contentId}, this.getContentFilesOperationCompleted, userState);
        }
        
        private void OngetContentFilesOperationCompleted(object arg) {
            if ((this.getContentFilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getContentFilesCompleted(this, new getContentFilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getFilteredCourseStatus", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public ContentStatusVO[] getFilteredCourseStatus(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ContentStatusFilter filter) {
            object[] results = this.Invoke("getFilteredCourseStatus", new object[] {
                        courseId,
                        filter});
            return ((ContentStatusVO[])(results[0]));
        }
        
        public System.IAsyncResult BegingetFilteredCourseStatus(string courseId, ContentStatusFilter filter, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getFilteredCourseStatus", new object[] {
                        courseId,
                        filter}, callback, asyncState);
        }
        
        public ContentStatusVO[] EndgetFilteredCourseStatus(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ContentStatusVO[])(results[0]));
        }
        
        public void getFilteredCourseStatusAsync(string courseId, ContentStatusFilter filter) {
            this.getFilteredCourseStatusAsync(courseId, filter, null);
        }
        
        public void getFilteredCourseStatusAsync(string courseId, ContentStatusFilter filter, object userState) {
            if ((this.getFilteredCourseStatusOperationCompleted == null)) {
                this.getFilteredCourseStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetFilteredCourseStatusOperationCompleted);
            }
            this.InvokeAsync("getFilteredCourseStatus", new object[] {
                        courseId,
                        filter}, this.getFilteredCourseStatusOperationCompleted, userState);
        }
        
        private void OngetFilteredCourseStatusOperationCompleted(object arg) {
            if ((this.getFilteredCourseStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getFilteredCourseStatusCompleted(this, new getFilteredCourseStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveCourseTOC", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string saveCourseTOC(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] CourseTOCVO vo, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] LinkVO linkVO) {
            object[] results = this.Invoke("saveCourseTOC", new object[] {
                        courseId,
                        vo,
                        linkVO});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsaveCourseTOC(string courseId, CourseTOCVO vo, LinkVO linkVO, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("saveCourseTOC", new object[] {
                        courseId,
                        vo,
                        linkVO}, callback, asyncState);
        }
        
        public string EndsaveCourseTOC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void saveCourseTOCAsync(string courseId, CourseTOCVO vo, LinkVO linkVO) {
            this.saveCourseTOCAsync(courseId, vo, linkVO, null);
        }
        
        public void saveCourseTOCAsync(string courseId, CourseTOCVO vo, LinkVO linkVO, object userState) {
            if ((this.saveCourseTOCOperationCompleted == null)) {
                this.saveCourseTOCOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveCourseTOCOperationCompleted);
            }
            this.InvokeAsync("saveCourseTOC", new object[] {
                        courseId,
                        vo,
                        linkVO}, this.saveCourseTOCOperationCompleted, userState);
        }
        
        private void OnsaveCourseTOCOperationCompleted(object arg) {
            if ((this.saveCourseTOCCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.saveCourseTOCCompleted(this, new saveCourseTOCCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getTOCsByCourseId", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public CourseTOCVO[] getTOCsByCourseId([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId) {
            object[] results = this.Invoke("getTOCsByCourseId", new object[] {
                        courseId});
            return ((CourseTOCVO[])(results[0]));
        }
        
        public System.IAsyncResult BegingetTOCsByCourseId(string courseId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getTOCsByCourseId", new object[] {
                        courseId}, callback, asyncState);
        }
        
        public CourseTOCVO[] EndgetTOCsByCourseId(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CourseTOCVO[])(results[0]));
        }
        
        public void getTOCsByCourseIdAsync(string courseId) {
            this.getTOCsByCourseIdAsync(courseId, null);
        }
        
        public void getTOCsByCourseIdAsync(string courseId, object userState) {
            if ((this.getTOCsByCourseIdOperationCompleted == null)) {
                this.getTOCsByCourseIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTOCsByCourseIdOperationCompleted);
            }
            this.InvokeAsync("getTOCsByCourseId", new object[] {
                        courseId}, this.getTOCsByCourseIdOperationCompleted, userState);
        }
        
        private void OngetTOCsByCourseIdOperationCompleted(object arg) {
            if ((this.getTOCsByCourseIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getTOCsByCourseIdCompleted(this, new getTOCsByCourseIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getRequiredEntitlements", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string[] getRequiredEntitlements([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string method) {
            object[] results = this.Invoke("getRequiredEntitlements", new object[] {
                        method});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BegingetRequiredEntitlements(string method, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getRequiredEntitlements", new object[] {
                        method}, callback, asyncState);
        }
        
        public string[] EndgetRequiredEntitlements(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        public void getRequiredEntitlementsAsync(string method) {
            this.getRequiredEntitlementsAsync(method, null);
        }
        
        public void getRequiredEntitlementsAsync(string method, object userState) {
            if ((this.getRequiredEntitlementsOperationCompleted == null)) {
                this.getRequiredEntitlementsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRequiredEntitlementsOperationCompleted);
            }
            this.InvokeAsync("getRequiredEntitlements", new object[] {
                        method}, this.getRequiredEntitlementsOperationCompleted, userState);
        }
        
        private void OngetRequiredEntitlementsOperationCompleted(object arg) {
            if ((this.getRequiredEntitlementsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRequiredEntitlementsCompleted(this, new getRequiredEntitlementsCompletedEventContentArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getLinksByReferrerType", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public LinkVO[] getLinksByReferrerType(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string referrerType) {
            object[] results = this.Invoke("getLinksByReferrerType", new object[] {
                        courseId,
                        referrerType});
            return ((LinkVO[])(results[0]));
        }
        
        public System.IAsyncResult BegingetLinksByReferrerType(string courseId, string referrerType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getLinksByReferrerType", new object[] {
                        courseId,
                        referrerType}, callback, asyncState);
        }
        
        public LinkVO[] EndgetLinksByReferrerType(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((LinkVO[])(results[0]));
        }
        
        public void getLinksByReferrerTypeAsync(string courseId, string referrerType) {
            this.getLinksByReferrerTypeAsync(courseId, referrerType, null);
        }
        
        public void getLinksByReferrerTypeAsync(string courseId, string referrerType, object userState) {
            if ((this.getLinksByReferrerTypeOperationCompleted == null)) {
                this.getLinksByReferrerTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLinksByReferrerTypeOperationCompleted);
            }
            this.InvokeAsync("getLinksByReferrerType", new object[] {
                        courseId,
                        referrerType}, this.getLinksByReferrerTypeOperationCompleted, userState);
        }
        
        private void OngetLinksByReferrerTypeOperationCompleted(object arg) {
            if ((this.getLinksByReferrerTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getLinksByReferrerTypeCompleted(this, new getLinksByReferrerTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("initializeVersion2ContentWS", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void initializeVersion2ContentWS(bool ignore, [System.Xml.Serialization.XmlIgnoreAttribute()] bool ignoreSpecified, out bool @return, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool returnSpecified) {
            object[] results = this.Invoke("initializeVersion2ContentWS", new object[] {
                        ignore,
                        ignoreSpecified});
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        public System.IAsyncResult BegininitializeVersion2ContentWS(bool ignore, bool ignoreSpecified, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("initializeVersion2ContentWS", new object[] {
                        ignore,
                        ignoreSpecified}, callback, asyncState);
        }
        
        public void EndinitializeVersion2ContentWS(System.IAsyncResult asyncResult, out bool @return, out bool returnSpecified) {
            object[] results = this.EndInvoke(asyncResult);
            @return = ((bool)(results[0]));
            returnSpecified = ((bool)(results[1]));
        }
        
        public void initializeVersion2ContentWSAsync(bool ignore, bool ignoreSpecified) {
            this.initializeVersion2ContentWSAsync(ignore, ignoreSpecified, null);
        }
        
        public void initializeVersion2ContentWSAsync(bool ignore, bool ignoreSpecified, object userState) {
            if ((this.initializeVersion2ContentWSOperationCompleted == null)) {
                this.initializeVersion2ContentWSOperationCompleted = new System.Threading.SendOrPostCallback(this.OninitializeVersion2ContentWSOperationCompleted);
            }
            this.InvokeAsync("initializeVersion2ContentWS", new object[] {
                        ignore,
                        ignoreSpecified}, this.initializeVersion2ContentWSOperationCompleted, userState);
        }
        
        private void OninitializeVersion2ContentWSOperationCompleted(object arg) {
            if ((this.initializeVersion2ContentWSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.initializeVersion2ContentWSCompleted(this, new initializeVersion2ContentWSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteCourseTOCs", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string[] deleteCourseTOCs(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute("tocIds", IsNullable=true)] string[] tocIds) {
            object[] results = this.Invoke("deleteCourseTOCs", new object[] {
                        courseId,
                        tocIds});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BegindeleteCourseTOCs(string courseId, string[] tocIds, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteCourseTOCs", new object[] {
                        courseId,
                        tocIds}, callback, asyncState);
        }
        
        public string[] EnddeleteCourseTOCs(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        public void deleteCourseTOCsAsync(string courseId, string[] tocIds) {
            this.deleteCourseTOCsAsync(courseId, tocIds, null);
        }
        
        public void deleteCourseTOCsAsync(string courseId, string[] tocIds, object userState) {
            if ((this.deleteCourseTOCsOperationCompleted == null)) {
                this.deleteCourseTOCsOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteCourseTOCsOperationCompleted);
            }
            this.InvokeAsync("deleteCourseTOCs", new object[] {
                        courseId,
                        tocIds}, this.deleteCourseTOCsOperationCompleted, userState);
        }
        
        private void OndeleteCourseTOCsOperationCompleted(object arg) {
            if ((this.deleteCourseTOCsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteCourseTOCsCompleted(this, new deleteCourseTOCsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteLinks", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string[] deleteLinks(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute("linkIds", IsNullable=true)] string[] linkIds) {
            object[] results = this.Invoke("deleteLinks", new object[] {
                        courseId,
                        linkIds});
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BegindeleteLinks(string courseId, string[] linkIds, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteLinks", new object[] {
                        courseId,
                        linkIds}, callback, asyncState);
        }
        
        public string[] EnddeleteLinks(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        public void deleteLinksAsync(string courseId, string[] linkIds) {
            this.deleteLinksAsync(courseId, linkIds, null);
        }
        
        public void deleteLinksAsync(string courseId, string[] linkIds, object userState) {
            if ((this.deleteLinksOperationCompleted == null)) {
                this.deleteLinksOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteLinksOperationCompleted);
            }
            this.InvokeAsync("deleteLinks", new object[] {
                        courseId,
                        linkIds}, this.deleteLinksOperationCompleted, userState);
        }
        
        private void OndeleteLinksOperationCompleted(object arg) {
            if ((this.deleteLinksCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteLinksCompleted(this, new deleteLinksCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("addContentFile", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string addContentFile(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string contentId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ContentFileMetadataVO contentFile, 
                    [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", IsNullable=true)] byte[] fileContents) {
            object[] results = this.Invoke("addContentFile", new object[] {
                        courseId,
                        contentId,
                        contentFile,
                        fileContents});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginaddContentFile(string courseId, string contentId, ContentFileMetadataVO contentFile, byte[] fileContents, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("addContentFile", new object[] {
                        courseId,
                        contentId,
                        contentFile,
                        fileContents}, callback, asyncState);
        }
        
        public string EndaddContentFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void addContentFileAsync(string courseId, string contentId, ContentFileMetadataVO contentFile, byte[] fileContents) {
            this.addContentFileAsync(courseId, contentId, contentFile, fileContents, null);
        }
        
        public void addContentFileAsync(string courseId, string contentId, ContentFileMetadataVO contentFile, byte[] fileContents, object userState) {
            if ((this.addContentFileOperationCompleted == null)) {
                this.addContentFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddContentFileOperationCompleted);
            }
            this.InvokeAsync("addContentFile", new object[] {
                        courseId,
                        contentId,
                        contentFile,
                        fileContents}, this.addContentFileOperationCompleted, userState);
        }
        
        private void OnaddContentFileOperationCompleted(object arg) {
            if ((this.addContentFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addContentFileCompleted(this, new addContentFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveLink", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public string saveLink(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] LinkVO link) {
            object[] results = this.Invoke("saveLink", new object[] {
                        courseId,
                        link});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsaveLink(string courseId, LinkVO link, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("saveLink", new object[] {
                        courseId,
                        link}, callback, asyncState);
        }
        
        public string EndsaveLink(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void saveLinkAsync(string courseId, LinkVO link) {
            this.saveLinkAsync(courseId, link, null);
        }
        
        public void saveLinkAsync(string courseId, LinkVO link, object userState) {
            if ((this.saveLinkOperationCompleted == null)) {
                this.saveLinkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveLinkOperationCompleted);
            }
            this.InvokeAsync("saveLink", new object[] {
                        courseId,
                        link}, this.saveLinkOperationCompleted, userState);
        }
        
        private void OnsaveLinkOperationCompleted(object arg) {
            if ((this.saveLinkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.saveLinkCompleted(this, new saveLinkCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getServerVersion", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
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
                this.getServerVersionCompleted(this, new getServerVersionCompletedEventContentArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getFilteredContent", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public ContentVO[] getFilteredContent(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ContentFilter filter) {
            object[] results = this.Invoke("getFilteredContent", new object[] {
                        courseId,
                        filter});
            return ((ContentVO[])(results[0]));
        }
        
        public System.IAsyncResult BegingetFilteredContent(string courseId, ContentFilter filter, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getFilteredContent", new object[] {
                        courseId,
                        filter}, callback, asyncState);
        }
        
        public ContentVO[] EndgetFilteredContent(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ContentVO[])(results[0]));
        }
        
        public void getFilteredContentAsync(string courseId, ContentFilter filter) {
            this.getFilteredContentAsync(courseId, filter, null);
        }
        
        public void getFilteredContentAsync(string courseId, ContentFilter filter, object userState) {
            if ((this.getFilteredContentOperationCompleted == null)) {
                this.getFilteredContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetFilteredContentOperationCompleted);
            }
            this.InvokeAsync("getFilteredContent", new object[] {
                        courseId,
                        filter}, this.getFilteredContentOperationCompleted, userState);
        }
        
        private void OngetFilteredContentOperationCompleted(object arg) {
            if ((this.getFilteredContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getFilteredContentCompleted(this, new getFilteredContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("loadContent", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public ContentVO loadContent(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] CourseIdVO course, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string contentId) {
            object[] results = this.Invoke("loadContent", new object[] {
                        course,
                        contentId});
            return ((ContentVO)(results[0]));
        }
        
        public System.IAsyncResult BeginloadContent(CourseIdVO course, string contentId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("loadContent", new object[] {
                        course,
                        contentId}, callback, asyncState);
        }
        
        public ContentVO EndloadContent(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ContentVO)(results[0]));
        }
        
        public void loadContentAsync(CourseIdVO course, string contentId) {
            this.loadContentAsync(course, contentId, null);
        }
        
        public void loadContentAsync(CourseIdVO course, string contentId, object userState) {
            if ((this.loadContentOperationCompleted == null)) {
                this.loadContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnloadContentOperationCompleted);
            }
            this.InvokeAsync("loadContent", new object[] {
                        course,
                        contentId}, this.loadContentOperationCompleted, userState);
        }
        
        private void OnloadContentOperationCompleted(object arg) {
            if ((this.loadContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.loadContentCompleted(this, new loadContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getLinksByReferredToType", RequestNamespace="http://content.ws.blackboard", ResponseNamespace="http://content.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
        public LinkVO[] getLinksByReferredToType(
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, 
                    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string referrerToType) {
            object[] results = this.Invoke("getLinksByReferredToType", new object[] {
                        courseId,
                        referrerToType});
            return ((LinkVO[])(results[0]));
        }
        
        public System.IAsyncResult BegingetLinksByReferredToType(string courseId, string referrerToType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getLinksByReferredToType", new object[] {
                        courseId,
                        referrerToType}, callback, asyncState);
        }
        
        public LinkVO[] EndgetLinksByReferredToType(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((LinkVO[])(results[0]));
        }
        
        public void getLinksByReferredToTypeAsync(string courseId, string referrerToType) {
            this.getLinksByReferredToTypeAsync(courseId, referrerToType, null);
        }
        
        public void getLinksByReferredToTypeAsync(string courseId, string referrerToType, object userState) {
            if ((this.getLinksByReferredToTypeOperationCompleted == null)) {
                this.getLinksByReferredToTypeOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLinksByReferredToTypeOperationCompleted);
            }
            this.InvokeAsync("getLinksByReferredToType", new object[] {
                        courseId,
                        referrerToType}, this.getLinksByReferredToTypeOperationCompleted, userState);
        }
        
        private void OngetLinksByReferredToTypeOperationCompleted(object arg) {
            if ((this.getLinksByReferredToTypeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getLinksByReferredToTypeCompleted(this, new getLinksByReferredToTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}

#pragma warning restore 1591
