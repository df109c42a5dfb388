// Stand-in for the CWSWrapper library, and for the terminal server, card reader, printer and
// payment gateway behind it: it connects to nothing and keeps its state in memory. See README.md.
using System;

namespace CWSWrapper
{
    public static class TransactionType
    {
        public const string SALE = "SALE";
        public const string STANDALONE_REFUND = "STANDALONE_REFUND";
        public const string LINKED_REFUND = "LINKED_REFUND";
        public const string VOID = "VOID";
        public const string PRE_AUTH = "PRE_AUTH";
        public const string PRE_AUTH_INCREMENT = "PRE_AUTH_INCREMENT";
        public const string PRE_AUTH_COMPLETE = "PRE_AUTH_COMPLETE";
        public const string PRE_AUTH_DELETE = "PRE_AUTH_DELETE";
        public const string MONEY_TRANSFER_OCT = "MONEY_TRANSFER_OCT";
        public const string TIP_ADJUST = "TIP_ADJUST";
        public const string BALANCE_INQUIRY = "BALANCE_INQUIRY";
        public const string OCT_FUNDING = "OCT_FUNDING";
    }

    public static class TenderType
    {
        public const string CARD = "CARD";
        public const string CASH = "CASH";
    }

    public static class CardEntryType
    {
        public const string Default = "DEFAULT";
        public const string TOKEN = "TOKEN";
        public const string MANUALLY_ENTERED = "MANUALLY_ENTERED";
    }

    public static class CardType
    {
        public const string DEFAULT = "DEFAULT";
        public const string CREDIT = "CREDIT";
        public const string DEBIT = "DEBIT";
    }

    public static class SignatureOption
    {
        public const string DISABLED = "DISABLED";
        public const string OPTIONAL = "OPTIONAL";
        public const string ENABLED_MSR_ONLY = "ENABLED_MSR_ONLY";
        public const string ENABLED_ALL = "ENABLED_ALL";

        internal static bool IsValid(string option)
        {
            return Array.IndexOf(new string[] { DISABLED, OPTIONAL, ENABLED_MSR_ONLY, ENABLED_ALL }, option) >= 0;
        }
    }

    public static class DebitNetworkChoice
    {
        public const string NO_PREFERENCE = "No Preference";
        public const string US_COMMON_DEBIT = "US Common Debit";
        public const string GLOBAL_NETWORK = "Global Network";

        private static readonly string[] s_Choices = { NO_PREFERENCE, US_COMMON_DEBIT, GLOBAL_NETWORK };
        internal static readonly string[] ApiValues = { "NO_PREFERENCE", "US_COMMON_DEBIT", "GLOBAL_NETWORK" };

        // The API name of a choice; text that is no choice is handed on as it is.
        public static string toApiValue(string choice)
        {
            int index = Array.IndexOf(s_Choices, choice);

            return index < 0 ? choice : ApiValues[index];
        }
    }

    public static class LanguageCode
    {
        public const string ENGLISH = "EN";
        public const string FRENCH = "FR";
        public const string SPANISH = "ES";
        public const string UNKNOWN = "UNKNOWN";
        public const string UNSET = "UNSET";

        internal static bool IsValid(string code)
        {
            return Array.IndexOf(new string[] { ENGLISH, FRENCH, SPANISH, UNKNOWN, UNSET }, code) >= 0;
        }
    }

    public static class CountryCode
    {
        public const string US = "US";
        public const string CA = "CA";
        public const string UNKNOWN = "UNKNOWN";
        public const string UNSET = "UNSET";

        internal static bool IsValid(string code)
        {
            return Array.IndexOf(new string[] { US, CA, UNKNOWN, UNSET }, code) >= 0;
        }
    }

    // Markup of the text handed to CWS.PrintReceipt.
    public static class PrintControl
    {
        public const string NEWLINE = "<NL>";
        public const string LEFT = "<LEFT>";
        public const string CENTER = "<CENTER>";
        public const string RIGHT = "<RIGHT>";
        public const string BOLD_ON = "<BOLD>";
        public const string BOLD_OFF = "</BOLD>";
        public const string BIG_ON = "<BIG>";
        public const string BIG_OFF = "</BIG>";
        public const string BASE64 = "<BASE64>";
        public const string SIGBIN = "<SIGBIN>";
    }

    public enum TerminalDeviceType
    {
        ATTENDED_UNKNOWN,
        UNATTENDED,
        OUTDOOR,
        INDOOR,
        ATTENDED,
        UNATTENDED_MOBILE,
        UNATTENDED_SELF_SERVICE,
        SEMI_ATTENDED_MOBILE,
        SEMI_ATTENDED_KIOSK,
        TOLL
    }

    public enum CatLevelIndicator
    {
        UNKNOWN,
        UNSPECIFIED,
        AUTO_FUEL_POST,
        SELF_SERVICE_TERMINAL,
        LIMITED_AMOUNT_TERMINAL,
        IN_FLIGHT_COMMERCE,
        TRANSPONDER,
        ECOMMERCE,
        TRANSIT_AIRLINE,
        RECURRING_PAYMENT
    }

    public enum TerminalCardholderInputMode
    {
        STANDARD,
        UNSPECIFIED,
        CHIP_REQUIRED,
        SWIPE_REQUIRED,
        SWIPE_OR_TYPE
    }

    public enum CurrencyCode
    {
        USD,
        CAD
    }

    public enum ServiceFeeType
    {
        AMOUNT,
        PERCENT
    }

    public enum EncryptionScheme
    {
        NONE,
        TLS_12
    }

    public enum PaymentAndAccountType
    {
        CREDIT,
        DEBIT_CHECKING,
        DEBIT_SAVINGS
    }

    public enum PaymentType
    {
        CREDIT,
        DEBIT
    }

    public enum AccountType
    {
        CHECKING,
        SAVINGS
    }
}
