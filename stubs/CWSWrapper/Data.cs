// Stand-in for the CWSWrapper library, and for the terminal server, card reader, printer and
// payment gateway behind it: it connects to nothing and keeps its state in memory. See README.md.
using System;

namespace CWSWrapper
{
    public class Transaction
    {
        public string id;
        public string date;
        public string transactionType;
        public string tenderType;
        public Money amount;
        public Money tax;
        public Money discount;
        public Money gratuityAmount;
        public string authCode;
        public string result;
        public string note;
        public string merchantTransactionReference;
        public string invoiceNumber;
        public string laneNumber;
        public string octRefNumber;
        public string maskedPan;
        public string cardScheme;
        public string cardType;
        public string cardEntryType;
        public string iccMode;
        public string iccAppName;
        public string iccCvmr;
        public string iccAid;
        public string iccTvr;
        public string iccTsi;
        public string iccAc;
        public string iccArc;
        public string iccAtc;
        public string iccCsn;
        public string iccIad;
        public string oarData;
        public string ps2000Data;
        public string voidable;
        public string refundable;
        public string tipAdjustable;
        public Money amountRefundable;
        public Money amountRefunded;
        public Money totalSurchargeAmount;
        public Money surchargeAmountRefunded;
        public string serviceFeeTransactionId;
        public string serviceFeeTransactionApprovalCode;
        public string serviceFeeTransactionDate;
        public Money serviceFeeAmount;
        public Money refundedServiceFeeAmount;
        public Money overTheCounterAmount;
        public Money prescriptionAmount;
        public Money clinicAmount;
        public Money dentalAmount;
        public Money visionAmount;
        public Money transitAmount;
        public string ivuControlNumber;
        public Money ivuStateTax;
        public Money ivuMunicipalTax;
        public signatureBitmap signatureBitmap;
    }

    public class PaymentTransactionData : Transaction
    {
        public string approved;
        public string[] errors;
        public string tokenizedCard;
        public string tokenExpirationDate;
        public Money balanceDue;
        public Money amountAuthorized;
        public Money accountBalance;
        public Money baseAmount;
        public Money tipAmount;
        public string creditSurchargeStatus;
        public Money creditSurcharge;
        public string avsResponse;
        public string firstName;
        public string lastName;
        public bool isFallback;
        public string referenceNumber;
        public string debitAccountType;
        public string octFundingTxnCount;
        public Money octFundingTxnAmount;
        public string octFundingGiftCardCount;
        public Money octFundingGiftCardAmount;
    }

    public class signatureBitmap
    {
        public string format;
        public string data;
    }

    public class AccountInfo
    {
        public string name;
        public string address1;
        public string city;
        public string stateProvince;
        public string postalCode;
        public string contactPhone;
        public string businessEmail;
        public string marketSegment;
        public string currencyCode;
        public bool isGratuitySupported;
        public bool isCvvEnabled;
        public bool isAvsEnabled;
        public bool isOctDisbursementEnabled;
        public bool isOctFundingEnabled;
        public bool isHealthcareEnabled;
        public bool isPinlessDebitEnabled;
        public string pinlessDebitThresholdCurrency;
        public long pinlessDebitThresholdAmount;
        public bool isCreditSurchargeAllowed;
        public double creditSurchargePercent;
        public bool isServiceFeeAllowed;
        public ServiceFeeType serviceFeeType;
        public long serviceFeeAmount;
        public double serviceFeePercent;
        public bool serviceFeeAllowRefund;
        public string signatureOptionTerminal;
        public string signatureOption;
    }

    public class OpenPaymentData
    {
        public string paymentGatewayId;
        public string result;
    }

    public class CWSEvent
    {
        // Unix time in milliseconds, as text
        public string timeStamp;
        public string statusDetails;
        public string chanId;
    }

    public class EmvApplication
    {
        public string Aid { get; set; }

        public override string ToString()
        {
            return Aid;
        }
    }

    public class ExtraChargeLookupOutcome
    {
        public bool allowExtraCharge;
        public string extraChargeLookupType;
        public double extraChargePercent;
        public Money baseAmount;
        public Money extraChargeAmount;
        public Money totalAmount;
    }

    public class BinLookupResult
    {
        public bool isHsaCard;
    }

    public class TransactionSearchData
    {
        public string status;
        public Transaction[] transactions;
        public string[] messages;
    }

    public class DeviceConnectionCriteria
    {
        public string[] providerTypes;
        public string[] connectionTypes;
        public string[] deviceTypes;
        public InetAddress inetAddress;
    }

    public class InetAddress
    {
        public string host;
        public int port;
        public EncryptionScheme encryptionScheme;

        public InetAddress(string host, int port, EncryptionScheme encryptionScheme)
        {
            this.host = host;
            this.port = port;
            this.encryptionScheme = encryptionScheme;
        }

        // Null or unknown text gives NONE
        public static EncryptionScheme EncryptionSchemefromString(string scheme)
        {
            EncryptionScheme encryptionScheme;

            return Enum.TryParse(scheme, true, out encryptionScheme) ? encryptionScheme : EncryptionScheme.NONE;
        }
    }
}
