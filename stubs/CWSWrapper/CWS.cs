// Stand-in for the CWSWrapper library, and for the terminal server, card reader, printer and
// payment gateway behind it: it connects to nothing and keeps its state in memory. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace CWSWrapper
{
    public partial class CWS
    {
        private const string DEFAULT_CARD_NUMBER = "4000000000096919";
        private const string DEFAULT_AID = "A0000000031010";

        // A merchant account opened on the stand-in gateway
        private class Gateway
        {
            public string Id;
            public OpenPaymentArgs Args;
            public AccountInfo AccountInfo;
            public List<Stored> Transactions = new List<Stored>();
            public Dictionary<string, string> Tokens = new Dictionary<string, string>();
        }

        // A transaction that the stand-in gateway recorded
        private class Stored
        {
            public PaymentTransactionData Data;
            public string CardNumber;
            public bool Open;
        }

        private readonly object m_Lock = new object();
        private readonly Dictionary<string, string> m_Settings = new Dictionary<string, string>();
        private readonly Dictionary<string, Gateway> m_Gateways = new Dictionary<string, Gateway>();
        private readonly Random m_Random = new Random();

        private StreamWriter m_Log;
        private int m_LogLevel;
        private int m_Sequence;
        private long m_CardBalance;

        // The time the stand-in reader takes for one step, such as reading a card
        public int DelayMillis { get; set; }

        public CWS()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CWSWrapper.properties");

            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int index = line.IndexOf('=');

                    if (index > 0 && !line.TrimStart().StartsWith("#"))
                    {
                        m_Settings[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                    }
                }
            }

            m_CardBalance = SettingLong("cardBalance", 500000);
            m_Criteria = DefaultCriteria();
        }

        public void Start(string logPath, int level)
        {
            m_LogLevel = level;

            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(logPath));
                Directory.CreateDirectory(folder);
                m_Log = new StreamWriter(logPath, true);
                m_Log.AutoFlush = true;
            }
            catch (Exception e)
            {
                m_Log = null;
                Console.Error.WriteLine(String.Format("CWSWrapper: cannot write the log {0}: {1}", logPath, e.Message));
            }

            Log(1, String.Format("Started, log level {0}", level));
        }

        public void Stop()
        {
            lock (m_Lock)
            {
                foreach (Pending pending in m_Pending.Values)
                {
                    pending.Cancelled = true;
                }

                m_Pending.Clear();
            }

            Log(1, "Stopped");

            if (m_Log != null)
            {
                m_Log.Close();
                m_Log = null;
            }
        }

        public OpenPaymentGatewayResults OpenPaymentGateway(OpenPaymentArgs args, Action<CWSEvent> notify)
        {
            OpenPaymentGatewayResults results = new OpenPaymentGatewayResults();
            results.Completed = true;

            List<string> missing = new List<string>();

            if (String.IsNullOrWhiteSpace(args.merchantId))
            {
                missing.Add("merchantId");
            }

            if (String.IsNullOrWhiteSpace(args.userId))
            {
                missing.Add("userId");
            }

            if (String.IsNullOrWhiteSpace(args.pin))
            {
                missing.Add("pin");
            }

            if (missing.Count > 0)
            {
                results.StatusDetails = String.Format("Cannot open the payment gateway: no {0}", String.Join(", ", missing));
                Log(1, results.StatusDetails);
                return results;
            }

            Gateway gateway = new Gateway();
            gateway.Id = Guid.NewGuid().ToString();
            gateway.Args = args;
            gateway.AccountInfo = NewAccountInfo(args);

            lock (m_Lock)
            {
                m_Gateways[gateway.Id] = gateway;

                if (args.terminalDeviceConfiguration != null)
                {
                    m_TerminalDeviceConfiguration = args.terminalDeviceConfiguration;
                }

                m_CardholderInputMode = args.terminalCardholderInputMode;

                if (args.overrideDefaultTerminalLanguage != null && args.overrideDefaultTerminalLanguage.languageInformation != null)
                {
                    m_LanguageInformation = args.overrideDefaultTerminalLanguage.languageInformation;
                }

                m_DebitNetworkPreferences = args.overrideDebitNetworkPreferences;
            }

            Notify(notify, null, String.Format("Payment gateway {0} opened", gateway.Id));

            results.OpenPaymentData = new OpenPaymentData();
            results.OpenPaymentData.paymentGatewayId = gateway.Id;
            results.OpenPaymentData.result = "SUCCESS";
            results.AccountInfo = gateway.AccountInfo;
            results.StatusDetails = String.Format("Payment gateway opened for merchant {0}, user {1} ({2})", args.merchantId, args.userId, args.paymentGatewayEnvironment);
            Log(3, results.StatusDetails);

            return results;
        }

        private AccountInfo NewAccountInfo(OpenPaymentArgs args)
        {
            AccountInfo info = new AccountInfo();
            info.name = String.Format("Merchant {0}", args.merchantId);
            info.businessEmail = args.email;
            info.currencyCode = CurrencyCode.USD.ToString();
            info.isGratuitySupported = true;
            info.isCvvEnabled = true;
            info.isAvsEnabled = true;
            info.isOctDisbursementEnabled = true;
            info.isOctFundingEnabled = true;
            info.isHealthcareEnabled = "true".Equals(Setting("healthcareEnabled", "false"));
            info.creditSurchargePercent = SettingDouble("creditSurchargePercent", 0);
            info.isCreditSurchargeAllowed = info.creditSurchargePercent > 0;

            string serviceFeeType = Setting("serviceFeeType", "");
            info.isServiceFeeAllowed = Enum.TryParse(serviceFeeType, true, out info.serviceFeeType);
            info.serviceFeeAmount = SettingLong("serviceFeeAmount", 0);
            info.serviceFeePercent = SettingDouble("serviceFeePercent", 0);
            info.serviceFeeAllowRefund = info.isServiceFeeAllowed;

            info.signatureOptionTerminal = SignatureOption.DISABLED;
            info.signatureOption = args.signatureOption ?? info.signatureOptionTerminal;

            return info;
        }

        private Gateway FindGateway(string paymentGatewayId)
        {
            Gateway gateway;

            lock (m_Lock)
            {
                return paymentGatewayId != null && m_Gateways.TryGetValue(paymentGatewayId, out gateway) ? gateway : null;
            }
        }

        private static string UnknownGateway(string paymentGatewayId)
        {
            return String.Format("Unknown paymentGatewayId {0}", paymentGatewayId);
        }

        private string Setting(string key, string defaultValue)
        {
            string value;

            return m_Settings.TryGetValue(key, out value) && value.Length > 0 ? value : defaultValue;
        }

        private long SettingLong(string key, long defaultValue)
        {
            long value;

            return long.TryParse(Setting(key, ""), out value) ? value : defaultValue;
        }

        private double SettingDouble(string key, double defaultValue)
        {
            double value;

            return double.TryParse(Setting(key, ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private void Log(int level, string message)
        {
            StreamWriter log = m_Log;

            if (log == null || level > m_LogLevel)
            {
                return;
            }

            try
            {
                lock (log)
                {
                    log.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message));
                }
            }
            catch (Exception)
            {
                // A log that cannot be written never stops the program
            }
        }

        private void Notify(Action<CWSEvent> notify, string chanId, string details)
        {
            Log(4, String.Format("Event {0}: {1}", chanId, details));

            if (notify != null)
            {
                CWSEvent cwsEvent = new CWSEvent();
                cwsEvent.timeStamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                cwsEvent.statusDetails = details;
                cwsEvent.chanId = chanId;
                notify(cwsEvent);
            }
        }

        // The Start... forms: the same work on a background thread, then the completion callback once
        private static void RunAsync<T>(Func<T> work, Action<T> complete)
        {
            Thread thread = new Thread(delegate ()
            {
                T results = work();

                if (complete != null)
                {
                    complete(results);
                }
            });

            thread.IsBackground = true;
            thread.Start();
        }

        private string NextCode()
        {
            return String.Format("{0:D6}", Interlocked.Increment(ref m_Sequence));
        }

        // The program gets a copy of what the stand-in holds, as from a library that deserializes each answer
        private static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }

        private static string UtcNow()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        }
    }
}
