namespace Fenrotor.Gateway.ChasePaymentech.PaymentechService {
    [System.Runtime.Serialization.DataContractAttribute(Name="MFCElement", Namespace="urn:ws.paymentech.net/PaymentechGateway")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class MFCElement : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string orbitalConnectionUsernameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string orbitalConnectionPasswordField;
        
        private string versionField;
        
        private string orderIDField;
        
        private string amountField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string taxIndField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string taxAmountField;
        
        private string binField;
        
        private string merchantIDField;
        
        private string terminalIDField;
        
        private string txRefNumField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string retryTraceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCardOrderIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCardDestZipField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCardDestNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCardDestAddressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCardDestAddress2Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCardDestCityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCardDestStateCdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string amexTranAdvAddn1Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string amexTranAdvAddn2Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string amexTranAdvAddn3Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string amexTranAdvAddn4Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3FreightAmtField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3DutyAmtField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3DestCountryCdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3ShipFromZipField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3DiscAmtField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3VATtaxAmtField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3VATtaxRateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3AltTaxIndField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3AltTaxAmtField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string pCard3LineItemCountField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private PC3LineItemArray pCard3LineItemsField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string orbitalConnectionUsername {
            get {
                return this.orbitalConnectionUsernameField;
            }
            set {
                if ((object.ReferenceEquals(this.orbitalConnectionUsernameField, value) != true)) {
                    this.orbitalConnectionUsernameField = value;
                    this.RaisePropertyChanged("orbitalConnectionUsername");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string orbitalConnectionPassword {
            get {
                return this.orbitalConnectionPasswordField;
            }
            set {
                if ((object.ReferenceEquals(this.orbitalConnectionPasswordField, value) != true)) {
                    this.orbitalConnectionPasswordField = value;
                    this.RaisePropertyChanged("orbitalConnectionPassword");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=2)]
        public string version {
            get {
                return this.versionField;
            }
            set {
                if ((object.ReferenceEquals(this.versionField, value) != true)) {
                    this.versionField = value;
                    this.RaisePropertyChanged("version");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=3)]
        public string orderID {
            get {
                return this.orderIDField;
            }
            set {
                if ((object.ReferenceEquals(this.orderIDField, value) != true)) {
                    this.orderIDField = value;
                    this.RaisePropertyChanged("orderID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=4)]
        public string amount {
            get {
                return this.amountField;
            }
            set {
                if ((object.ReferenceEquals(this.amountField, value) != true)) {
                    this.amountField = value;
                    this.RaisePropertyChanged("amount");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string taxInd {
            get {
                return this.taxIndField;
            }
            set {
                if ((object.ReferenceEquals(this.taxIndField, value) != true)) {
                    this.taxIndField = value;
                    this.RaisePropertyChanged("taxInd");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string taxAmount {
            get {
                return this.taxAmountField;
            }
            set {
                if ((object.ReferenceEquals(this.taxAmountField, value) != true)) {
                    this.taxAmountField = value;
                    this.RaisePropertyChanged("taxAmount");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=7)]
        public string bin {
            get {
                return this.binField;
            }
            set {
                if ((object.ReferenceEquals(this.binField, value) != true)) {
                    this.binField = value;
                    this.RaisePropertyChanged("bin");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=8)]
        public string merchantID {
            get {
                return this.merchantIDField;
            }
            set {
                if ((object.ReferenceEquals(this.merchantIDField, value) != true)) {
                    this.merchantIDField = value;
                    this.RaisePropertyChanged("merchantID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=9)]
        public string terminalID {
            get {
                return this.terminalIDField;
            }
            set {
                if ((object.ReferenceEquals(this.terminalIDField, value) != true)) {
                    this.terminalIDField = value;
                    this.RaisePropertyChanged("terminalID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=10)]
        public string txRefNum {
            get {
                return this.txRefNumField;
            }
            set {
                if ((object.ReferenceEquals(this.txRefNumField, value) != true)) {
                    this.txRefNumField = value;
                    this.RaisePropertyChanged("txRefNum");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=11)]
        public string retryTrace {
            get {
                return this.retryTraceField;
            }
            set {
                if ((object.ReferenceEquals(this.retryTraceField, value) != true)) {
                    this.retryTraceField = value;
                    this.RaisePropertyChanged("retryTrace");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=12)]
        public string pCardOrderID {
            get {
                return this.pCardOrderIDField;
            }
            set {
                if ((object.ReferenceEquals(this.pCardOrderIDField, value) != true)) {
                    this.pCardOrderIDField = value;
                    this.RaisePropertyChanged("pCardOrderID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=13)]
        public string pCardDestZip {
            get {
                return this.pCardDestZipField;
            }
            set {
                if ((object.ReferenceEquals(this.pCardDestZipField, value) != true)) {
                    this.pCardDestZipField = value;
                    this.RaisePropertyChanged("pCardDestZip");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=14)]
        public string pCardDestName {
            get {
                return this.pCardDestNameField;
            }
            set {
                if ((object.ReferenceEquals(this.pCardDestNameField, value) != true)) {
                    this.pCardDestNameField = value;
                    this.RaisePropertyChanged("pCardDestName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=15)]
        public string pCardDestAddress {
            get {
                return this.pCardDestAddressField;
            }
            set {
                if ((object.ReferenceEquals(this.pCardDestAddressField, value) != true)) {
                    this.pCardDestAddressField = value;
                    this.RaisePropertyChanged("pCardDestAddress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=16)]
        public string pCardDestAddress2 {
            get {
                return this.pCardDestAddress2Field;
            }
            set {
                if ((object.ReferenceEquals(this.pCardDestAddress2Field, value) != true)) {
                    this.pCardDestAddress2Field = value;
                    this.RaisePropertyChanged("pCardDestAddress2");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=17)]
        public string pCardDestCity {
            get {
                return this.pCardDestCityField;
            }
            set {
                if ((object.ReferenceEquals(this.pCardDestCityField, value) != true)) {
                    this.pCardDestCityField = value;
                    this.RaisePropertyChanged("pCardDestCity");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=18)]
        public string pCardDestStateCd {
            get {
                return this.pCardDestStateCdField;
            }
            set {
                if ((object.ReferenceEquals(this.pCardDestStateCdField, value) != true)) {
                    this.pCardDestStateCdField = value;
                    this.RaisePropertyChanged("pCardDestStateCd");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=19)]
        public string amexTranAdvAddn1 {
            get {
                return this.amexTranAdvAddn1Field;
            }
            set {
                if ((object.ReferenceEquals(this.amexTranAdvAddn1Field, value) != true)) {
                    this.amexTranAdvAddn1Field = value;
                    this.RaisePropertyChanged("amexTranAdvAddn1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=20)]
        public string amexTranAdvAddn2 {
            get {
                return this.amexTranAdvAddn2Field;
            }
            set {
                if ((object.ReferenceEquals(this.amexTranAdvAddn2Field, value) != true)) {
                    this.amexTranAdvAddn2Field = value;
                    this.RaisePropertyChanged("amexTranAdvAddn2");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=21)]
        public string amexTranAdvAddn3 {
            get {
                return this.amexTranAdvAddn3Field;
            }
            set {
                if ((object.ReferenceEquals(this.amexTranAdvAddn3Field, value) != true)) {
                    this.amexTranAdvAddn3Field = value;
                    this.RaisePropertyChanged("amexTranAdvAddn3");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=22)]
        public string amexTranAdvAddn4 {
            get {
                return this.amexTranAdvAddn4Field;
            }
            set {
                if ((object.ReferenceEquals(this.amexTranAdvAddn4Field, value) != true)) {
                    this.amexTranAdvAddn4Field = value;
                    this.RaisePropertyChanged("amexTranAdvAddn4");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=23)]
        public string pCard3FreightAmt {
            get {
                return this.pCard3FreightAmtField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3FreightAmtField, value) != true)) {
                    this.pCard3FreightAmtField = value;
                    this.RaisePropertyChanged("pCard3FreightAmt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=24)]
        public string pCard3DutyAmt {
            get {
                return this.pCard3DutyAmtField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3DutyAmtField, value) != true)) {
                    this.pCard3DutyAmtField = value;
                    this.RaisePropertyChanged("pCard3DutyAmt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=25)]
        public string pCard3DestCountryCd {
            get {
                return this.pCard3DestCountryCdField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3DestCountryCdField, value) != true)) {
                    this.pCard3DestCountryCdField = value;
                    this.RaisePropertyChanged("pCard3DestCountryCd");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=26)]
        public string pCard3ShipFromZip {
            get {
                return this.pCard3ShipFromZipField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3ShipFromZipField, value) != true)) {
                    this.pCard3ShipFromZipField = value;
                    this.RaisePropertyChanged("pCard3ShipFromZip");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=27)]
        public string pCard3DiscAmt {
            get {
                return this.pCard3DiscAmtField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3DiscAmtField, value) != true)) {
                    this.pCard3DiscAmtField = value;
                    this.RaisePropertyChanged("pCard3DiscAmt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=28)]
        public string pCard3VATtaxAmt {
            get {
                return this.pCard3VATtaxAmtField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3VATtaxAmtField, value) != true)) {
                    this.pCard3VATtaxAmtField = value;
                    this.RaisePropertyChanged("pCard3VATtaxAmt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=29)]
        public string pCard3VATtaxRate {
            get {
                return this.pCard3VATtaxRateField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3VATtaxRateField, value) != true)) {
                    this.pCard3VATtaxRateField = value;
                    this.RaisePropertyChanged("pCard3VATtaxRate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=30)]
        public string pCard3AltTaxInd {
            get {
                return this.pCard3AltTaxIndField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3AltTaxIndField, value) != true)) {
                    this.pCard3AltTaxIndField = value;
                    this.RaisePropertyChanged("pCard3AltTaxInd");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=31)]
        public string pCard3AltTaxAmt {
            get {
                return this.pCard3AltTaxAmtField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3AltTaxAmtField, value) != true)) {
                    this.pCard3AltTaxAmtField = value;
                    this.RaisePropertyChanged("pCard3AltTaxAmt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=32)]
        public string pCard3LineItemCount {
            get {
                return this.pCard3LineItemCountField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3LineItemCountField, value) != true)) {
                    this.pCard3LineItemCountField = value;
                    this.RaisePropertyChanged("pCard3LineItemCount");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=33)]
        public PC3LineItemArray pCard3LineItems {
            get {
                return this.pCard3LineItemsField;
            }
            set {
                if ((object.ReferenceEquals(this.pCard3LineItemsField, value) != true)) {
                    this.pCard3LineItemsField = value;
                    this.RaisePropertyChanged("pCard3LineItems");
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
