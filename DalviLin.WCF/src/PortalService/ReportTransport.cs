namespace DalviLin.WCF.PortalService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/OrbisServer.AnywhereReports", Name="ReportTransport")]
    public class ReportTransport : object, System.ComponentModel.INotifyPropertyChanged, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] EncodedStreamBytesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid ReportInstanceField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] EncodedStreamBytes {
            get {
                return this.EncodedStreamBytesField;
            }
            set {
                if ((object.ReferenceEquals(this.EncodedStreamBytesField, value) != true)) {
                    this.EncodedStreamBytesField = value;
                    this.RaisePropertyChanged("EncodedStreamBytes");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ReportInstance {
            get {
                return this.ReportInstanceField;
            }
            set {
                if ((this.ReportInstanceField.Equals(value) != true)) {
                    this.ReportInstanceField = value;
                    this.RaisePropertyChanged("ReportInstance");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
