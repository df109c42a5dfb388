/*
 * Lets the user pick one payment and account type from a set the caller supplies. The constructor
 * enables only the radio buttons whose type appears in that set, each button's Checked handler
 * records its type, and OK just closes the window. The caller reads SelectedPaymentAndAccountType
 * after the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CWSWrapper;


namespace CWSTransApp {
    /// <summary>
    /// Interaction logic for PaymentAndAccountTypeSelectionDialog.xaml
    /// </summary>
    public partial class PaymentAndAccountTypeSelectionDialog : Window {
        /// <summary>
        /// Starts as the first allowed type, so it holds a value even if no button is ever checked.
        /// </summary>
        private PaymentAndAccountType selectedPaymentAndAccountType;

        public PaymentAndAccountTypeSelectionDialog(PaymentAndAccountType[] allowedPaymentAndAccountTypes) {
            InitializeComponent();
            // The array must hold at least one element, because indexing an empty array throws
            // here.
            selectedPaymentAndAccountType = allowedPaymentAndAccountTypes[0];
            rb_Credit.IsEnabled = Array.IndexOf(allowedPaymentAndAccountTypes, PaymentAndAccountType.CREDIT) >= 0;
            rb_DebitChecking.IsEnabled = Array.IndexOf(allowedPaymentAndAccountTypes, PaymentAndAccountType.DEBIT_CHECKING) >= 0;
            rb_DebitSaving.IsEnabled = Array.IndexOf(allowedPaymentAndAccountTypes, PaymentAndAccountType.DEBIT_SAVINGS) >= 0;
        }

        public PaymentAndAccountType SelectedPaymentAndAccountType {
            get { return selectedPaymentAndAccountType;  }
        }

        private void Rb_DebitChecking_Checked(object sender, RoutedEventArgs e) {
            selectedPaymentAndAccountType = PaymentAndAccountType.DEBIT_CHECKING;
        }

        private void Rb_Credit_Checked(object sender, RoutedEventArgs e) {
            selectedPaymentAndAccountType = PaymentAndAccountType.CREDIT;
        }

        private void Rb_DebitSaving_Checked(object sender, RoutedEventArgs e) {
            selectedPaymentAndAccountType = PaymentAndAccountType.DEBIT_SAVINGS;
        }

        private void B_OK_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
