// Stand-in for the CWSWrapper library, and for the terminal server, card reader, printer and
// payment gateway behind it: it connects to nothing and keeps its state in memory. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CWSWrapper
{
    // Transaction search, receipts, the stand-in printer and the reader's TLV tags
    public partial class CWS
    {
        private const int PRINTER_WIDTH = 46;

        private readonly Dictionary<string, string> m_TlvTags = new Dictionary<string, string>();

        public void StartTransactionSearch(TransactionSearchArgs args, Action<CWSEvent> notify, Action<TransactionSearchResults> complete)
        {
            RunAsync(() => TransactionSearch(args, notify), complete);
        }

        public TransactionSearchResults TransactionSearch(TransactionSearchArgs args, Action<CWSEvent> notify)
        {
            TransactionSearchResults results = new TransactionSearchResults();
            results.Completed = true;
            results.m_Data = new TransactionSearchData();
            Gateway gateway = FindGateway(args.paymentGatewayId);
            DateTime begin = DateTime.MinValue;
            DateTime end = DateTime.MaxValue;

            if (gateway == null
                || (!String.IsNullOrEmpty(args.beginDate) && !DateTime.TryParseExact(args.beginDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out begin))
                || (!String.IsNullOrEmpty(args.endDate) && !DateTime.TryParseExact(args.endDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out end)))
            {
                results.StatusDetails = gateway == null ? UnknownGateway(args.paymentGatewayId) : "Invalid date: yyyyMMdd expected";
                results.m_Data.status = "ERROR";
                results.m_Data.messages = new string[] { results.StatusDetails };
                return results;
            }

            List<Stored> found;

            lock (m_Lock)
            {
                IEnumerable<Stored> all = gateway.Transactions.AsEnumerable().Reverse();

                if (!String.IsNullOrEmpty(args.transId))
                {
                    found = all.Where(stored => args.transId.Equals(stored.Data.id) && (String.IsNullOrEmpty(args.utcDate) || args.utcDate.Equals(stored.Data.date))).ToList();
                }
                else
                {
                    found = all.Where(stored => (String.IsNullOrEmpty(args.creditCard) || args.creditCard.Equals(stored.CardNumber))
                                                && (String.IsNullOrEmpty(args.first6CC) || (stored.CardNumber != null && stored.Data.maskedPan.StartsWith(args.first6CC)))
                                                && (String.IsNullOrEmpty(args.last4CC) || (stored.CardNumber != null && stored.Data.maskedPan.EndsWith(args.last4CC)))
                                                && (String.IsNullOrEmpty(args.note) || (stored.Data.note != null && stored.Data.note.Contains(args.note)))
                                                && (String.IsNullOrEmpty(args.merchantTransactionReference) || args.merchantTransactionReference.Equals(stored.Data.merchantTransactionReference))
                                                && LocalDay(stored.Data.date) >= begin && LocalDay(stored.Data.date) <= end).ToList();
                }

                results.m_Data.transactions = found.Select(stored => (Transaction)Copy(stored.Data)).ToArray();
            }

            results.m_Data.status = "SUCCESS";
            results.m_Data.messages = new string[] { String.Format("{0} transaction(s) found", found.Count) };
            results.StatusDetails = results.m_Data.messages[0];
            Notify(notify, null, results.StatusDetails);

            return results;
        }

        private static DateTime LocalDay(string utcDate)
        {
            return DateTime.Parse(utcDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).ToLocalTime().Date;
        }

        public void StartPrintPaymentReceipt(PrintPaymentArgs args, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => PrintPaymentReceipt(args, notify), complete);
        }

        public PaymentTransactionResults PrintPaymentReceipt(PrintPaymentArgs args, Action<CWSEvent> notify)
        {
            string error;
            Stored stored = ReceiptTransaction(args.paymentGatewayId, args.transactionId, out error);

            if (stored == null)
            {
                return Failed(null, error);
            }

            string receipt = Receipt(stored.Data, args.accountInfo, args.receiptTerms, args.currencyFormatPattern);
            Notify(notify, null, String.Format("Printing the receipt of {0}", stored.Data.id));

            return Done(receipt);
        }

        public void StartFilePaymentReceipt(PrintPaymentArgs args, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => FilePaymentReceipt(args, notify), complete);
        }

        public PaymentTransactionResults FilePaymentReceipt(PrintPaymentArgs args, Action<CWSEvent> notify)
        {
            string error;
            Stored stored = ReceiptTransaction(args.paymentGatewayId, args.transactionId, out error);

            if (stored == null)
            {
                return Failed(null, error);
            }

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, String.Format("receipt-{0}.txt", stored.Data.id));

            try
            {
                File.WriteAllText(path, Receipt(stored.Data, args.accountInfo, args.receiptTerms, args.currencyFormatPattern));
            }
            catch (Exception e)
            {
                return Failed(null, String.Format("Cannot write {0}: {1}", path, e.Message));
            }

            Notify(notify, null, String.Format("Receipt saved to {0}", path));

            return Done(String.Format("Receipt saved to {0}", path));
        }

        public void StartEmailPaymentReceipt(EmailPaymentArgs args, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => EmailPaymentReceipt(args, notify), complete);
        }

        public PaymentTransactionResults EmailPaymentReceipt(EmailPaymentArgs args, Action<CWSEvent> notify)
        {
            if (args.emailAddress == null || !args.emailAddress.Contains("@"))
            {
                return Failed(null, String.Format("Invalid email address {0}", args.emailAddress));
            }

            string error;
            Stored stored = ReceiptTransaction(args.paymentGatewayId, null, out error);

            if (stored == null)
            {
                return Failed(null, error);
            }

            string outbox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outbox");
            string path = Path.Combine(outbox, String.Format("{0:yyyyMMddHHmmssfff}-{1}.eml", DateTime.UtcNow, stored.Data.id));
            StringBuilder message = new StringBuilder();
            message.AppendLine(String.Format("From: {0}", args.accountInfo != null ? args.accountInfo.businessEmail : null));
            message.AppendLine(String.Format("To: {0}", args.emailAddress));
            message.AppendLine(String.Format("Subject: Receipt {0}", stored.Data.id));
            message.AppendLine();
            message.Append(Receipt(stored.Data, args.accountInfo, args.receiptTerms, null));

            try
            {
                Directory.CreateDirectory(outbox);
                File.WriteAllText(path, message.ToString());
            }
            catch (Exception e)
            {
                return Failed(null, String.Format("Cannot write {0}: {1}", path, e.Message));
            }

            Notify(notify, null, String.Format("Receipt emailed to {0}", args.emailAddress));

            return Done(String.Format("Receipt emailed to {0}{1}: {2}", args.emailAddress, args.saveEmail ? " (address saved)" : "", path));
        }

        public void StartPrintReceipt(string text, string printerName, Action<CWSEvent> notify, Action<PrintReceiptResults> complete)
        {
            RunAsync(() => PrintReceipt(text, printerName, notify), complete);
        }

        // Prints PrintControl markup: alignment by padding, bold and big dropped, images and signatures as a marker line
        public PrintReceiptResults PrintReceipt(string text, string printerName, Action<CWSEvent> notify)
        {
            string printable = Regex.Replace(text ?? "", Regex.Escape(PrintControl.BASE64) + ".*?" + Regex.Escape(PrintControl.BASE64), "[image]", RegexOptions.Singleline);
            printable = Regex.Replace(printable, Regex.Escape(PrintControl.SIGBIN) + ".*?" + Regex.Escape(PrintControl.SIGBIN), "[signature]", RegexOptions.Singleline);
            string[] alignments = { PrintControl.LEFT, PrintControl.CENTER, PrintControl.RIGHT };
            string alignment = PrintControl.LEFT;
            StringBuilder output = new StringBuilder();

            foreach (string line in printable.Split(new string[] { PrintControl.NEWLINE }, StringSplitOptions.None))
            {
                string plain = line;

                foreach (string tag in alignments.Where(tag => line.Contains(tag)).OrderBy(tag => line.LastIndexOf(tag)))
                {
                    alignment = tag;
                }

                foreach (string tag in alignments.Concat(new string[] { PrintControl.BOLD_ON, PrintControl.BOLD_OFF, PrintControl.BIG_ON, PrintControl.BIG_OFF }))
                {
                    plain = plain.Replace(tag, "");
                }

                output.AppendLine(plain.Length == 0 || PrintControl.LEFT == alignment ? plain
                                  : plain.PadLeft(PrintControl.CENTER == alignment ? (PRINTER_WIDTH + plain.Length) / 2 : PRINTER_WIDTH));
            }

            PrintReceiptResults results = new PrintReceiptResults();
            results.Completed = true;
            results.StatusDetails = output.ToString();
            Notify(notify, null, String.Format("Printed {0} lines on {1}", output.ToString().Count(c => c == '\n'), printerName ?? "the receipt printer"));

            return results;
        }

        public void StartTLVUpdate(TLVArgs args, Action<CWSEvent> notify, Action<PaymentTransactionResults> complete)
        {
            RunAsync(() => TLVUpdate(args, notify), complete);
        }

        public PaymentTransactionResults TLVUpdate(TLVArgs args, Action<CWSEvent> notify)
        {
            if (FindGateway(args.paymentGatewayId) == null)
            {
                return Failed(null, UnknownGateway(args.paymentGatewayId));
            }

            if (args.tlvList == null || args.tlvList.Count == 0)
            {
                return Failed(null, "No TLV tags to update");
            }

            lock (m_Lock)
            {
                foreach (KeyValuePair<string, string> tag in args.tlvList)
                {
                    m_TlvTags[tag.Key] = tag.Value;
                }
            }

            string details = String.Format("TLV tags updated: {0}", String.Join(", ", args.tlvList.Keys));
            Notify(notify, null, details);

            return Done(details);
        }

        // The transaction named, else the latest
        private Stored ReceiptTransaction(string paymentGatewayId, string transactionId, out string error)
        {
            Gateway gateway = FindGateway(paymentGatewayId);
            Stored stored = null;

            lock (m_Lock)
            {
                if (gateway != null)
                {
                    stored = String.IsNullOrEmpty(transactionId) ? gateway.Transactions.LastOrDefault() : FindStored(gateway, transactionId);
                }
            }

            error = gateway == null ? UnknownGateway(paymentGatewayId) : String.Format("No transaction {0} to print", transactionId);

            return stored;
        }

        private static string Receipt(PaymentTransactionData data, AccountInfo account, Dictionary<string, string> terms, string currencyFormatPattern)
        {
            StringBuilder receipt = new StringBuilder();

            if (account != null)
            {
                foreach (string line in new string[] { account.name, account.address1, String.Join(" ", new string[] { account.city, account.stateProvince, account.postalCode }.Where(part => !String.IsNullOrEmpty(part))) })
                {
                    if (!String.IsNullOrEmpty(line))
                    {
                        receipt.AppendLine(line);
                    }
                }
            }

            receipt.AppendLine(data.date);
            receipt.AppendLine(Term(terms, data.transactionType));
            receipt.AppendLine(TenderType.CARD.Equals(data.tenderType) ? String.Format("{0} {1}", Term(terms, "CARD"), data.maskedPan) : Term(terms, data.tenderType));

            foreach (KeyValuePair<string, Money> line in new Dictionary<string, Money> { { "SUBTOTAL", data.baseAmount }, { "TAX", data.tax }, { "GRATUITY", data.gratuityAmount },
                                                                                           { "DISCOUNT", data.discount }, { "TOTAL", data.amount } })
            {
                if (line.Value != null && (line.Value.value != 0 || "TOTAL".Equals(line.Key)))
                {
                    decimal amount = line.Value.value / 100m;
                    receipt.AppendLine(String.Format("{0,-20}{1,26}", Term(terms, line.Key), amount.ToString(currencyFormatPattern ?? "0.00", CultureInfo.InvariantCulture)));
                }
            }

            receipt.AppendLine(String.Format("{0} {1}", data.result, data.authCode));
            receipt.AppendLine(data.id);

            return receipt.ToString();
        }

        private static string Term(Dictionary<string, string> terms, string key)
        {
            string term;

            return terms != null && key != null && terms.TryGetValue(key, out term) ? term : key;
        }

        private static PaymentTransactionResults Done(string details)
        {
            PaymentTransactionResults results = new PaymentTransactionResults();
            results.Completed = true;
            results.StatusDetails = details;

            return results;
        }
    }
}
