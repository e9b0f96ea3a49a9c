namespace Fenrotor.Gateway.PayU.PayUEnterpriseService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="hi", WrapperNamespace="http://soap.api.controller.web.payjar.com/", IsWrapped=true)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class HiRequestWrapper {
        
        public HiRequestWrapper() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class EnterpriseAPISoapClient : System.ServiceModel.ClientBase<EnterpriseAPISoap>, EnterpriseAPISoap {
        
        public EnterpriseAPISoapClient() {
        }
        public EnterpriseAPISoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public EnterpriseAPISoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EnterpriseAPISoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EnterpriseAPISoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        doTransactionResponse EnterpriseAPISoap.doTransaction(doTransaction request) {
            return base.Channel.doTransaction(request);
        }

        public DoTransactionResponseMessage doTransaction(
            string Api, 
            string Safekey, 
            transactionType TransactionType, 
            authenticationType AuthenticationType, 
            additionalInfo AdditionalInformation, 
            customer Customer, 
            basket Basket, 
            fraud Fraud, 
            creditCard[] Creditcard, 
            eft[] Eft, 
            discoveryMiles[] DiscoveryMiles, 
            payPal[] PayPal, 
            debitCard[] Debitcard, 
            loyaltyCard[] Loyalty, 
            bankTransfer[] BankTransfer, 
            wallet[] Wallet, 
            thirdParty[] ThirdParty, 
            ebucks[] Ebucks, 
            autoPay Autopay, 
            soulstace Soulstace, 
            globalpay Globalpay, 
            customField[] Customfield, 
            credit Credit, 
            transactionRecord TransactionRecord, 
            sbux[] Sbux, 
            rcs RCS, 
            bankAccount BankAccount, 
            eWallet EWallet) {
            doTransaction inValue = new doTransaction();
            inValue.Api = Api;
            inValue.Safekey = Safekey;
            inValue.TransactionType = TransactionType;
            inValue.AuthenticationType = AuthenticationType;
            inValue.AdditionalInformation = AdditionalInformation;
            inValue.Customer = Customer;
            inValue.Basket = Basket;
            inValue.Fraud = Fraud;
            inValue.Creditcard = Creditcard;
            inValue.Eft = Eft;
            inValue.DiscoveryMiles = DiscoveryMiles;
            inValue.PayPal = PayPal;
            inValue.Debitcard = Debitcard;
            inValue.Loyalty = Loyalty;
            inValue.BankTransfer = BankTransfer;
            inValue.Wallet = Wallet;
            inValue.ThirdParty = ThirdParty;
            inValue.Ebucks = Ebucks;
            inValue.Autopay = Autopay;
            inValue.Soulstace = Soulstace;
            inValue.Globalpay = Globalpay;
            inValue.Customfield = Customfield;
            inValue.Credit = Credit;
            inValue.TransactionRecord = TransactionRecord;
            inValue.Sbux = Sbux;
            inValue.RCS = RCS;
            inValue.BankAccount = BankAccount;
            inValue.EWallet = EWallet;
            doTransactionResponse retVal = ((EnterpriseAPISoap)(this)).doTransaction(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        managePaymentMethodResponse EnterpriseAPISoap.managePaymentMethod(managePaymentMethod request) {
            return base.Channel.managePaymentMethod(request);
        }

        public ManagePaymentMethodResponseMessage managePaymentMethod(
            string Api, 
            string Safekey, 
            managePaymentMethodType managePaymentMethodType, 
            additionalInfo AdditionalInformation, 
            customer Customer, 
            customField[] Customfield) {
            managePaymentMethod inValue = new managePaymentMethod();
            inValue.Api = Api;
            inValue.Safekey = Safekey;
            inValue.managePaymentMethodType = managePaymentMethodType;
            inValue.AdditionalInformation = AdditionalInformation;
            inValue.Customer = Customer;
            inValue.Customfield = Customfield;
            managePaymentMethodResponse retVal = ((EnterpriseAPISoap)(this)).managePaymentMethod(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        doDeleteTransactionResponse EnterpriseAPISoap.doDeleteTransaction(doDeleteTransaction request) {
            return base.Channel.doDeleteTransaction(request);
        }

        public DeleteTransactionResponseMessage doDeleteTransaction(
            string Api, 
            string Safekey, 
            deleteTransactionType deleteTransactionType, 
            customField[] Customfield) {
            doDeleteTransaction inValue = new doDeleteTransaction();
            inValue.Api = Api;
            inValue.Safekey = Safekey;
            inValue.deleteTransactionType = deleteTransactionType;
            inValue.Customfield = Customfield;
            doDeleteTransactionResponse retVal = ((EnterpriseAPISoap)(this)).doDeleteTransaction(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getTransactionResponse EnterpriseAPISoap.getTransaction(getTransaction request) {
            return base.Channel.getTransaction(request);
        }

        public GetTransactionResponseMessage getTransaction(
            string Api, 
            string Safekey, 
            additionalInfo AdditionalInformation) {
            getTransaction inValue = new getTransaction();
            inValue.Api = Api;
            inValue.Safekey = Safekey;
            inValue.AdditionalInformation = AdditionalInformation;
            getTransactionResponse retVal = ((EnterpriseAPISoap)(this)).getTransaction(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getLookupTransactionResponse EnterpriseAPISoap.getLookupTransaction(getLookupTransaction request) {
            return base.Channel.getLookupTransaction(request);
        }

        public LookupTransactionResponseMessage getLookupTransaction(
            string Api, 
            string Safekey, 
            lookupTransactionType lookupTransactionType, 
            customField[] Customfield) {
            getLookupTransaction inValue = new getLookupTransaction();
            inValue.Api = Api;
            inValue.Safekey = Safekey;
            inValue.lookupTransactionType = lookupTransactionType;
            inValue.Customfield = Customfield;
            getLookupTransactionResponse retVal = ((EnterpriseAPISoap)(this)).getLookupTransaction(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        setTransactionResponse EnterpriseAPISoap.setTransaction(setTransaction request) {
            return base.Channel.setTransaction(request);
        }

        public SetTransactionResponseMessage setTransaction(
            string Api, 
            string Safekey, 
            transactionType TransactionType, 
            bool Stage, 
            additionalInfo AdditionalInformation, 
            customer Customer, 
            basket Basket, 
            fraud Fraud, 
            creditCard[] Creditcard, 
            eft[] Eft, 
            loyaltyCard[] Loyalty, 
            bankTransfer[] BankTransfer, 
            ebucks Ebucks, 
            autoPay Autopay, 
            soulstace Soulstace, 
            globalpay Globalpay, 
            customField[] Customfield, 
            transactionRecord TransactionRecord, 
            eWallet EWallet) {
            setTransaction inValue = new setTransaction();
            inValue.Api = Api;
            inValue.Safekey = Safekey;
            inValue.TransactionType = TransactionType;
            inValue.Stage = Stage;
            inValue.AdditionalInformation = AdditionalInformation;
            inValue.Customer = Customer;
            inValue.Basket = Basket;
            inValue.Fraud = Fraud;
            inValue.Creditcard = Creditcard;
            inValue.Eft = Eft;
            inValue.Loyalty = Loyalty;
            inValue.BankTransfer = BankTransfer;
            inValue.Ebucks = Ebucks;
            inValue.Autopay = Autopay;
            inValue.Soulstace = Soulstace;
            inValue.Globalpay = Globalpay;
            inValue.Customfield = Customfield;
            inValue.TransactionRecord = TransactionRecord;
            inValue.EWallet = EWallet;
            setTransactionResponse retVal = ((EnterpriseAPISoap)(this)).setTransaction(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        hiResponse EnterpriseAPISoap.hi(HiRequestWrapper request) {
            return base.Channel.hi(request);
        }

        public string SayHello() {
            HiRequestWrapper inValue = new HiRequestWrapper();
            hiResponse retVal = ((EnterpriseAPISoap)(this)).hi(inValue);
            return retVal.@return;
        }
    }
}
