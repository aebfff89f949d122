namespace DalviLin.WCF.PortalService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/OrbisServer", Name="Promotion")]
    public class Promotion : Special {
        
        private bool GetsFreeExpressSaverShippingField;
        
        private string LandingPageField;
        
        private string ListField;
        
        private string MediumField;
        
        private string OfferField;
        
        private string PromotionKeyField;
        
        private bool RequireAcademicField;
        
        private bool RequireExistingCustomersField;
        
        private Special SpecialField;
        
        private string TestField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool GetsFreeExpressSaverShipping {
            get {
                return this.GetsFreeExpressSaverShippingField;
            }
            set {
                if ((this.GetsFreeExpressSaverShippingField.Equals(value) != true)) {
                    this.GetsFreeExpressSaverShippingField = value;
                    this.RaisePropertyChanged("GetsFreeExpressSaverShipping");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string LandingPage {
            get {
                return this.LandingPageField;
            }
            set {
                if ((object.ReferenceEquals(this.LandingPageField, value) != true)) {
                    this.LandingPageField = value;
                    this.RaisePropertyChanged("LandingPage");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string List {
            get {
                return this.ListField;
            }
            set {
                if ((object.ReferenceEquals(this.ListField, value) != true)) {
                    this.ListField = value;
                    this.RaisePropertyChanged("List");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Medium {
            get {
                return this.MediumField;
            }
            set {
                if ((object.ReferenceEquals(this.MediumField, value) != true)) {
                    this.MediumField = value;
                    this.RaisePropertyChanged("Medium");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Offer {
            get {
                return this.OfferField;
            }
            set {
                if ((object.ReferenceEquals(this.OfferField, value) != true)) {
                    this.OfferField = value;
                    this.RaisePropertyChanged("Offer");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string PromotionKey {
            get {
                return this.PromotionKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.PromotionKeyField, value) != true)) {
                    this.PromotionKeyField = value;
                    this.RaisePropertyChanged("PromotionKey");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool RequireAcademic {
            get {
                return this.RequireAcademicField;
            }
            set {
                if ((this.RequireAcademicField.Equals(value) != true)) {
                    this.RequireAcademicField = value;
                    this.RaisePropertyChanged("RequireAcademic");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool RequireExistingCustomers {
            get {
                return this.RequireExistingCustomersField;
            }
            set {
                if ((this.RequireExistingCustomersField.Equals(value) != true)) {
                    this.RequireExistingCustomersField = value;
                    this.RaisePropertyChanged("RequireExistingCustomers");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Special Special {
            get {
                return this.SpecialField;
            }
            set {
                if ((object.ReferenceEquals(this.SpecialField, value) != true)) {
                    this.SpecialField = value;
                    this.RaisePropertyChanged("Special");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Test {
            get {
                return this.TestField;
            }
            set {
                if ((object.ReferenceEquals(this.TestField, value) != true)) {
                    this.TestField = value;
                    this.RaisePropertyChanged("Test");
                }
            }
        }
    }
}
