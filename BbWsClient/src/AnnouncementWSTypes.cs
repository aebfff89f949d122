// The value objects, filters and <op>Completed events of AnnouncementWS, in the form wsdl gives them beside the proxy;
// VO fields only as far as the Blackboard export uses them.
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://announcement.ws.blackboard")]
public partial class AnnouncementAttributeFilter {
}

[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://announcement.ws.blackboard")]
public partial class AnnouncementVO {
}

/// <summary>
/// One delegate and one args class per operation. Handlers must check Error and Cancelled before
/// reading Result, because Result throws in either case.
/// </summary>
public delegate void createCourseAnnouncementsCompletedEventHandler(object sender, createCourseAnnouncementsCompletedEventArgs e);

public partial class createCourseAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    /// <summary>
    /// Out values of the call in wsdl order. Slot 0 holds the return value; for bool-returning
    /// operations, slot 1 holds its Specified flag.
    /// </summary>
    private object[] results;
    
    /// <summary>
    /// Internal, so only code in this assembly builds these, once the async call has ended.
    /// </summary>
    internal createCourseAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public string[] Result {
        get {
            // Throws instead of returning when the call failed or was cancelled: a
            // TargetInvocationException wrapping Error, or an InvalidOperationException.
            this.RaiseExceptionIfNecessary();
            // A null slot comes back as a null array; a slot of another type throws
            // InvalidCastException.
            return ((string[])(this.results[0]));
        }
    }
}

public delegate void deleteOrgAnnouncementsCompletedEventHandler(object sender, deleteOrgAnnouncementsCompletedEventArgs e);

public partial class deleteOrgAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal deleteOrgAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void initializeAnnouncementWSCompletedEventHandler(object sender, initializeAnnouncementWSCompletedEventArgs e);

public partial class initializeAnnouncementWSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal initializeAnnouncementWSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <summary>
    /// Escaped with @ because return is a C# keyword; the name follows the response element.
    /// </summary>
    public bool @return {
        get {
            this.RaiseExceptionIfNecessary();
            // Unboxing throws if slot 0 is null, so this getter needs a filled slot even when the
            // call succeeded.
            return ((bool)(this.results[0]));
        }
    }
    
    public bool returnSpecified {
        get {
            this.RaiseExceptionIfNecessary();
            // Reads slot 1, so results must have at least two items for this getter.
            return ((bool)(this.results[1]));
        }
    }
}

public delegate void deleteSystemAnnouncementsCompletedEventHandler(object sender, deleteSystemAnnouncementsCompletedEventArgs e);

public partial class deleteSystemAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal deleteSystemAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void getCourseAnnouncementsCompletedEventHandler(object sender, getCourseAnnouncementsCompletedEventArgs e);

public partial class getCourseAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getCourseAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    /// <summary>
    /// The array may be null as well as empty; callers should handle both before iterating.
    /// </summary>
    public AnnouncementVO[] Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((AnnouncementVO[])(this.results[0]));
        }
    }
}

public delegate void updateCourseAnnouncementsCompletedEventHandler(object sender, updateCourseAnnouncementsCompletedEventArgs e);

public partial class updateCourseAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal updateCourseAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void createOrgAnnouncementsCompletedEventHandler(object sender, createOrgAnnouncementsCompletedEventArgs e);

public partial class createOrgAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal createOrgAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void updateOrgAnnouncementsCompletedEventHandler(object sender, updateOrgAnnouncementsCompletedEventArgs e);

public partial class updateOrgAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal updateOrgAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void createSystemAnnouncementsCompletedEventHandler(object sender, createSystemAnnouncementsCompletedEventArgs e);

public partial class createSystemAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal createSystemAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void getSystemAnnouncementsCompletedEventHandler(object sender, getSystemAnnouncementsCompletedEventArgs e);

public partial class getSystemAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getSystemAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public AnnouncementVO[] Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((AnnouncementVO[])(this.results[0]));
        }
    }
}

/// <summary>
/// The service name inside the type name keeps it apart from the getServerVersion events of the
/// other services.
/// </summary>
public delegate void getServerVersionCompletedEventAnnouncementHandler(object sender, getServerVersionCompletedEventAnnouncementArgs e);

public partial class getServerVersionCompletedEventAnnouncementArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getServerVersionCompletedEventAnnouncementArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public VersionVO Result {
        get {
            this.RaiseExceptionIfNecessary();
            // The cast needs slot 0 to hold this exact type or null; anything else throws
            // InvalidCastException.
            return ((VersionVO)(this.results[0]));
        }
    }
}

public delegate void updateSystemAnnouncementsCompletedEventHandler(object sender, updateSystemAnnouncementsCompletedEventArgs e);

public partial class updateSystemAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal updateSystemAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

public delegate void getOrgAnnouncementsCompletedEventHandler(object sender, getOrgAnnouncementsCompletedEventArgs e);

public partial class getOrgAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal getOrgAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public AnnouncementVO[] Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((AnnouncementVO[])(this.results[0]));
        }
    }
}

public delegate void deleteCourseAnnouncementsCompletedEventHandler(object sender, deleteCourseAnnouncementsCompletedEventArgs e);

public partial class deleteCourseAnnouncementsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    internal deleteCourseAnnouncementsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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
