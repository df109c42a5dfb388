// Stand-in for the CWSWrapper library, and for the terminal server, card reader, printer and
// payment gateway behind it: it connects to nothing and keeps its state in memory. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace CWSWrapper
{
    // Payment transactions: the reader's prompts, the gateway's authorizations and its records
    public partial class CWS
    {
        private const string ACCOUNT_VERIFICATION = "ACCOUNT_VERIFICATION";

        private static readonly string[] s_CardTypes = { TransactionType.SALE, TransactionType.PRE_AUTH, TransactionType.STANDALONE_REFUND,
                                                         TransactionType.MONEY_TRANSFER_OCT, TransactionType.OCT_FUNDING, TransactionType.BALANCE_INQUIRY,
                                                         ACCOUNT_VERIFICATION };
        private static readonly string[] s_SpendingTypes = { TransactionType.SALE, TransactionType.PRE_AUTH, TransactionType.MONEY_TRANSFER_OCT };
        private static readonly string[] s_RefundTypes = { TransactionType.STANDALONE_REFUND, TransactionType.OCT_FUNDING };

        // A card transaction under way on a channel: what it was asked, what the reader read and the answers it got
        private class Pending
        {
            public string ChanId;
            public Gateway Gateway;
            public PaymentArgs Args;
            public string Currency;
            public long Base;
            public long Tax;
            public long Tip;
            public long Discount;
            public long Surcharge;
            public long ServiceFee;
            public bool SurchargeAnswered;
            public bool ServiceFeeAnswered;
            public bool BinLookupHandled;
            public HealthcareAmount Healthcare;
            public string CardNumber;
            public string CardKind;
            public string CardType;
            public string EntryType;
            public string DebitAccountType;
            public string Aid;
            public Dictionary<string, string> Answers = new Dictionary<string, string>();
            public PaymentTransactionData Approved;
            public bool Busy;
            public bool Cancelled;
        }

        private readonly Dictionary<string, Pending> m_Pending = new Dictionary<string, Pending>();

        public void StartPaymentTransaction(PaymentArgs args, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => PaymentTransaction(args, notify), complete);
        }

        public PaymentTransactionResults PaymentTransaction(PaymentArgs args, Action<CWSEvent> notify)
        {
            Gateway gateway = FindGateway(args.paymentGatewayId);
            string type = args.transactionType;

            if (gateway == null)
            {
                return Failed(type, UnknownGateway(args.paymentGatewayId));
            }

            if (TransactionType.LINKED_REFUND.Equals(type) || TransactionType.VOID.Equals(type) || TransactionType.PRE_AUTH_INCREMENT.Equals(type)
                || TransactionType.PRE_AUTH_COMPLETE.Equals(type) || TransactionType.PRE_AUTH_DELETE.Equals(type))
            {
                return OnOriginal(gateway, args, notify);
            }

            if (!s_CardTypes.Contains(type))
            {
                return Failed(type, String.Format("Unsupported transaction type {0}", type));
            }

            Pending pending = new Pending();
            pending.ChanId = Guid.NewGuid().ToString("N");
            pending.Gateway = gateway;
            pending.Args = args;
            pending.Busy = true;

            if (!TransactionType.BALANCE_INQUIRY.Equals(type) && !ACCOUNT_VERIFICATION.Equals(type))
            {
                if (!IsAmount(args.baseTransactionAmount, true) || !AreAmounts(args.taxAmounts) || !AreAmounts(args.discountAmounts)
                    || (args.gratuityAmount != null && !IsAmount(args.gratuityAmount, false)))
                {
                    return Failed(type, "Invalid amount");
                }

                pending.Currency = args.baseTransactionAmount.currencyCode;
                pending.Base = args.baseTransactionAmount.value;
                pending.Tax = Sum(args.taxAmounts);
                pending.Discount = Sum(args.discountAmounts);
                pending.Tip = args.gratuityAmount != null ? args.gratuityAmount.value : 0;
            }
            else
            {
                pending.Currency = gateway.AccountInfo.currencyCode;
            }

            lock (m_Lock)
            {
                m_Pending[pending.ChanId] = pending;
            }

            Notify(notify, pending.ChanId, String.Format("{0} started", type));

            return Advance(pending, notify);
        }

        public void StartContinuePaymentTransaction(string paymentGatewayId, string chanId, Dictionary<string, string> information, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => ContinuePaymentTransaction(paymentGatewayId, chanId, information, notify), complete);
        }

        public PaymentTransactionResults ContinuePaymentTransaction(string paymentGatewayId, string chanId, Dictionary<string, string> information, Action<CWSEvent> notify)
        {
            string error;
            Pending pending = TakePending(paymentGatewayId, chanId, out error);

            if (pending == null)
            {
                return Failed(null, error);
            }

            foreach (KeyValuePair<string, string> entry in information ?? new Dictionary<string, string>())
            {
                long amount;

                if ("Tax".Equals(entry.Key) || "Tip".Equals(entry.Key) || "Discount".Equals(entry.Key))
                {
                    if (!long.TryParse(entry.Value, out amount) || amount < 0)
                    {
                        return End(pending, "ERROR", "Invalid amount", notify);
                    }

                    if ("Tax".Equals(entry.Key))
                    {
                        pending.Tax = amount;
                    }
                    else if ("Tip".Equals(entry.Key))
                    {
                        pending.Tip = amount;
                    }
                    else
                    {
                        pending.Discount = amount;
                    }
                }

                pending.Answers[entry.Key] = entry.Value;
            }

            return Step(pending, notify);
        }

        public void StartHandleBinLookupResult(string paymentGatewayId, string chanId, HandleBinLookupResultInfo information, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(delegate ()
            {
                string error;
                Pending pending = TakePending(paymentGatewayId, chanId, out error);

                if (pending == null)
                {
                    return Failed(null, error);
                }

                pending.BinLookupHandled = true;

                if (information != null && information.healthcareAmount != null)
                {
                    HealthcareAmount healthcare = information.healthcareAmount;
                    Money[] amounts = { healthcare.overTheCounterAmount, healthcare.prescriptionAmount, healthcare.clinicAmount,
                                        healthcare.dentalAmount, healthcare.visionAmount, healthcare.transitAmount };

                    if (amounts.Any(amount => amount != null && !IsAmount(amount, false)))
                    {
                        return End(pending, "ERROR", "Invalid amount", notify);
                    }

                    pending.Healthcare = healthcare;
                }

                return Step(pending, notify);
            }, complete);
        }

        public void StartCancelPaymentTransaction(string paymentGatewayId, string chanId, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => CancelPaymentTransaction(paymentGatewayId, chanId, notify), complete);
        }

        public PaymentTransactionResults CancelPaymentTransaction(string paymentGatewayId, string chanId, Action<CWSEvent> notify)
        {
            Pending pending;

            lock (m_Lock)
            {
                if (FindGateway(paymentGatewayId) == null)
                {
                    return Failed(null, UnknownGateway(paymentGatewayId));
                }

                if (chanId == null || !m_Pending.TryGetValue(chanId, out pending))
                {
                    return Failed(null, String.Format("No transaction on channel {0}", chanId));
                }

                pending.Cancelled = true;
            }

            return End(pending, "CANCELLED", null, notify);
        }

        public void StartValidateAccount(string paymentGatewayId, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => ValidateAccount(paymentGatewayId, notify), complete);
        }

        public PaymentTransactionResults ValidateAccount(string paymentGatewayId, Action<CWSEvent> notify)
        {
            PaymentArgs args = new PaymentArgs();
            args.paymentGatewayId = paymentGatewayId;
            args.transactionType = ACCOUNT_VERIFICATION;
            args.tenderType = TenderType.CARD;

            return PaymentTransaction(args, notify);
        }

        public void StartExtraChargeCalculation(CalculateExtraChargeArgs args, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => CalculateExtraCharge(args, notify), complete);
        }

        public PaymentTransactionResults CalculateExtraCharge(CalculateExtraChargeArgs args, Action<CWSEvent> notify)
        {
            Gateway gateway = FindGateway(args.paymentGatewayId);

            if (gateway == null)
            {
                return Failed(null, UnknownGateway(args.paymentGatewayId));
            }

            if (!IsAmount(args.baseTransactionAmount, true))
            {
                return Failed(null, "Invalid amount");
            }

            AccountInfo account = gateway.AccountInfo;
            Money baseAmount = args.baseTransactionAmount;
            PaymentTransactionResults results = new PaymentTransactionResults();
            results.Completed = true;

            if (account.isCreditSurchargeAllowed)
            {
                results.m_ExtraChargeLookupOutcome = Outcome("SURCHARGE", account.creditSurchargePercent, Percent(baseAmount.value, account.creditSurchargePercent), baseAmount);
            }
            else if (account.isServiceFeeAllowed)
            {
                results.m_ExtraChargeLookupOutcome = ServiceFeeOutcome(account, baseAmount);
            }
            else
            {
                results.m_ExtraChargeLookupOutcome = Outcome("NONE", 0, 0, baseAmount);
                results.m_ExtraChargeLookupOutcome.allowExtraCharge = false;
            }

            results.StatusDetails = String.Format("Extra charge {0} on {1}", results.m_ExtraChargeLookupOutcome.extraChargeAmount.value, baseAmount.value);
            Notify(notify, null, results.StatusDetails);

            return results;
        }

        public void StartTipAdjust(string paymentGatewayId, string originalTransId, Money tip, bool verifyByIssuer, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => TipAdjust(paymentGatewayId, originalTransId, tip, verifyByIssuer, notify), complete);
        }

        public PaymentTransactionResults TipAdjust(string paymentGatewayId, string originalTransId, Money tip, bool verifyByIssuer, Action<CWSEvent> notify)
        {
            string type = TransactionType.TIP_ADJUST;
            Gateway gateway = FindGateway(paymentGatewayId);

            if (gateway == null)
            {
                return Failed(type, UnknownGateway(paymentGatewayId));
            }

            if (!IsAmount(tip, false))
            {
                return Failed(type, "Invalid amount");
            }

            lock (m_Lock)
            {
                Stored original = FindStored(gateway, originalTransId);

                if (original == null || !"Y".Equals(original.Data.tipAdjustable))
                {
                    return Failed(type, String.Format("Transaction {0} cannot be tip adjusted", originalTransId));
                }

                PaymentTransactionData sale = original.Data;
                long change = tip.value - (sale.gratuityAmount != null ? sale.gratuityAmount.value : 0);

                if (verifyByIssuer && change > m_CardBalance)
                {
                    return Declined(type, "The issuer declined the tip adjustment: insufficient funds");
                }

                m_CardBalance -= change;
                sale.gratuityAmount = Money.Of(sale.amount.currencyCode, tip.value);
                sale.tipAmount = sale.gratuityAmount;
                sale.amount = Money.Of(sale.amount.currencyCode, sale.amount.value + change);
                sale.amountRefundable = Money.Of(sale.amount.currencyCode, sale.amountRefundable.value + change);

                PaymentTransactionData adjustment = Record(gateway, original.CardNumber, sale, type, sale.amount.value);
                adjustment.gratuityAmount = sale.gratuityAmount;
                adjustment.tipAmount = sale.gratuityAmount;

                return Approved(adjustment, notify, null);
            }
        }

        public void StartLinkedRefund(string paymentGatewayId, string originalTransId, string tenderType, string cardType, Money amount, string note, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            PaymentArgs args = new PaymentArgs();
            args.paymentGatewayId = paymentGatewayId;
            args.transactionType = TransactionType.LINKED_REFUND;
            args.originalTransId = originalTransId;
            args.tenderType = tenderType;
            args.cardType = cardType;
            args.baseTransactionAmount = amount;
            args.note = note;

            RunAsync(() => PaymentTransaction(args, notify), complete);
        }

        // Types that act on a transaction this gateway recorded
        private PaymentTransactionResults OnOriginal(Gateway gateway, PaymentArgs args, Action<CWSEvent> notify)
        {
            string type = args.transactionType;
            Money amount = args.baseTransactionAmount;

            lock (m_Lock)
            {
                Stored stored = FindStored(gateway, args.originalTransId);

                if (stored == null)
                {
                    return Failed(type, String.Format("Unknown original transaction {0}", args.originalTransId));
                }

                PaymentTransactionData original = stored.Data;
                string currency = original.amount.currencyCode;
                bool card = TenderType.CARD.Equals(original.tenderType);
                bool preAuth = TransactionType.PRE_AUTH.Equals(original.transactionType) && stored.Open;
                long value;

                if (TransactionType.LINKED_REFUND.Equals(type))
                {
                    if (!"Y".Equals(original.refundable))
                    {
                        return Failed(type, String.Format("Transaction {0} is not refundable", original.id));
                    }

                    if (!IsAmount(amount, true) || amount.value > original.amountRefundable.value)
                    {
                        return Failed(type, "Invalid amount");
                    }

                    value = amount.value;
                    original.amountRefunded = Money.Of(currency, original.amountRefunded.value + value);
                    original.amountRefundable = Money.Of(currency, original.amountRefundable.value - value);
                    original.refundable = original.amountRefundable.value > 0 ? "Y" : "N";
                    original.voidable = "N";
                    original.tipAdjustable = "N";
                    m_CardBalance += card ? value : 0;
                }
                else if (TransactionType.VOID.Equals(type))
                {
                    if (!"Y".Equals(original.voidable))
                    {
                        return Failed(type, String.Format("Transaction {0} is not voidable", original.id));
                    }

                    value = original.amount.value;
                    original.voidable = "N";
                    original.refundable = "N";
                    original.tipAdjustable = "N";
                    original.amountRefundable = Money.Of(currency, 0);
                    original.result = "VOIDED";
                    m_CardBalance += card ? (s_SpendingTypes.Contains(original.transactionType) ? value : -value) : 0;
                }
                else if (!preAuth)
                {
                    return Failed(type, String.Format("Transaction {0} is not an open pre-auth", original.id));
                }
                else if (TransactionType.PRE_AUTH_INCREMENT.Equals(type))
                {
                    if (!IsAmount(amount, true))
                    {
                        return Failed(type, "Invalid amount");
                    }

                    value = amount.value;

                    if (card && value > m_CardBalance)
                    {
                        return Declined(type, "Insufficient funds");
                    }

                    m_CardBalance -= card ? value : 0;
                    original.amount = Money.Of(currency, original.amount.value + value);
                }
                else if (TransactionType.PRE_AUTH_COMPLETE.Equals(type))
                {
                    if (amount != null && !IsAmount(amount, true))
                    {
                        return Failed(type, "Invalid amount");
                    }

                    value = amount != null ? amount.value : original.amount.value;

                    if (card && value - original.amount.value > m_CardBalance)
                    {
                        return Declined(type, "Insufficient funds");
                    }

                    m_CardBalance += card ? original.amount.value - value : 0;
                    stored.Open = false;
                }
                else
                {
                    value = original.amount.value;
                    m_CardBalance += card ? value : 0;
                    stored.Open = false;
                }

                PaymentTransactionData data = Record(gateway, stored.CardNumber, original, type, value);
                data.note = args.note;
                data.laneNumber = args.laneNumber ?? m_LaneNumber;

                if (TransactionType.PRE_AUTH_COMPLETE.Equals(type))
                {
                    data.refundable = "Y";
                    data.amountRefundable = data.amount;
                    data.tipAdjustable = card ? "Y" : "N";
                }

                return Approved(data, notify, null);
            }
        }

        // The reader takes one step to act on the answers it got, then the transaction goes on
        private PaymentTransactionResults Step(Pending pending, Action<CWSEvent> notify)
        {
            Thread.Sleep(DelayMillis);

            lock (m_Lock)
            {
                if (pending.Cancelled)
                {
                    return End(pending, "CANCELLED", null, notify);
                }
            }

            return Advance(pending, notify);
        }

        // Runs the steps of a card transaction in order, from wherever it stands: each step that lacks an answer pauses it
        private PaymentTransactionResults Advance(Pending pending, Action<CWSEvent> notify)
        {
            PaymentArgs args = pending.Args;
            AccountInfo account = pending.Gateway.AccountInfo;
            string type = args.transactionType;
            bool charge = TransactionType.SALE.Equals(type) || TransactionType.PRE_AUTH.Equals(type);
            bool cash = TenderType.CASH.Equals(args.tenderType);
            bool surcharge = charge && !cash && account.isCreditSurchargeAllowed;
            string answer;

            if ("false".Equals(Answer(pending, "SignatureVerification")))
            {
                return End(pending, "DECLINED", "The signature was not verified", notify);
            }

            if (surcharge && pending.CardNumber == null && CardType.CREDIT.Equals(args.cardType) && !pending.SurchargeAnswered)
            {
                if ((answer = Answer(pending, "RequireSurchargeDecision")) == null)
                {
                    return Pause(pending, notify, new string[] { "RequireSurchargeDecision" }, SurchargeOutcome(pending, account));
                }

                if (!"Accept".Equals(answer))
                {
                    return End(pending, "DECLINED", "The surcharge was declined", notify);
                }

                pending.Surcharge = Percent(pending.Base, account.creditSurchargePercent);
                pending.SurchargeAnswered = true;
            }

            if (!cash && pending.CardNumber == null && !ReadCard(pending, notify))
            {
                return pending.Cancelled ? End(pending, "CANCELLED", null, notify) : End(pending, "DECLINED", "Unknown token", notify);
            }

            if (!cash && pending.CardType == null)
            {
                PaymentTransactionResults paused = SelectAccount(pending, notify);

                if (paused != null)
                {
                    return paused;
                }
            }

            // Only a card paid as credit is surcharged: paid as debit, a surcharge accepted before the read is dropped
            if (!CardType.CREDIT.Equals(pending.CardType) || "HSA".Equals(pending.CardKind))
            {
                pending.Surcharge = 0;
            }
            else if (surcharge && !pending.SurchargeAnswered)
            {
                if ((answer = Answer(pending, "RequireSurchargeConfirmation")) == null)
                {
                    return Pause(pending, notify, new string[] { "RequireSurchargeConfirmation" }, SurchargeOutcome(pending, account));
                }

                if ("Change_Card".Equals(answer))
                {
                    pending.CardNumber = null;

                    foreach (string key in new string[] { "RequireSurchargeConfirmation", "PaymentAndAccountTypeSelected", "PaymentTypeSelected", "AccountTypeSelected" })
                    {
                        pending.Answers.Remove(key);
                    }

                    return Advance(pending, notify);
                }

                if (!"Accept".Equals(answer))
                {
                    return End(pending, "DECLINED", "The surcharge was declined", notify);
                }

                pending.Surcharge = Percent(pending.Base, account.creditSurchargePercent);
                pending.SurchargeAnswered = true;
            }

            if (charge && !cash && account.isServiceFeeAllowed && !pending.ServiceFeeAnswered)
            {
                string key = ServiceFeeType.PERCENT == account.serviceFeeType ? "RequireServiceFeePercentageConfirmation" : "RequireServiceFeeAmountConfirmation";
                ExtraChargeLookupOutcome outcome = ServiceFeeOutcome(account, Money.Of(pending.Currency, pending.Base));

                if ((answer = Answer(pending, key)) == null)
                {
                    return Pause(pending, notify, new string[] { key }, outcome);
                }

                if (!"Accept".Equals(answer))
                {
                    return End(pending, "DECLINED", "The service fee was declined", notify);
                }

                pending.ServiceFee = outcome.extraChargeAmount.value;
                pending.ServiceFeeAnswered = true;
            }

            if (!cash && "HSA".Equals(pending.CardKind) && account.isHealthcareEnabled && pending.Base > 0 && !pending.BinLookupHandled)
            {
                PaymentTransactionResults paused = NewPause(pending, new string[] { "HandleBinLookupResult" });
                paused.m_BinLookupResult = new BinLookupResult();
                paused.m_BinLookupResult.isHsaCard = true;
                return Paused(paused, notify);
            }

            if ("CHIP".Equals(pending.EntryType) && pending.Aid == null)
            {
                string[] aids = Setting("emvApplications", DEFAULT_AID).Split(',').Select(aid => aid.Trim()).ToArray();
                answer = Answer(pending, "EmvApplicationIdSelected");

                if (aids.Length == 1 || aids.Contains(answer))
                {
                    pending.Aid = aids.Length == 1 ? aids[0] : answer;
                }
                else
                {
                    PaymentTransactionResults paused = NewPause(pending, new string[] { "EmvApplicationIdSelected" });
                    paused.m_EmvApplications = aids.Select(aid => new EmvApplication { Aid = aid }).ToArray();
                    return Paused(paused, notify);
                }
            }

            if ("KEYED".Equals(pending.EntryType))
            {
                List<string> missing = new List<string>();

                if (Answer(pending, "CardPresent") == null)
                {
                    missing.Add("CardPresent");
                }

                if ((args.avsFields == null || String.IsNullOrEmpty(args.avsFields.cardHolderZip)) && Answer(pending, "RequireAvsZipCode") == null)
                {
                    missing.Add("RequireAvsZipCode");
                }

                if (missing.Count > 0)
                {
                    return Pause(pending, notify, missing.ToArray(), null);
                }
            }

            if (charge && args.gratuityFlowEnabled && !pending.Answers.ContainsKey("Tip"))
            {
                Notify(notify, pending.ChanId, String.Format("Tip prompt: {0}{1}", DescribeQuickSelections(args.gratuityQuickSelections),
                                                             args.gratuityCustomAmountEntryAllowed ? ", custom amount" : ""));
                return Pause(pending, notify, new string[] { "Tip" }, null);
            }

            if (pending.Approved == null)
            {
                PaymentTransactionResults declined = Authorize(pending, notify);

                if (declined != null)
                {
                    return declined;
                }
            }

            if (!cash && WantsSignature(pending) && !pending.Answers.ContainsKey("DigitalSignature"))
            {
                return Pause(pending, notify, new string[] { "DigitalSignature" }, null);
            }

            string signature = Answer(pending, "DigitalSignature");

            if (signature != null)
            {
                pending.Approved.signatureBitmap = new signatureBitmap();
                pending.Approved.signatureBitmap.format = signature.StartsWith("/9j/") ? "JPG" : "BIN";
                pending.Approved.signatureBitmap.data = signature;
            }

            lock (m_Lock)
            {
                m_Pending.Remove(pending.ChanId);
            }

            return Approved(pending.Approved, notify, pending.ChanId);
        }

        // Debit and dual cards: the cardholder picks how to pay
        private PaymentTransactionResults SelectAccount(Pending pending, Action<CWSEvent> notify)
        {
            PaymentAndAccountType paymentAndAccountType;
            PaymentType paymentType;
            AccountType accountType;

            if ("DUAL".Equals(pending.CardKind))
            {
                if (!Enum.TryParse(Answer(pending, "PaymentAndAccountTypeSelected"), out paymentAndAccountType))
                {
                    PaymentTransactionResults paused = NewPause(pending, new string[] { "RequirePaymentAccountSelection" });
                    paused.m_PaymentAndAccountTypes = (PaymentAndAccountType[])Enum.GetValues(typeof(PaymentAndAccountType));
                    return Paused(paused, notify);
                }

                pending.CardType = PaymentAndAccountType.CREDIT == paymentAndAccountType ? CardType.CREDIT : CardType.DEBIT;
                pending.DebitAccountType = PaymentAndAccountType.DEBIT_SAVINGS == paymentAndAccountType ? AccountType.SAVINGS.ToString()
                                         : PaymentAndAccountType.DEBIT_CHECKING == paymentAndAccountType ? AccountType.CHECKING.ToString() : null;
            }
            else if ("DEBIT".Equals(pending.CardKind))
            {
                bool paymentTypeGiven = Enum.TryParse(Answer(pending, "PaymentTypeSelected"), out paymentType);
                bool accountTypeGiven = Enum.TryParse(Answer(pending, "AccountTypeSelected"), out accountType);

                if (!paymentTypeGiven || (PaymentType.DEBIT == paymentType && !accountTypeGiven))
                {
                    List<string> missing = new List<string>();

                    if (!paymentTypeGiven)
                    {
                        missing.Add("PaymentTypeSelected");
                    }

                    if (!accountTypeGiven)
                    {
                        missing.Add("AccountTypeSelected");
                    }

                    PaymentTransactionResults paused = NewPause(pending, missing.ToArray());
                    paused.m_PaymentTypes = (PaymentType[])Enum.GetValues(typeof(PaymentType));
                    paused.m_AccountTypes = (AccountType[])Enum.GetValues(typeof(AccountType));
                    return Paused(paused, notify);
                }

                pending.CardType = paymentType.ToString();
                pending.DebitAccountType = PaymentType.DEBIT == paymentType ? accountType.ToString() : null;
            }
            else
            {
                pending.CardType = CardType.CREDIT;
            }

            return null;
        }

        // The stand-in reader: the card of the settings, or the card a token stands for
        private bool ReadCard(Pending pending, Action<CWSEvent> notify)
        {
            PaymentArgs args = pending.Args;
            string[] entryTypes = args.cardEntryTypes ?? new string[0];

            if (entryTypes.Contains(CardEntryType.TOKEN))
            {
                lock (m_Lock)
                {
                    pending.Gateway.Tokens.TryGetValue(args.tokenizedCardNumber ?? "", out pending.CardNumber);
                }

                pending.EntryType = "TOKEN";
            }
            else
            {
                Notify(notify, pending.ChanId, args.skipAmountOnCardEntryPrompt || pending.Base == 0 ? "Present card"
                                                   : String.Format("Present card for {0} {1}", pending.Base, pending.Currency));
                Thread.Sleep(DelayMillis);

                lock (m_Lock)
                {
                    if (pending.Cancelled)
                    {
                        return false;
                    }
                }

                // In this stub the card number always comes from the cardNumber setting, with a
                // built-in default, so every read gives the same card whatever is presented, and
                // the sleep before it is only a wait. A real reader reports the card the
                // cardholder actually presents.
                pending.CardNumber = Setting("cardNumber", DEFAULT_CARD_NUMBER);
                pending.EntryType = entryTypes.Contains(CardEntryType.MANUALLY_ENTERED) ? "KEYED"
                                  : TerminalCardholderInputMode.SWIPE_REQUIRED == m_CardholderInputMode ? "SWIPE" : "CHIP";
            }

            if (pending.CardNumber == null)
            {
                return false;
            }

            // The card's kind (credit, debit, dual or HSA) is also taken from the cardType setting
            // here, not from the card that was read, so every card read in this stub has the same
            // kind.
            pending.CardKind = Setting("cardType", CardType.CREDIT).ToUpperInvariant();
            pending.CardType = null;
            pending.Aid = null;
            Notify(notify, pending.ChanId, String.Format("Card read: {0} {1}", Scheme(pending.CardNumber), Mask(pending.CardNumber)));

            return true;
        }

        private bool WantsSignature(Pending pending)
        {
            string option = pending.Args.signatureOption ?? m_CvmSignatureOption ?? pending.Gateway.Args.signatureOption;

            return pending.Gateway.Args.handleDigitalSignature && pending.Approved.id != null && !SignatureOption.DISABLED.Equals(option)
                   && !(SignatureOption.ENABLED_MSR_ONLY.Equals(option) && "CHIP".Equals(pending.EntryType));
        }

        // The gateway's decision on a transaction whose card and amounts are known; null when it is approved
        private PaymentTransactionResults Authorize(Pending pending, Action<CWSEvent> notify)
        {
            PaymentArgs args = pending.Args;
            string type = args.transactionType;
            bool card = !TenderType.CASH.Equals(args.tenderType);
            bool ivu = pending.Gateway.Args.enableIvuExtension && !TransactionType.BALANCE_INQUIRY.Equals(type) && !ACCOUNT_VERIFICATION.Equals(type);
            long ivuStateTax = ivu ? Percent(pending.Base, 10.5) : 0;
            long ivuMunicipalTax = ivu ? Percent(pending.Base, 1) : 0;
            long total = pending.Base + (args.isTaxInclusive ? 0 : pending.Tax + ivuStateTax + ivuMunicipalTax) + pending.Tip - pending.Discount + pending.Surcharge;
            long balanceDue = 0;

            if (pending.Healthcare != null)
            {
                HealthcareAmount h = pending.Healthcare;
                long healthcare = Sum(new Money[] { h.overTheCounterAmount, h.prescriptionAmount, h.clinicAmount, h.dentalAmount, h.visionAmount, h.transitAmount });

                if (healthcare > total)
                {
                    return End(pending, "ERROR", "The healthcare amounts are over the total", notify);
                }
            }

            lock (m_Lock)
            {
                if (pending.Cancelled)
                {
                    return End(pending, "CANCELLED", null, notify);
                }

                if (s_SpendingTypes.Contains(type) || s_RefundTypes.Contains(type))
                {
                    if (total <= 0)
                    {
                        return End(pending, "ERROR", "Invalid amount", notify);
                    }

                    // In this stub every card draws on the one in-memory m_CardBalance, so all
                    // cards and transactions share the same funds. A real issuer decides on funds
                    // for the account of the card presented.
                    if (card && s_SpendingTypes.Contains(type) && total + pending.ServiceFee > m_CardBalance)
                    {
                        if (!args.partialApprovalAllowed || m_CardBalance <= pending.ServiceFee)
                        {
                            return End(pending, "DECLINED", "Insufficient funds", notify);
                        }

                        balanceDue = total + pending.ServiceFee - m_CardBalance;
                        total -= balanceDue;
                    }

                    m_CardBalance += card ? (s_RefundTypes.Contains(type) ? total : -total - pending.ServiceFee) : 0;
                }

                PaymentTransactionData data = new PaymentTransactionData();
                data.transactionType = type;
                data.tenderType = card ? TenderType.CARD : TenderType.CASH;
                data.amount = Money.Of(pending.Currency, total);
                data.note = args.note;
                data.merchantTransactionReference = args.merchantTransactionReference;
                data.invoiceNumber = args.invoiceNumber;
                data.octRefNumber = args.octRefNumber;
                data.laneNumber = args.laneNumber ?? m_LaneNumber;
                data.cardType = args.cardType ?? CardType.DEFAULT;

                if (card)
                {
                    data.maskedPan = Mask(pending.CardNumber);
                    data.cardScheme = Scheme(pending.CardNumber);
                    data.cardType = pending.CardType;
                    data.cardEntryType = pending.EntryType;
                    data.iccMode = pending.Aid != null ? "EMV" : null;
                    data.iccAid = pending.Aid;
                    data.debitAccountType = pending.DebitAccountType;
                }

                if (ACCOUNT_VERIFICATION.Equals(type))
                {
                    data.result = "APPROVAL";
                    data.approved = "yes";
                    data.authCode = NextCode();
                    pending.Approved = data;
                    return null;
                }

                Record(pending.Gateway, card ? pending.CardNumber : null, data, type, total);
                data.result = balanceDue > 0 ? "PARTIAL_APPROVAL" : "APPROVAL";
                data.authCode = Answer(pending, "VoiceReferral") ?? data.authCode;
                data.baseAmount = Money.Of(pending.Currency, pending.Base);
                data.tax = Money.Of(pending.Currency, pending.Tax);
                data.discount = Money.Of(pending.Currency, pending.Discount);
                data.gratuityAmount = pending.Tip > 0 ? Money.Of(pending.Currency, pending.Tip) : null;
                data.tipAmount = data.gratuityAmount;
                data.totalSurchargeAmount = Money.Of(pending.Currency, pending.Surcharge);
                data.creditSurcharge = data.totalSurchargeAmount;
                data.creditSurchargeStatus = pending.Surcharge > 0 ? "APPLIED" : null;

                if (card)
                {
                    // The authorization's own response (OAR) and, for Visa, its PS2000 data: indicator, transaction identifier, validation code
                    DateTime date = DateTime.ParseExact(data.date, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                    string trace = NextCode();
                    data.oarData = String.Format("{0}{1:MMddHHmmss}{2}", data.authCode, date, trace);
                    data.ps2000Data = "VISA".Equals(data.cardScheme) ? String.Format("{0}{1}{2:D3}{3:D5}{4}{5}", "KEYED".Equals(pending.EntryType) ? "V" : "A", date.Year % 10,
                                                                                      date.DayOfYear, (int)date.TimeOfDay.TotalSeconds, trace, data.id.Substring(0, 4).ToUpperInvariant()) : null;
                }

                if (balanceDue > 0)
                {
                    data.balanceDue = Money.Of(pending.Currency, balanceDue);
                    data.amountAuthorized = data.amount;
                }

                if (card && (TransactionType.BALANCE_INQUIRY.Equals(type) || balanceDue > 0))
                {
                    data.accountBalance = Money.Of(pending.Currency, m_CardBalance);
                }

                if (pending.ServiceFee > 0)
                {
                    data.serviceFeeTransactionId = Guid.NewGuid().ToString();
                    data.serviceFeeTransactionApprovalCode = NextCode();
                    data.serviceFeeTransactionDate = data.date;
                    data.serviceFeeAmount = Money.Of(pending.Currency, pending.ServiceFee);
                    data.refundedServiceFeeAmount = Money.Of(pending.Currency, 0);
                }

                if (pending.Healthcare != null)
                {
                    data.overTheCounterAmount = pending.Healthcare.overTheCounterAmount;
                    data.prescriptionAmount = pending.Healthcare.prescriptionAmount;
                    data.clinicAmount = pending.Healthcare.clinicAmount;
                    data.dentalAmount = pending.Healthcare.dentalAmount;
                    data.visionAmount = pending.Healthcare.visionAmount;
                    data.transitAmount = pending.Healthcare.transitAmount;
                }

                if (ivu)
                {
                    data.ivuControlNumber = NextCode();
                    data.ivuStateTax = Money.Of(pending.Currency, ivuStateTax);
                    data.ivuMunicipalTax = Money.Of(pending.Currency, ivuMunicipalTax);
                }

                if (args.avsFields != null)
                {
                    data.firstName = args.avsFields.cardHolderFirstName;
                    data.lastName = args.avsFields.cardHolderLastName;
                    bool address = !String.IsNullOrEmpty(args.avsFields.cardHolderAddress);
                    bool zip = !String.IsNullOrEmpty(args.avsFields.cardHolderZip ?? Answer(pending, "RequireAvsZipCode"));
                    data.avsResponse = address && zip ? "Y" : zip ? "Z" : address ? "A" : "N";
                }

                if (TransactionType.OCT_FUNDING.Equals(type))
                {
                    List<Stored> fundings = pending.Gateway.Transactions.Where(stored => TransactionType.OCT_FUNDING.Equals(stored.Data.transactionType)).ToList();
                    data.octFundingTxnCount = fundings.Count.ToString();
                    data.octFundingTxnAmount = Money.Of(pending.Currency, fundings.Sum(stored => stored.Data.amount.value));
                }

                if (card && (args.generateToken || args.addToken))
                {
                    data.tokenizedCard = String.Format("{0}{1}", m_Random.Next(10000000, 99999999) * 10000L + m_Random.Next(0, 9999), pending.CardNumber.Substring(pending.CardNumber.Length - 4));
                    data.tokenExpirationDate = DateTime.UtcNow.AddYears(3).ToString("MMyy");
                    pending.Gateway.Tokens[data.tokenizedCard] = pending.CardNumber;
                }

                pending.Approved = data;
            }

            return null;
        }

        // Records an approved transaction; its card, tender and currency are those of 'from'
        private PaymentTransactionData Record(Gateway gateway, string cardNumber, Transaction from, string type, long amount)
        {
            PaymentTransactionData data = from as PaymentTransactionData;

            if (data == null || data.id != null)
            {
                data = new PaymentTransactionData();
                data.tenderType = from.tenderType;
                data.maskedPan = from.maskedPan;
                data.cardScheme = from.cardScheme;
                data.cardType = from.cardType;
                data.cardEntryType = from.cardEntryType;
                data.iccMode = from.iccMode;
                data.iccAid = from.iccAid;
                data.amount = from.amount;
            }

            string currency = data.amount.currencyCode;
            bool card = TenderType.CARD.Equals(data.tenderType);
            bool sale = TransactionType.SALE.Equals(type);

            data.id = Guid.NewGuid().ToString();
            data.date = UtcNow();
            data.transactionType = type;
            data.amount = Money.Of(currency, amount);
            data.authCode = NextCode();
            data.result = "APPROVAL";
            data.approved = "yes";
            data.voidable = sale || TransactionType.STANDALONE_REFUND.Equals(type) || TransactionType.MONEY_TRANSFER_OCT.Equals(type) ? "Y" : "N";
            data.refundable = sale ? "Y" : "N";
            data.tipAdjustable = sale && card ? "Y" : "N";
            data.amountRefundable = Money.Of(currency, sale ? amount : 0);
            data.amountRefunded = Money.Of(currency, 0);
            data.totalSurchargeAmount = Money.Of(currency, 0);
            data.surchargeAmountRefunded = Money.Of(currency, 0);

            Stored stored = new Stored();
            stored.Data = data;
            stored.CardNumber = cardNumber;
            stored.Open = TransactionType.PRE_AUTH.Equals(type);
            gateway.Transactions.Add(stored);

            return data;
        }

        private Stored FindStored(Gateway gateway, string id)
        {
            return gateway.Transactions.FirstOrDefault(stored => stored.Data.id != null && stored.Data.id.Equals(id));
        }

        // Takes a paused transaction off its channel to go on with it
        private Pending TakePending(string paymentGatewayId, string chanId, out string error)
        {
            Pending pending;

            lock (m_Lock)
            {
                error = null;

                if (FindGateway(paymentGatewayId) == null)
                {
                    error = UnknownGateway(paymentGatewayId);
                }
                else if (chanId == null || !m_Pending.TryGetValue(chanId, out pending) || pending.Gateway.Id != paymentGatewayId)
                {
                    error = String.Format("No transaction waiting on channel {0}", chanId);
                }
                else if (pending.Busy)
                {
                    error = String.Format("The transaction on channel {0} is not waiting", chanId);
                }
                else
                {
                    pending.Busy = true;
                    return pending;
                }

                return null;
            }
        }

        private PaymentTransactionResults Pause(Pending pending, Action<CWSEvent> notify, string[] required, ExtraChargeLookupOutcome outcome)
        {
            PaymentTransactionResults results = NewPause(pending, required);
            results.m_ExtraChargeLookupOutcome = outcome;

            return Paused(results, notify);
        }

        private static PaymentTransactionResults NewPause(Pending pending, string[] required)
        {
            PaymentTransactionResults results = new PaymentTransactionResults();
            results.Completed = false;
            results.m_ChanId = pending.ChanId;
            results.m_RequiredInformation = required;
            results.StatusDetails = String.Format("Waiting for {0}", String.Join(", ", required));

            return results;
        }

        private PaymentTransactionResults Paused(PaymentTransactionResults results, Action<CWSEvent> notify)
        {
            lock (m_Lock)
            {
                Pending pending;

                if (m_Pending.TryGetValue(results.m_ChanId, out pending))
                {
                    pending.Busy = false;
                }
            }

            Notify(notify, results.m_ChanId, results.StatusDetails);

            return results;
        }

        // Ends a transaction unapproved; one that was approved already is taken back
        private PaymentTransactionResults End(Pending pending, string result, string error, Action<CWSEvent> notify)
        {
            lock (m_Lock)
            {
                m_Pending.Remove(pending.ChanId);

                PaymentTransactionData approved = pending.Approved;

                if (approved != null && approved.id != null && "yes".Equals(approved.approved))
                {
                    bool card = TenderType.CARD.Equals(approved.tenderType);
                    m_CardBalance += card && s_SpendingTypes.Contains(approved.transactionType) ? approved.amount.value + pending.ServiceFee
                                   : card && s_RefundTypes.Contains(approved.transactionType) ? -approved.amount.value : 0;
                    pending.Gateway.Transactions.RemoveAll(stored => stored.Data == approved);
                }
            }

            PaymentTransactionResults results = error == null ? Declined(pending.Args.transactionType, null) : Failed(pending.Args.transactionType, error);
            results.PaymentTransactionData.result = result;
            results.m_ChanId = pending.ChanId;
            results.StatusDetails = error ?? String.Format("Transaction {0}", result);
            Notify(notify, pending.ChanId, results.StatusDetails);

            return results;
        }

        private PaymentTransactionResults Approved(PaymentTransactionData data, Action<CWSEvent> notify, string chanId)
        {
            PaymentTransactionResults results = new PaymentTransactionResults();
            results.Completed = true;
            results.m_ChanId = chanId;
            results.PaymentTransactionData = Copy(data);
            results.StatusDetails = String.Format("{0} {1} {2} {3}", data.transactionType, data.result, data.amount.value, data.amount.currencyCode);
            Notify(notify, chanId, results.StatusDetails);

            return results;
        }

        private static PaymentTransactionResults Declined(string type, string reason)
        {
            PaymentTransactionResults results = Failed(type, reason);
            results.PaymentTransactionData.result = "DECLINED";

            return results;
        }

        private static PaymentTransactionResults Failed(string type, string error)
        {
            PaymentTransactionResults results = new PaymentTransactionResults();
            results.Completed = true;
            results.StatusDetails = error;
            results.PaymentTransactionData = new PaymentTransactionData();
            results.PaymentTransactionData.transactionType = type;
            results.PaymentTransactionData.result = "ERROR";
            results.PaymentTransactionData.approved = "no";
            results.PaymentTransactionData.amount = new Money(CurrencyCode.USD, 0);
            results.PaymentTransactionData.errors = error == null ? null : new string[] { error };

            return results;
        }

        private ExtraChargeLookupOutcome SurchargeOutcome(Pending pending, AccountInfo account)
        {
            return Outcome("SURCHARGE", account.creditSurchargePercent, Percent(pending.Base, account.creditSurchargePercent), Money.Of(pending.Currency, pending.Base));
        }

        private static ExtraChargeLookupOutcome ServiceFeeOutcome(AccountInfo account, Money baseAmount)
        {
            bool percent = ServiceFeeType.PERCENT == account.serviceFeeType;

            return Outcome("SERVICE_FEE", percent ? account.serviceFeePercent : 0,
                           percent ? Percent(baseAmount.value, account.serviceFeePercent) : account.serviceFeeAmount, baseAmount);
        }

        private static ExtraChargeLookupOutcome Outcome(string type, double percent, long extra, Money baseAmount)
        {
            ExtraChargeLookupOutcome outcome = new ExtraChargeLookupOutcome();
            outcome.allowExtraCharge = true;
            outcome.extraChargeLookupType = type;
            outcome.extraChargePercent = percent;
            outcome.baseAmount = baseAmount;
            outcome.extraChargeAmount = Money.Of(baseAmount.currencyCode, extra);
            outcome.totalAmount = Money.Of(baseAmount.currencyCode, baseAmount.value + extra);

            return outcome;
        }

        private static long Percent(long amount, double percent)
        {
            return (long)Math.Round(amount * (decimal)percent / 100m, MidpointRounding.AwayFromZero);
        }

        private static string DescribeQuickSelections(QuickSelection selections)
        {
            if (selections == null)
            {
                return "the reader's default quick selections";
            }

            return String.Join(", ", new Dictionary<string, string>[] { selections.selection1, selections.selection2, selections.selection3 }
                                     .Where(selection => selection != null)
                                     .Select(selection => String.Format("{0} {1}", selection["value"], "PERCENTAGE".Equals(selection["type"]) ? "%" : selection["currencyCode"])));
        }

        private static string Answer(Pending pending, string key)
        {
            string value;

            return pending.Answers.TryGetValue(key, out value) && !String.IsNullOrEmpty(value) ? value : null;
        }

        private static bool IsAmount(Money amount, bool aboveZero)
        {
            return amount != null && amount.m_IsWholeNumber && (aboveZero ? amount.value > 0 : amount.value >= 0);
        }

        private static bool AreAmounts(Money[] amounts)
        {
            return amounts == null || amounts.All(amount => IsAmount(amount, false));
        }

        private static long Sum(Money[] amounts)
        {
            return amounts == null ? 0 : amounts.Where(amount => amount != null).Sum(amount => amount.value);
        }

        private static string Mask(string cardNumber)
        {
            return cardNumber.Length < 10 ? cardNumber : cardNumber.Substring(0, 6) + new string('*', cardNumber.Length - 10) + cardNumber.Substring(cardNumber.Length - 4);
        }

        /// <summary>
        /// In this stub the scheme comes from the first digit alone. Real scheme detection goes by
        /// the card's number range, so some cards named AMEX, DISCOVER or UNKNOWN here would be
        /// named differently by a real reader.
        /// </summary>
        private static string Scheme(string cardNumber)
        {
            switch (cardNumber[0])
            {
                case '4':
                    return "VISA";
                case '2':
                case '5':
                    return "MASTERCARD";
                case '3':
                    return "AMEX";
                case '6':
                    return "DISCOVER";
                default:
                    return "UNKNOWN";
            }
        }
    }
}
