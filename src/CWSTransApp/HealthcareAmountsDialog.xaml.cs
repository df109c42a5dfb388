/*
 * Collects up to six optional healthcare spending amounts from text boxes and exposes them as
 * Money values in one currency fixed at construction. The Ok handler sets each public field only
 * when its box has text, leaving the rest null, while Cancel sets CancelTransaction instead. Once
 * the window closes, the caller reads the fields and DoHealthcareAmounts to see whether any amount
 * was entered.
 */
using System.Windows;
using System.Windows.Controls;
using CWSWrapper;

namespace CWSTransApp {
    /// <summary>
    /// Interaction logic for HealthcareAmountsDialog.xaml
    /// </summary>
    public partial class HealthcareAmountsDialog : System.Windows.Window {

        /// <summary>
        /// Parsed once from the constructor's string and used for every amount built in
        /// Ok_Button_Click.
        /// </summary>
        private CurrencyCode m_currencyCode;

        public Money otcAmount;
        public Money prescriptionAmount;
        public Money clinicAmount;
        public Money dentalAmount;
        public Money visionAmount;
        public Money transitAmount;
        public bool CancelTransaction = false;

        public HealthcareAmountsDialog(string currencyCode) {
            InitializeComponent();
            m_currencyCode = Money.CurrencyCodefromString(currencyCode);
        }

        private void Ok_Button_Click(object sender, RoutedEventArgs e) {
            string amount = tb_otc_amount.Text;
            // An empty box leaves the field null, which DoHealthcareAmounts treats as not entered;
            // whitespace-only text still reaches the Money constructor.
            if (amount.Length > 0) 
            otcAmount = new Money(m_currencyCode, amount);

            amount = tb_prescription_amount.Text;
            if (amount.Length > 0)
                prescriptionAmount = new Money(m_currencyCode, amount);

            amount = tb_clinic_amount.Text;
            if (amount.Length > 0)
                clinicAmount = new Money(m_currencyCode, amount);

            amount = tb_dental_amount.Text;
            if (amount.Length > 0)
                dentalAmount = new Money(m_currencyCode, amount);

            amount = tb_vision_amount.Text;
            if (amount.Length > 0)
                visionAmount = new Money(m_currencyCode, amount);

            amount = tb_transit_amount.Text;
            if (amount.Length > 0)
                transitAmount = new Money(m_currencyCode, amount);

            Close();
        }

        private void Cancel_Transaction_Button_Click(object sender, RoutedEventArgs e) {
            // No boxes are read here, so the amount fields stay null.
            CancelTransaction = true;
            Close();
        }

        /// <summary>
        /// True when at least one field is non-null, e.g. only a dental amount gives true; closing
        /// by the title bar leaves all null and CancelTransaction false.
        /// </summary>
        public bool DoHealthcareAmounts() {
            return (otcAmount != null || prescriptionAmount != null || clinicAmount != null || dentalAmount != null ||
                visionAmount != null || transitAmount != null);
        }
    }
}
