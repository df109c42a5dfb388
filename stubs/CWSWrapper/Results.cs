// Stand-in for the CWSWrapper library, and for the terminal server, card reader, printer and
// payment gateway behind it: it connects to nothing and keeps its state in memory. See README.md.
namespace CWSWrapper
{
    public abstract class AResults
    {
        public bool Completed { get; internal set; }
        public string StatusDetails { get; internal set; }
    }

    // The results of the terminal and device settings calls
    public abstract class ASettingsResults : AResults
    {
        private string m_Error;

        // An error is the status too
        public string Error
        {
            get
            {
                return m_Error;
            }
            internal set
            {
                m_Error = value;
                StatusDetails = value;
            }
        }
    }

    public class OpenPaymentGatewayResults : AResults
    {
        public OpenPaymentData OpenPaymentData { get; internal set; }
        public AccountInfo AccountInfo { get; internal set; }
    }

    public class PaymentTransactionResults : AResults
    {
        internal string m_ChanId;
        internal string[] m_RequiredInformation;
        internal ExtraChargeLookupOutcome m_ExtraChargeLookupOutcome;
        internal PaymentAndAccountType[] m_PaymentAndAccountTypes;
        internal BinLookupResult m_BinLookupResult;
        internal EmvApplication[] m_EmvApplications;
        internal PaymentType[] m_PaymentTypes;
        internal AccountType[] m_AccountTypes;

        public PaymentTransactionData PaymentTransactionData { get; internal set; }
        // Sent with OpenPaymentGatewayResults only
        public AccountInfo AccountInfo { get; internal set; }

        public string GetChannelId()
        {
            return m_ChanId;
        }

        public string[] GetRequiredInformation()
        {
            return m_RequiredInformation;
        }

        public ExtraChargeLookupOutcome GetExtraChargeLookupOutcome()
        {
            return m_ExtraChargeLookupOutcome;
        }

        public PaymentAndAccountType[] GetPaymentAndAccountTypeSelectionList()
        {
            return m_PaymentAndAccountTypes;
        }

        public BinLookupResult GetBinLookupResult()
        {
            return m_BinLookupResult;
        }

        public EmvApplication[] GetEmvApplicationSelectionList()
        {
            return m_EmvApplications;
        }

        public PaymentType[] GetPaymentTypeSelectionList()
        {
            return m_PaymentTypes;
        }

        public AccountType[] GetAccountTypeSelectionList()
        {
            return m_AccountTypes;
        }
    }

    public class PrintReceiptResults : AResults
    {
    }

    public class TransactionSearchResults : AResults
    {
        internal TransactionSearchData m_Data;

        public TransactionSearchData getTransactionSearchData()
        {
            return m_Data;
        }
    }

    public class GetDeviceConfigResults : ASettingsResults
    {
        public DeviceConnectionCriteria connectionCriteria;
    }

    public class SetDeviceConfigResults : ASettingsResults
    {
    }

    public class SetTerminalDeviceConfigurationResults : ASettingsResults
    {
        public TerminalDeviceType terminalDeviceType;
        public CatLevelIndicator terminalCatLevelIndicator;
    }

    public class SetTerminalCardholderInputModeConfigurationResults : ASettingsResults
    {
        public TerminalCardholderInputMode terminalCardholderInputMode;
    }

    public class OverrideLanguageResults : ASettingsResults
    {
        public string languageCode;
        public string countryCode;
    }

    public class OverrideDebitNetworkPreferencesResults : ASettingsResults
    {
    }

    public class OverrideCvmOptionsResults : ASettingsResults
    {
    }

    public class SetTransactionLaneNumberResults : ASettingsResults
    {
    }
}
