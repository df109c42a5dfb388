// Stand-in for the CWSWrapper library, and for the terminal server, card reader, printer and
// payment gateway behind it: it connects to nothing and keeps its state in memory. See README.md.
using System.Collections.Generic;

namespace CWSWrapper
{
    public class OpenPaymentArgs
    {
        public string merchantId;
        public string userId;
        public string pin;
        public string vendorId;
        public string vendorAppName;
        public string vendorAppVersion;
        public string email;
        public string paymentGatewayEnvironment;
        public bool handleDigitalSignature;
        public string signatureOption;
        public bool enableIvuExtension;
        public int healthCheckStaleTransactionTimeout;
        public int healthCheckTaskTimeout;
        public ProxyInfo proxyInfo;
        public string logLevel;
        public TerminalDeviceConfiguration terminalDeviceConfiguration;
        public TerminalCardholderInputMode terminalCardholderInputMode;
        public OverrideDefaultTerminalLanguage overrideDefaultTerminalLanguage;
        public OverrideDebitNetworkPreferences overrideDebitNetworkPreferences;
    }

    public class ProxyInfo
    {
        public string address;
        public string port;
        public string user;
        public string password;

        public ProxyInfo(string address, string port, string user, string password)
        {
            this.address = address;
            this.port = port;
            this.user = user;
            this.password = password;
        }
    }

    public class TerminalDeviceConfiguration
    {
        public TerminalDeviceType terminalDeviceType;
        public CatLevelIndicator terminalCatLevelIndicator;

        public TerminalDeviceConfiguration(TerminalDeviceType terminalDeviceType, CatLevelIndicator terminalCatLevelIndicator)
        {
            this.terminalDeviceType = terminalDeviceType;
            this.terminalCatLevelIndicator = terminalCatLevelIndicator;
        }
    }

    public class TerminalCardholderInputModeConfiguration
    {
        public TerminalCardholderInputMode terminalCardholderInputMode;

        public TerminalCardholderInputModeConfiguration(TerminalCardholderInputMode terminalCardholderInputMode)
        {
            this.terminalCardholderInputMode = terminalCardholderInputMode;
        }
    }

    public class LanguageInformation
    {
        public string languageCode;
        public string countryCode;
    }

    public class OverrideDefaultTerminalLanguage
    {
        public LanguageInformation languageInformation;
    }

    public class OverrideDebitNetworkPreferences
    {
        public string visa;
        public string mastercard;
        public string discover;
    }

    public class OverrideCvmOptions
    {
        public string signatureOption;
    }

    public class DeviceConfigArgs
    {
        public DeviceConnectionCriteria connectionCriteria;
    }

    public class QuickSelection
    {
        public Dictionary<string, string> selection1;
        public Dictionary<string, string> selection2;
        public Dictionary<string, string> selection3;
    }

    public class AvsFields
    {
        public string cardHolderAddress;
        public string cardHolderZip;
        public string cardHolderFirstName;
        public string cardHolderLastName;
    }

    public class PaymentArgs
    {
        public string paymentGatewayId;
        public string transactionType;
        public string tenderType;
        public string originalTransId;
        public Money baseTransactionAmount;
        public Money tenderedAmount;
        public Money[] taxAmounts;
        public bool isTaxInclusive;
        public Money gratuityAmount;
        public Money[] discountAmounts;
        public bool verifyTipAdjustByIssuer;
        public string note;
        public string merchantTransactionReference;
        public string invoiceNumber;
        public bool forceTransaction;
        public bool generateToken;
        public bool addToken;
        public bool gratuityFlowEnabled;
        public bool gratuityCustomAmountEntryAllowed;
        public QuickSelection gratuityQuickSelections;
        public bool partialApprovalAllowed;
        public bool skipAmountOnCardEntryPrompt;
        public string tokenizedCardNumber;
        public string tokenExpirationDate;
        public string oarData;
        public string ps2000Data;
        public string[] cardEntryTypes;
        public string cardType;
        public AvsFields avsFields;
        public string signatureOption;
        public string octRefNumber;
        public string laneNumber;
    }

    public class CalculateExtraChargeArgs
    {
        public string paymentGatewayId;
        public Money baseTransactionAmount;
    }

    public class HealthcareAmount
    {
        public Money overTheCounterAmount;
        public Money prescriptionAmount;
        public Money clinicAmount;
        public Money dentalAmount;
        public Money visionAmount;
        public Money transitAmount;
    }

    public class HandleBinLookupResultInfo
    {
        public HealthcareAmount healthcareAmount;
    }

    public class TransactionSearchArgs
    {
        public string paymentGatewayId;
        public string transId;
        public string utcDate;
        public string creditCard;
        public string first6CC;
        public string last4CC;
        public string beginDate;
        public string endDate;
        public string note;
        public string merchantTransactionReference;
    }

    public class PrintPaymentArgs
    {
        public string paymentGatewayId;
        public string transactionId;
        public string utcDate;
        public AccountInfo accountInfo;
        public string currencyFormatPattern;
        public Dictionary<string, string> receiptTerms;
    }

    public class EmailPaymentArgs
    {
        public string paymentGatewayId;
        public AccountInfo accountInfo;
        public Dictionary<string, string> receiptTerms;
        public string emailAddress;
        public bool saveEmail;
    }

    public class TLVArgs
    {
        public string paymentGatewayId;
        public Dictionary<string, string> tlvList;
    }
}
