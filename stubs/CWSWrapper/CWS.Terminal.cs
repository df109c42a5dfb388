// Stand-in for the CWSWrapper library, and for the terminal server, card reader, printer and
// payment gateway behind it: it connects to nothing and keeps its state in memory. See README.md.
using System;
using System.Collections.Generic;

namespace CWSWrapper
{
    // The device criteria and the terminal settings
    public partial class CWS
    {
        private static readonly string[] s_ProviderTypes = { "RBA_UPP", "RUA", "MAGTEK", "STAR", "EPSON", "RDM" };
        private static readonly string[] s_ConnectionTypes = { "USB", "BT", "IP", "AUDIO" };
        private static readonly string[] s_DeviceTypes = { "CARD_READER", "PRINTER", "CHECK_READER" };

        private DeviceConnectionCriteria m_Criteria;
        private TerminalDeviceConfiguration m_TerminalDeviceConfiguration;
        private TerminalCardholderInputMode m_CardholderInputMode;
        private LanguageInformation m_LanguageInformation;
        private OverrideDebitNetworkPreferences m_DebitNetworkPreferences;
        private string m_CvmSignatureOption;
        private string m_LaneNumber;

        private static DeviceConnectionCriteria DefaultCriteria()
        {
            DeviceConnectionCriteria criteria = new DeviceConnectionCriteria();
            criteria.providerTypes = (string[])s_ProviderTypes.Clone();
            criteria.connectionTypes = (string[])s_ConnectionTypes.Clone();
            criteria.deviceTypes = (string[])s_DeviceTypes.Clone();

            return criteria;
        }

        public void StartGetDeviceConfig(Action<CWSEvent> notify, Action<GetDeviceConfigResults> complete)
        {
            RunAsync(delegate ()
            {
                GetDeviceConfigResults results = new GetDeviceConfigResults();
                results.Completed = true;

                lock (m_Lock)
                {
                    DeviceConnectionCriteria criteria = new DeviceConnectionCriteria();
                    criteria.providerTypes = (string[])m_Criteria.providerTypes.Clone();
                    criteria.connectionTypes = (string[])m_Criteria.connectionTypes.Clone();
                    criteria.deviceTypes = (string[])m_Criteria.deviceTypes.Clone();
                    criteria.inetAddress = m_Criteria.inetAddress;
                    results.connectionCriteria = criteria;
                }

                results.StatusDetails = DescribeCriteria(results.connectionCriteria);
                Notify(notify, null, results.StatusDetails);

                return results;
            }, complete);
        }

        public void StartSetDeviceConfig(DeviceConfigArgs args, Action<CWSEvent> notify, Action<SetDeviceConfigResults> complete)
        {
            RunAsync(delegate ()
            {
                SetDeviceConfigResults results = new SetDeviceConfigResults();
                results.Completed = true;

                DeviceConnectionCriteria criteria = DefaultCriteria();
                DeviceConnectionCriteria asked = args.connectionCriteria;

                if (asked != null)
                {
                    criteria.providerTypes = asked.providerTypes ?? criteria.providerTypes;
                    criteria.connectionTypes = asked.connectionTypes ?? criteria.connectionTypes;
                    criteria.deviceTypes = asked.deviceTypes ?? criteria.deviceTypes;
                    criteria.inetAddress = asked.inetAddress;
                }

                if (criteria.inetAddress != null && (criteria.inetAddress.port < 0 || criteria.inetAddress.port > 65535))
                {
                    results.Error = String.Format("Invalid port {0}: it must be 0 to 65535", criteria.inetAddress.port);
                    return results;
                }

                lock (m_Lock)
                {
                    m_Criteria = criteria;
                }

                results.StatusDetails = DescribeCriteria(criteria);
                Notify(notify, null, results.StatusDetails);

                return results;
            }, complete);
        }

        private static string DescribeCriteria(DeviceConnectionCriteria criteria)
        {
            InetAddress inet = criteria.inetAddress;

            return String.Format("Providers {0}; connections {1}; devices {2}; address {3}",
                                 String.Join(",", criteria.providerTypes), String.Join(",", criteria.connectionTypes), String.Join(",", criteria.deviceTypes),
                                 inet == null ? "none" : String.Format("{0}:{1} {2}", inet.host, inet.port, inet.encryptionScheme));
        }

        public void StartSetTerminalDeviceConfiguration(TerminalDeviceConfiguration configuration, Action<CWSEvent> notify, Action<SetTerminalDeviceConfigurationResults> complete)
        {
            RunAsync(delegate ()
            {
                SetTerminalDeviceConfigurationResults results = new SetTerminalDeviceConfigurationResults();
                results.Completed = true;
                results.terminalDeviceType = configuration.terminalDeviceType;
                results.terminalCatLevelIndicator = configuration.terminalCatLevelIndicator;

                if (!Enum.IsDefined(typeof(TerminalDeviceType), configuration.terminalDeviceType) || !Enum.IsDefined(typeof(CatLevelIndicator), configuration.terminalCatLevelIndicator))
                {
                    results.Error = "Unknown terminal device type or CAT level indicator";
                    return results;
                }

                lock (m_Lock)
                {
                    m_TerminalDeviceConfiguration = configuration;
                }

                results.StatusDetails = String.Format("Terminal device {0}, CAT level {1}", configuration.terminalDeviceType, configuration.terminalCatLevelIndicator);
                Notify(notify, null, results.StatusDetails);

                return results;
            }, complete);
        }

        public void StartSetTerminalCardholderInputMode(TerminalCardholderInputModeConfiguration configuration, Action<CWSEvent> notify, Action<SetTerminalCardholderInputModeConfigurationResults> complete)
        {
            RunAsync(delegate ()
            {
                SetTerminalCardholderInputModeConfigurationResults results = new SetTerminalCardholderInputModeConfigurationResults();
                results.Completed = true;
                results.terminalCardholderInputMode = configuration.terminalCardholderInputMode;

                if (!Enum.IsDefined(typeof(TerminalCardholderInputMode), configuration.terminalCardholderInputMode))
                {
                    results.Error = "Unknown terminal cardholder input mode";
                    return results;
                }

                lock (m_Lock)
                {
                    m_CardholderInputMode = configuration.terminalCardholderInputMode;
                }

                results.StatusDetails = String.Format("Terminal cardholder input mode {0}", configuration.terminalCardholderInputMode);
                Notify(notify, null, results.StatusDetails);

                return results;
            }, complete);
        }

        public void StartOverrideDefaultTerminalLanguage(OverrideDefaultTerminalLanguage language, Action<CWSEvent> notify, Action<OverrideLanguageResults> complete)
        {
            RunAsync(delegate ()
            {
                OverrideLanguageResults results = new OverrideLanguageResults();
                results.Completed = true;
                LanguageInformation information = language.languageInformation ?? new LanguageInformation();
                results.languageCode = information.languageCode;
                results.countryCode = information.countryCode;

                if (!LanguageCode.IsValid(information.languageCode) || !CountryCode.IsValid(information.countryCode))
                {
                    results.Error = String.Format("Unknown language {0} or country {1}", information.languageCode, information.countryCode);
                    return results;
                }

                lock (m_Lock)
                {
                    m_LanguageInformation = information;
                }

                results.StatusDetails = String.Format("Terminal language {0}, country {1}", information.languageCode, information.countryCode);
                Notify(notify, null, results.StatusDetails);

                return results;
            }, complete);
        }

        public void StartOverrideDebitNetworkPreferences(OverrideDebitNetworkPreferences preferences, Action<CWSEvent> notify, Action<OverrideDebitNetworkPreferencesResults> complete)
        {
            RunAsync(delegate ()
            {
                OverrideDebitNetworkPreferencesResults results = new OverrideDebitNetworkPreferencesResults();
                results.Completed = true;

                foreach (string preference in new string[] { preferences.visa, preferences.mastercard, preferences.discover })
                {
                    if (preference != null && Array.IndexOf(DebitNetworkChoice.ApiValues, preference) < 0)
                    {
                        results.Error = String.Format("Unknown debit network preference {0}", preference);
                        return results;
                    }
                }

                lock (m_Lock)
                {
                    m_DebitNetworkPreferences = preferences;
                }

                results.StatusDetails = String.Format("Debit network preferences: Visa {0}, Mastercard {1}, Discover {2}",
                                                      preferences.visa ?? "none", preferences.mastercard ?? "none", preferences.discover ?? "none");
                Notify(notify, null, results.StatusDetails);

                return results;
            }, complete);
        }

        public void StartOverrideCvmOptions(OverrideCvmOptions options, Action<CWSEvent> notify, Action<OverrideCvmOptionsResults> complete)
        {
            RunAsync(delegate ()
            {
                OverrideCvmOptionsResults results = new OverrideCvmOptionsResults();
                results.Completed = true;

                if (options.signatureOption != null && !SignatureOption.IsValid(options.signatureOption))
                {
                    results.Error = String.Format("Unknown signature option {0}", options.signatureOption);
                    return results;
                }

                lock (m_Lock)
                {
                    m_CvmSignatureOption = options.signatureOption;
                }

                results.StatusDetails = String.Format("Signature option {0}", options.signatureOption ?? "not overridden");
                Notify(notify, null, results.StatusDetails);

                return results;
            }, complete);
        }

        public void StartSetTransactionLaneNumber(string laneNumber, Action<CWSEvent> notify, Action<SetTransactionLaneNumberResults> complete)
        {
            RunAsync(delegate ()
            {
                SetTransactionLaneNumberResults results = new SetTransactionLaneNumberResults();
                results.Completed = true;

                lock (m_Lock)
                {
                    m_LaneNumber = laneNumber;
                }

                results.StatusDetails = String.Format("Lane number {0}", laneNumber ?? "cleared");
                Notify(notify, null, results.StatusDetails);

                return results;
            }, complete);
        }
    }
}
