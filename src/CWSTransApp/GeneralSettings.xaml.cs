using System;
using System.Windows;
using System.Windows.Controls;
using CWSWrapper;

namespace CWSTransApp
{
    /// <summary>
    /// Interaction logic for GeneralSettings.xaml
    /// </summary>
    public partial class GeneralSettings : Window
    {
        // New terminal-level settings
        private string m_TerminalDeviceType;
        private string m_TerminalCatLevelIndicator;
        private string m_TerminalCardholderInputMode;

        /// <summary>
        /// Each flag is set by exactly one action button and tells the caller which group was
        /// saved. All stay false after Cancel or when the window is closed another way.
        /// </summary>
        private bool m_DoSetTerminalDeviceConfiguration;
        private bool m_DoSetTerminalCardholderInputModeConfiguration;
        private bool m_DoLanguageOverride;
        private bool m_DoDebitNetworkOverride;
        private bool m_DoCvmOptionsOverride;
        private bool m_DoSetLaneNumber;

        private string m_LanguageCode;
        private string m_CountryCode;
        private string m_VisaPreference;
        private string m_MastercardPreference;
        private string m_DiscoverPreference;
        /// <summary>
        /// Preselected in the signature combo when no signatureOption key is stored.
        /// </summary>
        private string m_SignatureOptionDefault = CWSWrapper.SignatureOption.DISABLED;
        private string m_SignatureOption;
        private string m_LaneNumber;
        private PropertyFile propertyFile;

        public GeneralSettings()
        {
            InitializeComponent();
            loadControls();
        }

        private void loadControls()
        {
            // Every setup step below reads from this instance, and every action button writes to
            // it and saves it, so it must be loaded before any control is filled.
            propertyFile = MainWindow.LoadPropertyFile();

            // Supported language selections
            cb_LanguageCode.Items.Add(LanguageCode.UNSET);
            cb_LanguageCode.Items.Add(LanguageCode.UNKNOWN);
            cb_LanguageCode.Items.Add(LanguageCode.ENGLISH);
            cb_LanguageCode.Items.Add(LanguageCode.FRENCH);
            cb_LanguageCode.Items.Add(LanguageCode.SPANISH);
            // Index 0 is kept when no override is stored or the stored text matches no case.
            cb_LanguageCode.SelectedIndex = 0; // default selection is UNSET

            string languageOverride;
            // Only the four exact strings below move the selection. Any other stored value,
            // including a different letter case, leaves UNSET selected.
            if ((languageOverride = propertyFile.get("overrideLanguageLanguageCode")) != null)
            {
                switch (languageOverride)
                {
                    case "EN":
                        cb_LanguageCode.SelectedIndex = cb_LanguageCode.Items.IndexOf(LanguageCode.ENGLISH);
                        break;
                    case "FR":
                        cb_LanguageCode.SelectedIndex = cb_LanguageCode.Items.IndexOf(LanguageCode.FRENCH);
                        break;
                    case "ES":
                        cb_LanguageCode.SelectedIndex = cb_LanguageCode.Items.IndexOf(LanguageCode.SPANISH);
                        break;
                    case "UNKNOWN":
                        cb_LanguageCode.SelectedIndex = cb_LanguageCode.Items.IndexOf(LanguageCode.UNKNOWN);
                        break;
                }
            }


            // Supported country code selections
            cb_CountryCode.Items.Add(CountryCode.UNSET);
            cb_CountryCode.Items.Add(CountryCode.UNKNOWN);
            cb_CountryCode.Items.Add(CountryCode.US);
            cb_CountryCode.Items.Add(CountryCode.CA);
            cb_CountryCode.SelectedIndex = 0; // default selection is UNSET

            String countryOverride;
            // Only US, CA and UNKNOWN, matched exactly, move the selection; anything else keeps
            // UNSET.
            if ((countryOverride = propertyFile.get("overrideLanguageCountryCode")) != null)
            {
                switch (countryOverride)
                {
                    case "US":
                        cb_CountryCode.SelectedIndex = cb_CountryCode.Items.IndexOf(CountryCode.US);
                        break;
                    case "CA":
                        cb_CountryCode.SelectedIndex = cb_CountryCode.Items.IndexOf(CountryCode.CA);
                        break;
                    case "UNKNOWN":
                        cb_CountryCode.SelectedIndex = cb_CountryCode.Items.IndexOf(CountryCode.UNKNOWN);
                        break;
                }
            }
            setupTerminalDeviceCtrls();
            setupTerminalCardholderInputModeCtrls();

            // setup debit network
            setUpDebitNetworkCtrls(visaCheckBox, cb_VisaDebitSetting, new RoutedEventHandler(VisaCheckBox_Checked), "visaDebitNetworkPreference");
            setUpDebitNetworkCtrls(mastercardCheckBox, cb_MastercardDebitSetting, new RoutedEventHandler(MastercardCheckBox_Checked), "mastercardDebitNetworkPreference");
            setUpDebitNetworkCtrls(discoverCheckBox, cb_DiscoverDebitSetting, new RoutedEventHandler(DiscoverCheckBox_Checked), "discoverDebitNetworkPreference");

            // setup signature options
            FillSignatureOption();

            // setup lane number
            setUpLaneNumber();
        }

        private void setUpLaneNumber()
        {

            laneNumberCheckBox.IsChecked = false;
            // Handlers are attached after the forced uncheck, so that reset raises nothing. The
            // explicit IsEnabled line below covers the path where no stored lane exists and no
            // event fires.
            laneNumberCheckBox.Checked += new RoutedEventHandler(LaneNumberCheckBox_Checked);
            laneNumberCheckBox.Unchecked += new RoutedEventHandler(LaneNumberCheckBox_Checked);
            string currentLane;
            if ((currentLane = propertyFile.get("laneNumber")) != null)
            {
                laneNumberCheckBox.IsChecked = true;
                tb_LaneNumber.Text = currentLane;
            }
            // The cast assumes IsChecked is never null, which holds only while the box is
            // two-state.
            tb_LaneNumber.IsEnabled = (bool)laneNumberCheckBox.IsChecked;

        }

        private void FillSignatureOption()
        {

            signatureOptionCheckBox.IsChecked = false;
            signatureOptionCheckBox.Checked += new RoutedEventHandler(SignatureOptionCheckBox_Checked);
            signatureOptionCheckBox.Unchecked += new RoutedEventHandler(SignatureOptionCheckBox_Checked);

            string currentSignatureOption;
            // A missing key leaves the box unchecked and preselects DISABLED. Any stored value,
            // recognised or not, checks the box.
            if ((currentSignatureOption = propertyFile.get("signatureOption")) == null)
            {
                currentSignatureOption = m_SignatureOptionDefault;
            }
            else
            {
                signatureOptionCheckBox.IsChecked = true;
            }
            signatureOptionComboBox.Items.Add(CWSWrapper.SignatureOption.DISABLED);
            signatureOptionComboBox.Items.Add(CWSWrapper.SignatureOption.OPTIONAL);
            signatureOptionComboBox.Items.Add(CWSWrapper.SignatureOption.ENABLED_MSR_ONLY);
            signatureOptionComboBox.Items.Add(CWSWrapper.SignatureOption.ENABLED_ALL);
            // The items are the SignatureOption strings, so the stored text must equal one of them
            // exactly. Otherwise IndexOf returns -1 and the combo shows no selection.
            signatureOptionComboBox.SelectedIndex = signatureOptionComboBox.Items.IndexOf(currentSignatureOption);
            signatureOptionComboBox.IsEnabled = (bool)signatureOptionCheckBox.IsChecked;

        }

        private void setupTerminalDeviceCtrls()
        {
            cb_TerminalDeviceType.Items.Add(CWSWrapper.TerminalDeviceType.UNATTENDED);
            cb_TerminalDeviceType.Items.Add(CWSWrapper.TerminalDeviceType.OUTDOOR);
            cb_TerminalDeviceType.Items.Add(CWSWrapper.TerminalDeviceType.INDOOR);
            cb_TerminalDeviceType.Items.Add(CWSWrapper.TerminalDeviceType.ATTENDED);
            cb_TerminalDeviceType.Items.Add(CWSWrapper.TerminalDeviceType.UNATTENDED_MOBILE);
            cb_TerminalDeviceType.Items.Add(CWSWrapper.TerminalDeviceType.UNATTENDED_SELF_SERVICE);
            cb_TerminalDeviceType.Items.Add(CWSWrapper.TerminalDeviceType.SEMI_ATTENDED_MOBILE);
            cb_TerminalDeviceType.Items.Add(CWSWrapper.TerminalDeviceType.SEMI_ATTENDED_KIOSK);
            cb_TerminalDeviceType.Items.Add(CWSWrapper.TerminalDeviceType.TOLL);
            cb_TerminalDeviceType.SelectedIndex = 0; // default selection is UNATTENDED

            string terminalDeviceType;
            if ((terminalDeviceType = propertyFile.get("terminalDeviceType")) != null)
            {
                try
                { // In case of a typo
                    // Enum.Parse is case-sensitive here and throws ArgumentException for a name
                    // outside the enum; the catch below then selects OUTDOOR. A numeric string
                    // parses even when no member has that value, reaches default and keeps the
                    // index-0 choice.
                    CWSWrapper.TerminalDeviceType td = (CWSWrapper.TerminalDeviceType)Enum.Parse(typeof(CWSWrapper.TerminalDeviceType), terminalDeviceType);
                    // UNATTENDED needs no case because index 0 already holds it.
                    switch (td)
                    {
                        case CWSWrapper.TerminalDeviceType.OUTDOOR:
                            cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.OUTDOOR);
                            break;
                        case CWSWrapper.TerminalDeviceType.INDOOR:
                            cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.INDOOR);
                            break;
                        case CWSWrapper.TerminalDeviceType.ATTENDED:
                            cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.ATTENDED);
                            break;
                        case CWSWrapper.TerminalDeviceType.UNATTENDED_MOBILE:
                            cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.UNATTENDED_MOBILE);
                            break;
                        case CWSWrapper.TerminalDeviceType.UNATTENDED_SELF_SERVICE:
                            cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.UNATTENDED_SELF_SERVICE);
                            break;
                        case CWSWrapper.TerminalDeviceType.SEMI_ATTENDED_MOBILE:
                            cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.SEMI_ATTENDED_MOBILE);
                            break;
                        case CWSWrapper.TerminalDeviceType.SEMI_ATTENDED_KIOSK:
                            cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.SEMI_ATTENDED_KIOSK);
                            break;
                        case CWSWrapper.TerminalDeviceType.TOLL:
                            cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.TOLL);
                            break;
                        default:
                            break;
                    }
                }
                catch (ArgumentException)
                {
                    // Processes invalid entry
                    cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.OUTDOOR);
                }
            }
            else
            {
                // Set the app to the initial terminal device type as default
                cb_TerminalDeviceType.SelectedIndex = cb_TerminalDeviceType.Items.IndexOf(CWSWrapper.TerminalDeviceType.UNATTENDED);
            }

            cb_TerminalCatLevelIndicator.Items.Add(CWSWrapper.CatLevelIndicator.UNSPECIFIED);
            cb_TerminalCatLevelIndicator.Items.Add(CWSWrapper.CatLevelIndicator.AUTO_FUEL_POST);
            cb_TerminalCatLevelIndicator.Items.Add(CWSWrapper.CatLevelIndicator.SELF_SERVICE_TERMINAL);
            cb_TerminalCatLevelIndicator.Items.Add(CWSWrapper.CatLevelIndicator.LIMITED_AMOUNT_TERMINAL);
            cb_TerminalCatLevelIndicator.Items.Add(CWSWrapper.CatLevelIndicator.IN_FLIGHT_COMMERCE);
            cb_TerminalCatLevelIndicator.Items.Add(CWSWrapper.CatLevelIndicator.TRANSPONDER);
            cb_TerminalCatLevelIndicator.Items.Add(CWSWrapper.CatLevelIndicator.ECOMMERCE);
            cb_TerminalCatLevelIndicator.Items.Add(CWSWrapper.CatLevelIndicator.TRANSIT_AIRLINE);
            cb_TerminalCatLevelIndicator.Items.Add(CWSWrapper.CatLevelIndicator.RECURRING_PAYMENT);
            cb_TerminalCatLevelIndicator.SelectedIndex = 0; // default selection is UNSPECIFIED

            string terminalCatLevelIndicator;
            if ((terminalCatLevelIndicator = propertyFile.get("terminalCatLevelIndicator")) != null)
            {
                try
                { // In case of a typo
                    // An unknown name throws here and the catch selects AUTO_FUEL_POST, while a
                    // missing key keeps UNSPECIFIED. A numeric string with no matching member
                    // falls to default and keeps index 0.
                    CWSWrapper.CatLevelIndicator cli = (CWSWrapper.CatLevelIndicator)Enum.Parse(typeof(CWSWrapper.CatLevelIndicator), terminalCatLevelIndicator);
                    // UNSPECIFIED needs no case because index 0 already holds it.
                    switch (cli)
                    {
                        case CWSWrapper.CatLevelIndicator.AUTO_FUEL_POST:
                            cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.AUTO_FUEL_POST);
                            break;
                        case CWSWrapper.CatLevelIndicator.SELF_SERVICE_TERMINAL:
                            cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.SELF_SERVICE_TERMINAL);
                            break;
                        case CWSWrapper.CatLevelIndicator.LIMITED_AMOUNT_TERMINAL:
                            cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.LIMITED_AMOUNT_TERMINAL);
                            break;
                        case CWSWrapper.CatLevelIndicator.IN_FLIGHT_COMMERCE:
                            cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.IN_FLIGHT_COMMERCE);
                            break;
                        case CWSWrapper.CatLevelIndicator.TRANSPONDER:
                            cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.TRANSPONDER);
                            break;
                        case CWSWrapper.CatLevelIndicator.ECOMMERCE:
                            cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.ECOMMERCE);
                            break;
                        case CWSWrapper.CatLevelIndicator.TRANSIT_AIRLINE:
                            cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.TRANSIT_AIRLINE);
                            break;
                        case CWSWrapper.CatLevelIndicator.RECURRING_PAYMENT:
                            cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.RECURRING_PAYMENT);
                            break;
                        default:
                            break;
                    }
                }
                catch (ArgumentException)
                {
                    // Processes invalid entry
                    cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.AUTO_FUEL_POST);
                }
            }
            else
            {
                // Set the app to the CatLevelIndicator device terminal indicator as default
                cb_TerminalCatLevelIndicator.SelectedIndex = cb_TerminalCatLevelIndicator.Items.IndexOf(CWSWrapper.CatLevelIndicator.UNSPECIFIED);
            }

        }

        private void setupTerminalCardholderInputModeCtrls()
        {
            cb_TerminalCardholderInputMode.Items.Add(CWSWrapper.TerminalCardholderInputMode.UNSPECIFIED);
            cb_TerminalCardholderInputMode.Items.Add(CWSWrapper.TerminalCardholderInputMode.CHIP_REQUIRED);
            cb_TerminalCardholderInputMode.Items.Add(CWSWrapper.TerminalCardholderInputMode.SWIPE_REQUIRED);
            cb_TerminalCardholderInputMode.Items.Add(CWSWrapper.TerminalCardholderInputMode.SWIPE_OR_TYPE);
            cb_TerminalCardholderInputMode.SelectedIndex = 0; // default selection is UNSPECIFIED

            string terminalCardholderInputMode;
            if ((terminalCardholderInputMode = propertyFile.get("terminalCardholderInputMode")) != null)
            {
                try
                { // In case of a typo
                    // An unknown name throws here and the catch selects CHIP_REQUIRED, while a
                    // missing key keeps UNSPECIFIED.
                    CWSWrapper.TerminalCardholderInputMode tcim = (CWSWrapper.TerminalCardholderInputMode)Enum.Parse(typeof(CWSWrapper.TerminalCardholderInputMode), terminalCardholderInputMode);
                    // UNSPECIFIED needs no case because index 0 already holds it.
                    switch (tcim)
                    {
                        case CWSWrapper.TerminalCardholderInputMode.CHIP_REQUIRED:
                            cb_TerminalCardholderInputMode.SelectedIndex = cb_TerminalCardholderInputMode.Items.IndexOf(CWSWrapper.TerminalCardholderInputMode.CHIP_REQUIRED);
                            break;
                        case CWSWrapper.TerminalCardholderInputMode.SWIPE_REQUIRED:
                            cb_TerminalCardholderInputMode.SelectedIndex = cb_TerminalCardholderInputMode.Items.IndexOf(CWSWrapper.TerminalCardholderInputMode.SWIPE_REQUIRED);
                            break;
                        case CWSWrapper.TerminalCardholderInputMode.SWIPE_OR_TYPE:
                            cb_TerminalCardholderInputMode.SelectedIndex = cb_TerminalCardholderInputMode.Items.IndexOf(CWSWrapper.TerminalCardholderInputMode.SWIPE_OR_TYPE);
                            break;
                        default:
                            break;
                    }
                }
                catch (ArgumentException)
                {
                    // Processes invalid entry
                    cb_TerminalCardholderInputMode.SelectedIndex = cb_TerminalCardholderInputMode.Items.IndexOf(CWSWrapper.TerminalCardholderInputMode.CHIP_REQUIRED);
                }
            }
            else
            {
                // Set the app to the initial terminal cardholder input mode as default
                cb_TerminalCardholderInputMode.SelectedIndex = cb_TerminalCardholderInputMode.Items.IndexOf(CWSWrapper.TerminalCardholderInputMode.UNSPECIFIED);
            }
        }

        private void setUpDebitNetworkCtrls(CheckBox checkBox, ComboBox comboBox, RoutedEventHandler checkedEvent, String propertyName)
        {
            // Unchecking before subscribing keeps this reset from raising an event. A stored key
            // then raises Checked, but Visibility is also set directly, so the result does not
            // depend on the handler.
            checkBox.IsChecked = false;
            checkBox.Checked += checkedEvent;
            checkBox.Unchecked += checkedEvent;

            comboBox.Items.Add(DebitNetworkChoice.NO_PREFERENCE);
            comboBox.Items.Add(DebitNetworkChoice.US_COMMON_DEBIT);
            comboBox.Items.Add(DebitNetworkChoice.GLOBAL_NETWORK);
            comboBox.SelectedIndex = 0; // default selection is no preference

            // The combo stays hidden unless its network has a stored preference, which matches the
            // unchecked box.
            comboBox.Visibility = Visibility.Hidden;

            String currentSetting;
            if ((currentSetting = propertyFile.get(propertyName)) != null)
            {
                checkBox.IsChecked = true;
                comboBox.Visibility = Visibility.Visible;
                // Load matches only these two literals, so a saved value reads back only if
                // toApiValue produced one of them. Any other stored text leaves the box checked
                // and NO_PREFERENCE selected.
                switch (currentSetting)
                {
                    case "US_COMMON_DEBIT":
                        comboBox.SelectedIndex = comboBox.Items.IndexOf(DebitNetworkChoice.US_COMMON_DEBIT);
                        break;
                    case "GLOBAL_NETWORK":
                        comboBox.SelectedIndex = comboBox.Items.IndexOf(DebitNetworkChoice.GLOBAL_NETWORK);
                        break;
                    default:
                        break;
                }
            }
        }

        private void VisaCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Comparing with true treats an indeterminate state as unchecked and hides the combo.
            cb_VisaDebitSetting.Visibility = (visaCheckBox.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;
        }

        private void MastercardCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            cb_MastercardDebitSetting.Visibility = (mastercardCheckBox.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;
        }

        private void DiscoverCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            cb_DiscoverDebitSetting.Visibility = (discoverCheckBox.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;
        }

        private void SignatureOptionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Shared by Checked and Unchecked; the cast assumes a two-state box.
            signatureOptionComboBox.IsEnabled = (bool)signatureOptionCheckBox.IsChecked;
        }

        private void LaneNumberCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Shared by Checked and Unchecked; the cast assumes a two-state box.
            tb_LaneNumber.IsEnabled = (bool)laneNumberCheckBox.IsChecked;
        }

        private void Set_TerminalDevice_Click(object sender, RoutedEventArgs e)
        {
            this.m_TerminalDeviceType = this.cb_TerminalDeviceType.SelectedItem.ToString();
            this.m_TerminalCatLevelIndicator = this.cb_TerminalCatLevelIndicator.SelectedItem.ToString();

            propertyFile.set("terminalDeviceType", this.m_TerminalDeviceType);
            propertyFile.set("terminalCatLevelIndicator", this.m_TerminalCatLevelIndicator);
            propertyFile.Save();

            // Each action button saves only its own group of keys and then closes, so edits made
            // in other groups of this window are dropped. Setting DialogResult requires the window
            // to have been opened with ShowDialog. The flag set on the next line still reaches the
            // caller, because ShowDialog returns only after this handler finishes.
            DialogResult = true;
            this.m_DoSetTerminalDeviceConfiguration = true;
            this.Close();
        }

        private void Set_TerminalCardholderInputMode_Click(object sender, RoutedEventArgs e)
        {
            this.m_TerminalCardholderInputMode = this.cb_TerminalCardholderInputMode.SelectedItem.ToString();

            propertyFile.set("terminalCardholderInputMode", this.m_TerminalCardholderInputMode);
            propertyFile.Save();

            DialogResult = true;
            this.m_DoSetTerminalCardholderInputModeConfiguration = true;
            this.Close();
        }

        private void Override_Language_Click(object sender, RoutedEventArgs e)
        {
            this.m_LanguageCode = this.cb_LanguageCode.SelectedItem.ToString();
            this.m_CountryCode = this.cb_CountryCode.SelectedItem.ToString();

            propertyFile.set("overrideLanguageLanguageCode", this.m_LanguageCode);
            propertyFile.set("overrideLanguageCountryCode", this.m_CountryCode);
            propertyFile.Save();

            DialogResult = true;
            this.m_DoLanguageOverride = true;
            this.Close();
        }

        private void Override_DebitNetwork_Click(object sender, RoutedEventArgs e)
        {
            //Reset all local support field
            this.m_VisaPreference = null;
            this.m_MastercardPreference = null;
            this.m_DiscoverPreference = null;

            if (visaCheckBox.IsChecked.Value)
            {
                this.m_VisaPreference = this.cb_VisaDebitSetting.SelectedItem.ToString();
                propertyFile.set("visaDebitNetworkPreference", DebitNetworkChoice.toApiValue(this.m_VisaPreference));
            }
            else
            {
                propertyFile.remove("visaDebitNetworkPreference");
            }

            if (mastercardCheckBox.IsChecked.Value)
            {
                this.m_MastercardPreference = this.cb_MastercardDebitSetting.SelectedItem.ToString();
                propertyFile.set("mastercardDebitNetworkPreference", DebitNetworkChoice.toApiValue(this.m_MastercardPreference));
            }
            else
            {
                propertyFile.remove("mastercardDebitNetworkPreference");
            }

            if (discoverCheckBox.IsChecked.Value)
            {
                this.m_DiscoverPreference = this.cb_DiscoverDebitSetting.SelectedItem.ToString();
                propertyFile.set("discoverDebitNetworkPreference", DebitNetworkChoice.toApiValue(this.m_DiscoverPreference));
            }
            else
            {
                propertyFile.remove("discoverDebitNetworkPreference");
            }

            propertyFile.Save();

            DialogResult = true;
            this.m_DoDebitNetworkOverride = true;
            this.Close();
        }

        private void Override_CvmOptions_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking removes the key, so the next load shows DISABLED with the box unchecked.
            // m_SignatureOption then stays null.
            if (signatureOptionCheckBox.IsChecked.Value)
            {
                this.m_SignatureOption = this.signatureOptionComboBox.SelectedItem.ToString();
                propertyFile.set("signatureOption", this.m_SignatureOption);
            }
            else
            {
                propertyFile.remove("signatureOption");
            }

            propertyFile.Save();

            DialogResult = true;
            this.m_DoCvmOptionsOverride = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel saves nothing and clears every flag, so each Do method returns false and the
            // getters should not be read.
            this.m_DoSetTerminalDeviceConfiguration = false;
            this.m_DoSetTerminalCardholderInputModeConfiguration = false;
            this.m_DoLanguageOverride = false;
            this.m_DoDebitNetworkOverride = false;
            this.m_DoCvmOptionsOverride = false;
            this.m_DoSetLaneNumber = false;


            DialogResult = false;

            this.Close();
        }

        /// <summary>
        /// At most one Do method returns true per window, since each action button sets one flag
        /// and then closes.
        /// </summary>
        public bool DoSetTerminalDeviceConfiguration()
        {
            return m_DoSetTerminalDeviceConfiguration;
        }

        public bool DoSetTerminalCardholderInputModeConfiguration()
        {
            return m_DoSetTerminalCardholderInputModeConfiguration;
        }

        public bool DoLanguageOverride()
        {
            return this.m_DoLanguageOverride;
        }

        public bool DoDebitNetworkOverride()
        {
            return this.m_DoDebitNetworkOverride;
        }

        public bool DoCvmOptionsOverride()
        {
            return this.m_DoCvmOptionsOverride;
        }

        public bool DoSetLaneNumber()
        {
            return this.m_DoSetLaneNumber;
        }

        /// <summary>
        /// This is null unless Set_TerminalDevice_Click ran in this window instance.
        /// </summary>
        public string getTerminalDeviceType()
        {
            return m_TerminalDeviceType;
        }

        public string getTerminalCatLevelIndicator()
        {
            return m_TerminalCatLevelIndicator;
        }

        public string getTerminalCardholderInputMode()
        {
            return m_TerminalCardholderInputMode;
        }

        /// <summary>
        /// This is null unless Override_Language_Click ran; it holds the combo item's ToString
        /// text, not the short code that load matches.
        /// </summary>
        public string getLanguageCode()
        {
            return this.m_LanguageCode;
        }

        public string getCountryCode()
        {
            return this.m_CountryCode;
        }

        public string getVisaDebitNetworkPreference()
        {
            return this.m_VisaPreference;
        }

        public string getMastercardDebitNetworkPreference()
        {
            return this.m_MastercardPreference;
        }

        public string getDiscoverDebitNetworkPreference()
        {
            return this.m_DiscoverPreference;
        }
        public string getSignatureOption()
        {
            return this.m_SignatureOption;
        }

        /// <summary>
        /// This is null unless Set_LaneNumber_Click ran with the box checked.
        /// </summary>
        public string getLaneNumber()
        {
            return this.m_LaneNumber;
        }

        private void Set_LaneNumber_Click(object sender, RoutedEventArgs e)
        {
            if (laneNumberCheckBox.IsChecked.Value)
            {
                // The text is stored as typed, with no trimming or numeric check. An empty box
                // stores an empty value instead of removing the key.
                this.m_LaneNumber = this.tb_LaneNumber.Text;
                propertyFile.set("laneNumber", this.m_LaneNumber);
            }
            else
            {
                // Clearing the field and removing the key make an unchecked box read back as no
                // lane on the next load.
                this.m_LaneNumber = null;
                propertyFile.remove("laneNumber");
            }

            propertyFile.Save();

            DialogResult = true;
            this.m_DoSetLaneNumber = true;
            this.Close();
        }


    }

}
