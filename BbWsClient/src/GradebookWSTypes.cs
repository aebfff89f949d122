// The value objects, filters and <op>Completed events of GradebookWS, in the form wsdl gives them beside the proxy;
// VO fields only as far as the Blackboard export uses them.
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class AttemptFilter {
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class AttemptVO {
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class ColumnFilter {
    /// <summary>
    /// As in MembershipFilter, filterType goes into the request only while filterTypeSpecified is
    /// true.
    /// </summary>
    public int filterType;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool filterTypeSpecified;

    /// <summary>
    /// Each id becomes a repeated ids element with no wrapper. A null entry is written with
    /// xsi:nil, and names works the same way.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("ids", IsNullable=true)]
    public string[] ids;

    [System.Xml.Serialization.XmlElementAttribute("names", IsNullable=true)]
    public string[] names;

    /// <summary>
    /// externalGrade is a plain bool, so "false" and "not given" differ only by
    /// externalGradeSpecified. Leaving the flag false keeps externalGrade out of the request
    /// altogether.
    /// </summary>
    public bool externalGrade;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool externalGradeSpecified;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class ColumnVO {
    /// <summary>
    /// These types sit in the global namespace. Their XML names are fixed by the XmlType namespace,
    /// not by the C# namespace.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string id;

    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string courseId;

    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string columnName;

    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string columnDisplayName;

    /// <summary>
    /// A missing possible element leaves 0 here. Read possibleSpecified before treating 0 as a real
    /// number of points.
    /// </summary>
    public double possible;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool possibleSpecified;

    /// <summary>
    /// externalGrade, scorable, visible and visibleInBook each count only when their own Specified
    /// flag is true.
    /// </summary>
    public bool externalGrade;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool externalGradeSpecified;

    public bool scorable;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool scorableSpecified;

    public bool visible;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool visibleSpecified;

    /// <summary>
    /// visibleInBook is separate from visible and has its own flag. Setting one never sets the
    /// other.
    /// </summary>
    public bool visibleInBook;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool visibleInBookSpecified;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class GradebookTypeFilter {
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class GradebookTypeVO {
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class GradingSchemaFilter {
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class GradingSchemaVO {
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class ScoreFilter {
    /// <summary>
    /// columnFilters is a string array written as repeated elements, while columnId below is a
    /// single nullable element.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("columnFilters", IsNullable=true)]
    public string[] columnFilters;

    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string columnId;

    /// <summary>
    /// filterType is sent only while filterTypeSpecified is true. A filter built without setting
    /// the flag carries no filterType element.
    /// </summary>
    public int filterType;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool filterTypeSpecified;

    /// <summary>
    /// A null id is sent as xsi:nil rather than omitted.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string id;

    /// <summary>
    /// memberIds and userIds are both repeated elements with no wrapper. Either may be null, which
    /// writes no elements.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("memberIds", IsNullable=true)]
    public string[] memberIds;

    /// <summary>
    /// rawScore is sent only while rawScoreSpecified is true, so the default false never reaches
    /// the server by itself.
    /// </summary>
    public bool rawScore;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool rawScoreSpecified;

    [System.Xml.Serialization.XmlElementAttribute("userIds", IsNullable=true)]
    public string[] userIds;
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://gradebook.ws.blackboard")]
public partial class ScoreVO {
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string id;

    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string columnId;

    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string courseId;

    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string memberId;

    /// <summary>
    /// grade, manualGrade and schemaGradeValue stay strings, so no numeric parsing happens during
    /// deserialization.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string grade;

    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string manualGrade;

    /// <summary>
    /// manualScore of 0 with manualScoreSpecified false means the element was absent, not a zero
    /// score.
    /// </summary>
    public double manualScore;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool manualScoreSpecified;

    [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
    public string schemaGradeValue;

    /// <summary>
    /// The same rule applies to averageScore: check averageScoreSpecified before using the number.
    /// </summary>
    public double averageScore;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool averageScoreSpecified;
}

public partial class VersionVO {
}

/// <summary>
/// Handler type for the deleteGradingSchemas completion event. The delegates below follow the same
/// one-per-operation pattern.
/// </summary>
public delegate void deleteGradingSchemasCompletedEventHandler(object sender, deleteGradingSchemasCompletedEventArgs e);

public partial class deleteGradingSchemasCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    /// <summary>
    /// Holds the call's output values in response order. Result reads slot 0.
    /// </summary>
    private object[] results;
    
    /// <summary>
    /// Internal, so instances can only be created from inside this assembly.
    /// </summary>
    internal deleteGradingSchemasCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <summary>
    /// Reading Result after a failed or cancelled call throws rather than returning null, so check
    /// Error and Cancelled first. This holds for every Result property in this file.
    /// </summary>
    public string[] Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((string[])(this.results[0]));
        }
    }
}

public delegate void deleteGradesCompletedEventHandler(object sender, deleteGradesCompletedEventArgs e);

public partial class deleteGradesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal deleteGradesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void getGradebookColumnsCompletedEventHandler(object sender, getGradebookColumnsCompletedEventArgs e);

public partial class getGradebookColumnsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getGradebookColumnsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <summary>
    /// Slot 0 is cast to ColumnVO[]. Numbers in the returned columns still need their Specified
    /// flags checked.
    /// </summary>
    public ColumnVO[] Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((ColumnVO[])(this.results[0]));
        }
    }
}

public delegate void initializeGradebookWSCompletedEventHandler(object sender, initializeGradebookWSCompletedEventArgs e);

public partial class initializeGradebookWSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal initializeGradebookWSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <summary>
    /// The @ escapes the keyword, so the member is named return. It throws like Result does when
    /// the call failed or was cancelled.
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

public delegate void getGradesCompletedEventHandler(object sender, getGradesCompletedEventArgs e);

public partial class getGradesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getGradesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <summary>
    /// Each returned ScoreVO needs manualScoreSpecified and averageScoreSpecified checked before
    /// its numbers are used.
    /// </summary>
    public ScoreVO[] Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((ScoreVO[])(this.results[0]));
        }
    }
}

public delegate void saveGradebookTypesCompletedEventHandler(object sender, saveGradebookTypesCompletedEventArgs e);

public partial class saveGradebookTypesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal saveGradebookTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void saveAttemptsCompletedEventHandler(object sender, saveAttemptsCompletedEventArgs e);

public partial class saveAttemptsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal saveAttemptsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void saveGradingSchemasCompletedEventHandler(object sender, saveGradingSchemasCompletedEventArgs e);

public partial class saveGradingSchemasCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal saveGradingSchemasCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void deleteAttemptsCompletedEventHandler(object sender, deleteAttemptsCompletedEventArgs e);

public partial class deleteAttemptsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal deleteAttemptsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
/// The Gradebook infix sets this handler apart from same-named handlers of other services.
/// </summary>
public delegate void getRequiredEntitlementsCompletedEventGradebookHandler(object sender, getRequiredEntitlementsCompletedEventGradebookArgs e);

public partial class getRequiredEntitlementsCompletedEventGradebookArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getRequiredEntitlementsCompletedEventGradebookArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void updateColumnAttributeCompletedEventHandler(object sender, updateColumnAttributeCompletedEventArgs e);

public partial class updateColumnAttributeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal updateColumnAttributeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void saveGradesCompletedEventHandler(object sender, saveGradesCompletedEventArgs e);

public partial class saveGradesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal saveGradesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void getGradingSchemasCompletedEventHandler(object sender, getGradingSchemasCompletedEventArgs e);

public partial class getGradingSchemasCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getGradingSchemasCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public GradingSchemaVO[] Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((GradingSchemaVO[])(this.results[0]));
        }
    }
}

public delegate void getGradebookTypesCompletedEventHandler(object sender, getGradebookTypesCompletedEventArgs e);

public partial class getGradebookTypesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getGradebookTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public GradebookTypeVO[] Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((GradebookTypeVO[])(this.results[0]));
        }
    }
}

public delegate void saveColumnsCompletedEventHandler(object sender, saveColumnsCompletedEventArgs e);

public partial class saveColumnsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal saveColumnsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void deleteColumnsCompletedEventHandler(object sender, deleteColumnsCompletedEventArgs e);

public partial class deleteColumnsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal deleteColumnsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void getAttemptsCompletedEventHandler(object sender, getAttemptsCompletedEventArgs e);

public partial class getAttemptsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getAttemptsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public AttemptVO[] Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((AttemptVO[])(this.results[0]));
        }
    }
}

/// <summary>
/// The Gradebook infix keeps this apart from the CourseMembership getServerVersion types, which
/// carry VersionVO too.
/// </summary>
public delegate void getServerVersionCompletedEventGradebookHandler(object sender, getServerVersionCompletedEventGradebookArgs e);

public partial class getServerVersionCompletedEventGradebookArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getServerVersionCompletedEventGradebookArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void deleteGradebookTypesCompletedEventHandler(object sender, deleteGradebookTypesCompletedEventArgs e);

public partial class deleteGradebookTypesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal deleteGradebookTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
