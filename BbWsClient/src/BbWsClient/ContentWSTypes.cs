// The value objects, filters and <op>Completed events of ContentWS, in the form wsdl gives them beside the proxy;
// VO fields only as far as the Blackboard export uses them.
namespace BbWsClient {

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class AggregateReviewStatusVO {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class ContentFileMetadataVO {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class ContentFilter {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class ContentStatusFilter {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class ContentStatusVO {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class ContentVO {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class ContentsReviewedVO {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class CourseIdVO {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class CourseTOCVO {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://content.ws.blackboard")]
    public partial class LinkVO {
    }

    /// <summary>
    /// Same pattern as the AnnouncementWS events: the delegate fixes the handler signature, and the
    /// args class unpacks the results array.
    /// </summary>
    public delegate void deleteContentFilesCompletedEventHandler(object sender, deleteContentFilesCompletedEventArgs e);

    public partial class deleteContentFilesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Layout set by the caller: slot 0 is the operation's return value, and bool operations
        /// add their Specified flag in slot 1.
        /// </summary>
        private object[] results;
        
        /// <summary>
        /// Only code in this assembly creates these. Error, Cancelled and UserState go to the base
        /// class, which Result relies on.
        /// </summary>
        internal deleteContentFilesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string[] Result {
            get {
                // Guards every read: a failed call rethrows its Error wrapped in
                // TargetInvocationException, and a cancelled call throws
                // InvalidOperationException.
                this.RaiseExceptionIfNecessary();
                // A null slot yields null, not an empty array; a wrong element type throws
                // InvalidCastException.
                return ((string[])(this.results[0]));
            }
        }
    }

    public delegate void initializeContentWSCompletedEventHandler(object sender, initializeContentWSCompletedEventArgs e);

    public partial class initializeContentWSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal initializeContentWSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// The @ escape is needed because return is reserved in C#.
        /// </summary>
        public bool @return {
            get {
                this.RaiseExceptionIfNecessary();
                // A null slot throws on unboxing rather than giving false.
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

    public delegate void updateContentFileLinkNameCompletedEventHandler(object sender, updateContentFileLinkNameCompletedEventArgs e);

    public partial class updateContentFileLinkNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal updateContentFileLinkNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// One string, not an array: this operation returns a single value in slot 0.
        /// </summary>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void saveContentCompletedEventHandler(object sender, saveContentCompletedEventArgs e);

    public partial class saveContentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal saveContentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void getReviewStatusByCourseIdCompletedEventHandler(object sender, getReviewStatusByCourseIdCompletedEventArgs e);

    public partial class getReviewStatusByCourseIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getReviewStatusByCourseIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// One element per returned status; a null slot gives a null array.
        /// </summary>
        public AggregateReviewStatusVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AggregateReviewStatusVO[])(this.results[0]));
            }
        }
    }

    public delegate void deleteContentsCompletedEventHandler(object sender, deleteContentsCompletedEventArgs e);

    public partial class deleteContentsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal deleteContentsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

    public delegate void removeContentCompletedEventHandler(object sender, removeContentCompletedEventArgs e);

    public partial class removeContentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal removeContentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Same two-slot bool layout as initializeContentWS; results needs two items or the second
        /// getter throws.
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

    public delegate void saveContentsReviewedCompletedEventHandler(object sender, saveContentsReviewedCompletedEventArgs e);

    public partial class saveContentsReviewedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal saveContentsReviewedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void getContentFilesCompletedEventHandler(object sender, getContentFilesCompletedEventArgs e);

    public partial class getContentFilesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getContentFilesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// A null slot yields a null array, so handlers should test before iterating.
        /// </summary>
        public ContentFileMetadataVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ContentFileMetadataVO[])(this.results[0]));
            }
        }
    }

    public delegate void getFilteredCourseStatusCompletedEventHandler(object sender, getFilteredCourseStatusCompletedEventArgs e);

    public partial class getFilteredCourseStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getFilteredCourseStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ContentStatusVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ContentStatusVO[])(this.results[0]));
            }
        }
    }

    public delegate void saveCourseTOCCompletedEventHandler(object sender, saveCourseTOCCompletedEventArgs e);

    public partial class saveCourseTOCCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal saveCourseTOCCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void getTOCsByCourseIdCompletedEventHandler(object sender, getTOCsByCourseIdCompletedEventArgs e);

    public partial class getTOCsByCourseIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getTOCsByCourseIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public CourseTOCVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((CourseTOCVO[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// "Content" in the type name keeps it from clashing with the args of this operation in other
    /// services; any code naming the type has to use this exact form.
    /// </summary>
    public delegate void getRequiredEntitlementsCompletedEventContentHandler(object sender, getRequiredEntitlementsCompletedEventContentArgs e);

    public partial class getRequiredEntitlementsCompletedEventContentArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getRequiredEntitlementsCompletedEventContentArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

    public delegate void getLinksByReferrerTypeCompletedEventHandler(object sender, getLinksByReferrerTypeCompletedEventArgs e);

    public partial class getLinksByReferrerTypeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getLinksByReferrerTypeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public LinkVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((LinkVO[])(this.results[0]));
            }
        }
    }

    /// <summary>
    /// A separate pair from initializeContentWS, with the same two-slot bool layout.
    /// </summary>
    public delegate void initializeVersion2ContentWSCompletedEventHandler(object sender, initializeVersion2ContentWSCompletedEventArgs e);

    public partial class initializeVersion2ContentWSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal initializeVersion2ContentWSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool @return {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
        
        public bool returnSpecified {
            get {
                this.RaiseExceptionIfNecessary();
                // Index 1 must exist; a results array holding only the return value throws here.
                return ((bool)(this.results[1]));
            }
        }
    }

    public delegate void deleteCourseTOCsCompletedEventHandler(object sender, deleteCourseTOCsCompletedEventArgs e);

    public partial class deleteCourseTOCsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal deleteCourseTOCsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

    public delegate void deleteLinksCompletedEventHandler(object sender, deleteLinksCompletedEventArgs e);

    public partial class deleteLinksCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal deleteLinksCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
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

    public delegate void addContentFileCompletedEventHandler(object sender, addContentFileCompletedEventArgs e);

    public partial class addContentFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal addContentFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public delegate void saveLinkCompletedEventHandler(object sender, saveLinkCompletedEventArgs e);

    public partial class saveLinkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal saveLinkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <summary>
    /// Named like getServerVersionCompletedEventAnnouncementArgs, with the service name inside, to
    /// avoid a clash.
    /// </summary>
    public delegate void getServerVersionCompletedEventContentHandler(object sender, getServerVersionCompletedEventContentArgs e);

    public partial class getServerVersionCompletedEventContentArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getServerVersionCompletedEventContentArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public VersionVO Result {
            get {
                this.RaiseExceptionIfNecessary();
                // Slot 0 must hold this exact type or null; anything else throws
                // InvalidCastException.
                return ((VersionVO)(this.results[0]));
            }
        }
    }

    public delegate void getFilteredContentCompletedEventHandler(object sender, getFilteredContentCompletedEventArgs e);

    public partial class getFilteredContentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getFilteredContentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ContentVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ContentVO[])(this.results[0]));
            }
        }
    }

    public delegate void loadContentCompletedEventHandler(object sender, loadContentCompletedEventArgs e);

    public partial class loadContentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal loadContentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Unlike getFilteredContent, this yields one ContentVO rather than an array; a null slot
        /// passes the cast as null.
        /// </summary>
        public ContentVO Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ContentVO)(this.results[0]));
            }
        }
    }

    public delegate void getLinksByReferredToTypeCompletedEventHandler(object sender, getLinksByReferredToTypeCompletedEventArgs e);

    public partial class getLinksByReferredToTypeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal getLinksByReferredToTypeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Same element type as getLinksByReferrerType; only the operation that filled the slot
        /// differs.
        /// </summary>
        public LinkVO[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((LinkVO[])(this.results[0]));
            }
        }
    }

}
