/*
 * Drives a WPF test console for a payment library. The constructor fills the selection controls
 * with sample values, starts the m_CWS instance, opens a payment gateway from an optional
 * properties file with built-in fallbacks, and applies any configured device connection. Button
 * handlers turn checked options and text boxes into argument objects, then either call a Start
 * method that reports through MyNotifyCWSEvent and a completion callback, or call the blocking
 * form directly or on a new worker thread and hand its result to the same callback. Completion
 * callbacks log the outcome, copy ids and tokens back into the form, answer required-information
 * prompts by continuing the transaction, and end in ShowResults, which sets TransState and through
 * it the enabled buttons. The gateway id set by the open step must exist before transactions run,
 * and the channel id taken from events and results is what cancel and continue act on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Threading;
using System.Text;
using CWSWrapper;
using System.IO;
using System.ComponentModel;

namespace CWSTransApp
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fallback for the paymentGatewayEnvironment argument, used by OpenPaymentGateway only
        /// when the properties file has no serverType entry.
        /// </summary>
        private static readonly String MY_SERVERTYPE = "DEMO";
        /// <summary>
        /// Fallback for the email argument of the gateway open call, used only when the properties
        /// file has no email entry.
        /// </summary>
        private static readonly String MY_EMAIL = "hello@there.example";

        /// <summary>
        /// Merchant, user and pin fallbacks; OpenPaymentGateway uses each one independently
        /// whenever its matching property is absent, so a file may override some of them and leave
        /// the rest.
        /// </summary>
        private static readonly String MY_MERCHANT = "123456";
        private static readonly String MY_USER = "somedude";
        private static readonly String MY_PIN = "ABCD";

        /// <summary>
        /// Vendor identification fallbacks sent with the gateway open call, each replaced by the
        /// vendorId, vendorAppName or vendorAppVersion property when that property is present.
        /// </summary>
        private static readonly string MY_VENDOR_ID = "myvendorid";
        private static readonly string MY_VENDOR_APP_NAME = "myvendorappname";
        private static readonly string MY_VENDOR_APP_VERSION = "myvendorappversion";

        /// <summary>
        /// Starting values for the terminal device configuration; OpenPaymentGateway replaces
        /// either one only when its property parses as a member of the matching enum.
        /// </summary>
        private static readonly TerminalDeviceType MY_TERMINAL_DEVICE_TYPE = TerminalDeviceType.ATTENDED_UNKNOWN;
        private static readonly CatLevelIndicator MY_TERMINAL_CAT_LEVEL_INDICATOR = CatLevelIndicator.UNKNOWN;

        /// <summary>
        /// Default cardholder input mode, used when the terminalCardholderInputMode property is
        /// absent.
        /// </summary>
        private static readonly TerminalCardholderInputMode MY_TERMINAL_CARDHOLDER_INPUT_MODE = TerminalCardholderInputMode.STANDARD;

        /// <summary>
        /// Language and country codes sent in the default-language override when the matching
        /// properties are absent; the literal text is passed on unchanged.
        /// </summary>
        private static readonly string MY_OVERRIDE_LANGUAGE_LANGUAGE_CODE = "UNSET";
        private static readonly string MY_OVERRIDE_LANGUAGE_COUNTRY_CODE = "UNSET";

        /// <summary>
        /// Zero baseline for CustomPrint: tax, tip, discount and balance lines are subtracted,
        /// added or printed only when their amount is strictly greater than this.
        /// </summary>
        private static readonly decimal dZero = new decimal(0);

        /// <summary>
        /// Unix epoch in UTC, the base that CWSLongToDateTime adds a millisecond count to.
        /// </summary>
        private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Idle means no request is outstanding, InProgress means a request was sent and no result
        /// has arrived, and Paused means a result came back not completed and the transaction waits
        /// for continue or cancel. SetTransState turns each state into button enablement.
        /// </summary>
        private enum TransState { Idle, InProgress, Paused };

        /// <summary>
        /// Created in the constructor and stopped and cleared in OnClosing; every gateway operation
        /// in the window goes through this instance.
        /// </summary>
        private CWS m_CWS = null;
        /// <summary>
        /// Set only in MyOpenPaymentGatewayComplete, and only when the open result carries
        /// OpenPaymentData; the transaction and extra-charge buttons refuse to run while it is
        /// null.
        /// </summary>
        private string m_PaymentGatewayId;
        /// <summary>
        /// Taken from the original-id text box when a request starts and replaced by the id of each
        /// payment result that has one; in Idle state the receipt buttons are enabled only when it
        /// is non-empty.
        /// </summary>
        private string m_OriginalTransId;
        /// <summary>
        /// Index 0 holds an empty placeholder entry so the combo box has a blank first row; newer
        /// outcomes are inserted at index 1 and the list is capped at eleven entries.
        /// </summary>
        private List<PaymentTransactionData> m_RecentTransactionOutcomes;

        /// <summary>
        /// Most recent non-empty channel id, updated from events in async mode and from every
        /// completion result; cancel and continue send it to identify the running transaction.
        /// </summary>
        private string m_ChanId;
        /// <summary>
        /// Set in the constructor and by the transaction and extra-charge buttons only, so other
        /// operations inherit whichever mode those last used; MyNotifyCWSEvent logs events only
        /// while it is true.
        /// </summary>
        private bool m_IsAsync;

        /// <summary>
        /// Built once in InitPrintPaymentArgs and reused by print, save and email receipts; the
        /// search dialog path writes transactionId and utcDate into it, and the print button resets
        /// transactionId to null.
        /// </summary>
        private PrintPaymentArgs m_PrintPaymentArgs;

        /// <summary>
        /// Last PaymentTransactionData returned by a payment or extra-charge completion; custom
        /// print needs it, and SetTransState enables the custom print button only when it is set.
        /// </summary>
        private PaymentTransactionData m_TransData;

        /// <summary>
        /// Three preset tip choices built in InitQuickSelection, each a string dictionary with
        /// type, currency code and value.
        /// </summary>
        private QuickSelection m_QuickSelection;

        /// <summary>
        /// Account details from the most recent open or payment result that carried them;
        /// updateAccountInformation replaces the reference.
        /// </summary>
        private AccountInfo m_AccountInfo;

        /// <summary>
        /// Running sequence number prefixed to every log line; it is incremented inside the
        /// dispatcher call, so increments happen on the UI thread.
        /// </summary>
        private int m_logcnt;

        /// <summary>
        /// Current state as last set by SetTransState.
        /// </summary>
        private TransState m_TransState;

        /// @cond hideFromDoxygen

        public MainWindow()
        {
            // Must run first, because every Fill method below reads or writes named controls that
            // InitializeComponent creates.
            InitializeComponent();

            // The selection combos are filled before any defaults are applied, so each one starts
            // with its first entry selected.
            FillTranType();
            FillTenderType();
            FillEntryType();
            FillCardType();
            FillCurrency();
            // The history list is created with its placeholder before
            // FillRecentTransactionOutcomes builds the combo rows from it.
            InitRecentTransactionOutcomes();
            FillRecentTransactionOutcomes();

            // Random.Next excludes its upper bound, so the default amount text is a whole number
            // from 1199 to 8998; it is sent as typed text to the Money constructor.
            Random r = new Random();
            tb_Amount.Text = r.Next(1199, 8999).ToString();
            tb_Address.Text = "100 Sample St";
            tb_Zip.Text = "12345";
            tb_FirstName.Text = "John";
            tb_LastName.Text = "Doe";
            tb_InvoiceNum.Text = "123";
            tb_LaneNumber.Text = "12345678";
            tb_Voice.Text = "321";
            tb_Tax.Text = "200";
            tb_Tip.Text = "300";
            tb_Discount.Text = "100";
            // The async box starts checked and m_IsAsync is set to match, so events are logged
            // from the first request on.
            cb_Async.SetCurrentValue(ToggleButton.IsCheckedProperty, true);
            m_IsAsync = true;

            tb_Signature.Text = "signature.jpg";

            tb_EmailAddress.Text = "customer@shop.example";

            // Tax, tip and discount start unchecked, so their sample values in the text boxes are
            // not sent until the user ticks them.
            cb_Tax.SetCurrentValue(ToggleButton.IsCheckedProperty, false);
            cb_Tip.SetCurrentValue(ToggleButton.IsCheckedProperty, false);
            cb_Discount.SetCurrentValue(ToggleButton.IsCheckedProperty, false);

            FillSignatureOption();

            // The CWS instance is created and started with a log file path before any gateway
            // call, because OpenPaymentGateway below uses it at once.
            m_CWS = new CWS();
            m_CWS.Start(@"c:\code\cwswrapper.log", 4);
            // Pauses 100 ms after Start before the first gateway call.
            System.Threading.Thread.Sleep(100);

            m_CWS.DelayMillis = 1000;

            // Order matters here: the blocking open sets m_PaymentGatewayId and m_AccountInfo, and
            // InitPrintPaymentArgs copies both, so calling it earlier would leave the receipt
            // arguments without a gateway id.
            OpenPaymentGateway();
            // Device configuration is applied after the gateway is open and is sent only if the
            // properties file names some connection setting.
            InitDeviceConnectionConfig();
            InitPrintPaymentArgs();
            InitQuickSelection();
            // Idle enables the transaction button; the receipt buttons stay disabled because
            // m_OriginalTransId is still null at this point.
            SetTransState(TransState.Idle);
        }

        /// <summary>
        /// Builds a PropertyFile for CWSTransApp.properties in the folder of the entry executable;
        /// each caller gets its own instance built from that path.
        /// </summary>
        public static PropertyFile LoadPropertyFile()
        {
            // The name is appended with a backslash, so the path uses the Windows separator.
            String path = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\CWSTransApp.properties";

            return new PropertyFile(path);
        }

        /// <summary>
        /// Assembles the open arguments property by property, each property overriding its
        /// fallback, then makes the blocking OpenPaymentGateway call and hands its result straight
        /// to MyOpenPaymentGatewayComplete, so the gateway id is known before the constructor
        /// continues.
        /// </summary>
        private void OpenPaymentGateway()
        {
            PropertyFile propertyFile = LoadPropertyFile();

            OpenPaymentArgs openPaymentArgs = new OpenPaymentArgs();
            // The language objects are created up front so the two language-code branches below
            // can always assign into them, whether or not the properties exist.
            openPaymentArgs.overrideDefaultTerminalLanguage = new OverrideDefaultTerminalLanguage();
            openPaymentArgs.overrideDefaultTerminalLanguage.languageInformation = new LanguageInformation();

            string propertyValue;

            // A null from get selects the fallback constant; any other returned value is used as
            // it stands, without trimming or checking.
            if ((propertyValue = propertyFile.get("merchant")) == null)
            {
                openPaymentArgs.merchantId = MY_MERCHANT;
            }
            else
            {
                openPaymentArgs.merchantId = propertyValue;
            }

            if ((propertyValue = propertyFile.get("user")) == null)
            {
               openPaymentArgs.userId = MY_USER;
            }
            else
            {
                openPaymentArgs.userId = propertyValue;
            }

            if ((propertyValue = propertyFile.get("pin")) == null)
            {
                openPaymentArgs.pin = MY_PIN;
            }
            else
            {
                openPaymentArgs.pin = propertyValue;
            }

            if ((propertyValue = propertyFile.get("vendorId")) == null)
            {
                openPaymentArgs.vendorId = MY_VENDOR_ID;
            }
            else
            {
                openPaymentArgs.vendorId = propertyValue;
            }

            if ((propertyValue = propertyFile.get("vendorAppName")) == null)
            {
                openPaymentArgs.vendorAppName = MY_VENDOR_APP_NAME;
            }
            else
            {
                openPaymentArgs.vendorAppName = propertyValue;
            }

            if ((propertyValue = propertyFile.get("vendorAppVersion")) == null)
            {
                openPaymentArgs.vendorAppVersion = MY_VENDOR_APP_VERSION;
            }
            else
            {
                openPaymentArgs.vendorAppVersion = propertyValue;
            }

            // Both values start from the defaults and are replaced independently; Enum.Parse is
            // case-sensitive and throws ArgumentException for an unknown name, and that exception
            // is not caught here, so it leaves the constructor.
            TerminalDeviceType terminalDeviceType = MY_TERMINAL_DEVICE_TYPE;
            CatLevelIndicator catLevelIndicator = MY_TERMINAL_CAT_LEVEL_INDICATOR;

            if ((propertyValue = propertyFile.get("terminalDeviceType")) != null)
            {
                terminalDeviceType = (TerminalDeviceType)Enum.Parse(typeof(TerminalDeviceType), propertyValue);
            }

            if ((propertyValue = propertyFile.get("terminalCatLevelIndicator")) != null)
            {
                catLevelIndicator = (CatLevelIndicator)Enum.Parse(typeof(CatLevelIndicator), propertyValue);
            }

            // The configuration object is always built, from defaults, from properties or a mix of
            // both.
            openPaymentArgs.terminalDeviceConfiguration = new TerminalDeviceConfiguration(terminalDeviceType, catLevelIndicator);

            // The input mode is parsed the same way as the device type, so a value that names no
            // member of the enum throws out of this method.
            if ((propertyValue = propertyFile.get("terminalCardholderInputMode")) == null)
            {
               openPaymentArgs.terminalCardholderInputMode = MY_TERMINAL_CARDHOLDER_INPUT_MODE;
            }
            else
            {
                openPaymentArgs.terminalCardholderInputMode = (TerminalCardholderInputMode)Enum.Parse(typeof(TerminalCardholderInputMode), propertyValue);
            }

            // Language code and country code are chosen separately, so the file may set one and
            // let the other fall back.
            if ((propertyValue = propertyFile.get("overrideLanguageLanguageCode")) == null)
            {
                openPaymentArgs.overrideDefaultTerminalLanguage.languageInformation.languageCode = MY_OVERRIDE_LANGUAGE_LANGUAGE_CODE;
            }
            else
            {
                openPaymentArgs.overrideDefaultTerminalLanguage.languageInformation.languageCode = propertyValue;
            }

            if ((propertyValue = propertyFile.get("overrideLanguageCountryCode")) == null)
            {
                openPaymentArgs.overrideDefaultTerminalLanguage.languageInformation.countryCode = MY_OVERRIDE_LANGUAGE_COUNTRY_CODE;
            }
            else
            {
                openPaymentArgs.overrideDefaultTerminalLanguage.languageInformation.countryCode = propertyValue;
            }

            // All three debit network preferences are read first so the override object can be
            // created only when at least one of them exists.
            string visaDebitNetworkPreference = propertyFile.get("visaDebitNetworkPreference");
            string mastercardDebitNetworkPreference = propertyFile.get("mastercardDebitNetworkPreference");
            string discoverDebitNetworkPreference = propertyFile.get("discoverDebitNetworkPreference");

            // If any preference is present the object carries all three, with the absent ones left
            // null; if none is present the argument stays unset.
            if (visaDebitNetworkPreference != null || mastercardDebitNetworkPreference != null || discoverDebitNetworkPreference != null)
            {
                openPaymentArgs.overrideDebitNetworkPreferences = new OverrideDebitNetworkPreferences();
                openPaymentArgs.overrideDebitNetworkPreferences.visa = visaDebitNetworkPreference;
                openPaymentArgs.overrideDebitNetworkPreferences.mastercard = mastercardDebitNetworkPreference;
                openPaymentArgs.overrideDebitNetworkPreferences.discover = discoverDebitNetworkPreference;
            }

            // The email property, when present, replaces the built-in email fallback.
            if ((propertyValue = propertyFile.get("email")) == null)
            {
                openPaymentArgs.email = MY_EMAIL;
            }
            else
            {
                openPaymentArgs.email = propertyValue;
            }

            // The serverType property selects the gateway environment; without it the fallback
            // constant is used.
            if ((propertyValue = propertyFile.get("serverType")) == null)
            {
                openPaymentArgs.paymentGatewayEnvironment = MY_SERVERTYPE;
            }
            else
            {
                openPaymentArgs.paymentGatewayEnvironment = propertyValue;
            }

            // Only the exact lowercase text true enables digital signature handling; TRUE, yes or
            // a missing entry all give false.
            if ("true".Equals(propertyFile.get("handleDigitalSignature")))
            {
                openPaymentArgs.handleDigitalSignature = true;
            }
            else
            {
                openPaymentArgs.handleDigitalSignature = false;
            }

            // A missing signatureOption property leaves the argument null rather than picking a
            // default.
            if ((propertyValue = propertyFile.get("signatureOption")) != null)
            {
                openPaymentArgs.signatureOption = propertyValue;
            }
            else
            {
                openPaymentArgs.signatureOption = null;
            }

            // Same rule as handleDigitalSignature: only the exact text true turns the IVU
            // extension on.
            if ("true".Equals(propertyFile.get("enableIvuExtension")))
            {
                openPaymentArgs.enableIvuExtension = true;
            }
            else
            {
                openPaymentArgs.enableIvuExtension = false;
            }

            // A value that is not an integer is logged and the argument keeps whatever value it
            // had; only FormatException is caught, so a number outside the Int32 range still
            // throws OverflowException.
            if ((propertyValue = propertyFile.get("healthCheckStaleTransactionTimeout")) != null)
            {
                try
                {
                    openPaymentArgs.healthCheckStaleTransactionTimeout = Int32.Parse(propertyValue);
                }
                catch (FormatException)
                {
                    Log(String.Format("Cannot interpret healthCheckStaleTransactionTimeout: {0}", propertyValue));
                }
            }

            // Parsed and logged under the same rules as the stale transaction timeout above.
            if ((propertyValue = propertyFile.get("healthCheckTaskTimeout")) != null)
            {
                try
                {
                    openPaymentArgs.healthCheckTaskTimeout = Int32.Parse(propertyValue);
                }
                catch (FormatException)
                {
                    Log(String.Format("Cannot interpret healthCheckTaskTimeout: {0}", propertyValue));
                }
            }

            // The proxy stays null, meaning no proxy, unless both address and port are configured;
            // user and password are optional and may be passed as null.
            ProxyInfo pi = null;

            string proxyAddress = null;
            string proxyPort = null;
            string proxyUser = null;
            string proxyPassword = null;

            if ((propertyValue = propertyFile.get("proxyAddress")) != null)
            {
                proxyAddress = propertyValue;
            }

            if ((propertyValue = propertyFile.get("proxyPort")) != null)
            {
                proxyPort = propertyValue;
            }

            if ((propertyValue = propertyFile.get("proxyUser")) != null)
            {
                proxyUser = propertyValue;
            }

            if ((propertyValue = propertyFile.get("proxyPassword")) != null)
            {
                proxyPassword = propertyValue;
            }

            // For example proxyAddress with proxyPort set and no credentials gives a ProxyInfo
            // with null user and password, while an address without a port gives no proxy at all.
            if (proxyAddress != null && proxyPort != null)
            {
                pi = new ProxyInfo(proxyAddress, proxyPort, proxyUser, proxyPassword);
            }

            openPaymentArgs.proxyInfo = pi;

            // A missing logLevel property leaves the argument null.
            if ((propertyValue = propertyFile.get("logLevel")) != null)
            {
                openPaymentArgs.logLevel = propertyValue;
            }
            else
            {
                openPaymentArgs.logLevel = null;
            }

            // The blocking call is made with null as its second argument, and its result is
            // processed on this thread before the constructor moves on to device configuration.
            OpenPaymentGatewayResults openPaymentGatewayResults = m_CWS.OpenPaymentGateway(openPaymentArgs, null);
            MyOpenPaymentGatewayComplete(openPaymentGatewayResults);
        }

        /// <summary>
        /// Completion callback for StartGetDeviceConfig: after logging, it shows the device dialog
        /// seeded with the returned connection criteria, then applies or resets the configuration
        /// according to the button the user chose.
        /// </summary>
        private void MyGetDeviceConfigResultsComplete(GetDeviceConfigResults deviceConfigResults)
        {
            Log("============ MyGetDeviceConfigResultsComplete ============ ");

            // A null result ends the flow here, so no dialog appears.
            if (deviceConfigResults == null)
            {
                Log("Failed to get device configuration results");
                return;
            }
            else
            {
                // An error is logged but does not stop the dialog; it still opens with whatever
                // criteria the result holds.
                if (deviceConfigResults.Error != null)
                {
                    Log("Error: " + deviceConfigResults.Error);
                }

                // The dialog is created and shown through the dispatcher so it runs on the UI
                // thread, whichever thread delivers this callback.
                Dispatcher.Invoke((System.Action)(() =>
                {
                    DeviceConfig deviceConfig = new DeviceConfig(m_CWS, m_PaymentGatewayId, deviceConfigResults.connectionCriteria);
                    deviceConfig.Owner = this;
                    deviceConfig.ShowDialog();

                    // Apply is checked before reset, so reset is acted on only when the dialog did
                    // not ask to apply.
                    if (deviceConfig.DoDeviceConfig())
                    {
                        string[] providerTypes = deviceConfig.getProviderTypes();
                        string[] connectionTypes = deviceConfig.getConnectionTypes();
                        string[] deviceTypes = deviceConfig.getDeviceTypes();

                        InetAddress inet = null;
                        string host = deviceConfig.getHost();
                        int port = deviceConfig.getPort();

                        // An empty host sends no network address; here a port of zero is accepted,
                        // while InitDeviceConnectionConfig requires a positive port.
                        if (host.Length > 0 && port >= 0)
                        {
                            inet = new InetAddress(host, port, InetAddress.EncryptionSchemefromString(deviceConfig.getEncryption()));
                        }

                        SetDeviceConfig(providerTypes, connectionTypes, deviceTypes, inet);
                    }
                    else if (deviceConfig.DoDeviceConfigReset())
                    {
                        // Reset sends criteria of null to the library in place of a built criteria
                        // object.
                        SetDeviceConfig(null);
                    }
                }));
            }
        }

        /// <summary>
        /// Logs the terminal device type and CAT level indicator reported back by the library,
        /// followed by any error.
        /// </summary>
        private void MySetTerminalDeviceConfigurationComplete(SetTerminalDeviceConfigurationResults stdcr)
        {
            Log("============ MySetTerminalDeviceConfigurationComplete ============ ");
            Log(String.Format("Terminal Device Type: {0}", stdcr.terminalDeviceType));
            Log(String.Format("Terminal CAT Level Indicator: {0}", stdcr.terminalCatLevelIndicator));
            if (stdcr.Error != null)
            {
                Log("Error: " + stdcr.Error);
            }
        }

        /// <summary>
        /// Logs the cardholder input mode reported after a change, followed by any error.
        /// </summary>
        private void MySetTerminalCardholderInputModeConfigurationComplete(SetTerminalCardholderInputModeConfigurationResults stcimcr)
        {
            Log("============ MySetTerminalCardholderInputModeConfigurationComplete ============ ");
            Log(String.Format("Terminal Cardholder Input Mode: {0}", stcimcr.terminalCardholderInputMode));
            if (stcimcr.Error != null)
            {
                Log("Error: " + stcimcr.Error);
            }
        }

        /// <summary>
        /// Each language field is logged only when the result carries it; an error is logged after
        /// them.
        /// </summary>
        private void MyOverrideDefaultTerminalLanguageComplete(OverrideLanguageResults olr)
        {
            Log("============ MyOverrideDefaultTerminalLanguageComplete ============ ");
            if (olr.languageCode != null)
            {
                Log(String.Format("LanguageCode: {0}", olr.languageCode));
            }
            if (olr.countryCode != null)
            {
                Log(String.Format("CountryCode: {0}", olr.countryCode));
            }
            if (olr.Error != null)
            {
                Log("Error: " + olr.Error);
            }
        }

        /// <summary>
        /// Here an empty error string counts as no error, while the CVM and lane-number callbacks
        /// below treat only null as no error.
        /// </summary>
        private void MyOverrideDebitNetworkPreferencesComplete(OverrideDebitNetworkPreferencesResults odnpr)
        {
            Log("============ MyOverrideDebitNetworkPreferencesComplete ============ ");
            string message = odnpr.Error;

            if (message != null && 0 < message.Length)
            {
                Log("Error: " + message);
            }
            else
            {
                Log("No error");
            }
        }

        /// <summary>
        /// Any non-null error text, even an empty one, is logged as an error.
        /// </summary>
        private void MyOverrideCvmOptionsComplete(OverrideCvmOptionsResults ocor)
        {
            Log("============ MyOverrideCvmOptionsComplete ============ ");
            string message = ocor.Error;

            if (message != null)
            {
                Log("Error: " + message);
            }
            else
            {
                Log("No error");
            }
        }

        /// <summary>
        /// Same rule as the CVM callback: only a null error counts as success.
        /// </summary>
        private void MySetTransactionLaneNumberComplete(SetTransactionLaneNumberResults stlnr)
        {
            Log("============ MySetTransactionLaneNumberComplete ============ ");
            string message = stlnr.Error;

            if (message != null)
            {
                Log("Error: " + message);
            }
            else
            {
                Log("No error");
            }
        }

        /// <summary>
        /// Status details are logged only when non-empty, and the error uses the non-empty rule of
        /// the debit callback.
        /// </summary>
        private void MySetDeviceConfigComplete(SetDeviceConfigResults sdcr)
        {
            Log("============ MySetDeviceConfigComplete ============ ");
            string Details = sdcr.StatusDetails;

            if (Details != null && 0 < Details.Length)
            {
                Log("Status Details: " + Details);
            }

            string Error = sdcr.Error;

            if (Error != null && 0 < Error.Length)
            {
                Log("Error: " + Error);
            }
            else
            {
                Log("No error");
            }
        }

        /// <summary>
        /// Reads optional connection settings from the properties file and sends them to the device
        /// only if at least one setting is usable.
        /// </summary>
        private void InitDeviceConnectionConfig()
        {
            PropertyFile propertyFile = LoadPropertyFile();

            // Example Connection Config Properties
            //providerTypes=nit
	        //connectionTypes=serialport
	        //deviceTypes=p200,ped
            //connectionHost=device.example.com
            //connectionPort=12000
            //encryptionScheme=SRED_V1
            String pts = propertyFile.get("providerTypes");

            // Missing or blank lists become null rather than empty arrays; Split does not trim, so
            // deviceTypes=p200, ped gives the entries p200 and space-ped.
            String[] providerTypes = String.IsNullOrWhiteSpace(pts) ? null : pts.Split(',');

            String cts = propertyFile.get("connectionTypes");

            String[] connectionTypes = String.IsNullOrWhiteSpace(cts) ? null : cts.Split(',');

            String dts = propertyFile.get("deviceTypes");

            String[] deviceTypes = String.IsNullOrWhiteSpace(dts) ? null : dts.Split(',');

            InetAddress inet = null;

            string connHost = propertyFile.get("connectionHost");
            // The encryption scheme is read even when no host is set, but it only takes effect
            // through the address built below.
            EncryptionScheme encryptionScheme = InetAddress.EncryptionSchemefromString(propertyFile.get("encryptionScheme"));
            // Port -1 marks no port: a missing entry reaches Int32.Parse as null and throws, the
            // empty catch swallows that as it does any parse failure, and the sentinel stays.
            int connPort = -1;
            string connPortStr = propertyFile.get("connectionPort");

            try
            {
                connPort = Int32.Parse(connPortStr);
            }
            catch (Exception)
            {
            }

            // An address is built only with a non-blank host and a positive port;
            // connectionPort=12000 with a host qualifies, while a port of abc stays -1 and sends
            // no address.
            if (!String.IsNullOrWhiteSpace(connHost) && connPort > 0)
            {
                inet = new InetAddress(connHost, connPort, encryptionScheme);
            }

            // When nothing is configured no device call is made at all.
            if (providerTypes != null || connectionTypes != null || deviceTypes != null || inet != null)
            {
                SetDeviceConfig(providerTypes, connectionTypes, deviceTypes, inet);
            }
        }

        /// <summary>
        /// Packs the four optional parts into connection criteria; any of them may be null and is
        /// passed on that way.
        /// </summary>
        private void SetDeviceConfig(String[] providerTypes,
                                     String[] connectionTypes,
                                     String[] deviceTypes,
                                     InetAddress inet)
        {
            DeviceConnectionCriteria deviceConnectionCriteria = new DeviceConnectionCriteria();
            deviceConnectionCriteria.providerTypes = providerTypes;
            deviceConnectionCriteria.connectionTypes = connectionTypes;
            deviceConnectionCriteria.deviceTypes = deviceTypes;
            deviceConnectionCriteria.inetAddress = inet;

            SetDeviceConfig(deviceConnectionCriteria);
        }

        /// <summary>
        /// Sends the criteria asynchronously; progress events go to MyNotifyCWSEvent and the
        /// outcome is logged by MySetDeviceConfigComplete.
        /// </summary>
        private void SetDeviceConfig(DeviceConnectionCriteria criteria)
        {
            DeviceConfigArgs deviceConfigArgs = new DeviceConfigArgs();
            deviceConfigArgs.connectionCriteria = criteria;

            m_CWS.StartSetDeviceConfig(deviceConfigArgs, MyNotifyCWSEvent, MySetDeviceConfigComplete);
        }

        /// <summary>
        /// Starts the asynchronous read whose completion callback opens the device configuration
        /// dialog.
        /// </summary>
        private void GetDeviceConfig()
        {
            m_CWS.StartGetDeviceConfig(MyNotifyCWSEvent, MyGetDeviceConfigResultsComplete);
        }

        /// <summary>
        /// Wraps the two enum values in a configuration object and starts the asynchronous change;
        /// the result is only logged.
        /// </summary>
        private void StartSetTerminalDeviceConfiguration(TerminalDeviceType terminalDeviceType,
                                               CatLevelIndicator catLevelIndicator)
        {
            TerminalDeviceConfiguration terminalDeviceConfig = new TerminalDeviceConfiguration(terminalDeviceType, catLevelIndicator);
            m_CWS.StartSetTerminalDeviceConfiguration(terminalDeviceConfig, MyNotifyCWSEvent, MySetTerminalDeviceConfigurationComplete);
        }

        /// <summary>
        /// Starts the asynchronous change of the cardholder input mode, reported by the matching
        /// completion logger.
        /// </summary>
        private void StartSetTerminalCardholderInputModeConfiguration(TerminalCardholderInputMode terminalCardholderInputMode)
        {
            TerminalCardholderInputModeConfiguration terminalCardholderInputModeConfig = new TerminalCardholderInputModeConfiguration(terminalCardholderInputMode);
            m_CWS.StartSetTerminalCardholderInputMode(terminalCardholderInputModeConfig, MyNotifyCWSEvent, MySetTerminalCardholderInputModeConfigurationComplete);
        }

        /// <summary>
        /// Builds the same language structure OpenPaymentGateway fills at startup and sends it as a
        /// runtime override.
        /// </summary>
        private void StartOverrideDefaultTerminalLanguage(String languageCode, String countryCode)
        {
            OverrideDefaultTerminalLanguage overrideDefaultTerminalLanguage = new OverrideDefaultTerminalLanguage();
            overrideDefaultTerminalLanguage.languageInformation = new LanguageInformation();
            overrideDefaultTerminalLanguage.languageInformation.languageCode = languageCode;
            overrideDefaultTerminalLanguage.languageInformation.countryCode = countryCode;

            m_CWS.StartOverrideDefaultTerminalLanguage(overrideDefaultTerminalLanguage, MyNotifyCWSEvent, MyOverrideDefaultTerminalLanguageComplete);
        }

        /// <summary>
        /// Null preferences leave the matching network unset in the object, so the override carries
        /// only the networks given.
        /// </summary>
        private void StartOverrideDebitNetworkPreferences(string visaPreference,
                                                          string mastercardPreference,
                                                          string discoverPreference)
        {
            OverrideDebitNetworkPreferences prefs = new OverrideDebitNetworkPreferences();

            if (visaPreference != null)
            {
                prefs.visa = visaPreference;
            }

            if (mastercardPreference != null)
            {
                prefs.mastercard = mastercardPreference;
            }

            if (discoverPreference != null)
            {
                prefs.discover = discoverPreference;
            }

            m_CWS.StartOverrideDebitNetworkPreferences(prefs, MyNotifyCWSEvent, MyOverrideDebitNetworkPreferencesComplete);
        }

        /// <summary>
        /// Sends the signature option as a CVM override; a null option is passed unchanged.
        /// </summary>
        private void StartOverrideCvmOptions(string signatureOption)
        {
            OverrideCvmOptions ocvmo = new OverrideCvmOptions();
            ocvmo.signatureOption = signatureOption;

            m_CWS.StartOverrideCvmOptions(ocvmo, MyNotifyCWSEvent, MyOverrideCvmOptionsComplete);
        }

        /// <summary>
        /// Starts the asynchronous lane number change with the text as given.
        /// </summary>
        private void StartSetTransactionLaneNumber(string laneNumber)
        {
            m_CWS.StartSetTransactionLaneNumber(laneNumber, MyNotifyCWSEvent, MySetTransactionLaneNumberComplete);
        }

        /// <summary>
        /// Stops the CWS instance before the window closes and waits 100 ms before base handling
        /// continues; the field is nulled, so any later use of it inside this window would throw.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            m_CWS.Stop();
            m_CWS = null;
            Thread.Sleep(100);

            base.OnClosing(e);
        }

        /// <summary>
        /// Three percentage presets in USD with values 13, 18 and 23, all stored as strings;
        /// Dictionary.Add would throw on a repeated key, so each key appears once per preset.
        /// </summary>
        private void InitQuickSelection()
        {
            m_QuickSelection = new QuickSelection();
            m_QuickSelection.selection1 = new Dictionary<String,String>();
            m_QuickSelection.selection1.Add("type","PERCENTAGE");
            m_QuickSelection.selection1.Add("currencyCode","USD");
            m_QuickSelection.selection1.Add("value","13");

            m_QuickSelection.selection2 = new Dictionary<String,String>();
            m_QuickSelection.selection2.Add("type","PERCENTAGE");
            m_QuickSelection.selection2.Add("currencyCode","USD");
            m_QuickSelection.selection2.Add("value","18");

            m_QuickSelection.selection3 = new Dictionary<String,String>();
            m_QuickSelection.selection3.Add("type","PERCENTAGE");
            m_QuickSelection.selection3.Add("currencyCode","USD");
            m_QuickSelection.selection3.Add("value","23");
        }

        /// <summary>
        /// The gateway id and account info are copied by reference at this moment; a later
        /// updateAccountInformation assigns a new object to m_AccountInfo, and the receipt
        /// arguments keep the old one.
        /// </summary>
        private void InitPrintPaymentArgs()
        {
            m_PrintPaymentArgs = new PrintPaymentArgs();
            m_PrintPaymentArgs.paymentGatewayId = m_PaymentGatewayId;
            m_PrintPaymentArgs.accountInfo = m_AccountInfo;
            // The currency pattern and the receipt term overrides are passed to the library with
            // each receipt request.
            m_PrintPaymentArgs.currencyFormatPattern = "###,###.## USD";

            // Each key names a receipt label and each value is the replacement text printed in its
            // place.
            Dictionary<String, String> receiptTerms = new Dictionary<String, String>();

            receiptTerms.Add("CARD", "CreditCard");
            receiptTerms.Add("START", "Start");
            receiptTerms.Add("EXPIRY", "Expire");
            receiptTerms.Add("SALE", "Sale");
            receiptTerms.Add("REFUND", "Refundent");
            receiptTerms.Add("CASH", "Cashless");
            receiptTerms.Add("CHECK", "Checkered");
            receiptTerms.Add("GRATUITY", "Tipsy");
            receiptTerms.Add("TOTAL", "Totality");
            receiptTerms.Add("SUBTOTAL", "not the whole amount");
            receiptTerms.Add("DISCOUNT", "Discounted");
            receiptTerms.Add("TAX", "Taxi");

            m_PrintPaymentArgs.receiptTerms = receiptTerms;
        }

        /// <summary>
        /// Runs through the dispatcher because MyPaymentComplete calls it, possibly from a worker
        /// thread; clearing and refilling returns the selection to SALE after every payment result.
        /// </summary>
        private void FillTranType()
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
            cbox_TranType.Items.Clear();
            cbox_TranType.Items.Add(TransactionType.SALE);
            cbox_TranType.Items.Add(TransactionType.STANDALONE_REFUND);
            cbox_TranType.Items.Add(TransactionType.LINKED_REFUND);
            cbox_TranType.Items.Add(TransactionType.VOID);
            cbox_TranType.Items.Add(TransactionType.PRE_AUTH);
            cbox_TranType.Items.Add(TransactionType.PRE_AUTH_INCREMENT);
            cbox_TranType.Items.Add(TransactionType.PRE_AUTH_COMPLETE);
            cbox_TranType.Items.Add(TransactionType.PRE_AUTH_DELETE);
            cbox_TranType.Items.Add(TransactionType.MONEY_TRANSFER_OCT);
            cbox_TranType.Items.Add(TransactionType.TIP_ADJUST);
            cbox_TranType.Items.Add(TransactionType.BALANCE_INQUIRY);
            cbox_TranType.Items.Add(TransactionType.OCT_FUNDING);
            cbox_TranType.SelectedIndex = 0;
            }));
        }

        /// <summary>
        /// Starts the history with one empty entry that acts as the blank first row of the combo
        /// box.
        /// </summary>
        private void InitRecentTransactionOutcomes()
        {
            m_RecentTransactionOutcomes = new List<PaymentTransactionData>();
            m_RecentTransactionOutcomes.Add(new PaymentTransactionData());
        }

        /// <summary>
        /// Inserting at index 1 keeps the placeholder first and puts the newest outcome next; with
        /// eleven entries an insert makes twelve, and removing the last index trims the oldest back
        /// to eleven.
        /// </summary>
        private void AddRecentTransactionOutcome(PaymentTransactionData outcome)
        {
            m_RecentTransactionOutcomes.Insert(1, outcome);

            int size = m_RecentTransactionOutcomes.Count;

            if (size > 11)
            {
                m_RecentTransactionOutcomes.RemoveAt(size-1);
            }
        }

        /// <summary>
        /// Each row label is the transaction type and id joined by a space, with a missing part
        /// left out; the placeholder therefore shows as an empty row and is selected after every
        /// refill.
        /// </summary>
        private void FillRecentTransactionOutcomes()
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                cbox_RecentTransactions.Items.Clear();

                foreach (PaymentTransactionData ptd in m_RecentTransactionOutcomes)
                {
                    StringBuilder sb = new StringBuilder();

                    if (ptd.transactionType != null)
                    {
                        sb.Append(ptd.transactionType);
                        sb.Append(" ");
                    }

                    if (ptd.id != null)
                    {
                        sb.Append(ptd.id);
                    }

                    cbox_RecentTransactions.Items.Add(sb.ToString());
                }

                cbox_RecentTransactions.SelectedIndex = 0;
            }));
        }

        /// <summary>
        /// Combo rows and history entries share an index because both are filled in the same order;
        /// choosing a row copies that outcome's id and token fields into the text boxes, and the
        /// placeholder clears them to null.
        /// </summary>
        private void cbox_RecentTransactions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selected = cbox_RecentTransactions.SelectedIndex;

            if (selected >= 0 && selected < cbox_RecentTransactions.Items.Count)
            {
                PaymentTransactionData ptd = m_RecentTransactionOutcomes[selected];
                tb_OriginalTxnId.Text = ptd.id;
                tb_TokenizedCard.Text = ptd.tokenizedCard;
                tb_TokenExpirationDate.Text = ptd.tokenExpirationDate;
                tb_OarData.Text = ptd.oarData;
                tb_Ps2000Data.Text = ptd.ps2000Data;
            }
        }

        /// <summary>
        /// True only when an original id is set and non-empty and the last result was a SALE whose
        /// approved field equals yes exactly.
        /// </summary>
        private bool isPreviousTransactionTipAdjustable()
        {
            return m_OriginalTransId != null && 0 < m_OriginalTransId.Length && m_TransData != null && TransactionType.SALE.Equals(m_TransData.transactionType) && "yes".Equals(m_TransData.approved);
        }

        /// <summary>
        /// Offers card and cash tenders, with card selected first.
        /// </summary>
        private void FillTenderType()
        {
            cbox_TenderType.Items.Add(TenderType.CARD);
            cbox_TenderType.Items.Add(TenderType.CASH);
            cbox_TenderType.SelectedIndex = 0;
        }

        /// <summary>
        /// Default means no entry type is sent; MANUALLY_ENTERED is later removed by
        /// updateAccountInformation when the account has CVV disabled.
        /// </summary>
        private void FillEntryType()
        {
            cb_EntryType.Items.Add(CardEntryType.Default);
            cb_EntryType.Items.Add(CardEntryType.TOKEN);
            cb_EntryType.Items.Add(CardEntryType.MANUALLY_ENTERED);
            cb_EntryType.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds every CurrencyCode enum member by name, in enum order, and selects the first; the
        /// name is later turned back into a code by Money.CurrencyCodefromString.
        /// </summary>
        private void FillCurrency()
        {
            foreach (CurrencyCode value in Enum.GetValues(typeof(CurrencyCode)))
            {
                cb_Currency.Items.Add(value.ToString());
            }

            cb_Currency.SelectedIndex = 0;
        }

        /// <summary>
        /// DEFAULT means no card type is sent with the payment.
        /// </summary>
        private void FillCardType()
        {
            cbox_CardType.Items.Add(CardType.DEFAULT);
            cbox_CardType.Items.Add(CardType.CREDIT);
            cbox_CardType.Items.Add(CardType.DEBIT);
            cbox_CardType.SelectedIndex = 0;
        }

        /// <summary>
        /// The box is set unchecked before the handlers are attached, so the combo enablement is
        /// set directly afterwards; both Checked and Unchecked go to one handler so the combo
        /// tracks every change.
        /// </summary>
        private void FillSignatureOption()
        {
            signatureOptionCheckBox.SetCurrentValue(ToggleButton.IsCheckedProperty, false);
            signatureOptionCheckBox.Checked += new RoutedEventHandler(SignatureOptionCheckBox_Checked);
            signatureOptionCheckBox.Unchecked += new RoutedEventHandler(SignatureOptionCheckBox_Checked);

            signatureOptionComboBox.Items.Add(SignatureOption.DISABLED);
            signatureOptionComboBox.Items.Add(SignatureOption.OPTIONAL);
            signatureOptionComboBox.Items.Add(SignatureOption.ENABLED_MSR_ONLY);
            signatureOptionComboBox.Items.Add(SignatureOption.ENABLED_ALL);
            signatureOptionComboBox.SelectedIndex = 0;
            signatureOptionComboBox.IsEnabled = signatureOptionCheckBox.IsChecked == true;
        }

        /// <summary>
        /// Comparing IsChecked with true treats the indeterminate null state as unchecked.
        /// </summary>
        private void SignatureOptionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            signatureOptionComboBox.IsEnabled = signatureOptionCheckBox.IsChecked == true;
        }

        /// <summary>
        /// Appends a numbered line on the UI thread through a synchronous dispatcher call, so it
        /// can be used from worker threads; it then selects and scrolls to the new line so the
        /// latest entry stays visible.
        /// </summary>
        private void Log(String msg)
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                lb_Log.Items.Add(string.Format("{0} - {1}", m_logcnt++, msg));
                int count = lb_Log.Items.Count;
                lb_Log.SelectedIndex = count - 1;
                lb_Log.ScrollIntoView(lb_Log.Items[lb_Log.Items.Count - 1]);
            }));
        }

        /// <summary>
        /// Writes the description, value and currency code on one line, and writes nothing when the
        /// amount is null.
        /// </summary>
        private void Log(String desc, Money money)
        {
            if (money != null)
            {
                StringBuilder sbMoney = new StringBuilder();
                sbMoney.Append(desc).Append(" ").Append(money.value).Append(" ").Append(money.currencyCode);
                Log(sbMoney.ToString());
            }
        }

        /// <summary>
        /// Null or empty values are skipped, so result fields the library leaves unset produce no
        /// log line.
        /// </summary>
        private void Log(String desc, String value)
        {
            if (value != null && 0 < value.Length)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(desc).Append(" ").Append(value);
                Log(sb.ToString());
            }
        }

        /// <summary>
        /// An empty or null id keeps the previous channel id, so a result without one does not cut
        /// off a later cancel or continue.
        /// </summary>
        private void SetUIChanId(String chanId)
        {
            if (!String.IsNullOrEmpty(chanId))
            {
                m_ChanId = chanId;
            }
        }

        /// <summary>
        /// Like the other text box setters below, it writes through the dispatcher so completion
        /// callbacks on any thread can update the form.
        /// </summary>
        private void SetToken(string token)
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                tb_TokenizedCard.Text = token;
            }));
        }

        private void SetTokenExpirationDate(string tokenExpDate)
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                tb_TokenExpirationDate.Text = tokenExpDate;
            }));
        }

        private void SetOarData(string oarData)
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                tb_OarData.Text = oarData;
            }));
        }

        private void SetPs2000Data(string ps2000Data)
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                tb_Ps2000Data.Text = ps2000Data;
            }));
        }

        private void SetTip(String tip)
        {
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                tb_Tip.Text = tip;
            }));
        }

        /// <summary>
        /// Asks the gateway for the extra charge on the entered amount; the result goes through
        /// CalculateExtraChargeCompleteCallback, which logs the breakdown without changing the
        /// history.
        /// </summary>
        private void b_CalculateExtraCharge_Click(object sender, RoutedEventArgs e)
        {
            if (m_PaymentGatewayId == null)
            {
                MessageBox.Show("No backend id", "ERROR");
                return;
            }

            String myAmount = tb_Amount.Text;
            String myCurrency = cb_Currency.SelectedItem.ToString();
            // The original id is read from the text box here although the extra-charge arguments
            // do not carry it.
            this.m_OriginalTransId = tb_OriginalTxnId.Text;

            Log(String.Format("============ Calculate Extra Charge Request: amount {0} currency {1} ============ ", myAmount, myCurrency));

            CalculateExtraChargeArgs calculateExtraChargeArgs = new CalculateExtraChargeArgs();
            // The currency name selected in the combo is turned back into a code; the amount text
            // is passed unparsed.
            calculateExtraChargeArgs.baseTransactionAmount = new Money(Money.CurrencyCodefromString(myCurrency), myAmount);
            calculateExtraChargeArgs.paymentGatewayId = m_PaymentGatewayId;
            // InProgress disables the transaction button until ShowResults sets Idle or Paused
            // from the result.
            SetTransState(TransState.InProgress);

            // In async mode the library delivers the outcome itself; otherwise the blocking call
            // runs on a new thread so the window stays responsive, and the callback then runs on
            // that thread.
            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_IsAsync = true;
                m_CWS.StartExtraChargeCalculation(calculateExtraChargeArgs, MyNotifyCWSEvent, CalculateExtraChargeCompleteCallback);
            }
            else
            {
                m_IsAsync = false;
                Thread t = new Thread(delegate ()
                {
                    PaymentTransactionResults results = m_CWS.CalculateExtraCharge(calculateExtraChargeArgs, MyNotifyCWSEvent);
                    CalculateExtraChargeCompleteCallback(results);
                });

                t.Start();
            }
        }

        /// <summary>
        /// Collects every checked option into PaymentArgs and sends it as a payment, or sends a tip
        /// adjust when TIP_ADJUST is selected; every path ends in MyPaymentComplete.
        /// </summary>
        private void b_Transaction_Click(object sender, RoutedEventArgs e)
        {
            if (m_PaymentGatewayId == null)
            {
                MessageBox.Show("No backend id", "ERROR");
                return;
            }

            String myAmount = tb_Amount.Text;
            // The combos hold enum values or constants, and ToString gives the text the library
            // expects for each field.
            String myCurrency = cb_Currency.SelectedItem.ToString();
            String myTranType = cbox_TranType.SelectedItem.ToString();
            String myTender = cbox_TenderType.SelectedItem.ToString();
            this.m_OriginalTransId = tb_OriginalTxnId.Text;

            Log(String.Format("============ Transaction Request: amount {0} currency {1} Trantype {2} Tender {3} ============ ", myAmount, myCurrency, myTranType, myTender));

            PaymentArgs pa = new PaymentArgs();
            Money baseTransactionAmount = new Money(Money.CurrencyCodefromString(myCurrency), myAmount);
            pa.baseTransactionAmount = baseTransactionAmount;
            // The tendered amount is set to the same object as the base amount.
            pa.tenderedAmount = baseTransactionAmount;
            pa.tenderType = myTender;
            pa.transactionType = myTranType;
            pa.paymentGatewayId = m_PaymentGatewayId;
            pa.originalTransId = m_OriginalTransId;

            // Tax, tip and discount reuse the selected transaction currency; tax and discount are
            // sent as one-element arrays.
            if (cb_Tax.IsChecked != null && (bool)cb_Tax.IsChecked)
            {
                Money taxAmount = new Money(Money.CurrencyCodefromString(myCurrency), tb_Tax.Text);
                pa.taxAmounts = new Money[] { taxAmount };
            }

            // The following boolean options are always set, true when checked and false when
            // unchecked or indeterminate.
            if (cb_IsTaxInclusive.IsChecked != null && (bool)cb_IsTaxInclusive.IsChecked)
            {
                pa.isTaxInclusive = true;
            }
            else
            {
                pa.isTaxInclusive = false;
            }

            if (cb_VerifyTipAdjust.IsChecked != null && (bool)cb_VerifyTipAdjust.IsChecked)
            {
                pa.verifyTipAdjustByIssuer = true;
            }
            else
            {
                pa.verifyTipAdjustByIssuer = false;
            }

            // Without the tip box the gratuity stays null, which also becomes the amount a tip
            // adjust sends.
            if (cb_Tip.IsChecked != null && (bool)cb_Tip.IsChecked)
            {
                Money tipAmount = new Money(Money.CurrencyCodefromString(myCurrency), tb_Tip.Text);
                pa.gratuityAmount = tipAmount;
            }

            if (cb_Discount.IsChecked != null && (bool)cb_Discount.IsChecked)
            {
                Money discountAmount = new Money(Money.CurrencyCodefromString(myCurrency), tb_Discount.Text);
                pa.discountAmounts = new Money[] { discountAmount};
            }

            // Note, merchant reference and invoice number are sent only when their boxes are
            // checked, using the text exactly as typed.
            if (cb_Note.IsChecked != null && (bool)cb_Note.IsChecked)
            {
                pa.note = tb_Note.Text;
            }

            if (cb_MTR.IsChecked != null && (bool)cb_MTR.IsChecked)
            {
                pa.merchantTransactionReference = tb_MTR.Text;
            }

            if (cb_InvoiceNum.IsChecked != null && (bool)cb_InvoiceNum.IsChecked)
            {
                pa.invoiceNumber = tb_InvoiceNum.Text;
            }

            if (cb_Force.IsChecked != null && (bool)cb_Force.IsChecked)
            {
                pa.forceTransaction = true;
            }
            else
            {
                pa.forceTransaction = false;
            }

            if (cb_GenerateToken.IsChecked != null && (bool)cb_GenerateToken.IsChecked)
            {
                pa.generateToken = true;
            }
            else
            {
                pa.generateToken = false;
            }

            if (cb_AddToken.IsChecked != null && (bool)cb_AddToken.IsChecked)
            {
                pa.addToken = true;
            }
            else
            {
                pa.addToken = false;
            }

            // On-reader tipping may take custom amounts and either the library's default choices,
            // sent as null, or three choices from the QuickValues dialog.
            if (cb_TipOnReader.IsChecked != null && (bool)cb_TipOnReader.IsChecked)
            {
                pa.gratuityFlowEnabled = true;

                if (cb_CustomAmount.IsChecked != null && (bool)cb_CustomAmount.IsChecked)
                {
                    pa.gratuityCustomAmountEntryAllowed = true;
                }
                else
                {
                    pa.gratuityCustomAmountEntryAllowed = false;
                }

                if (cb_TipDefaults.IsChecked != null && (bool)cb_TipDefaults.IsChecked)
                {
                    pa.gratuityQuickSelections = null;
                }
                else
                {
                    // A modal dialog in the selected currency; when it returns no selection the
                    // choices are left null.
                    QuickValues qv = new QuickValues(myCurrency);
                    qv.Owner = this;
                    qv.ShowDialog();

                    QuickSelection quickSelection = qv.getQuickSelection();

                    if (quickSelection != null)
                    {
                        pa.gratuityQuickSelections = quickSelection;
                    }
                    else
                    {
                        pa.gratuityQuickSelections = null;
                    }
                }
            }
            else
            {
                pa.gratuityFlowEnabled = false;
            }

            if (cb_PartialApproval.IsChecked != null && (bool)cb_PartialApproval.IsChecked)
            {
                pa.partialApprovalAllowed = true;
            }
            else
            {
                pa.partialApprovalAllowed = false;
            }

            if (cb_SkipAmountOnCardEntryPrompt.IsChecked != null && (bool)cb_SkipAmountOnCardEntryPrompt.IsChecked)
            {
                pa.skipAmountOnCardEntryPrompt = true;
            }
            else
            {
                pa.skipAmountOnCardEntryPrompt = false;
            }

            // TOKEN sends the stored token, expiry, OAR and PS2000 fields and limits entry to
            // TOKEN; Default sends no entry list; any other choice is sent as a single-element
            // list.
            String myEntryType = cb_EntryType.SelectedItem.ToString();
            if (CardEntryType.TOKEN.Equals(myEntryType))
            {
                pa.tokenizedCardNumber = tb_TokenizedCard.Text;
                pa.tokenExpirationDate = tb_TokenExpirationDate.Text;
                pa.oarData = tb_OarData.Text;
                pa.ps2000Data = tb_Ps2000Data.Text;
                String[] cardEntryTypes = { CardEntryType.TOKEN };
                pa.cardEntryTypes = cardEntryTypes;
            }
            else
            {
                if (!CardEntryType.Default.Equals(myEntryType))
                {
                    String[] cardEntryTypes = { myEntryType };
                    pa.cardEntryTypes = cardEntryTypes;
                }
            }

            // DEFAULT leaves the card type unset, and any other choice is sent by name.
            string cardTypeStr = cbox_CardType.SelectedItem.ToString();

            if (!CardType.DEFAULT.Equals(cardTypeStr))
            {
                pa.cardType = cardTypeStr;
            }

            // Null when no address, zip or name box is checked, so no AVS data is sent.
            pa.avsFields = GetAVSFields();

            // The signature option is sent only while its box is checked; otherwise the argument
            // keeps its default.
            if (signatureOptionCheckBox.IsChecked == true)
            {
                pa.signatureOption = signatureOptionComboBox.SelectedItem.ToString();
            }

            // The OCT reference number is sent as typed, for example one produced by the generate
            // button.
            if (cb_OctRefNumber.IsChecked != null && (bool)cb_OctRefNumber.IsChecked)
            {
                pa.octRefNumber = tb_OctRefNumber.Text;
            }

            // Lane number is the one optional field shared with the void and pre-auth paths, so it
            // lives in a helper.
            SetAdditionalTransactionPropertiesIfProvided(pa);

            // Set before dispatch so the transaction button cannot be pressed again until a result
            // arrives.
            SetTransState(TransState.InProgress);

            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_IsAsync = true;

                // A tip adjust uses its own call that takes only the gateway id, original
                // transaction id, gratuity and the issuer verification flag; the other payment
                // fields built above are not sent.
                if (TransactionType.TIP_ADJUST.Equals(myTranType))
                {
                    m_CWS.StartTipAdjust(m_PaymentGatewayId, m_OriginalTransId, pa.gratuityAmount, pa.verifyTipAdjustByIssuer, MyNotifyCWSEvent, MyPaymentComplete);
                }
                else
                {
                    m_CWS.StartPaymentTransaction(pa, MyNotifyCWSEvent, MyPaymentComplete);
                }
            }
            else
            {
                m_IsAsync = false;
                // The worker thread captures the built arguments and the chosen type, and passes
                // the blocking result to MyPaymentComplete on that thread.
                Thread t = new Thread(delegate ()
                {
                    PaymentTransactionResults results;

                    if (TransactionType.TIP_ADJUST.Equals(myTranType))
                    {
                        results = m_CWS.TipAdjust(m_PaymentGatewayId, m_OriginalTransId, pa.gratuityAmount, pa.verifyTipAdjustByIssuer, MyNotifyCWSEvent);
                    }
                    else
                    {
                        results = m_CWS.PaymentTransaction(pa, MyNotifyCWSEvent);
                    }
                    MyPaymentComplete(results);
                });

                t.Start();
            }
        }

        /// <summary>
        /// Adds the lane number only when its box is checked; otherwise the arguments are left
        /// unchanged.
        /// </summary>
        private void SetAdditionalTransactionPropertiesIfProvided(PaymentArgs paymentArgs)
        {
            if (cb_LaneNumber.IsChecked != null && (bool)cb_LaneNumber.IsChecked)
            {
                paymentArgs.laneNumber = tb_LaneNumber.Text;
            }
        }

        private string generateOctRefNumber()
        {
            // For VI OCT transactions

            Guid g = Guid.NewGuid();
            // An Int32 hash has at most ten digits; removing the minus sign of a negative hash
            // keeps only the digits.
            int h = g.GetHashCode();
            string s = h.ToString();
            s = s.Replace("-", "");

            // Now make it 16 chars by left-padding zeroes

            int req = 16 - s.Length;

            // Ten digits at most means six or more zeros are always prefixed; a hash of -12345
            // becomes 12345 and then eleven zeros followed by 12345.
            if (req > 0)
            {
                s = new String('0', req) + s;
            }

            Log("generateOctRefNumber: " + s);
            return s;
        }

        /// <summary>
        /// Fills the OCT reference text box with a new sixteen-digit value; the value is also
        /// written to the log.
        /// </summary>
        private void b_GenerateOctRefNumber_Click(object sender, RoutedEventArgs e)
        {
            Log("------------- Generate OCT Ref # Clicked ------------");
            tb_OctRefNumber.Text = generateOctRefNumber();
        }

        /// <summary>
        /// Cancels the transaction identified by the current channel id; the blocking form runs
        /// here on the UI thread, unlike the transaction button.
        /// </summary>
        private void b_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Log("------------- Cancel Transaction Clicked ------------");
            Log("The current id is " + m_ChanId);
            // The channel id is copied before the call so the request uses the value shown in the
            // log line above.
            String myChanId = m_ChanId;

            if (m_PaymentGatewayId != null)
            {
                SetTransState(TransState.InProgress);

                if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
                {
                    m_CWS.StartCancelPaymentTransaction(m_PaymentGatewayId, myChanId, MyNotifyCWSEvent, MyPaymentComplete);
                }
                else
                {
                    PaymentTransactionResults results = m_CWS.CancelPaymentTransaction(m_PaymentGatewayId, myChanId, null);
                    MyPaymentComplete(results);
                }
            }
            else
            {
                MessageBox.Show("Null PaymentGatewayId", "Error");
                return;
            }
        }

        /// <summary>
        /// Copies each checked name and address box into AVS fields and returns null when none is
        /// checked, so callers send no empty object.
        /// </summary>
        private AvsFields GetAVSFields()
        {
            AvsFields avsFields = new AvsFields();
            bool someAVSValue = false;

            if (cb_Address.IsChecked != null && (bool)cb_Address.IsChecked)
            {
                avsFields.cardHolderAddress = tb_Address.Text;
                someAVSValue = true;
            }

            if (cb_Zip.IsChecked != null && (bool)cb_Zip.IsChecked)
            {
                avsFields.cardHolderZip = tb_Zip.Text;
                someAVSValue = true;
            }

            if (cb_FirstName.IsChecked != null && (bool)cb_FirstName.IsChecked)
            {
                avsFields.cardHolderFirstName = tb_FirstName.Text;
                someAVSValue = true;
            }

            if (cb_LastName.IsChecked != null && (bool)cb_LastName.IsChecked)
            {
                avsFields.cardHolderLastName = tb_LastName.Text;
                someAVSValue = true;
            }

            if (!someAVSValue)
            {
                return null;
            }

            return avsFields;
        }

        /// <summary>
        /// Answers a paused transaction: each checked option becomes a named entry in the info map,
        /// and the map is sent with the current channel id to continue the transaction.
        /// </summary>
        private void b_ContinueCardData_Click(object sender, RoutedEventArgs e)
        {
            Log("------------- Continue Transaction Clicked ------------");
            String myChanId = m_ChanId;

            Dictionary<string, string> info = new Dictionary<string, string>();

            if (cb_Tax.IsChecked != null && (bool)cb_Tax.IsChecked)
            {
                info["Tax"] = tb_Tax.Text;
            }

            if (cb_Tip.IsChecked != null && (bool)cb_Tip.IsChecked)
            {
                info["Tip"] = tb_Tip.Text;
            }

            if (cb_Discount.IsChecked != null && (bool)cb_Discount.IsChecked)
            {
                info["Discount"] = tb_Discount.Text;
            }

            if (cb_Voice.IsChecked != null && (bool)cb_Voice.IsChecked)
            {
                info["VoiceReferral"] = tb_Voice.Text;
            }

            // The signature file name is resolved by GetFullPath; when the file cannot be read, an
            // empty DigitalSignature entry is sent in place of data.
            if (cb_Signature.IsChecked != null && (bool)cb_Signature.IsChecked)
            {
                String path = GetFullPath(tb_Signature.Text);
                String base64Data = GetBase64Bytes(path);

                if ( base64Data != null )
                {
                    info["DigitalSignature"] = base64Data;
                }
                else
                {
                    info["DigitalSignature"] = "";
                }
            }
            else if (cb_SignatureCancel.IsChecked != null && (bool)cb_SignatureCancel.IsChecked)
            {
                info["DigitalSignature"] = "";
            }

            // CardPresent is sent only when its outer box is checked, and its value box chooses
            // true or false.
            if (cb_CardPresent.IsChecked != null && (bool)cb_CardPresent.IsChecked)
            {
                if (cb_CPValue.IsChecked != null && (bool)cb_CPValue.IsChecked)
                {
                    info["CardPresent"] = "true";
                }
                else
                {
                    info["CardPresent"] = "false";
                }
            }

            if (cb_SigVerified.IsChecked != null && (bool)cb_SigVerified.IsChecked)
            {
                if (cb_SVValue.IsChecked != null && (bool)cb_SVValue.IsChecked)
                {
                    info["SignatureVerification"] = "true";
                }
                else
                {
                    info["SignatureVerification"] = "false";
                }
            }

            // The chosen EMV application's AID is sent; an empty AID stores null under the key.
            if (cb_aidSelected.IsChecked != null && (bool)cb_aidSelected.IsChecked)
            {
                if (cb_aidSelection.SelectedItem != null)
                {
                    String selectedAid = ((EmvApplication)cb_aidSelection.SelectedItem).Aid;
                    info["EmvApplicationIdSelected"] = (selectedAid != null && selectedAid.Length > 0) ? selectedAid : null;
                }
            }

            // The zip text is also sent as RequireAvsZipCode whenever the AVS zip box is checked.
            if (cb_Zip.IsChecked != null && (bool)cb_Zip.IsChecked)
            {
                info["RequireAvsZipCode"] = tb_Zip.Text;
            }

            // Payment type and account type are sent by enum name, from lists that ShowResults
            // fills from the paused result.
            if (cb_paymentTypeSelected.IsChecked != null && (bool)cb_paymentTypeSelected.IsChecked)
            {
                if (cb_paymentTypeSelection.SelectedItem != null)
                {
                    String selectedPt = ((PaymentType)cb_paymentTypeSelection.SelectedItem).ToString();
                    info["PaymentTypeSelected"] = (selectedPt != null && selectedPt.Length > 0) ? selectedPt : null;
                }
            }

            if (cb_accountTypeSelected.IsChecked != null && (bool)cb_accountTypeSelected.IsChecked)
            {
                if (cb_accountTypeSelection.SelectedItem != null)
                {
                    String selectedAt = ((AccountType)cb_accountTypeSelection.SelectedItem).ToString();
                    info["AccountTypeSelected"] = (selectedAt != null && selectedAt.Length > 0) ? selectedAt : null;
                }
            }

            SetTransState(TransState.InProgress);

            // Async sends with callbacks; otherwise a worker thread makes the blocking call;
            // neither path changes m_IsAsync.
            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_CWS.StartContinuePaymentTransaction(m_PaymentGatewayId, myChanId, info, MyNotifyCWSEvent, MyPaymentComplete);
            }
            else
            {
                Thread t = new Thread(delegate ()
                {
                    PaymentTransactionResults results = m_CWS.ContinuePaymentTransaction(m_PaymentGatewayId, myChanId, info, MyNotifyCWSEvent);
                    MyPaymentComplete(results);
                });

                t.Start();
            }
        }

        /// <summary>
        /// Returns the file contents as Base64, or null after logging when reading fails for any
        /// reason.
        /// </summary>
        private String GetBase64Bytes(String path)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                String base64 = System.Convert.ToBase64String(bytes);
                return base64;
            }
            catch (Exception)
            {
                Log("GetBase64 exception");
            }

            return null;
        }

        /// @endcond
        public void MyOpenPaymentGatewayComplete(OpenPaymentGatewayResults ober)
        {
            // Called synchronously by OpenPaymentGateway; it stores the gateway id only when open
            // data is present, records any account info, and ends in ShowResults, which sets the
            // first button state.
            Log("----------- OpenPaymentGateway Complete ------------");

            OpenPaymentData openData = ober.OpenPaymentData;

            if (openData != null)
            {
                m_PaymentGatewayId = openData.paymentGatewayId;
                Log(String.Format("paymentGatewayId {0}", m_PaymentGatewayId));
                Log(String.Format("result {0}", openData.result));
            }
            else
            {
                Log("No OpenPaymentGatewayData");
            }

            AccountInfo acctInfo = ober.AccountInfo;

            if (acctInfo != null)
            {
                updateAccountInformation(acctInfo);
            }

            ShowResults(ober);
        }

        /// <summary>
        /// Stores the account info, logs its fields and the dependent values only when their
        /// feature flag is on, and hides manual entry when CVV is disabled.
        /// </summary>
        private void updateAccountInformation(AccountInfo acctInfo)
        {
            m_AccountInfo = acctInfo;

            Log("----- AccountInfo -----");
            Log(String.Format("Name:  {0}", acctInfo.name));
            Log(String.Format("Address:  {0}", acctInfo.address1));
            Log(String.Format("City:  {0}", acctInfo.city));
            Log(String.Format("State:  {0}", acctInfo.stateProvince));
            Log(String.Format("Zip:  {0}", acctInfo.postalCode));
            Log(String.Format("Contact Phone:  {0}", acctInfo.contactPhone));
            Log(String.Format("BusinessEmail:  {0}", acctInfo.businessEmail));
            Log(String.Format("MarketSegment:  {0}", acctInfo.marketSegment));
            Log(String.Format("GratuitySupport:  {0}", acctInfo.isGratuitySupported));
            Log(String.Format("CvvEnabled:  {0}", acctInfo.isCvvEnabled));
            Log(String.Format("AvsEnabled:  {0}", acctInfo.isAvsEnabled));
            Log(String.Format("OctDisbursementEnabled:  {0}", acctInfo.isOctDisbursementEnabled));
            Log(String.Format("OctFundingEnabled:  {0}", acctInfo.isOctFundingEnabled));
            Log(String.Format("HealthcareEnabled:  {0}", acctInfo.isHealthcareEnabled));
            Log(String.Format("PinlessDebitEnabled:  {0}", acctInfo.isPinlessDebitEnabled));

            if (acctInfo.isPinlessDebitEnabled)
            {
                Log(String.Format("PinlessDebitThresholdCurrency:  {0}", acctInfo.pinlessDebitThresholdCurrency));
                Log(String.Format("PinlessDebitThresholdAmount:  {0}", acctInfo.pinlessDebitThresholdAmount));
            }

            Log(String.Format("Credit Surcharge Allowed:  {0}", acctInfo.isCreditSurchargeAllowed));

            if (acctInfo.isCreditSurchargeAllowed)
            {
                Log(String.Format("Credit Surcharge Percent:  {0}", acctInfo.creditSurchargePercent));
            }

            Log(String.Format("Service Fee Allowed:  {0}", acctInfo.isServiceFeeAllowed));

            if (acctInfo.isServiceFeeAllowed)
            {
                Log(String.Format("Service Fee Type:  {0}", acctInfo.serviceFeeType));

                // Only AMOUNT and PERCENT log a value; any other fee type logs just the type.
                switch (acctInfo.serviceFeeType)
                {
                    case ServiceFeeType.AMOUNT:
                        Log(String.Format("Service Fee Amount:  {0}", acctInfo.serviceFeeAmount));
                        break;
                    case ServiceFeeType.PERCENT:
                        Log(String.Format("Service Fee Percent:  {0}", acctInfo.serviceFeePercent));
                        break;
                }

                Log(String.Format("Service Fee Refund Allowed:  {0}", acctInfo.serviceFeeAllowRefund));
            }

            Log(String.Format("Converge Terminal Signature Option: {0}", acctInfo.signatureOptionTerminal));
            Log(String.Format("Applied Signature Option: {0}", acctInfo.signatureOption));

            // The removal runs through the dispatcher, and nothing in this window adds the entry
            // back if a later result enables CVV.
            if (!m_AccountInfo.isCvvEnabled)
            {
                this.Dispatcher.Invoke((System.Action)(() =>
                {
                    cb_EntryType.Items.Remove(CardEntryType.MANUALLY_ENTERED);
                }));
            }
        }

        /// <summary>
        /// Logs and passes the result to ShowResults, which returns the buttons to Idle once it is
        /// completed.
        /// </summary>
        public void MyPrintReceiptComplete(PrintReceiptResults scr)
        {
            Log("----------- PrintReceipt Complete ------------");
            ShowResults(scr);
        }

        /// <summary>
        /// Returns false for VOID, PRE_AUTH_DELETE, PRE_AUTH_COMPLETE, LINKED_REFUND, TIP_ADJUST
        /// and OCT_FUNDING, and true for every other type.
        /// </summary>
        private bool CanUndoTransaction(String tt)
        {
            //Voids aren't undoable.
            if (TransactionType.VOID.Equals(tt))
            {
                return false;
            }

            //Pre-auth deletes aren't undoable.
            if (TransactionType.PRE_AUTH_DELETE.Equals(tt))
            {
                return false;
            }

            //Pre-auth completes aren't currently undoable.
            if (TransactionType.PRE_AUTH_COMPLETE.Equals(tt))
            {
                return false;
            }

            //Linked refunds are not undoable.
            if (TransactionType.LINKED_REFUND.Equals(tt))
            {
                return false;
            }

            //Tip adjustments are handled due to other logic; not by undo.
            if (TransactionType.TIP_ADJUST.Equals(tt))
            {
                return false;
            }

            //Refunds (funding OCTs) are not undoable
            if (TransactionType.OCT_FUNDING.Equals(tt))
            {
                return false;
            }

            //Other transaction types can be undone.
            return true;
        }

        /// <summary>
        /// Shared completion handler for payments, cancels, continues, receipts and search-dialog
        /// actions: it records the channel id and transaction data, logs the fields, answers any
        /// required information by continuing the transaction, and ends in ShowResults.
        /// </summary>
        public void MyPaymentComplete(PaymentTransactionResults paymentResults)
        {
            Log("----------- Payment Complete ------------");

            // Taken before anything else so the cancel and continue calls made below use the
            // channel of this result.
            String chanId = paymentResults.GetChannelId();
            SetUIChanId(chanId);

            PaymentTransactionData ptd = paymentResults.PaymentTransactionData;
            if (ptd != null)
            {
                m_TransData = ptd;
                Log("approved", ptd.approved);

                // Only results with an id enter the history and become the original id for the
                // next linked action.
                if (ptd.id != null)
                {
                    Log("id", ptd.id);

                    m_OriginalTransId = ptd.id;

                    AddRecentTransactionOutcome(ptd);
                    FillRecentTransactionOutcomes();
                }

                Log(String.Format("result {0}", ptd.result));
                Log(String.Format("Approval Code: {0}", ptd.authCode));

                // A TIMEOUT result immediately starts an asynchronous cancel on the channel id
                // stored just above.
                if ("TIMEOUT".Equals(ptd.result))
                {
                    m_CWS.StartCancelPaymentTransaction(m_PaymentGatewayId, m_ChanId, MyNotifyCWSEvent, MyPaymentComplete);
                }

                Log("tokenizedCard", ptd.tokenizedCard);
                Log("tokenExpirationDate", ptd.tokenExpirationDate);
                Log("merchant transaction reference", ptd.merchantTransactionReference);
                Log("note", ptd.note);
                Log("oarData", ptd.oarData);
                Log("ps2000Data", ptd.ps2000Data);
                Log("balanceDue", ptd.balanceDue);
                Log("amountAuthorized", ptd.amountAuthorized);
                Log("creditSurchargeStatus", ptd.creditSurchargeStatus);
                Log("creditSurcharge", ptd.creditSurcharge);
                Log("avsResponse", ptd.avsResponse);

                if (!string.IsNullOrEmpty(ptd.serviceFeeTransactionId))
                {
                    Log("serviceFeeTransactionId", ptd.serviceFeeTransactionId);
                    Log("serviceFeeTransactionApprovalCode", ptd.serviceFeeTransactionApprovalCode);
                    Log("serviceFeeTransactionDate", ptd.serviceFeeTransactionDate);
                    Log("serviceFeeAmount", ptd.serviceFeeAmount);
                }

                // OAR and PS2000 data are copied into the form only alongside a token, while the
                // token expiry is copied on its own rule.
                if (ptd.tokenizedCard != null && 0 < ptd.tokenizedCard.Length)
                {
                    SetToken(ptd.tokenizedCard);

                    if (ptd.oarData != null && 0 < ptd.oarData.Length)
                    {
                        SetOarData(ptd.oarData);
                    }

                    if (ptd.ps2000Data != null && 0 < ptd.ps2000Data.Length)
                    {
                        SetPs2000Data(ptd.ps2000Data);
                    }
                }

                if (ptd.tokenExpirationDate != null && 0 < ptd.tokenExpirationDate.Length)
                {
                    SetTokenExpirationDate(ptd.tokenExpirationDate);
                }

                Log("date", ptd.date);

                // Each error is logged with its index.
                if (ptd.errors != null)
                {
                    for (int i = 0; i < ptd.errors.Length; ++i)
                    {
                        Log(String.Format("Error[{0}] =  {1}", i, ptd.errors[i]));
                    }
                }

                Log("maskedPan", ptd.maskedPan);
                Log("firstName", ptd.firstName);
                Log("lastName", ptd.lastName);
                Log("tenderType", ptd.tenderType);
                Log("isFallback", ptd.isFallback.ToString());

                signatureBitmap sb = ptd.signatureBitmap;
                if (sb != null)
                {
                    Log("Signature format", sb.format);
                    Log("Signature data", sb.data);
                }

                // Writes the returned gratuity value into the tip box, so a later continue or
                // payment sends that figure.
                Money gratuity = ptd.gratuityAmount;
                if (gratuity != null)
                {
                    Log("Gratuity", gratuity);
                    SetTip(gratuity.value.ToString());
                }

                Log("octRefNumber", ptd.octRefNumber);
                Log("tipAmount", ptd.tipAmount);
                Log("baseAmount", ptd.baseAmount);
                Log("octFundingTxnCount", ptd.octFundingTxnCount);
                Log("octFundingTxnAmount", ptd.octFundingTxnAmount);
                Log("octFundingGiftCardCount", ptd.octFundingGiftCardCount);
                Log("octFundingGiftCardAmount", ptd.octFundingGiftCardAmount);
                Log("referenceNumber", ptd.referenceNumber);
                Log("debitAccountType", ptd.debitAccountType);

                // The balance is logged in minor units as returned, with no conversion.
                if (ptd.accountBalance != null)
                {
                    Log(String.Format("accountBalance {0}", ptd.accountBalance.getAmountInMinorUnits()));
                }

                Log("AID:", ptd.iccAid);
                Log("TVR:", ptd.iccTvr);
                Log("TSI:", ptd.iccTsi);
                Log("AC:", ptd.iccAc);
                Log("ARC:", ptd.iccArc);
                Log("ATC:", ptd.iccAtc);
                Log("CSN:", ptd.iccCsn);
                Log("IAD:", ptd.iccIad);
            }

            AccountInfo acctInfo = paymentResults.AccountInfo;
            if (acctInfo != null)
            {
                updateAccountInformation(acctInfo);
            }

            // Each required item is matched case-insensitively, and each recognised one starts its
            // own continue call on this result's channel id.
            String[] requiredInfo = paymentResults.GetRequiredInformation();

            if (requiredInfo != null)
            {
                Log("---- Information Required ----");

                for (int i = 0; i < requiredInfo.Length; i++)
                {
                    Log(String.Format("Required[{0}] = {1}", i, requiredInfo[i]));

                    // Defaults to Decline when no lookup outcome allows the surcharge; amounts are
                    // minor units divided by 100, so 10300 shows as 103.00, and OK answers Accept
                    // while Cancel or closing answers Decline.
                    if (string.Compare(requiredInfo[i], "RequireSurchargeDecision", true) == 0)
                    {
                        Dictionary<string, string> continueInformation = new Dictionary<string, string>();
                        continueInformation["RequireSurchargeDecision"] = "Decline";

                        ExtraChargeLookupOutcome ecLookupOutcome = paymentResults.GetExtraChargeLookupOutcome();

                        if (ecLookupOutcome != null && ecLookupOutcome.allowExtraCharge == true)
                        {
                            Log(String.Format("ExtraChargeLookupOutcome allowCreditSurcharge {0}", ecLookupOutcome.allowExtraCharge));
                            String title = "Surcharge Decision";
                            double totalAmount = (double)ecLookupOutcome.totalAmount.getAmountInMinorUnits() / 100.0;
                            double surchargeAmt = (double)ecLookupOutcome.extraChargeAmount.getAmountInMinorUnits() / 100.0;
                            String details = "Total Amount: $" + totalAmount.ToString("F", System.Globalization.CultureInfo.InvariantCulture) +
                                "\n\nYou will be assessed a " + ecLookupOutcome.extraChargePercent.ToString("F", System.Globalization.CultureInfo.InvariantCulture) +
                                "% surcharge amount of $" + surchargeAmt.ToString("F", System.Globalization.CultureInfo.InvariantCulture) + " for using a credit card";

                            MessageBoxButton buttons = MessageBoxButton.OKCancel;
                            MessageBoxResult result = MessageBox.Show(details, title, buttons);

                            continueInformation["RequireSurchargeDecision"] = (result == MessageBoxResult.OK) ? "Accept" : "Decline";
                        }

                        m_CWS.StartContinuePaymentTransaction(m_PaymentGatewayId, chanId, continueInformation, MyNotifyCWSEvent, MyPaymentComplete);
                    }
                    else if (string.Compare(requiredInfo[i], "RequireSurchargeConfirmation", true) == 0)
                    {
                        Dictionary<string, string> continueInformation = new Dictionary<string, string>();
                        continueInformation["RequireSurchargeConfirmation"] = "Accept";

                        ExtraChargeLookupOutcome ecLookupOutcome = paymentResults.GetExtraChargeLookupOutcome();

                        if (ecLookupOutcome != null && ecLookupOutcome.allowExtraCharge == true)
                        {
                            Log(String.Format("ExtraChargeLookupOutcome allowCreditSurcharge {0}", ecLookupOutcome.allowExtraCharge));
                            String title = "Surcharge Confirmation";
                            double totalAmount = (double)ecLookupOutcome.totalAmount.getAmountInMinorUnits() / 100.0;
                            String details = "Total Amount: $" + totalAmount.ToString("F", System.Globalization.CultureInfo.InvariantCulture) +
                                "\n\nYou will be assessed a " + ecLookupOutcome.extraChargePercent.ToString("F", System.Globalization.CultureInfo.InvariantCulture) +
                                "% surcharge for using a credit card";

                            MessageBoxButton buttons = MessageBoxButton.YesNoCancel;
                            MessageBoxResult result = MessageBox.Show(details, title, buttons);

                            continueInformation["RequireSurchargeConfirmation"] = (result == MessageBoxResult.No) ? "Change_Card" 
                                    : (result == MessageBoxResult.Yes) ? "Accept" : "Decline";
                        }

                        m_CWS.StartContinuePaymentTransaction(m_PaymentGatewayId, chanId, continueInformation, MyNotifyCWSEvent, MyPaymentComplete);
                    }

                    else if (string.Compare(requiredInfo[i], "RequireServiceFeePercentageConfirmation", true) == 0)
                    {
                        Dictionary<string, string> continueInformation = new Dictionary<string, string>();
                        continueInformation["RequireServiceFeePercentageConfirmation"] = "Accept";

                        ExtraChargeLookupOutcome ecLookupOutcome = paymentResults.GetExtraChargeLookupOutcome();

                        if (ecLookupOutcome != null && ecLookupOutcome.allowExtraCharge == true)
                        {
                            Log(String.Format("ExtraChargeLookupOutcome allowExtraCharge {0}", ecLookupOutcome.allowExtraCharge));
                            String title = "Service Fee Confirmation";
                            double totalAmount = (double)ecLookupOutcome.totalAmount.getAmountInMinorUnits() / 100.0;
                            String details = "Total Amount: $" + totalAmount.ToString("F", System.Globalization.CultureInfo.InvariantCulture) +
                                "\n\nYou will be assessed a " + ecLookupOutcome.extraChargePercent.ToString("F", System.Globalization.CultureInfo.InvariantCulture) +
                                "% service fee";

                            MessageBoxButton buttons = MessageBoxButton.YesNo;
                            MessageBoxResult result = MessageBox.Show(details, title, buttons);

                            continueInformation["RequireServiceFeePercentageConfirmation"] = (result == MessageBoxResult.Yes) ? "Accept" : "Decline";
                        }

                        m_CWS.StartContinuePaymentTransaction(m_PaymentGatewayId, chanId, continueInformation, MyNotifyCWSEvent, MyPaymentComplete);
                    }

                    else if (string.Compare(requiredInfo[i], "RequireServiceFeeAmountConfirmation", true) == 0)
                    {
                        Dictionary<string, string> continueInformation = new Dictionary<string, string>();
                        continueInformation["RequireServiceFeeAmountConfirmation"] = "Accept";

                        ExtraChargeLookupOutcome ecLookupOutcome = paymentResults.GetExtraChargeLookupOutcome();

                        if (ecLookupOutcome != null && ecLookupOutcome.allowExtraCharge == true)
                        {
                            Log(String.Format("ExtraChargeLookupOutcome allowExtraCharge {0}", ecLookupOutcome.allowExtraCharge));
                            String title = "Service Fee Confirmation";
                            double totalAmount = (double)ecLookupOutcome.totalAmount.getAmountInMinorUnits() / 100.0;
                            double serviceFeeAmount = (double)ecLookupOutcome.extraChargeAmount.getAmountInMinorUnits() / 100.0;
                            String details = "Total Amount: $" + totalAmount.ToString("F", System.Globalization.CultureInfo.InvariantCulture) +
                                "\n\nYou will be assessed a flat service fee amount of $" + serviceFeeAmount.ToString("F", System.Globalization.CultureInfo.InvariantCulture);

                            MessageBoxButton buttons = MessageBoxButton.YesNo;
                            MessageBoxResult result = MessageBox.Show(details, title, buttons);

                            continueInformation["RequireServiceFeeAmountConfirmation"] = (result == MessageBoxResult.Yes) ? "Accept" : "Decline";
                        }

                        m_CWS.StartContinuePaymentTransaction(m_PaymentGatewayId, chanId, continueInformation, MyNotifyCWSEvent, MyPaymentComplete);
                    }

                    else if (string.Compare(requiredInfo[i], "RequirePaymentAccountSelection", true) == 0)
                    {
                        Dictionary<string, string> continueInformation = new Dictionary<string, string>();
                        PaymentAndAccountType[] paymentAccountsList = paymentResults.GetPaymentAndAccountTypeSelectionList();

                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            PaymentAndAccountTypeSelectionDialog selectionDialog = new PaymentAndAccountTypeSelectionDialog(paymentAccountsList);
                            selectionDialog.Owner = this;
                            selectionDialog.ShowDialog();
                            continueInformation["PaymentAndAccountTypeSelected"] = selectionDialog.SelectedPaymentAndAccountType.ToString();
                            m_CWS.StartContinuePaymentTransaction(m_PaymentGatewayId, chanId, continueInformation, MyNotifyCWSEvent, MyPaymentComplete);
                        });
                    }
                    else if (string.Compare(requiredInfo[i], "HandleBinLookupResult", true) == 0)
                    {
                        HandleBinLookupResultInfo handleBinLookupResultInfo = null;

                        if (paymentResults.GetBinLookupResult().isHsaCard == true)
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                HealthcareAmountsDialog healthcareAmountsDialog =
                                    new HealthcareAmountsDialog(cb_Currency.SelectedItem.ToString());

                                healthcareAmountsDialog.Owner = this;
                                healthcareAmountsDialog.ShowDialog();

                                if (healthcareAmountsDialog.CancelTransaction == true)
                                {
                                    m_CWS.StartCancelPaymentTransaction(m_PaymentGatewayId, chanId, MyNotifyCWSEvent, MyPaymentComplete);
                                    // This return leaves only the dispatcher delegate;
                                    // MyPaymentComplete still goes on to ShowResults and
                                    // FillTranType.
                                    return;
                                }
                                else if (healthcareAmountsDialog.DoHealthcareAmounts() == true)
                                {
                                    HealthcareAmount ha = new HealthcareAmount();

                                    ha.overTheCounterAmount = healthcareAmountsDialog.otcAmount;
                                    ha.prescriptionAmount = healthcareAmountsDialog.prescriptionAmount;
                                    ha.clinicAmount = healthcareAmountsDialog.clinicAmount;
                                    ha.dentalAmount = healthcareAmountsDialog.dentalAmount;
                                    ha.visionAmount = healthcareAmountsDialog.visionAmount;
                                    ha.transitAmount = healthcareAmountsDialog.transitAmount;

                                    handleBinLookupResultInfo = new HandleBinLookupResultInfo();
                                    handleBinLookupResultInfo.healthcareAmount = ha;
                                }

                                m_CWS.StartHandleBinLookupResult(m_PaymentGatewayId, chanId, handleBinLookupResultInfo, MyNotifyCWSEvent, MyPaymentComplete);
                            });
                        }
                        else
                        {
                            m_CWS.StartHandleBinLookupResult(m_PaymentGatewayId, chanId, handleBinLookupResultInfo, MyNotifyCWSEvent, MyPaymentComplete);
                        }
                    }
                }
            }

            // ShowResults sets the final state and selection lists; refilling the types then
            // returns the type combo to SALE.
            ShowResults(paymentResults);
            FillTranType();
        }

        /// <summary>
        /// Logs an extra-charge lookup and its amounts; unlike MyPaymentComplete it neither adds to
        /// history nor changes m_OriginalTransId, but it does replace m_TransData.
        /// </summary>
        public void CalculateExtraChargeCompleteCallback(PaymentTransactionResults paymentResults)
        {
            Log("----------- CalculateExtraCharge Complete ------------");

            String chanId = paymentResults.GetChannelId();
            SetUIChanId(chanId);

            PaymentTransactionData ptd = paymentResults.PaymentTransactionData;
            if (ptd != null)
            {
                m_TransData = ptd;

                if (ptd.id != null)
                {
                    Log("id", ptd.id);
                }

                if (ptd.errors != null)
                {
                    for (int i = 0; i < ptd.errors.Length; ++i)
                    {
                        Log(String.Format("Error[{0}] =  {1}", i, ptd.errors[i]));
                    }
                }
            }

            ExtraChargeLookupOutcome exLookupOutcome = paymentResults.GetExtraChargeLookupOutcome();

            if (exLookupOutcome != null)
            {
                Log("Extra Charge Type: " + exLookupOutcome.extraChargeLookupType);
                Log("Extra Charge Percentage", exLookupOutcome.extraChargePercent.ToString("F", System.Globalization.CultureInfo.InvariantCulture));
                displayAmount("Total Amount", exLookupOutcome.totalAmount);
                displayAmount("Base Amount", exLookupOutcome.baseAmount);
                displayAmount("Extra Charge Amount", exLookupOutcome.extraChargeAmount);
            }
            else
            {
                Log("Extra Charge outcome is null");
            }

            ShowResults(paymentResults);
        }

        /// <summary>
        /// Converts minor units to a fixed two-decimal invariant string, so 1234 is logged as
        /// 12.34; a null amount logs nothing.
        /// </summary>
        private void displayAmount(string type, Money amount)
        {
            if (amount != null)
            {
                double dispAmt = (double)amount.getAmountInMinorUnits() / 100.0;
                Log(type, dispAmt.ToString("F", System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Splits text into 150-character lines joined by newlines: 320 characters give 150, 150
        /// and 20; exactly 300 give 150 and 150 followed by a trailing newline, since the loop
        /// consumes the last full chunk; 150 or fewer come back unchanged.
        /// </summary>
        private String LineBreak(String input)
        {
            int BREAK = 150;

            if (input.Length <= BREAK)
            {
                return input;
            }

            StringBuilder everything = new StringBuilder();
            everything.Append(input.Substring(0, BREAK));
            input = input.Substring(BREAK);

            for (; input.Length >= BREAK; input = input.Substring(BREAK))
            {
                everything.Append("\n");
                everything.Append(input.Substring(0, BREAK));
            }

            everything.Append("\n");
            everything.Append(input);

            return everything.ToString();
        }

        /// <summary>
        /// Logs completion and status, then on the UI thread clears the selection lists and sets
        /// Idle for a completed result, or Paused after filling the EMV, payment-type and
        /// account-type lists from a payment result.
        /// </summary>
        private void ShowResults(AResults sr)
        {
            Log(String.Format("Completed {0}", sr.Completed ? "TRUE" : "FALSE"));
            Log(String.Format("status {0}", sr.StatusDetails));

            this.Dispatcher.Invoke((System.Action)(() =>
            {
                cb_aidSelection.Items.Clear();
                // The selection boxes are unchecked so a choice made for an earlier prompt is not
                // sent with the next continue.
                cb_paymentTypeSelected.IsChecked = false;
                cb_paymentTypeSelection.Items.Clear();
                cb_accountTypeSelected.IsChecked = false;
                cb_accountTypeSelection.Items.Clear();

                if (sr.Completed)
                {
                    SetTransState(TransState.Idle);
                    return;
                }

                // Results of other kinds that are not completed still move to Paused, but with
                // empty selection lists.
                if (sr is PaymentTransactionResults)
                {
                    EmvApplication[] selections = ((PaymentTransactionResults)sr).GetEmvApplicationSelectionList();

                    if (selections != null && selections.Length > 0)
                    {
                        foreach (EmvApplication selection in selections)
                        {
                            cb_aidSelection.Items.Add(selection);
                        }

                        // Selecting the first entry of each filled list means a continue sends
                        // that entry unless the user picks another.
                        cb_aidSelection.SelectedIndex = 0;
                    }

                    PaymentType[] paymentTypes = ((PaymentTransactionResults)sr).GetPaymentTypeSelectionList();

                    if (paymentTypes != null && paymentTypes.Length > 0)
                    {
                        foreach (PaymentType paymentType in paymentTypes)
                        {
                            cb_paymentTypeSelection.Items.Add(paymentType);
                        }

                        cb_paymentTypeSelection.SelectedIndex = 0;
                    }

                    AccountType[] accountTypes = ((PaymentTransactionResults)sr).GetAccountTypeSelectionList();

                    if (accountTypes != null && accountTypes.Length > 0)
                    {
                        foreach (AccountType accountType in accountTypes)
                        {
                            cb_accountTypeSelection.Items.Add(accountType);
                        }

                        cb_accountTypeSelection.SelectedIndex = 0;
                    }
                }

                SetTransState(TransState.Paused);
            }));
        }

        /// <summary>
        /// Event callback shared by every Start call; it logs and records the channel id only while
        /// m_IsAsync is true, so in blocking mode the channel id comes from results alone.
        /// </summary>
        public void MyNotifyCWSEvent(CWSEvent cwsevent)
        {
            if (m_IsAsync == true)
            {
                // The timestamp is a millisecond count sent as text; long.Parse throws on anything
                // non-numeric.
                DateTime stamp = CWSStringToDateTime(cwsevent.timeStamp);
                DateTime localTime = stamp.ToLocalTime();

                Log(String.Format("MyNotifyCWSEvent {0} at {1} with chanId = {2}", cwsevent.statusDetails, localTime.ToString(), cwsevent.chanId));

                if (!String.IsNullOrEmpty(cwsevent.chanId))
                {
                    m_ChanId = cwsevent.chanId;
                }
            }
        }

        /// <summary>
        /// Parses the millisecond text and converts it as CWSLongToDateTime does.
        /// </summary>
        public static DateTime CWSStringToDateTime(String datelong)
        {
            return CWSLongToDateTime(long.Parse(datelong));
        }

        public static DateTime CWSLongToDateTime(long javaLong)
        {
            // 86400000 milliseconds gives one day after the epoch; Add keeps the UTC kind, so
            // ToUniversalTime returns the value unchanged.
            TimeSpan sinceJan1st1970 = TimeSpan.FromMilliseconds(javaLong);
            return Jan1st1970.Add(sinceJan1st1970).ToUniversalTime();
        }

        /// <summary>
        /// Returns the parsed value, or -1 after showing an error box; an input of -1 is treated
        /// the same as unparseable text, so callers that stop on -1 also reject it.
        /// </summary>
        private long ParseLong(String somevalue)
        {
            long amount = -1;
            try
            {
                amount = Int64.Parse(somevalue);
            }
            catch (Exception)
            {
            }

            if (-1L == amount)
            {
                MessageBox.Show(String.Format("Invalid amount {0}", somevalue), "ERROR");
            }

            return amount;
        }

        /// <summary>
        /// Builds a pre-auth follow-up from the search dialog's original transaction; an amount is
        /// sent only when both currency and a non-empty amount exist, and a bad amount aborts
        /// before anything is sent.
        /// </summary>
        private void doPreAuthUpdate(TransSearchDlg dlg, String transactionType)
        {
            PaymentArgs paymentArgs = new PaymentArgs();
            paymentArgs.transactionType = transactionType;
            paymentArgs.paymentGatewayId = m_PaymentGatewayId;
            paymentArgs.originalTransId = dlg.getOrigTransId();
            paymentArgs.tenderType = dlg.getOrigTender();
            paymentArgs.oarData = dlg.getOarData();
            paymentArgs.ps2000Data = dlg.getPs2000Data();

            SetAdditionalTransactionPropertiesIfProvided(paymentArgs);

            String currency = dlg.getOrigCurrency();
            String amount = dlg.getPreAuthAmount();

            if (currency != null && amount != null && 0 < amount.Length)
            {
                long preAuthAmount = ParseLong(amount);
                if (-1L == preAuthAmount)
                {
                    return;
                }

                paymentArgs.baseTransactionAmount = new Money(Money.CurrencyCodefromString(currency), preAuthAmount);
            }

            // Always started asynchronously, whatever the async box says, and the button state is
            // not changed here.
            m_CWS.StartPaymentTransaction(paymentArgs, MyNotifyCWSEvent, MyPaymentComplete);
        }

        /// <summary>
        /// Shows the search dialog, then acts on the action it reports: refund and void are checked
        /// first, and each later action returns once it starts its call.
        /// </summary>
        private void b_SearchTransaction_Click(object sender, RoutedEventArgs e)
        {
            TransSearchDlg dlg = new TransSearchDlg(m_CWS, m_PaymentGatewayId);
            dlg.Owner = this;
            dlg.ShowDialog();

            String origTransId;
            String origCurrency = "";
            String origTender;
            bool refundStarted = false;

            // The linked refund starts only when id, currency, card type, refundable amount and
            // tender are all present; any null among them skips it without a message.
            if (dlg.DoRefund())
            {
                origTransId = dlg.getOrigTransId();

                if (origTransId != null)
                {
                    origCurrency = dlg.getOrigCurrency();
                    if (origCurrency != null)
                    {
                        String origCardType = dlg.getOrigCardType();
                        if (origCardType != null)
                        {
                            String refundableAmount = dlg.getRefundableAmount();
                            if (refundableAmount != null)
                            {
                                origTender = dlg.getOrigTender();
                                if (origTender != null)
                                {
                                    // A missing note is sent as an empty string.
                                    String noteString = dlg.getNote();

                                    if (noteString == null)
                                    {
                                        noteString = "";
                                    }

                                    Log("------------- Linked Refund ------------");
                                    long ra = ParseLong(refundableAmount);
                                    if (-1L == ra)
                                    {
                                        return;
                                    }

                                    Money refundAmount = new Money(Money.CurrencyCodefromString(origCurrency), ra);
                                    m_CWS.StartLinkedRefund(m_PaymentGatewayId, origTransId, origTender, origCardType, refundAmount, noteString, MyNotifyCWSEvent, MyPaymentComplete);
                                    refundStarted = true;
                                }
                            }
                        }
                    }
                }
            }

            // refundStarted keeps a void from also running when the dialog reports both; neither
            // branch returns, so the later actions are still checked.
            if (!refundStarted && dlg.DoVoid())
            {
                origTransId = dlg.getOrigTransId();

                if (origTransId != null)
                {
                    origCurrency = dlg.getOrigCurrency();
                    if (origCurrency != null)
                    {
                        String amountMinusSurcharge = dlg.getOrigAmountMinusSurcharge();
                        if (amountMinusSurcharge != null)
                        {
                            origTender = dlg.getOrigTender();
                            if (origTender != null)
                            {
                                Log("------------- Void ------------");
                                PaymentArgs voidArgs = new PaymentArgs();
                                voidArgs.transactionType = TransactionType.VOID;
                                voidArgs.paymentGatewayId = m_PaymentGatewayId;
                                voidArgs.originalTransId = origTransId;
                                voidArgs.tenderType = dlg.getOrigTender();
                                // The void amount is the original amount without surcharge, passed
                                // as text.
                                voidArgs.baseTransactionAmount = new Money(Money.CurrencyCodefromString(origCurrency), amountMinusSurcharge);
                                voidArgs.oarData = dlg.getOarData();
                                voidArgs.ps2000Data = dlg.getPs2000Data();

                                SetAdditionalTransactionPropertiesIfProvided(voidArgs);

                                m_CWS.StartPaymentTransaction(voidArgs, MyNotifyCWSEvent, MyPaymentComplete);
                            }
                        }
                    }
                }
            }

            if (dlg.DoTipAdjust())
            {
                origTransId = dlg.getOrigTransId();

                if (origTransId != null)
                {
                    origCurrency = dlg.getOrigCurrency();
                    if (origCurrency != null)
                    {
                        String tipAmount = dlg.getTipAmount();
                        if (tipAmount != null)
                        {
                            Log("------------- Tip Adjust ------------");
                            long ta = ParseLong(tipAmount);
                            if (-1L == ta)
                            {
                                return;
                            }

                            Money tipAdjustAmount = new Money(Money.CurrencyCodefromString(origCurrency), ta);
                            String title = "Tip Adjust Verification";
                            String details = "Should this Tip Adjust transaction be authorized by the issuer?";
                            MessageBoxButton buttons = MessageBoxButton.YesNo;
                            MessageBoxResult result = MessageBox.Show(details, title, buttons);
                            // The user's answer sets whether the issuer must verify the tip
                            // adjust; Yes sends true.
                            m_CWS.StartTipAdjust(m_PaymentGatewayId, origTransId, tipAdjustAmount, result == MessageBoxResult.Yes, MyNotifyCWSEvent, MyPaymentComplete);
                            return;
                        }
                    }
                }
            }

            if (dlg.DoPrint())
            {
                origTransId = dlg.getOrigTransId();

                if (origTransId != null)
                {
                    String origDate = dlg.getOrigDate();
                    if (origDate != null)
                    {
                        Log("------------ Print Transaction -----------");
                        // The id and date stay in the shared receipt arguments after this call;
                        // the print button clears the id, while the save and email buttons reuse
                        // these values.
                        m_PrintPaymentArgs.transactionId = origTransId;
                        m_PrintPaymentArgs.utcDate = origDate;
                        m_CWS.StartPrintPaymentReceipt(m_PrintPaymentArgs, MyNotifyCWSEvent, MyPaymentComplete);
                        return;
                    }
                }
            }

            if (dlg.DoCustomPrint())
            {
                Log("------------- Custom Print Transaction  ------------");
                Transaction pt = dlg.getPrintTran();
                // A custom reprint of the dialog's transaction; with no payment data passed, no
                // balance-due line is printed.
                CustomPrint(pt, true, null);
                return;
            }

            if (dlg.DoPreAuthIncrement())
            {
                Log("------------- Pre Auth Increment  ------------");
                doPreAuthUpdate(dlg, TransactionType.PRE_AUTH_INCREMENT);
                return;
            }

            if (dlg.DoPreAuthComplete())
            {
                Log("------------- Pre Auth Complete  ------------");
                doPreAuthUpdate(dlg, TransactionType.PRE_AUTH_COMPLETE);
                return;
            }

            if (dlg.DoPreAuthDelete())
            {
                Log("------------- Pre Auth Delete  ------------");
                doPreAuthUpdate(dlg, TransactionType.PRE_AUTH_DELETE);
            }
        }

        // These two functions are for testing.
        private void o_SearchTransactionClick(object sender, RoutedEventArgs e)
        {
            // Searches with fixed last-four digits over the three days up to now, with both dates
            // in yyyyMMdd form; in blocking mode the call runs on the UI thread.
            TransactionSearchArgs tsa = new TransactionSearchArgs();
            tsa.paymentGatewayId = m_PaymentGatewayId;
            tsa.last4CC = "6919";

            DateTime today = DateTime.Now;
            TimeSpan prev = new TimeSpan(3, 0, 0, 0);
            DateTime then = today.Subtract(prev);

            // yyyyMMdd
            tsa.beginDate = then.ToString("yyyyMMdd");
            tsa.endDate = today.ToString("yyyyMMdd");

            Log(String.Format("Search:  last4 {0}, dates {1} - {2}", tsa.last4CC, tsa.beginDate, tsa.endDate));

            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_CWS.StartTransactionSearch(tsa, MyNotifyCWSEvent, MyTransactionSearchComplete);
            }
            else
            {
                TransactionSearchResults tsr = m_CWS.TransactionSearch(tsa, null);
                MyTransactionSearchComplete(tsr);
            }
        }

        private void MyTransactionSearchComplete(TransactionSearchResults tsr)
        {
            // Logs the status, each found transaction as one comma-separated line, and then any
            // messages.
            TransactionSearchData tsd = tsr.getTransactionSearchData();
            Log(String.Format("SearchComplete {0}", tsd.status));

            Transaction[] transactions = tsd.transactions;

            if (transactions != null)
            {
                foreach (Transaction r in transactions)
                {
                    Log(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                  r.id, r.transactionType, r.tenderType, r.date, r.amount, r.authCode, r.ivuControlNumber, r.ivuMunicipalTax, r.ivuStateTax));
                }
            }

            String[] info = tsd.messages;

            if (info != null)
            {
                foreach (String v in info)
                {
                    Log(v);
                }
            }
        }

        /// <summary>
        /// Clearing the transaction id removes any id left by a search-dialog print before the
        /// shared arguments are sent.
        /// </summary>
        private void b_PrintReceipt_Click(object sender, RoutedEventArgs e)
        {
            Log("----------- Print Receipt ------------");
            m_PrintPaymentArgs.transactionId = null;

            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_CWS.StartPrintPaymentReceipt(m_PrintPaymentArgs, MyNotifyCWSEvent, MyPaymentComplete);
            }
            else
            {
                PaymentTransactionResults results = m_CWS.PrintPaymentReceipt(m_PrintPaymentArgs, null);
                MyPaymentComplete(results);
            }
        }

        /// <summary>
        /// Copies only the name, currency, email and address fields of the stored account info into
        /// a new object, while the receipt terms are shared by reference.
        /// </summary>
        private void b_EmailReceipt_Click(object sender, RoutedEventArgs e)
        {
            Log("----------- Email Receipt ------------");

            EmailPaymentArgs emailPaymentArgs = new EmailPaymentArgs();
            emailPaymentArgs.paymentGatewayId = m_PrintPaymentArgs.paymentGatewayId;

            if (m_PrintPaymentArgs.accountInfo != null)
            {
                AccountInfo info = new AccountInfo();
                info.name = m_PrintPaymentArgs.accountInfo.name;
                info.currencyCode = m_PrintPaymentArgs.accountInfo.currencyCode;
                info.businessEmail = m_PrintPaymentArgs.accountInfo.businessEmail;
                info.address1 = m_PrintPaymentArgs.accountInfo.address1;
                info.city = m_PrintPaymentArgs.accountInfo.city;
                info.stateProvince = m_PrintPaymentArgs.accountInfo.stateProvince;
                info.postalCode = m_PrintPaymentArgs.accountInfo.postalCode;
                emailPaymentArgs.accountInfo = info;
            }

            emailPaymentArgs.receiptTerms = m_PrintPaymentArgs.receiptTerms;
            emailPaymentArgs.emailAddress = tb_EmailAddress.Text;
            // An indeterminate box counts as false.
            emailPaymentArgs.saveEmail = cb_SaveEmail.IsChecked.HasValue && cb_SaveEmail.IsChecked.Value;

            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_CWS.StartEmailPaymentReceipt(emailPaymentArgs, MyNotifyCWSEvent, MyPaymentComplete);
            }
            else
            {
                PaymentTransactionResults results = m_CWS.EmailPaymentReceipt(emailPaymentArgs, null);
                MyPaymentComplete(results);
            }
        }

        /// <summary>
        /// Sends the shared receipt arguments as they stand, including any id and date left by a
        /// search-dialog print.
        /// </summary>
        private void b_SaveReceipt_Click(object sender, RoutedEventArgs e)
        {
            Log("----------- Save Receipt ------------");

            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_CWS.StartFilePaymentReceipt(m_PrintPaymentArgs, MyNotifyCWSEvent, MyPaymentComplete);
            }
            else
            {
                PaymentTransactionResults results = m_CWS.FilePaymentReceipt(m_PrintPaymentArgs, null);
                MyPaymentComplete(results);
            }
        }

        /// <summary>
        /// Sends a single fixed TLV pair for the current gateway; the result goes through
        /// MyPaymentComplete like a payment.
        /// </summary>
        private void b_TLVUpdate_Click(object sender, RoutedEventArgs e)
        {
            Log("----------- TLVUpdate ------------");

            Dictionary<String, String> tlvList = new Dictionary<string, string>();
            tlvList.Add("999", "777");
            TLVArgs args = new TLVArgs();
            args.paymentGatewayId = m_PaymentGatewayId;
            args.tlvList = tlvList;

            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_CWS.StartTLVUpdate(args, MyNotifyCWSEvent, MyPaymentComplete);
            }
            else
            {
                PaymentTransactionResults results = m_CWS.TLVUpdate(args, null);
                MyPaymentComplete(results);
            }
        }

        /// <summary>
        /// Validates the account of the current gateway id; the result is handled like a payment
        /// result, so account info in it is applied.
        /// </summary>
        private void b_ValidateAccount_Click(object sender, RoutedEventArgs e)
        {
            Log("----------- Validate Account ------------");

            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_CWS.StartValidateAccount(m_PaymentGatewayId, MyNotifyCWSEvent, MyPaymentComplete);
            }
            else
            {
                PaymentTransactionResults results = m_CWS.ValidateAccount(m_PaymentGatewayId, null);
                MyPaymentComplete(results);
            }
        }

        /// <summary>
        /// Backslashes are escaped before quotes, because escaping quotes first would add
        /// backslashes that then get doubled; a"b\ becomes a\"b\\.
        /// </summary>
        private string CleanForJSON(String inStr)
        {
            return inStr.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// A second character of ':' marks a drive path such as C:\sig.jpg, which is returned
        /// unchanged; any other name is looked up in Resources beside the executable, so
        /// signature.jpg becomes that folder plus signature.jpg.
        /// </summary>
        private string GetFullPath(String fname)
        {
            if (fname.Length > 1 && ':' == fname[1])
            {
                return fname;
            }

            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Resources\" + fname;
        }

        /// <summary>
        /// Returns the logo from Resources as Base64, or null on any failure, in which case
        /// CustomPrint leaves the logo out.
        /// </summary>
        private string LoadJPG()
        {
            String jpgpath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Resources\logo_CV.jpg";
            String base64 = null;

            try
            {
                byte[] bytes = File.ReadAllBytes(jpgpath);
                base64 = System.Convert.ToBase64String(bytes);
            }
            catch (Exception)
            {
            }

            return base64;
        }

        /// <summary>
        /// Maps each state to button enablement; cancel stays enabled in all three states, continue
        /// only in Paused, and new transactions only in Idle.
        /// </summary>
        private void SetTransState(TransState state)
        {
            m_TransState = state;

            if (TransState.InProgress == state)
            {
                b_Transaction.IsEnabled = false;
                b_Cancel.IsEnabled = true;
                b_ContinueCardData.IsEnabled = false;
                b_CustomPrint.IsEnabled = false;
                b_PrintReceipt.IsEnabled = false;
                b_EmailReceipt.IsEnabled = false;
                b_SaveReceipt.IsEnabled = false;
            }

            else if (TransState.Paused == state)
            {
                b_Transaction.IsEnabled = false;
                b_Cancel.IsEnabled = true;
                b_ContinueCardData.IsEnabled = true;
                b_CustomPrint.IsEnabled = false;
                b_PrintReceipt.IsEnabled = false;
                b_EmailReceipt.IsEnabled = false;
                b_SaveReceipt.IsEnabled = false;
            }

            else
            {
                b_Transaction.IsEnabled = true;
                b_Cancel.IsEnabled = true;
                b_ContinueCardData.IsEnabled = false;

                // In Idle the receipt buttons need a non-empty original id, and custom print also
                // needs stored transaction data.
                if (m_OriginalTransId != null && 0 < m_OriginalTransId.Length)
                {
                    if (m_TransData != null)
                    {
                        b_CustomPrint.IsEnabled = true;
                    }
                    else
                    {
                        b_CustomPrint.IsEnabled = false;
                    }

                    b_PrintReceipt.IsEnabled = true;
                    b_EmailReceipt.IsEnabled = true;
                    b_SaveReceipt.IsEnabled = true;
                }
                else
                {
                    b_CustomPrint.IsEnabled = false;
                    b_PrintReceipt.IsEnabled = false;
                    b_EmailReceipt.IsEnabled = false;
                    b_SaveReceipt.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Prints the last result as an original, and passes it again as payment data so a balance
        /// due can be shown.
        /// </summary>
        private void b_CustomPrint_Click(object sender, RoutedEventArgs e)
        {
            if (m_TransData != null)
            {
                CustomPrint(m_TransData, false, m_TransData);
            }
        }

        /// <summary>
        /// Builds receipt markup with PrintControl tokens: header and logo, card and EMV details,
        /// an amount breakdown, an optional balance due, and the signature or a signing line, then
        /// sends it to the printer.
        /// </summary>
        private void CustomPrint(Transaction transData, bool isReprint, PaymentTransactionData ptd)
        {
            // A null logo is simply left out, so printing still proceeds without it.
            String base64 = LoadJPG();

            StringBuilder text = new StringBuilder();

            text.Append(PrintControl.NEWLINE);
            text.Append(PrintControl.CENTER);
            text.Append(PrintControl.BOLD_ON);
            text.Append("Demo Store <c>");
            text.Append(PrintControl.NEWLINE);
            text.Append(PrintControl.BOLD_OFF);

            if (base64 != null)
            {
                text.Append(PrintControl.BASE64);
                text.Append(base64);
                text.Append(PrintControl.BASE64);
            }

            text.Append(PrintControl.NEWLINE);
            text.Append(PrintControl.LEFT);
            text.Append("Date: ");

            text.Append(transData.date);
            text.Append(PrintControl.NEWLINE);

            if (isReprint)
            {
                text.Append(PrintControl.NEWLINE);
                text.Append("***** Reprint *****");
                text.Append(PrintControl.NEWLINE);
            }

            text.Append(PrintControl.NEWLINE);
            text.Append(String.Format("Transaction Type: {0}", transData.transactionType));
            text.Append(PrintControl.NEWLINE);
            text.Append(PrintControl.NEWLINE);

            if (transData.maskedPan != null && 0 < transData.maskedPan.Length)
            {
                text.Append(String.Format("Card Number: {0}", transData.maskedPan));
                text.Append(PrintControl.NEWLINE);
            }

            if (transData.iccMode != null)
            {
                text.Append(String.Format("Entry Method: {0}", transData.iccMode));
                text.Append(PrintControl.NEWLINE);
            }

            if (transData.cardScheme != null)
            {
                text.Append(String.Format("Card Type: {0}", transData.cardScheme));
                text.Append(PrintControl.NEWLINE);
            }

            if (transData.iccAppName != null)
            {
                text.Append(String.Format("Application: {0}", transData.iccAppName));
                text.Append(PrintControl.NEWLINE);
            }

            text.Append(String.Format("Tender Type: {0}", transData.tenderType));
            text.Append(PrintControl.NEWLINE);
            text.Append(String.Format("Approval Code: {0}", transData.authCode));

            if (transData.iccCvmr != null)
            {
                text.Append(PrintControl.NEWLINE);
                text.Append(String.Format("Verification Method: {0}", transData.iccCvmr));
            }

            if (transData.result != null)
            {
                text.Append(PrintControl.NEWLINE);
                text.Append(String.Format("Result Message: {0}", transData.result));
            }

            text.Append(PrintControl.NEWLINE);
            text.Append(String.Format("Trans Ref: {0}", transData.id));
            text.Append(PrintControl.NEWLINE);

            if (transData.iccAid != null)
            {
                text.Append(String.Format("AID: {0}", transData.iccAid));
                text.Append(PrintControl.NEWLINE);
            }

            if (transData.iccTvr != null)
            {
                text.Append(String.Format("TVR: {0}", transData.iccTvr));
                text.Append(PrintControl.NEWLINE);
            }

            if (transData.iccTsi != null)
            {
                text.Append(String.Format("TSI: {0}", transData.iccTsi));
                text.Append(PrintControl.NEWLINE);
            }

            if (transData.iccAc != null)
            {
                text.Append(String.Format("AC: {0}", transData.iccAc));
                text.Append(PrintControl.NEWLINE);
            }

            if (transData.iccArc != null)
            {
                text.Append(String.Format("ARC: {0}", transData.iccArc));
                text.Append(PrintControl.NEWLINE);
            }
            if (transData.iccAtc != null)
            {
                text.Append(String.Format("ATC: {0}", transData.iccAtc));
                text.Append(PrintControl.NEWLINE);
            }
            if (transData.iccCsn != null)
            {
                text.Append(String.Format("CSN: {0}", transData.iccCsn));
                text.Append(PrintControl.NEWLINE);
            }
            if (transData.iccIad != null)
            {
                text.Append(String.Format("IAD: {0}", transData.iccIad));
                text.Append(PrintControl.NEWLINE);
            }

            if (transData.ivuControlNumber != null)
            {
                text.Append(String.Format("IVU Control Number: {0}", transData.ivuControlNumber));
                text.Append(PrintControl.NEWLINE);
            }

            text.Append(PrintControl.LEFT);
            AddLine(text);
            text.Append(PrintControl.NEWLINE);
            text.Append(PrintControl.RIGHT);
            // Amounts are minor units divided by 100; the total is the full amount, and the
            // subtotal subtracts positive tax, IVU taxes and tip and adds back a positive
            // discount.
            decimal amount = new decimal(transData.amount.value) / new decimal(100);

            decimal total = amount;
            decimal tax = dZero;
            Money taxMoney = transData.tax;
            if (taxMoney != null)
            {
                tax = new decimal(taxMoney.value) / new decimal(100);
                if (dZero < tax)
                {
                    amount -= tax;
                }
            }

            decimal ivuMunTax = dZero;
            Money ivuMunTaxMoney = transData.ivuMunicipalTax;
            if (ivuMunTaxMoney != null)
            {
                ivuMunTax = new decimal(ivuMunTaxMoney.value) / new decimal(100);
                if (dZero < ivuMunTax)
                {
                    amount -= ivuMunTax;
                }
            }

            decimal ivuStateTax = dZero;
            Money ivuStateTaxMoney = transData.ivuStateTax;
            if (ivuStateTaxMoney != null)
            {
                ivuStateTax = new decimal(ivuStateTaxMoney.value) / new decimal(100);
                if (dZero < ivuStateTax)
                {
                    amount -= ivuStateTax;
                }
            }

            // Example: amount 1500, tax 100, tip 200 and discount 50 print a total of 15.00 and a
            // subtotal of 15.00 - 1.00 - 2.00 + 0.50 = 12.50.
            decimal gratuity = dZero;
            Money gratuityMoney = transData.gratuityAmount;
            if (gratuityMoney != null)
            {
                gratuity = new decimal(transData.gratuityAmount.value) / new decimal(100);
                if (dZero < gratuity)
                {
                    amount -= gratuity;
                }
            }

            Money discountMoney = transData.discount;
            decimal discount = dZero;
            if (discountMoney != null)
            {
                discount = new decimal(discountMoney.value) / new decimal(100);

                if (dZero < discount)
                {
                    amount += discount;
                }
            }

            // The C format uses the current culture's currency symbol, not the transaction's
            // currency code.
            String value = String.Format("Subtotal: {0:C}", amount);
            text.Append(value);
            text.Append(PrintControl.NEWLINE);

            if (dZero < tax)
            {
                value = String.Format("Tax: {0:C}", tax);
                text.Append(value);
                text.Append(PrintControl.NEWLINE);
            }

            if (dZero < ivuMunTax)
            {
                value = String.Format("IVU Municipal Tax: {0:C}", ivuMunTax);
                text.Append(value);
                text.Append(PrintControl.NEWLINE);
            }

            if (dZero < ivuStateTax)
            {
                value = String.Format("IVU State Tax: {0:C}", ivuStateTax);
                text.Append(value);
                text.Append(PrintControl.NEWLINE);
            }

            if (dZero < gratuity)
            {
                value = String.Format("Tip: {0:C}", gratuity);
                text.Append(value);
                text.Append(PrintControl.NEWLINE);
            }

            if (dZero < discount)
            {
                value = String.Format("Discount: {0:C}", discount);
                text.Append(value);
                text.Append(PrintControl.NEWLINE);
            }

            text.Append(PrintControl.BIG_ON);
            value = String.Format("Total: {0:C}", total);
            text.Append(value);
            text.Append(PrintControl.BIG_OFF);
            text.Append(PrintControl.NEWLINE);
            text.Append(PrintControl.LEFT);

            AddLine(text);

            // If there is a balance due, show the balance due

            if (ptd != null && ptd.balanceDue != null && 0 < ptd.balanceDue.value)
            {
                text.Append(PrintControl.NEWLINE);
                decimal dBalanceDue = new decimal(ptd.balanceDue.value) / new decimal(100);
                text.Append(PrintControl.BIG_ON);
                text.Append(PrintControl.RIGHT);
                value = String.Format("Balance Due: {0:C}", dBalanceDue);
                text.Append(value);
                text.Append(PrintControl.BIG_OFF);
                text.Append(PrintControl.NEWLINE);
                text.Append(PrintControl.LEFT);
                AddLine(text);
            }

            text.Append(PrintControl.NEWLINE);
            text.Append(PrintControl.LEFT);

            // JPG signatures go between BASE64 markers and any other format between SIGBIN
            // markers, both escaped with CleanForJSON; without a signature a blank signing line is
            // printed.
            signatureBitmap sbmp = transData.signatureBitmap;
            if (sbmp != null)
            {
                if (sbmp.format.Equals("JPG"))
                {
                    text.Append(PrintControl.BASE64);
                    text.Append(CleanForJSON(sbmp.data));
                    text.Append(PrintControl.BASE64);
                }
                else
                {
                    text.Append(PrintControl.SIGBIN);
                    text.Append(CleanForJSON(sbmp.data));
                    text.Append(PrintControl.SIGBIN);
                }

                text.Append(PrintControl.NEWLINE);
                AddLine(text);
            }
            else
            {
                text.Append(PrintControl.NEWLINE);
                text.Append(PrintControl.NEWLINE);
                text.Append(PrintControl.NEWLINE);
                text.Append("X_______________________________________");
            }

            text.Append(PrintControl.NEWLINE);
            text.Append(PrintControl.CENTER);
            text.Append("Printed by CWSTransApp");
            text.Append(PrintControl.NEWLINE);
            text.Append(PrintControl.NEWLINE);

            // In blocking mode the print runs on the UI thread and its result is handled straight
            // away.
            if (cb_Async.IsChecked != null && (bool)cb_Async.IsChecked)
            {
                m_CWS.StartPrintReceipt(text.ToString(), null, MyNotifyCWSEvent, MyPrintReceiptComplete);
            }
            else
            {
                PrintReceiptResults results = m_CWS.PrintReceipt(text.ToString(), null, null);
                MyPrintReceiptComplete(results);
            }
        }

        private void AddLine(StringBuilder text)
        {
            text.Append("______________________________________________");
        }

        private void cbox_TenderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void b_AccountInfo_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Starts the asynchronous read; the configuration dialog opens from its completion
        /// callback, not from here.
        /// </summary>
        private void b_DeviceConfig_Click(object sender, RoutedEventArgs e)
        {
            GetDeviceConfig();
        }

        /// <summary>
        /// Shows the settings dialog and applies only the first requested action in this order:
        /// device configuration, input mode, language, debit networks, CVM options, lane number.
        /// </summary>
        private void b_GeneralSettings_Click(object sender, RoutedEventArgs e)
        {
            GeneralSettings generalSettings = new GeneralSettings();
            generalSettings.Owner = this;
            generalSettings.ShowDialog();
            if (generalSettings.DoSetTerminalDeviceConfiguration())
            {
                // The dialog returns enum names as text; a name that does not parse throws
                // ArgumentException.
                TerminalDeviceType terminalDeviceType = (TerminalDeviceType)Enum.Parse(typeof(TerminalDeviceType), generalSettings.getTerminalDeviceType());
                CatLevelIndicator catLevelIndicator = (CatLevelIndicator)Enum.Parse(typeof(CatLevelIndicator), generalSettings.getTerminalCatLevelIndicator());
                StartSetTerminalDeviceConfiguration(terminalDeviceType, catLevelIndicator);
            }
            else
            {
                if (generalSettings.DoSetTerminalCardholderInputModeConfiguration())
                {
                    TerminalCardholderInputMode terminalCardholderInputMode = (TerminalCardholderInputMode)Enum.Parse(typeof(TerminalCardholderInputMode), generalSettings.getTerminalCardholderInputMode());
                    StartSetTerminalCardholderInputModeConfiguration(terminalCardholderInputMode);
                }
                else
                {
                    if (generalSettings.DoLanguageOverride())
                    {
                        StartOverrideDefaultTerminalLanguage(generalSettings.getLanguageCode(), generalSettings.getCountryCode());
                    }
                    else
                    {
                        if (generalSettings.DoDebitNetworkOverride())
                        {
                            // Each dialog choice is converted to the value the library API expects
                            // before the override is sent.
                            string visaPreference = DebitNetworkChoice.toApiValue(generalSettings.getVisaDebitNetworkPreference());
                            string mastercardPreference = DebitNetworkChoice.toApiValue(generalSettings.getMastercardDebitNetworkPreference());
                            string discoverPreference = DebitNetworkChoice.toApiValue(generalSettings.getDiscoverDebitNetworkPreference());

                            StartOverrideDebitNetworkPreferences(visaPreference, mastercardPreference, discoverPreference);
                        }
                        else
                        {
                            if (generalSettings.DoCvmOptionsOverride())
                            {
                                StartOverrideCvmOptions(generalSettings.getSignatureOption());
                            }
                            else
                            {
                                if (generalSettings.DoSetLaneNumber())
                                {
                                    StartSetTransactionLaneNumber(generalSettings.getLaneNumber());
                                }
                            }
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Signature and signature-cancel clear each other, so continue sends at most one kind of
        /// DigitalSignature entry.
        /// </summary>
        private void cb_Signature_Checked(object sender, RoutedEventArgs e)
        {
            cb_SignatureCancel.IsChecked = false;
        }

        private void cb_SignatureCancel_Checked(object sender, RoutedEventArgs e)
        {
            cb_Signature.IsChecked = false;
        }
    }
}
