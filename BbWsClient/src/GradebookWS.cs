using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.Web.Services.Description;

[System.Web.Services.WebServiceBinding(Name="Gradebook.WSSOAP11Binding", Namespace="http://gradebook.ws.blackboard/")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class GradebookWS : Microsoft.Web.Services2.WebServicesClientProtocol {
    
    private System.Threading.SendOrPostCallback deleteGradingSchemasOperationCompleted;
    
    private System.Threading.SendOrPostCallback deleteGradesOperationCompleted;
    
    private System.Threading.SendOrPostCallback getGradebookColumnsOperationCompleted;
    
    private System.Threading.SendOrPostCallback initializeGradebookWSOperationCompleted;
    
    private System.Threading.SendOrPostCallback getGradesOperationCompleted;
    
    private System.Threading.SendOrPostCallback saveGradebookTypesOperationCompleted;
    
    private System.Threading.SendOrPostCallback saveAttemptsOperationCompleted;
    
    private System.Threading.SendOrPostCallback saveGradingSchemasOperationCompleted;
    
    private System.Threading.SendOrPostCallback deleteAttemptsOperationCompleted;
    
    private System.Threading.SendOrPostCallback getRequiredEntitlementsOperationCompleted;
    
    private System.Threading.SendOrPostCallback updateColumnAttributeOperationCompleted;
    
    private System.Threading.SendOrPostCallback saveGradesOperationCompleted;
    
    private System.Threading.SendOrPostCallback getGradingSchemasOperationCompleted;
    
    private System.Threading.SendOrPostCallback getGradebookTypesOperationCompleted;
    
    private System.Threading.SendOrPostCallback saveColumnsOperationCompleted;
    
    private System.Threading.SendOrPostCallback deleteColumnsOperationCompleted;
    
    private System.Threading.SendOrPostCallback getAttemptsOperationCompleted;
    
    private System.Threading.SendOrPostCallback getServerVersionOperationCompleted;
    
    private System.Threading.SendOrPostCallback deleteGradebookTypesOperationCompleted;
    
    public event deleteGradingSchemasCompletedEventHandler deleteGradingSchemasCompleted;
    
    public event deleteGradesCompletedEventHandler deleteGradesCompleted;
    
    public event getGradebookColumnsCompletedEventHandler getGradebookColumnsCompleted;
    
    public event initializeGradebookWSCompletedEventHandler initializeGradebookWSCompleted;
    
    public event getGradesCompletedEventHandler getGradesCompleted;
    
    public event saveGradebookTypesCompletedEventHandler saveGradebookTypesCompleted;
    
    public event saveAttemptsCompletedEventHandler saveAttemptsCompleted;
    
    public event saveGradingSchemasCompletedEventHandler saveGradingSchemasCompleted;
    
    public event deleteAttemptsCompletedEventHandler deleteAttemptsCompleted;
    
    public event getRequiredEntitlementsCompletedEventGradebookHandler getRequiredEntitlementsCompleted;
    
    public event updateColumnAttributeCompletedEventHandler updateColumnAttributeCompleted;
    
    public event saveGradesCompletedEventHandler saveGradesCompleted;
    
    public event getGradingSchemasCompletedEventHandler getGradingSchemasCompleted;
    
    public event getGradebookTypesCompletedEventHandler getGradebookTypesCompleted;
    
    public event saveColumnsCompletedEventHandler saveColumnsCompleted;
    
    public event deleteColumnsCompletedEventHandler deleteColumnsCompleted;
    
    public event getAttemptsCompletedEventHandler getAttemptsCompleted;
    
    public event getServerVersionCompletedEventGradebookHandler getServerVersionCompleted;
    
    public event deleteGradebookTypesCompletedEventHandler deleteGradebookTypesCompleted;
    
    public GradebookWS() {
        this.Url = "https://lms.example:80/webapps/ws/services/Gradebook.WS";
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteGradingSchemas", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] deleteGradingSchemas([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("idsToDelete", IsNullable=true)] string[] idsToDelete) {
        object[] results = this.Invoke("deleteGradingSchemas", new object[] {
                    courseId,
                    idsToDelete});
        return ((string[])(results[0]));
    }

    public System.IAsyncResult BegindeleteGradingSchemas(string courseId, string[] idsToDelete, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("deleteGradingSchemas", new object[] {
                    courseId,
                    idsToDelete}, callback, asyncState);
    }
    
    public string[] EnddeleteGradingSchemas(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void deleteGradingSchemasAsync(string courseId, string[] idsToDelete) {
        this.deleteGradingSchemasAsync(courseId, idsToDelete, null);
    }
    
    public void deleteGradingSchemasAsync(string courseId, string[] idsToDelete, object userState) {
        if ((this.deleteGradingSchemasOperationCompleted == null)) {
            this.deleteGradingSchemasOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteGradingSchemasOperationCompleted);
        }
        this.InvokeAsync("deleteGradingSchemas", new object[] {
                    courseId,
                    idsToDelete}, this.deleteGradingSchemasOperationCompleted, userState);
    }
    
    private void OndeleteGradingSchemasOperationCompleted(object arg) {
        if ((this.deleteGradingSchemasCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.deleteGradingSchemasCompleted(this, new deleteGradingSchemasCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteGrades", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] deleteGrades([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("idsToDelete", IsNullable=true)] string[] idsToDelete) {
        object[] results = this.Invoke("deleteGrades", new object[] {
                    courseId,
                    idsToDelete});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegindeleteGrades(string courseId, string[] idsToDelete, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("deleteGrades", new object[] {
                    courseId,
                    idsToDelete}, callback, asyncState);
    }
    
    public string[] EnddeleteGrades(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void deleteGradesAsync(string courseId, string[] idsToDelete) {
        this.deleteGradesAsync(courseId, idsToDelete, null);
    }
    
    public void deleteGradesAsync(string courseId, string[] idsToDelete, object userState) {
        if ((this.deleteGradesOperationCompleted == null)) {
            this.deleteGradesOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteGradesOperationCompleted);
        }
        this.InvokeAsync("deleteGrades", new object[] {
                    courseId,
                    idsToDelete}, this.deleteGradesOperationCompleted, userState);
    }
    
    private void OndeleteGradesOperationCompleted(object arg) {
        if ((this.deleteGradesCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.deleteGradesCompleted(this, new deleteGradesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getGradebookColumns", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public ColumnVO[] getGradebookColumns([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ColumnFilter filter) {
        object[] results = this.Invoke("getGradebookColumns", new object[] {
                    courseId,
                    filter});
        return ((ColumnVO[])(results[0]));
    }
    
    public System.IAsyncResult BegingetGradebookColumns(string courseId, ColumnFilter filter, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getGradebookColumns", new object[] {
                    courseId,
                    filter}, callback, asyncState);
    }
    
    public ColumnVO[] EndgetGradebookColumns(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ColumnVO[])(results[0]));
    }
    
    public void getGradebookColumnsAsync(string courseId, ColumnFilter filter) {
        this.getGradebookColumnsAsync(courseId, filter, null);
    }
    
    public void getGradebookColumnsAsync(string courseId, ColumnFilter filter, object userState) {
        if ((this.getGradebookColumnsOperationCompleted == null)) {
            this.getGradebookColumnsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetGradebookColumnsOperationCompleted);
        }
        this.InvokeAsync("getGradebookColumns", new object[] {
                    courseId,
                    filter}, this.getGradebookColumnsOperationCompleted, userState);
    }
    
    private void OngetGradebookColumnsOperationCompleted(object arg) {
        if ((this.getGradebookColumnsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getGradebookColumnsCompleted(this, new getGradebookColumnsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("initializeGradebookWS", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void initializeGradebookWS(bool ignore, [System.Xml.Serialization.XmlIgnoreAttribute()] bool ignoreSpecified, out bool @return, [System.Xml.Serialization.XmlIgnoreAttribute()] out bool returnSpecified) {
        object[] results = this.Invoke("initializeGradebookWS", new object[] {
                    ignore,
                    ignoreSpecified});
        @return = ((bool)(results[0]));
        returnSpecified = ((bool)(results[1]));
    }
    
    public System.IAsyncResult BegininitializeGradebookWS(bool ignore, bool ignoreSpecified, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("initializeGradebookWS", new object[] {
                    ignore,
                    ignoreSpecified}, callback, asyncState);
    }
    
    public void EndinitializeGradebookWS(System.IAsyncResult asyncResult, out bool @return, out bool returnSpecified) {
        object[] results = this.EndInvoke(asyncResult);
        @return = ((bool)(results[0]));
        returnSpecified = ((bool)(results[1]));
    }
    
    public void initializeGradebookWSAsync(bool ignore, bool ignoreSpecified) {
        this.initializeGradebookWSAsync(ignore, ignoreSpecified, null);
    }
    
    public void initializeGradebookWSAsync(bool ignore, bool ignoreSpecified, object userState) {
        if ((this.initializeGradebookWSOperationCompleted == null)) {
            this.initializeGradebookWSOperationCompleted = new System.Threading.SendOrPostCallback(this.OninitializeGradebookWSOperationCompleted);
        }
        this.InvokeAsync("initializeGradebookWS", new object[] {
                    ignore,
                    ignoreSpecified}, this.initializeGradebookWSOperationCompleted, userState);
    }
    
    private void OninitializeGradebookWSOperationCompleted(object arg) {
        if ((this.initializeGradebookWSCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.initializeGradebookWSCompleted(this, new initializeGradebookWSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getGrades", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public ScoreVO[] getGrades([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ScoreFilter filter) {
        object[] results = this.Invoke("getGrades", new object[] {
                    courseId,
                    filter});
        return ((ScoreVO[])(results[0]));
    }
    
    public System.IAsyncResult BegingetGrades(string courseId, ScoreFilter filter, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getGrades", new object[] {
                    courseId,
                    filter}, callback, asyncState);
    }
    
    public ScoreVO[] EndgetGrades(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((ScoreVO[])(results[0]));
    }
    
    public void getGradesAsync(string courseId, ScoreFilter filter) {
        this.getGradesAsync(courseId, filter, null);
    }
    
    public void getGradesAsync(string courseId, ScoreFilter filter, object userState) {
        if ((this.getGradesOperationCompleted == null)) {
            this.getGradesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetGradesOperationCompleted);
        }
        this.InvokeAsync("getGrades", new object[] {
                    courseId,
                    filter}, this.getGradesOperationCompleted, userState);
    }
    
    private void OngetGradesOperationCompleted(object arg) {
        if ((this.getGradesCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getGradesCompleted(this, new getGradesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveGradebookTypes", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] saveGradebookTypes([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("gradebookTypes", IsNullable=true)] GradebookTypeVO[] gradebookTypes) {
        object[] results = this.Invoke("saveGradebookTypes", new object[] {
                    courseId,
                    gradebookTypes});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BeginsaveGradebookTypes(string courseId, GradebookTypeVO[] gradebookTypes, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("saveGradebookTypes", new object[] {
                    courseId,
                    gradebookTypes}, callback, asyncState);
    }
    
    public string[] EndsaveGradebookTypes(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void saveGradebookTypesAsync(string courseId, GradebookTypeVO[] gradebookTypes) {
        this.saveGradebookTypesAsync(courseId, gradebookTypes, null);
    }
    
    public void saveGradebookTypesAsync(string courseId, GradebookTypeVO[] gradebookTypes, object userState) {
        if ((this.saveGradebookTypesOperationCompleted == null)) {
            this.saveGradebookTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveGradebookTypesOperationCompleted);
        }
        this.InvokeAsync("saveGradebookTypes", new object[] {
                    courseId,
                    gradebookTypes}, this.saveGradebookTypesOperationCompleted, userState);
    }
    
    private void OnsaveGradebookTypesOperationCompleted(object arg) {
        if ((this.saveGradebookTypesCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.saveGradebookTypesCompleted(this, new saveGradebookTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveAttempts", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] saveAttempts([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("attempts", IsNullable=true)] AttemptVO[] attempts) {
        object[] results = this.Invoke("saveAttempts", new object[] {
                    courseId,
                    attempts});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BeginsaveAttempts(string courseId, AttemptVO[] attempts, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("saveAttempts", new object[] {
                    courseId,
                    attempts}, callback, asyncState);
    }
    
    public string[] EndsaveAttempts(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void saveAttemptsAsync(string courseId, AttemptVO[] attempts) {
        this.saveAttemptsAsync(courseId, attempts, null);
    }
    
    public void saveAttemptsAsync(string courseId, AttemptVO[] attempts, object userState) {
        if ((this.saveAttemptsOperationCompleted == null)) {
            this.saveAttemptsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveAttemptsOperationCompleted);
        }
        this.InvokeAsync("saveAttempts", new object[] {
                    courseId,
                    attempts}, this.saveAttemptsOperationCompleted, userState);
    }
    
    private void OnsaveAttemptsOperationCompleted(object arg) {
        if ((this.saveAttemptsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.saveAttemptsCompleted(this, new saveAttemptsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveGradingSchemas", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] saveGradingSchemas([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("schemas", IsNullable=true)] GradingSchemaVO[] schemas) {
        object[] results = this.Invoke("saveGradingSchemas", new object[] {
                    courseId,
                    schemas});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BeginsaveGradingSchemas(string courseId, GradingSchemaVO[] schemas, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("saveGradingSchemas", new object[] {
                    courseId,
                    schemas}, callback, asyncState);
    }
    
    public string[] EndsaveGradingSchemas(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void saveGradingSchemasAsync(string courseId, GradingSchemaVO[] schemas) {
        this.saveGradingSchemasAsync(courseId, schemas, null);
    }
    
    public void saveGradingSchemasAsync(string courseId, GradingSchemaVO[] schemas, object userState) {
        if ((this.saveGradingSchemasOperationCompleted == null)) {
            this.saveGradingSchemasOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveGradingSchemasOperationCompleted);
        }
        this.InvokeAsync("saveGradingSchemas", new object[] {
                    courseId,
                    schemas}, this.saveGradingSchemasOperationCompleted, userState);
    }
    
    private void OnsaveGradingSchemasOperationCompleted(object arg) {
        if ((this.saveGradingSchemasCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.saveGradingSchemasCompleted(this, new saveGradingSchemasCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteAttempts", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] deleteAttempts([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("idsToDelete", IsNullable=true)] string[] idsToDelete) {
        object[] results = this.Invoke("deleteAttempts", new object[] {
                    courseId,
                    idsToDelete});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegindeleteAttempts(string courseId, string[] idsToDelete, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("deleteAttempts", new object[] {
                    courseId,
                    idsToDelete}, callback, asyncState);
    }
    
    public string[] EnddeleteAttempts(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void deleteAttemptsAsync(string courseId, string[] idsToDelete) {
        this.deleteAttemptsAsync(courseId, idsToDelete, null);
    }
    
    public void deleteAttemptsAsync(string courseId, string[] idsToDelete, object userState) {
        if ((this.deleteAttemptsOperationCompleted == null)) {
            this.deleteAttemptsOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteAttemptsOperationCompleted);
        }
        this.InvokeAsync("deleteAttempts", new object[] {
                    courseId,
                    idsToDelete}, this.deleteAttemptsOperationCompleted, userState);
    }
    
    private void OndeleteAttemptsOperationCompleted(object arg) {
        if ((this.deleteAttemptsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.deleteAttemptsCompleted(this, new deleteAttemptsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getRequiredEntitlements", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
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
            this.getRequiredEntitlementsCompleted(this, new getRequiredEntitlementsCompletedEventGradebookArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("updateColumnAttribute", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] updateColumnAttribute([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("columns", IsNullable=true)] ColumnVO[] columns, int attributeId, [System.Xml.Serialization.XmlIgnoreAttribute()] bool attributeIdSpecified) {
        object[] results = this.Invoke("updateColumnAttribute", new object[] {
                    courseId,
                    columns,
                    attributeId,
                    attributeIdSpecified});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BeginupdateColumnAttribute(string courseId, ColumnVO[] columns, int attributeId, bool attributeIdSpecified, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("updateColumnAttribute", new object[] {
                    courseId,
                    columns,
                    attributeId,
                    attributeIdSpecified}, callback, asyncState);
    }
    
    public string[] EndupdateColumnAttribute(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void updateColumnAttributeAsync(string courseId, ColumnVO[] columns, int attributeId, bool attributeIdSpecified) {
        this.updateColumnAttributeAsync(courseId, columns, attributeId, attributeIdSpecified, null);
    }
    
    public void updateColumnAttributeAsync(string courseId, ColumnVO[] columns, int attributeId, bool attributeIdSpecified, object userState) {
        if ((this.updateColumnAttributeOperationCompleted == null)) {
            this.updateColumnAttributeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateColumnAttributeOperationCompleted);
        }
        this.InvokeAsync("updateColumnAttribute", new object[] {
                    courseId,
                    columns,
                    attributeId,
                    attributeIdSpecified}, this.updateColumnAttributeOperationCompleted, userState);
    }
    
    private void OnupdateColumnAttributeOperationCompleted(object arg) {
        if ((this.updateColumnAttributeCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.updateColumnAttributeCompleted(this, new updateColumnAttributeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveGrades", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] saveGrades([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("grades", IsNullable=true)] ScoreVO[] grades, bool overrideIfManual, [System.Xml.Serialization.XmlIgnoreAttribute()] bool overrideIfManualSpecified) {
        object[] results = this.Invoke("saveGrades", new object[] {
                    courseId,
                    grades,
                    overrideIfManual,
                    overrideIfManualSpecified});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BeginsaveGrades(string courseId, ScoreVO[] grades, bool overrideIfManual, bool overrideIfManualSpecified, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("saveGrades", new object[] {
                    courseId,
                    grades,
                    overrideIfManual,
                    overrideIfManualSpecified}, callback, asyncState);
    }
    
    public string[] EndsaveGrades(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void saveGradesAsync(string courseId, ScoreVO[] grades, bool overrideIfManual, bool overrideIfManualSpecified) {
        this.saveGradesAsync(courseId, grades, overrideIfManual, overrideIfManualSpecified, null);
    }
    
    public void saveGradesAsync(string courseId, ScoreVO[] grades, bool overrideIfManual, bool overrideIfManualSpecified, object userState) {
        if ((this.saveGradesOperationCompleted == null)) {
            this.saveGradesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveGradesOperationCompleted);
        }
        this.InvokeAsync("saveGrades", new object[] {
                    courseId,
                    grades,
                    overrideIfManual,
                    overrideIfManualSpecified}, this.saveGradesOperationCompleted, userState);
    }
    
    private void OnsaveGradesOperationCompleted(object arg) {
        if ((this.saveGradesCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.saveGradesCompleted(this, new saveGradesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getGradingSchemas", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public GradingSchemaVO[] getGradingSchemas([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] GradingSchemaFilter filter) {
        object[] results = this.Invoke("getGradingSchemas", new object[] {
                    courseId,
                    filter});
        return ((GradingSchemaVO[])(results[0]));
    }
    
    public System.IAsyncResult BegingetGradingSchemas(string courseId, GradingSchemaFilter filter, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getGradingSchemas", new object[] {
                    courseId,
                    filter}, callback, asyncState);
    }
    
    public GradingSchemaVO[] EndgetGradingSchemas(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((GradingSchemaVO[])(results[0]));
    }
    
    public void getGradingSchemasAsync(string courseId, GradingSchemaFilter filter) {
        this.getGradingSchemasAsync(courseId, filter, null);
    }
    
    public void getGradingSchemasAsync(string courseId, GradingSchemaFilter filter, object userState) {
        if ((this.getGradingSchemasOperationCompleted == null)) {
            this.getGradingSchemasOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetGradingSchemasOperationCompleted);
        }
        this.InvokeAsync("getGradingSchemas", new object[] {
                    courseId,
                    filter}, this.getGradingSchemasOperationCompleted, userState);
    }
    
    private void OngetGradingSchemasOperationCompleted(object arg) {
        if ((this.getGradingSchemasCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getGradingSchemasCompleted(this, new getGradingSchemasCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getGradebookTypes", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public GradebookTypeVO[] getGradebookTypes([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] GradebookTypeFilter filter) {
        object[] results = this.Invoke("getGradebookTypes", new object[] {
                    courseId,
                    filter});
        return ((GradebookTypeVO[])(results[0]));
    }
    
    public System.IAsyncResult BegingetGradebookTypes(string courseId, GradebookTypeFilter filter, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getGradebookTypes", new object[] {
                    courseId,
                    filter}, callback, asyncState);
    }
    
    public GradebookTypeVO[] EndgetGradebookTypes(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((GradebookTypeVO[])(results[0]));
    }
    
    public void getGradebookTypesAsync(string courseId, GradebookTypeFilter filter) {
        this.getGradebookTypesAsync(courseId, filter, null);
    }
    
    public void getGradebookTypesAsync(string courseId, GradebookTypeFilter filter, object userState) {
        if ((this.getGradebookTypesOperationCompleted == null)) {
            this.getGradebookTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetGradebookTypesOperationCompleted);
        }
        this.InvokeAsync("getGradebookTypes", new object[] {
                    courseId,
                    filter}, this.getGradebookTypesOperationCompleted, userState);
    }
    
    private void OngetGradebookTypesOperationCompleted(object arg) {
        if ((this.getGradebookTypesCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getGradebookTypesCompleted(this, new getGradebookTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("saveColumns", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] saveColumns([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("columns", IsNullable=true)] ColumnVO[] columns) {
        object[] results = this.Invoke("saveColumns", new object[] {
                    courseId,
                    columns});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BeginsaveColumns(string courseId, ColumnVO[] columns, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("saveColumns", new object[] {
                    courseId,
                    columns}, callback, asyncState);
    }
    
    public string[] EndsaveColumns(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void saveColumnsAsync(string courseId, ColumnVO[] columns) {
        this.saveColumnsAsync(courseId, columns, null);
    }
    
    public void saveColumnsAsync(string courseId, ColumnVO[] columns, object userState) {
        if ((this.saveColumnsOperationCompleted == null)) {
            this.saveColumnsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveColumnsOperationCompleted);
        }
        this.InvokeAsync("saveColumns", new object[] {
                    courseId,
                    columns}, this.saveColumnsOperationCompleted, userState);
    }
    
    private void OnsaveColumnsOperationCompleted(object arg) {
        if ((this.saveColumnsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.saveColumnsCompleted(this, new saveColumnsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteColumns", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] deleteColumns([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("idsToDelete", IsNullable=true)] string[] idsToDelete, bool onlyIfEmpty, [System.Xml.Serialization.XmlIgnoreAttribute()] bool onlyIfEmptySpecified) {
        object[] results = this.Invoke("deleteColumns", new object[] {
                    courseId,
                    idsToDelete,
                    onlyIfEmpty,
                    onlyIfEmptySpecified});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegindeleteColumns(string courseId, string[] idsToDelete, bool onlyIfEmpty, bool onlyIfEmptySpecified, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("deleteColumns", new object[] {
                    courseId,
                    idsToDelete,
                    onlyIfEmpty,
                    onlyIfEmptySpecified}, callback, asyncState);
    }
    
    public string[] EnddeleteColumns(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void deleteColumnsAsync(string courseId, string[] idsToDelete, bool onlyIfEmpty, bool onlyIfEmptySpecified) {
        this.deleteColumnsAsync(courseId, idsToDelete, onlyIfEmpty, onlyIfEmptySpecified, null);
    }
    
    public void deleteColumnsAsync(string courseId, string[] idsToDelete, bool onlyIfEmpty, bool onlyIfEmptySpecified, object userState) {
        if ((this.deleteColumnsOperationCompleted == null)) {
            this.deleteColumnsOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteColumnsOperationCompleted);
        }
        this.InvokeAsync("deleteColumns", new object[] {
                    courseId,
                    idsToDelete,
                    onlyIfEmpty,
                    onlyIfEmptySpecified}, this.deleteColumnsOperationCompleted, userState);
    }
    
    private void OndeleteColumnsOperationCompleted(object arg) {
        if ((this.deleteColumnsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.deleteColumnsCompleted(this, new deleteColumnsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getAttempts", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public AttemptVO[] getAttempts([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] AttemptFilter filter) {
        object[] results = this.Invoke("getAttempts", new object[] {
                    courseId,
                    filter});
        return ((AttemptVO[])(results[0]));
    }
    
    public System.IAsyncResult BegingetAttempts(string courseId, AttemptFilter filter, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("getAttempts", new object[] {
                    courseId,
                    filter}, callback, asyncState);
    }
    
    public AttemptVO[] EndgetAttempts(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((AttemptVO[])(results[0]));
    }
    
    public void getAttemptsAsync(string courseId, AttemptFilter filter) {
        this.getAttemptsAsync(courseId, filter, null);
    }
    
    public void getAttemptsAsync(string courseId, AttemptFilter filter, object userState) {
        if ((this.getAttemptsOperationCompleted == null)) {
            this.getAttemptsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttemptsOperationCompleted);
        }
        this.InvokeAsync("getAttempts", new object[] {
                    courseId,
                    filter}, this.getAttemptsOperationCompleted, userState);
    }
    
    private void OngetAttemptsOperationCompleted(object arg) {
        if ((this.getAttemptsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.getAttemptsCompleted(this, new getAttemptsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("getServerVersion", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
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
            this.getServerVersionCompleted(this, new getServerVersionCompletedEventGradebookArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("deleteGradebookTypes", RequestNamespace="http://gradebook.ws.blackboard", ResponseNamespace="http://gradebook.ws.blackboard", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    [return: System.Xml.Serialization.XmlElementAttribute("return", IsNullable=true)]
    public string[] deleteGradebookTypes([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string courseId, [System.Xml.Serialization.XmlElementAttribute("idsToDelete", IsNullable=true)] string[] idsToDelete) {
        object[] results = this.Invoke("deleteGradebookTypes", new object[] {
                    courseId,
                    idsToDelete});
        return ((string[])(results[0]));
    }
    
    public System.IAsyncResult BegindeleteGradebookTypes(string courseId, string[] idsToDelete, System.AsyncCallback callback, object asyncState) {
        return this.BeginInvoke("deleteGradebookTypes", new object[] {
                    courseId,
                    idsToDelete}, callback, asyncState);
    }
    
    public string[] EnddeleteGradebookTypes(System.IAsyncResult asyncResult) {
        object[] results = this.EndInvoke(asyncResult);
        return ((string[])(results[0]));
    }
    
    public void deleteGradebookTypesAsync(string courseId, string[] idsToDelete) {
        this.deleteGradebookTypesAsync(courseId, idsToDelete, null);
    }
    
    public void deleteGradebookTypesAsync(string courseId, string[] idsToDelete, object userState) {
        if ((this.deleteGradebookTypesOperationCompleted == null)) {
            this.deleteGradebookTypesOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteGradebookTypesOperationCompleted);
        }
        this.InvokeAsync("deleteGradebookTypes", new object[] {
                    courseId,
                    idsToDelete}, this.deleteGradebookTypesOperationCompleted, userState);
    }
    
    private void OndeleteGradebookTypesOperationCompleted(object arg) {
        if ((this.deleteGradebookTypesCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.deleteGradebookTypesCompleted(this, new deleteGradebookTypesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    public new void CancelAsync(object userState) {
        base.CancelAsync(userState);
    }
}
