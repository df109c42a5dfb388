/*
 * Collects three quick-selection amounts, each either a percentage or a monetary amount, and
 * packages them for the caller as a CWSWrapper QuickSelection. The constructor fills in defaults
 * of 9, 14 and 21 percent. OK validates all three values and closes only when they parse, while
 * Cancel clears the result before closing. The caller reads getQuickSelection after the window
 * closes, and a null return means Cancel was pressed or OK never succeeded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CWSWrapper;

namespace CWSTransApp
{
	/// <summary>
	/// Interaction logic for QuickValues.xaml
	/// </summary>
    public partial class QuickValues : Window
    {
        /// <summary>
        /// Stays null until MakeQuickSelection succeeds; Cancel resets it to null.
        /// </summary>
        private QuickSelection m_QuickSelection = null;
        /// <summary>
        /// Copied unchanged into every selection's currencyCode entry, whatever the selection's
        /// type.
        /// </summary>
        private string currencyCode = null;

        public QuickValues( string currencyCodeToUse )
        {
            this.InitializeComponent();
            currencyCode = currencyCodeToUse;
            this.tb_Value1.Text = "9";
            this.tb_Value2.Text = "14";
            this.tb_Value3.Text = "21";
            rb_Percent1.IsChecked = true;
            this.rb_Percent2.IsChecked = true;
            this.rb_Percent3.IsChecked = true;

        }

        public QuickSelection getQuickSelection()
        {
            return m_QuickSelection;
        }

        /// <summary>
        /// Builds the three dictionaries only when every value parses. Otherwise it shows an error,
        /// leaves m_QuickSelection as it was, and returns false, so OK keeps the window open.
        /// </summary>
        private bool MakeQuickSelection()
        {
            bool success = false;
            string val1 = tb_Value1.Text;
            string val2 = tb_Value2.Text;
            string val3 = tb_Value3.Text;

            if (IsNumber(val1) && IsNumber(val2) && IsNumber(val3))
            {
                success = true;
                m_QuickSelection = new CWSWrapper.QuickSelection();
                m_QuickSelection.selection1 = new System.Collections.Generic.Dictionary<string, string>();
                // Each dictionary gets type, currencyCode and value keys. An unchecked Percent
                // button means MONETARY_AMOUNT, and the value keeps the text as typed rather than
                // the parsed number.
                if(rb_Percent1.IsChecked == true) m_QuickSelection.selection1.Add("type", "PERCENTAGE");
                else m_QuickSelection.selection1.Add("type", "MONETARY_AMOUNT");
                m_QuickSelection.selection1.Add("currencyCode", currencyCode);
                m_QuickSelection.selection1.Add("value", val1);

                m_QuickSelection.selection2 = new System.Collections.Generic.Dictionary<string, string>();
                if (rb_Percent2.IsChecked == true) m_QuickSelection.selection2.Add("type", "PERCENTAGE");
                else m_QuickSelection.selection2.Add("type", "MONETARY_AMOUNT");
                m_QuickSelection.selection2.Add("currencyCode", currencyCode);
                m_QuickSelection.selection2.Add("value", val2);

                m_QuickSelection.selection3 = new System.Collections.Generic.Dictionary<string, string>();
                if (rb_Percent3.IsChecked == true) m_QuickSelection.selection3.Add("type", "PERCENTAGE");
                else m_QuickSelection.selection3.Add("type", "MONETARY_AMOUNT");
                m_QuickSelection.selection3.Add("currencyCode", currencyCode);
                m_QuickSelection.selection3.Add("value", val3);
            }
            else
            {
                MessageBox.Show("All amounts must be numeric", "ERROR");
                // there are some issues with the amounts put into this form.  They are not all numbers!
            }

            return success;
        }

        /// <summary>
        /// Accepts optional surrounding whitespace, a leading sign and a decimal point under the
        /// invariant culture, so "-2.5" passes while "1,000", "2,5" and an empty box fail.
        /// </summary>
        bool IsNumber(string somevalue)
        {
            bool success = false;

            try
            {
                decimal.Parse(somevalue, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        private void b_OK_Click(object sender, RoutedEventArgs e)
        {
            if (MakeQuickSelection())
            {
                closeDlg();
            }
        }

        private void b_Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_QuickSelection = null;
            closeDlg();
        }

        private void closeDlg()
        {
            DialogResult = true;
            Close();    
        }

        /// <summary>
        /// These handlers keep each Dollar/Percent pair exclusive, which lets MakeQuickSelection
        /// decide a row's type from its Percent button alone.
        /// </summary>
        private void rb_Dollar1_Checked(object sender, RoutedEventArgs e)
        {
            this.rb_Percent1.IsChecked = false;
        }

        private void rb_Percent1_Checked(object sender, RoutedEventArgs e)
        {
            this.rb_Dollar1.IsChecked = false;
        }

        private void rb_Dollar2_Checked(object sender, RoutedEventArgs e)
        {
            this.rb_Percent2.IsChecked = false;
        }

        private void rb_Percent2_Checked(object sender, RoutedEventArgs e)
        {
            this.rb_Dollar2.IsChecked = false;
        }

        private void rb_Dollar3_Checked(object sender, RoutedEventArgs e)
        {
            this.rb_Percent3.IsChecked = false;
        }

        private void rb_Percent3_Checked(object sender, RoutedEventArgs e)
        {
            this.rb_Dollar3.IsChecked = false;
        }
    }
}
