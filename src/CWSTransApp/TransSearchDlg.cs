/*
 * Lets an operator search past card transactions through the CWS wrapper and pick one for a
 * follow-up action, then hands that choice back to whoever opened the dialog. A search click
 * builds TransactionSearchArgs from the card-number mode, the date pickers and the text boxes. It
 * calls TransactionSearch under a wait cursor and maps each returned Transaction into a LocalTran
 * row bound to the list view. Selecting a row enables the action buttons. An action button sets
 * one m_Do flag, copies the row's fields through closeDlg and closes the dialog with DialogResult
 * true, after which the caller reads the result through the public Do and get methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CWSWrapper;

namespace CWSTransApp
{
    /// <summary>
    /// Flat row object that the results list view binds to, one per non-null Transaction in a
    /// search result. Money values are minor units from getAmountInMinorUnits. The long amounts
    /// fall back to 0 when the source amount is absent, while string amounts such as Tax, Tip and
    /// the IVU taxes hold the literal text "null" in that case.
    /// </summary>
    public class LocalTran {
        // data binding fields
        // binding field names must match the names from CWS TransactionSearchResults

	    public string Id { get; set; }

	    public string TranType { get; set; }

        public string Tender { get; set; }

        public string CardEntryType { get; set; }

        public string CardType { get; set; }

        public string MaskedPan { get; set; }

        /// <summary>
        /// Passed back as utcDate when ShowOrPrint re-queries a single transaction, so it must stay
        /// exactly as the server returned it.
        /// </summary>
        public string Date { get; set; }

        public long Amount { get; set; }

        /// <summary>
        /// Minor units, for example 1050 for an amount of 10.50 in a two-decimal currency; closeDlg
        /// turns it into text for getRefundableAmount.
        /// </summary>
        public long AmountRefundable { get; set; }

        public long AmountRefunded { get; set; }

        public long SurchargeAmount { get; set; }

        public long SurchargeAmountRefunded { get; set; }

        public string AuthCode { get; set; }

        public string Card { get; set; }

        public string Currency { get; set; }

        public string Tip { get; set; }

        public string Tax { get; set; }

        public string Result { get; set; }

        /// <summary>
        /// Raw server text; convertYesOrNoToBoolean treats only "y" in either case as true, and
        /// that decides whether the matching button is enabled.
        /// </summary>
        public string Voidable { get; set; }

        public string TipAdjustable { get; set; }

        public string Refundable { get; set; }

        public string InvoiceNum { get; set; }

        public string LaneNum { get; set; }

        public string OarData { get; set; }

        public string Ps2000Data { get; set; }

        public long OtcAmount { get; set; }

        public long PrescriptionAmount { get; set; }

        public long ClinicAmount { get; set; }

        public long DentalAmount { get; set; }

        public long VisionAmount { get; set; }

        public long TransitAmount { get; set; }

        public string IvuControlNumber { get; set; }

        public string IvuMunicipalTax { get; set; }

        public string IvuStateTax { get; set; }

        /// <summary>
        /// Only the id is always copied; the other service-fee fields stay null unless the id is
        /// non-empty.
        /// </summary>
        public string ServiceFeeTxnId { get; set; }

        public string ServiceFeeTxnApprovalCode { get; set; }

        public string ServiceFeeTxnDate { get; set; }

        public string ServiceFeeTxnAmount { get; set; }

        public string ServiceFeeTxnRefundedAmount { get; set; }
    }

    /// <summary>
    /// Shows the wait cursor for the life of a using block. The constructor saves the current
    /// Mouse.OverrideCursor, which may be null for no override, and Dispose restores it, so the
    /// cursor comes back even when the wrapped call throws.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;

        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }

        #endregion
    }

    public partial class TransSearchDlg : Window
    {
        /// <summary>
        /// Card-number search mode; the three radio handlers keep exactly one of these true, and
        /// b_Search_Click checks complete first, then last4, then first6.
        /// </summary>
        private bool last4;
        private bool first6;
        private bool complete;
        public static readonly string CLOSE_REFUND = "Refund";
        public static readonly string CLOSE_DELETE = "Delete";
        public static readonly string CLOSE_COMPLETE = "Complete";

        // State
        private CWS m_CWS;
        /// <summary>
        /// Sent as paymentGatewayId on both the list search and the single-transaction re-query.
        /// </summary>
        private string m_PaymentGatewayId;
        /// <summary>
        /// Action flags; a button handler sets at most one before the dialog closes, and nothing
        /// clears them, so they are only meaningful after ShowDialog returns.
        /// </summary>
        private bool m_DoRefund;
        private bool m_DoDelete;
        private bool m_DoPrint;
        private bool m_DoComplete;
        private bool m_DoIncrement;
        private bool m_DoVoid;
        private bool m_DoTipAdjust;
        private bool m_DoCustomPrint;
        /// <summary>
        /// Snapshot of the selected row and of the amount, note and tip boxes, filled by closeDlg
        /// just before closing; null until then.
        /// </summary>
        private String m_OrigTransId;
        private String m_OrigTender;
        private String m_OrigCurrency;
        private String m_OrigCardType;
        private String m_OrigAmount;
        /// <summary>
        /// Row amount minus total surcharge as text, for example 1050 - 50 gives "1000"; it equals
        /// the full amount when there is no surcharge, because SurchargeAmount then defaults to 0.
        /// </summary>
        private String m_AmountMinusSurcharge;
        private String m_RefundableAmount;
        private String m_OrigTax;
        private String m_OrigTip;
        private String m_OrigDate;
        private String m_Note;
        private String m_PreAuthAmount;
        private String m_TipAmount;
        private String m_OarData;
        private String m_Ps2000Data;
        /// <summary>
        /// Count of non-null transactions from the last search that returned data; every action
        /// handler treats zero as having nothing to act on.
        /// </summary>
        private int m_ResultCount;
        /// <summary>
        /// Full Transaction fetched by the custom-print re-query; set only by b_CustomPrint_Click.
        /// </summary>
        private Transaction m_PrintTran;

        //-------------------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        //-------------------------------------------------------------------------------
        public TransSearchDlg(CWS cws, String backendid)
        {
            // Must run first, because every line below touches controls declared in XAML.
            InitializeComponent();

            m_CWS = cws;
            m_PaymentGatewayId = backendid;
            // Pre-fills the card box and selects last-4 mode so a first search needs no typing.
            tb_CreditCard.Text = "6919";
            rb_Last4.IsChecked = true;
            rb_Complete.IsChecked = false;
            rb_First6.IsChecked = false;
            last4 = true;
            first6 = false;
            complete = false;

            // With no results yet, handleButtons disables every action button.
            m_ResultCount = 0;

            handleButtons();

            // Both pickers default to today, so an unchanged search covers only the current day.
            dp_StartDate.SelectedDate = System.DateTime.Today;
            dp_EndDate.SelectedDate = System.DateTime.Today;
        }

        /// <summary>
        /// Each radio handler unchecks the other two and rewrites all three flags, which keeps the
        /// search mode exclusive.
        /// </summary>
        private void rb_First6_Checked(object sender, RoutedEventArgs e)
        {
            rb_Complete.IsChecked = false;
            rb_Last4.IsChecked = false;
            last4 = false;
            first6 = true;
            complete = false;
        }

        private void rb_Last4_Checked(object sender, RoutedEventArgs e)
        {
            rb_Complete.IsChecked = false;
            rb_First6.IsChecked = false;
            last4 = true;
            first6 = false;
            complete = false;
        }

        private void rb_Complete_Checked(object sender, RoutedEventArgs e)
        {
            rb_First6.IsChecked = false;
            rb_Last4.IsChecked = false;
            last4 = false;
            first6 = false;
            complete = true;
        }

        /// <summary>
        /// Binds an empty list so rows from the previous search disappear before the new one runs.
        /// </summary>
        private void clearResults()
        {
            List<LocalTran> results = new List<LocalTran>();
            lv_Results.ItemsSource = results;
        }

        /// <summary>
        /// Builds the search, runs it synchronously on the UI thread under a wait cursor, and fills
        /// the list and the status label from the result.
        /// </summary>
        private void b_Search_Click(object sender, RoutedEventArgs e)
        {
            clearResults();

            TransactionSearchArgs tsa = new TransactionSearchArgs();
            tsa.paymentGatewayId = m_PaymentGatewayId;
            // Only one card field is filled, by mode priority; the same text box feeds whichever
            // field is chosen.
            if (complete)
            {
                tsa.creditCard = tb_CreditCard.Text;
            }
            else if (last4)
            {
                tsa.last4CC = tb_CreditCard.Text;
            }
            else if (first6)
            {
                tsa.first6CC = tb_CreditCard.Text;
            }
            // A cleared picker leaves that date unset; selected dates go out as eight-digit year,
            // month, day strings.
            if (dp_StartDate.SelectedDate != null)
            {
                tsa.beginDate = ((DateTime)dp_StartDate.SelectedDate).ToString("yyyyMMdd");
            }
            if (dp_EndDate.SelectedDate != null)
            {
                tsa.endDate = ((DateTime)dp_EndDate.SelectedDate).ToString("yyyyMMdd");
            }
            // Note and merchant reference are always sent, as empty strings when their boxes are
            // blank.
            tsa.note = tb_SearchNote.Text;
            tsa.merchantTransactionReference = tb_SearchMTR.Text;

            TransactionSearchResults results;
            using (new WaitCursor())
            {
                results = m_CWS.TransactionSearch(tsa, null);
            }

            StringBuilder sb = new StringBuilder();

            if (results != null)
            {
                TransactionSearchData resultsData = results.getTransactionSearchData();
                if (resultsData != null)
                {
                    // The count resets only when data came back, so it reflects the latest search
                    // that returned data.
                    m_ResultCount = 0;
                    CWSWrapper.Transaction[] trans = resultsData.transactions;
                    if (trans != null)
                    {
                        List<LocalTran> tranlist = new List<LocalTran>();
                        foreach (CWSWrapper.Transaction tran in trans)
                        {
                            // Null entries are skipped and not counted, so the item count matches
                            // the rows shown.
                            if (tran != null)
                            {
                                m_ResultCount++;
                                LocalTran t = new LocalTran
                                {
                                    Id = tran.id,
                                    TranType = tran.transactionType,
                                    Tender = tran.tenderType,
                                    CardEntryType = tran.cardEntryType,
                                    CardType = tran.cardType,
                                    MaskedPan = tran.maskedPan,
                                    Date = tran.date,
                                    Amount = tran.amount.getAmountInMinorUnits(),
                                    AuthCode = tran.authCode,
                                    Result = tran.result,
                                    Currency = tran.amount.currencyCode,
                                    Voidable = tran.voidable,
                                    TipAdjustable = tran.tipAdjustable,
                                    Refundable = tran.refundable,
                                    Tax = (tran.tax == null ? "null" : tran.tax.getAmountInMinorUnits().ToString()),
                                    Tip = (tran.gratuityAmount == null ? "null" : tran.gratuityAmount.getAmountInMinorUnits().ToString()),
                                    InvoiceNum = tran.invoiceNumber,
                                    LaneNum = tran.laneNumber,
                                    OarData = tran.oarData,
                                    Ps2000Data = tran.ps2000Data,
                                    IvuControlNumber = tran.ivuControlNumber,
                                    IvuMunicipalTax = (tran.ivuMunicipalTax == null ? "null" : tran.ivuMunicipalTax.getAmountInMinorUnits().ToString()),
                                    IvuStateTax = (tran.ivuStateTax == null ? "null" : tran.ivuStateTax.getAmountInMinorUnits().ToString())
                                };

                                // Optional amounts default to 0 so the long properties always have
                                // a value for binding and for the surcharge subtraction in
                                // closeDlg.
                                t.AmountRefundable = tran.amountRefundable != null ? tran.amountRefundable.getAmountInMinorUnits() : 0;
                                t.AmountRefunded = tran.amountRefunded != null ? tran.amountRefunded.getAmountInMinorUnits() : 0;
                                t.SurchargeAmount = tran.totalSurchargeAmount != null ? tran.totalSurchargeAmount.getAmountInMinorUnits() : 0;
                                t.SurchargeAmountRefunded =  tran.surchargeAmountRefunded != null ? tran.surchargeAmountRefunded.getAmountInMinorUnits() : 0;

                                t.ServiceFeeTxnId = tran.serviceFeeTransactionId;
                                // Service-fee details are read only when a service-fee id exists.
                                if (!string.IsNullOrEmpty(t.ServiceFeeTxnId))
                                {
                                    t.ServiceFeeTxnApprovalCode = tran.serviceFeeTransactionApprovalCode;
                                    t.ServiceFeeTxnDate = tran.serviceFeeTransactionDate;
                                    t.ServiceFeeTxnAmount = tran.serviceFeeAmount.getAmountInMinorUnits().ToString();
                                    t.ServiceFeeTxnRefundedAmount = tran.refundedServiceFeeAmount == null ? "null" : tran.refundedServiceFeeAmount.getAmountInMinorUnits().ToString();
                                }

                                // Category amounts default to 0 when absent, like the refund and
                                // surcharge amounts above.
                                t.OtcAmount = tran.overTheCounterAmount != null ? tran.overTheCounterAmount.getAmountInMinorUnits() : 0;
                                t.PrescriptionAmount = tran.prescriptionAmount != null ? tran.prescriptionAmount.getAmountInMinorUnits() : 0;
                                t.ClinicAmount = tran.clinicAmount != null ? tran.clinicAmount.getAmountInMinorUnits() : 0;
                                t.DentalAmount = tran.dentalAmount != null ? tran.dentalAmount.getAmountInMinorUnits() : 0;
                                t.VisionAmount = tran.visionAmount != null ? tran.visionAmount.getAmountInMinorUnits() : 0;
                                t.TransitAmount = tran.transitAmount != null ? tran.transitAmount.getAmountInMinorUnits() : 0;

                                tranlist.Add(t);
                            }
                        }
                        // Replaces the list only when the transactions array exists; otherwise the
                        // empty list from clearResults stays bound.
                        lv_Results.ItemsSource = tranlist;
                    }

                    // Status line is the status, the count, then each message, for example status
                    // OK, two rows and one message x give "OK, 2 items, x".
                    sb.Append(resultsData.status);
                    sb.Append(string.Format(", {0} items", m_ResultCount));
                    string[] messages = resultsData.messages;
                    if (messages != null)
                    {
                        foreach (string message in messages)
                        {
                            sb.Append(", ");
                            sb.Append(message);
                        }
                    }
                }
                else
                {
                    // Results came back without data; the list stays empty and m_ResultCount keeps
                    // its previous value.
                    sb.Append("****** No TransactionSearchData! ******");
                }
            }
            else
            {
                sb.Append("****** No TransactionSearchResults! ******");
            }

            l_Message.Content = sb.ToString();
        }

        /// <summary>
        /// Sets the status label through Dispatcher.Invoke so it can be called from a non-UI
        /// thread; Invoke blocks that caller until the label is updated.
        /// </summary>
        private void Log(String msg)
        {
            this.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        l_Message.Content = msg;
                    }));
        }

        /// <summary>
        /// Serializes the whole Transaction with JsonHandler and shows it in a message box, which
        /// gives more fields than the LocalTran row holds.
        /// </summary>
        private void ShowSearchResult(CWSWrapper.Transaction tran)
        {
            string tranString = new JsonHandler().Serialize(tran);

            MessageBox.Show(tranString, "INFO");
        }
               
        private void b_Info_Click(object sender, RoutedEventArgs e)
        {
            ShowOrPrint(true);
        }

        /// <summary>
        /// Re-queries the server for the selected row's full Transaction. With show true it
        /// displays the Transaction and returns null; with show false it returns it without
        /// display. Any failure leaves a reason in the status label and returns null.
        /// </summary>
        private CWSWrapper.Transaction ShowOrPrint(bool show)
        {
            CWSWrapper.Transaction searchedTran = null;

            StringBuilder sb = new StringBuilder();

            // Same selection guard the action buttons use: results exist and at least one row is
            // selected.
            if (0 < m_ResultCount && (lv_Results.SelectedItems != null) && (0 < lv_Results.SelectedItems.Count))
            {
                LocalTran tran = (LocalTran)lv_Results.SelectedItems[0];

                TransactionSearchArgs tsa = new TransactionSearchArgs();
                tsa.paymentGatewayId = m_PaymentGatewayId;
                // Looks the transaction up by its id together with the row's Date as utcDate,
                // instead of reusing the trimmed LocalTran.
                tsa.transId = tran.Id;
                tsa.utcDate = tran.Date;

                TransactionSearchResults results;
                using (new WaitCursor())
                {
                    results = m_CWS.TransactionSearch(tsa, null);
                }
                TransactionSearchData resultsData = results != null ? results.getTransactionSearchData() : null;

                if (resultsData != null)
                {
                    CWSWrapper.Transaction[] trans = resultsData.transactions;

                    // Only the first returned transaction is used, even if the lookup matches
                    // several.
                    if (trans != null && trans.Length > 0)
                    {
                        if (show)
                        {
                            ShowSearchResult(trans[0]);
                        }
                        else
                        {
                            searchedTran = trans[0];
                        }
                    }
                    else
                    {
                        sb.Append("****** No Transactions ******");
                    }
                }
                else
                {
                    sb.Append("****** No TransactionSearchData ******");
                }
            }
            else
            {
                sb.Append("****** No transaction selected ******");
            }

            // On success sb is empty, so this clears the status label; on failure it shows the
            // reason.
            l_Message.Content = sb.ToString();

            return searchedTran;
        }

        /// <summary>
        /// Copies the first selected row and the amount, note and tip boxes into the m_Orig fields,
        /// then sets DialogResult true and closes. Callers must have confirmed a selection, since
        /// SelectedItems[0] is read directly.
        /// </summary>
        private void closeDlg()
        {
            LocalTran tran = (LocalTran)lv_Results.SelectedItems[0];
            m_OrigTransId = tran.Id;
            m_OrigDate = tran.Date;
            m_OrigTender = tran.Tender;
            m_OrigCardType = tran.CardType;
            m_OrigCurrency = tran.Currency;
            // Minor units as text, for example "1050".
            m_OrigAmount = tran.Amount.ToString();
            m_AmountMinusSurcharge = (tran.Amount - tran.SurchargeAmount).ToString();
            m_RefundableAmount = tran.AmountRefundable.ToString();
            // Tip and Tax may be the literal text "null" when the server sent no value.
            m_OrigTip = tran.Tip;
            m_OrigTax = tran.Tax;
            // Text boxes are copied exactly as typed; the caller receives them as strings.
            m_PreAuthAmount = tb_Amount.Text;
            m_Note = tb_Note.Text;
            m_TipAmount = tb_TipAmount.Text;
            m_OarData = tran.OarData;
            m_Ps2000Data = tran.Ps2000Data;

            DialogResult = true;

            this.Close();
        }

        /// <summary>
        /// The pattern shared by the action buttons: check for a selection, set that action's flag,
        /// then closeDlg; otherwise keep the dialog open and report.
        /// </summary>
        private void b_Refund_Click(object sender, RoutedEventArgs e)
        {
            if (0 < m_ResultCount && (lv_Results.SelectedItems != null) && (0 < lv_Results.SelectedItems.Count))
            {
                m_DoRefund = true;
                closeDlg();
            }
            else
            {
                MessageBox.Show("No transaction selected", "INFO");
            }
        }

        private void b_TipAdjust_Click(object sender, RoutedEventArgs e)
        {
            if (0 < m_ResultCount && (lv_Results.SelectedItems != null) && (0 < lv_Results.SelectedItems.Count))
            {
                // Trim(' ') strips only spaces, so a box with a tab or other whitespace passes
                // this check.
                if (string.IsNullOrEmpty(tb_TipAmount.Text.Trim(' ')))
                {
                    MessageBox.Show("No tip amount entered", "INFO");
                    return;
                }

                m_DoTipAdjust = true;
                closeDlg();
            }
            else
            {
                MessageBox.Show("No transaction selected", "INFO");
            }
        }

        /// <summary>
        /// Results for the caller after the dialog closes; each flag stays false unless its button
        /// ran closeDlg.
        /// </summary>
        public bool DoRefund()
        {
            return m_DoRefund;
        }

        public bool DoTipAdjust()
        {
            return m_DoTipAdjust;
        }

        public bool DoPreAuthDelete()
        {
            return m_DoDelete;
        }

        public bool DoPrint()
        {
            return m_DoPrint;
        }

        public bool DoPreAuthIncrement()
        {
            return m_DoIncrement;
        }

        public bool DoPreAuthComplete()
        {
            return m_DoComplete;
        }

        public bool DoVoid()
        {
            return m_DoVoid;
        }

        public bool DoCustomPrint()
        {
            return m_DoCustomPrint;
        }

        /// <summary>
        /// Values captured by closeDlg; all are null if the dialog closed any other way.
        /// </summary>
        public String getOrigTransId()
        {
            return m_OrigTransId;
        }

        public String getOrigDate()
        {
            return m_OrigDate;
        }

        public String getOrigTender()
        {
            return m_OrigTender;
        }

        /// <summary>
        /// Set only by the custom-print path; null for every other action.
        /// </summary>
        public Transaction getPrintTran()
        {
            return m_PrintTran;
        }

        public String getOrigCardType()
        {
            return m_OrigCardType;
        }

        public String getOrigCurrency()
        {
            return m_OrigCurrency;
        }

        /// <summary>
        /// Minor-unit text, "0" when the server sent no refundable amount.
        /// </summary>
        public String getRefundableAmount()
        {
            return m_RefundableAmount;
        }

        public String getOrigAmount()
        {
            return m_OrigAmount;
        }

        /// <summary>
        /// See m_AmountMinusSurcharge for how the value is derived.
        /// </summary>
        public String getOrigAmountMinusSurcharge()
        {
            return m_AmountMinusSurcharge;
        }

        public String getOrigTax()
        {
            return m_OrigTax;
        }

        public String getOrigTip()
        {
            return m_OrigTip;
        }

        public String getNote()
        {
            return m_Note;
        }

        public String getPreAuthAmount()
        {
            return m_PreAuthAmount;
        }

        public String getTipAmount()
        {
            return m_TipAmount;
        }

        public String getOarData()
        {
            return m_OarData;
        }

        public String getPs2000Data()
        {
            return m_Ps2000Data;
        }

        /// <summary>
        /// Enables the action buttons to match the current selection. Refund, Void and Tip Adjust
        /// follow the row's own y/n fields, while Print, Info, Custom Print and the three pre-auth
        /// buttons are enabled for any selected row.
        /// </summary>
        private void handleButtons()
        {
            if (0 < m_ResultCount && (lv_Results.SelectedItems != null) && (0 < lv_Results.SelectedItems.Count))
            {

                b_Print.IsEnabled = true;

                LocalTran tran = (LocalTran)lv_Results.SelectedItems[0];

                b_Refund.IsEnabled = convertYesOrNoToBoolean(tran.Refundable);

                b_PreAuthIncrement.IsEnabled = true;
                b_PreAuthComplete.IsEnabled = true;
                b_PreAuthDelete.IsEnabled = true;
                
                b_Void.IsEnabled = convertYesOrNoToBoolean(tran.Voidable);
                b_Info.IsEnabled = true;
                b_CustomPrint.IsEnabled = true;
                b_TipAdjust.IsEnabled = convertYesOrNoToBoolean(tran.TipAdjustable);
            }
            else
            {
                b_Print.IsEnabled = false;
                b_Refund.IsEnabled = false;
                b_PreAuthIncrement.IsEnabled = false;
                b_PreAuthComplete.IsEnabled = false;
                b_PreAuthDelete.IsEnabled = false;
                b_Void.IsEnabled = false;
                b_Info.IsEnabled = false;
                b_CustomPrint.IsEnabled = false;
                b_TipAdjust.IsEnabled = false;
            }
        }

        /// <summary>
        /// Runs on every selection change, including when a new search rebinds the list.
        /// </summary>
        private void lv_Results_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            handleButtons();
        }

        /// <summary>
        /// Case-insensitive: "y" or "Y" gives true, and "n" or any other text gives false.
        /// </summary>
        private Boolean convertYesOrNoToBoolean(String yesOrNoValue)
        {
            yesOrNoValue = yesOrNoValue.ToLower();
            Boolean result = false;
            switch (yesOrNoValue)
            {
                case "y":
                    result = true;
                    break;
                case "n":
                    result = false;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Closes with the print flag and the row snapshot; no server call happens here, unlike
        /// custom print.
        /// </summary>
        private void b_Print_Click(object sender, RoutedEventArgs e)
        {
            if (0 < m_ResultCount && (lv_Results.SelectedItems != null) && (0 < lv_Results.SelectedItems.Count))
            {
                m_DoPrint = true;
                closeDlg();
            }
            else
            {
                MessageBox.Show("No transaction selected", "INFO");
            }
        }

        /// <summary>
        /// Closes with the increment flag; the new amount is whatever closeDlg reads from
        /// tb_Amount.
        /// </summary>
        private void b_PreAuthIncrement_Click(object sender, RoutedEventArgs e)
        {
            if (0 < m_ResultCount && (lv_Results.SelectedItems != null) && (0 < lv_Results.SelectedItems.Count))
            {
                m_DoIncrement = true;
                closeDlg();
            }
            else
            {
                MessageBox.Show("No transaction selected", "INFO");
            }
        }

        /// <summary>
        /// Closes with the delete flag; enabled for any selected row, whatever its type.
        /// </summary>
        private void b_PreAuthDelete_Click(object sender, RoutedEventArgs e)
        {
            if (0 < m_ResultCount && (lv_Results.SelectedItems != null) && (0 < lv_Results.SelectedItems.Count))
            {
                m_DoDelete = true;
                closeDlg();
            }
            else
            {
                MessageBox.Show("No transaction selected", "INFO");
            }
        }

        /// <summary>
        /// Closes with the complete flag, also carrying the tb_Amount text as the pre-auth amount.
        /// </summary>
        private void b_PreAuthComplete_Click(object sender, RoutedEventArgs e)
        {
            if (0 < m_ResultCount && (lv_Results.SelectedItems != null) && (0 < lv_Results.SelectedItems.Count))
            {
                m_DoComplete = true;
                closeDlg();
            }
            else
            {
                MessageBox.Show("No transaction selected", "INFO");
            }
        }

        /// <summary>
        /// Closes with the void flag; the button is enabled only when the row is marked voidable.
        /// </summary>
        private void b_Void_Click(object sender, RoutedEventArgs e)
        {
            if (0 < m_ResultCount && (lv_Results.SelectedItems != null) && (0 < lv_Results.SelectedItems.Count))
            {
                m_DoVoid = true;
                closeDlg();
            }
            else
            {
                MessageBox.Show("No transaction selected", "INFO");
            }
        }

        /// <summary>
        /// Unlike the other actions, this first re-queries the server for the full Transaction. The
        /// generic message appears both when nothing is selected and when the lookup returns no
        /// transaction; the status label then holds the specific reason.
        /// </summary>
        private void b_CustomPrint_Click(object sender, RoutedEventArgs e)
        {
            m_PrintTran = ShowOrPrint(false);
            if (m_PrintTran != null)
            {
                m_DoCustomPrint = true;
                closeDlg();
            }
            else
            {
                MessageBox.Show("No transaction selected", "INFO");
            }
        }
    }
}
