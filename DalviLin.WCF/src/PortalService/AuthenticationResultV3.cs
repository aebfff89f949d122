namespace DalviLin.WCF.PortalService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/OrbisServer", Name="AuthenticationResultV3")]
    public partial class AuthenticationResultV3 : object, System.ComponentModel.INotifyPropertyChanged, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool AccountDisabledField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool AuthenticatedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool AuthorizedMachineField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool ExceededLoginsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int GraceLoginsRemainingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool NeedEmailField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool NeedNewPasswordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool NeedSecurityQuestionsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime ServerDateTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private PortalObject UserField;
        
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
        public bool AccountDisabled {
            get {
                return this.AccountDisabledField;
            }
            set {
                if ((this.AccountDisabledField.Equals(value) != true)) {
                    this.AccountDisabledField = value;
                    this.RaisePropertyChanged("AccountDisabled");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool Authenticated {
            get {
                return this.AuthenticatedField;
            }
            set {
                if ((this.AuthenticatedField.Equals(value) != true)) {
                    this.AuthenticatedField = value;
                    this.RaisePropertyChanged("Authenticated");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool AuthorizedMachine {
            get {
                return this.AuthorizedMachineField;
            }
            set {
                if ((this.AuthorizedMachineField.Equals(value) != true)) {
                    this.AuthorizedMachineField = value;
                    this.RaisePropertyChanged("AuthorizedMachine");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool ExceededLogins {
            get {
                return this.ExceededLoginsField;
            }
            set {
                if ((this.ExceededLoginsField.Equals(value) != true)) {
                    this.ExceededLoginsField = value;
                    this.RaisePropertyChanged("ExceededLogins");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int GraceLoginsRemaining {
            get {
                return this.GraceLoginsRemainingField;
            }
            set {
                if ((this.GraceLoginsRemainingField.Equals(value) != true)) {
                    this.GraceLoginsRemainingField = value;
                    this.RaisePropertyChanged("GraceLoginsRemaining");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool NeedEmail {
            get {
                return this.NeedEmailField;
            }
            set {
                if ((this.NeedEmailField.Equals(value) != true)) {
                    this.NeedEmailField = value;
                    this.RaisePropertyChanged("NeedEmail");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool NeedNewPassword {
            get {
                return this.NeedNewPasswordField;
            }
            set {
                if ((this.NeedNewPasswordField.Equals(value) != true)) {
                    this.NeedNewPasswordField = value;
                    this.RaisePropertyChanged("NeedNewPassword");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool NeedSecurityQuestions {
            get {
                return this.NeedSecurityQuestionsField;
            }
            set {
                if ((this.NeedSecurityQuestionsField.Equals(value) != true)) {
                    this.NeedSecurityQuestionsField = value;
                    this.RaisePropertyChanged("NeedSecurityQuestions");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ServerDateTime {
            get {
                return this.ServerDateTimeField;
            }
            set {
                if ((this.ServerDateTimeField.Equals(value) != true)) {
                    this.ServerDateTimeField = value;
                    this.RaisePropertyChanged("ServerDateTime");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public PortalObject User {
            get {
                return this.UserField;
            }
            set {
                if ((object.ReferenceEquals(this.UserField, value) != true)) {
                    this.UserField = value;
                    this.RaisePropertyChanged("User");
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
