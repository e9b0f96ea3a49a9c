namespace Fenrotor.Gateway.ChasePaymentech.PaymentechService {
    using System.Runtime.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="MarkForCaptureResponseElement", Namespace="urn:ws.paymentech.net/PaymentechGateway")]
    public class MarkForCaptureResponseElement : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string binField;
        
        private string merchantIDField;
        
        private string terminalIDField;
        
        private string orderIDField;
        
        private string txRefNumField;
        
        private string txRefIdxField;
        
        private string splitTxRefIdxField;
        
        private string amountField;
        
        private string respDateTimeField;
        
        private string procStatusField;
        
        private string procStatusMessageField;
        
        private string retryTraceField;
        
        private string retryAttempCountField;
        
        private string lastRetryDateField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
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
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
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
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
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
        
        /// <remarks/>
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
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=4)]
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
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=5)]
        public string txRefIdx {
            get {
                return this.txRefIdxField;
            }
            set {
                if ((object.ReferenceEquals(this.txRefIdxField, value) != true)) {
                    this.txRefIdxField = value;
                    this.RaisePropertyChanged("txRefIdx");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=6)]
        public string splitTxRefIdx {
            get {
                return this.splitTxRefIdxField;
            }
            set {
                if ((object.ReferenceEquals(this.splitTxRefIdxField, value) != true)) {
                    this.splitTxRefIdxField = value;
                    this.RaisePropertyChanged("splitTxRefIdx");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=7)]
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
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=8)]
        public string respDateTime {
            get {
                return this.respDateTimeField;
            }
            set {
                if ((object.ReferenceEquals(this.respDateTimeField, value) != true)) {
                    this.respDateTimeField = value;
                    this.RaisePropertyChanged("respDateTime");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=9)]
        public string procStatus {
            get {
                return this.procStatusField;
            }
            set {
                if ((object.ReferenceEquals(this.procStatusField, value) != true)) {
                    this.procStatusField = value;
                    this.RaisePropertyChanged("procStatus");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=10)]
        public string procStatusMessage {
            get {
                return this.procStatusMessageField;
            }
            set {
                if ((object.ReferenceEquals(this.procStatusMessageField, value) != true)) {
                    this.procStatusMessageField = value;
                    this.RaisePropertyChanged("procStatusMessage");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=11)]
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
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=12)]
        public string retryAttempCount {
            get {
                return this.retryAttempCountField;
            }
            set {
                if ((object.ReferenceEquals(this.retryAttempCountField, value) != true)) {
                    this.retryAttempCountField = value;
                    this.RaisePropertyChanged("retryAttempCount");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=13)]
        public string lastRetryDate {
            get {
                return this.lastRetryDateField;
            }
            set {
                if ((object.ReferenceEquals(this.lastRetryDateField, value) != true)) {
                    this.lastRetryDateField = value;
                    this.RaisePropertyChanged("lastRetryDate");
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
