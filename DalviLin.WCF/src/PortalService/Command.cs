namespace DalviLin.WCF.PortalService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/OrbisServer", Name="Command")]
    public partial class Command : object, System.ComponentModel.INotifyPropertyChanged, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CommandType CommandTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool CriticalField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Guid IDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private PortalObject[] ObjectsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CommandParameter[] ParametersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.TimeSpan> PollDelayField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CommandPriority PriorityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SliceIndexField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CommandStatus StatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StatusDetailField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int TotalObjectCountField;
        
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
        public CommandType CommandType {
            get {
                return this.CommandTypeField;
            }
            set {
                if ((this.CommandTypeField.Equals(value) != true)) {
                    this.CommandTypeField = value;
                    this.RaisePropertyChanged("CommandType");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool Critical {
            get {
                return this.CriticalField;
            }
            set {
                if ((this.CriticalField.Equals(value) != true)) {
                    this.CriticalField = value;
                    this.RaisePropertyChanged("Critical");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ID {
            get {
                return this.IDField;
            }
            set {
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public PortalObject[] Objects {
            get {
                return this.ObjectsField;
            }
            set {
                if ((object.ReferenceEquals(this.ObjectsField, value) != true)) {
                    this.ObjectsField = value;
                    this.RaisePropertyChanged("Objects");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public CommandParameter[] Parameters {
            get {
                return this.ParametersField;
            }
            set {
                if ((object.ReferenceEquals(this.ParametersField, value) != true)) {
                    this.ParametersField = value;
                    this.RaisePropertyChanged("Parameters");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.TimeSpan> PollDelay {
            get {
                return this.PollDelayField;
            }
            set {
                if ((this.PollDelayField.Equals(value) != true)) {
                    this.PollDelayField = value;
                    this.RaisePropertyChanged("PollDelay");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public CommandPriority Priority {
            get {
                return this.PriorityField;
            }
            set {
                if ((this.PriorityField.Equals(value) != true)) {
                    this.PriorityField = value;
                    this.RaisePropertyChanged("Priority");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int SliceIndex {
            get {
                return this.SliceIndexField;
            }
            set {
                if ((this.SliceIndexField.Equals(value) != true)) {
                    this.SliceIndexField = value;
                    this.RaisePropertyChanged("SliceIndex");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public CommandStatus Status {
            get {
                return this.StatusField;
            }
            set {
                if ((this.StatusField.Equals(value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string StatusDetail {
            get {
                return this.StatusDetailField;
            }
            set {
                if ((object.ReferenceEquals(this.StatusDetailField, value) != true)) {
                    this.StatusDetailField = value;
                    this.RaisePropertyChanged("StatusDetail");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalObjectCount {
            get {
                return this.TotalObjectCountField;
            }
            set {
                if ((this.TotalObjectCountField.Equals(value) != true)) {
                    this.TotalObjectCountField = value;
                    this.RaisePropertyChanged("TotalObjectCount");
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
    
    public partial class Command {
        
        public const string ParamUserId = "UserId";
        
        public const string ParamLogin = "Login";
        
        public const string ParamPassword = "Password";
        
        /// <summary>
        /// The local objects the data layer built from Objects; not part of the contract.
        /// </summary>
        public object SpecializedObjects { get; set; }
        
        public Command() {
            this.Initialize();
        }
        
        /// <summary>
        /// Gives the command its own ID and empty parameter and object lists.
        /// </summary>
        public void Initialize() {
            this.IDField = System.Guid.NewGuid();
            this.ParametersField = new CommandParameter[0];
            this.ObjectsField = new PortalObject[0];
        }
        
        /// <summary>
        /// Returns null when the command has no parameter of that name.
        /// </summary>
        public string GetParamByName(string name) {
            CommandParameter p = System.Array.Find(this.Parameters ?? new CommandParameter[0], x => x.Name == name);
            return (p != null) ? p.Value : null;
        }
        
        /// <summary>
        /// Replaces the value of a parameter of that name, else adds the parameter.
        /// </summary>
        public void SetParamByName(string name, string value) {
            CommandParameter p = System.Array.Find(this.Parameters ?? new CommandParameter[0], x => x.Name == name);
            if (p != null) p.Value = value;
            else this.Parameters = Append(this.Parameters, new CommandParameter(name, value));
        }
        
        public void AddObject(PortalObject portalObject) {
            this.Objects = Append(this.Objects, portalObject);
        }
        
        internal static T[] Append<T>(T[] items, T item) {
            T[] result = items ?? new T[0];
            System.Array.Resize(ref result, result.Length + 1);
            result[result.Length - 1] = item;
            return result;
        }
    }
}
