/*
 * A modal dialog for editing device-connection criteria: which provider, connection and device
 * types to search, plus an optional host, port and encryption scheme. The constructor groups the
 * checkboxes and pre-fills them from the current criteria. OK reads each group back, validates the
 * port, writes the choices to the property file and saves it. After the dialog closes, the caller
 * reads the outcome through DoDeviceConfig, DoDeviceConfigReset and the getters, whose values are
 * set only by OK. Each group has a "default" box that, when checked, disables its individual boxes
 * and makes that group's result null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CWSWrapper;

namespace CWSTransApp
{
    public partial class DeviceConfig : System.Windows.Window
    {
        private CWS m_CWS;

        /// <summary>
        /// Property keys for the type groups. The fill methods write each key as a comma-joined
        /// list, or remove it when the group's default box is checked.
        /// </summary>
        private static readonly string PROVIDER_TYPES_PROPERTY = "providerTypes";
        private static readonly string CONNECTION_TYPES_PROPERTY = "connectionTypes";
        private static readonly string DEVICE_TYPES_PROPERTY = "deviceTypes";

        /// <summary>
        /// At most one of these flags is true. Both stay false after Cancel, or if the window is
        /// closed without any button.
        /// </summary>
        private bool m_DoDeviceConfig = false;
        private bool m_DoDeviceConfigReset = false;

        private string m_PaymentGatewayId;

        private string m_Host;
        /// <summary>
        /// After OK this holds -1 when the port box was empty; otherwise it holds a value from 0 to
        /// 65535.
        /// </summary>
        private int m_Port;
        private string m_Encryption;

        /// <summary>
        /// Null both before OK and when the group's default box was checked. An empty array means
        /// default was unchecked and no box was ticked.
        /// </summary>
        private string[] m_ProviderTypes;
        private string[] m_ConnectionTypes;
        private string[] m_DeviceTypes;

        /// <summary>
        /// The order of each array sets the order of the values produced. Each box's Tag string is
        /// the identifier matched against the criteria and written to the property file.
        /// </summary>
        private CheckBox[] providerTypeCheckBoxes;
        private CheckBox[] connectionTypeCheckBoxes;
        private CheckBox[] deviceTypeCheckBoxes;

        private PropertyFile propertyFile;

        public DeviceConfig(CWS cws, string backendid, DeviceConnectionCriteria currentCriteria)
        {
            this.InitializeComponent();

            this.m_CWS = cws;
            this.m_PaymentGatewayId = backendid;
            // The dialog works on its own loaded copy of the property file, and only OK calls
            // Save.
            this.propertyFile = MainWindow.LoadPropertyFile();

            this.providerTypeCheckBoxes = new CheckBox[] { cb_rba_upp, cb_rua, cb_magtek, cb_star, cb_epson, cb_rdm };
            this.connectionTypeCheckBoxes = new CheckBox[] { cb_usb, cb_bt, cb_ip, cb_audio };
            this.deviceTypeCheckBoxes = new CheckBox[] { cb_card_reader, cb_printer, cb_check_reader };

            // This must run after the arrays are built, because loadControls walks them.
            loadControls(currentCriteria);
        }

        private void loadControls(DeviceConnectionCriteria currentCriteria)
        {
            // The order of these items is relied on: index 0 is NONE and index 1 is TLS_12, which
            // the inetAddress branch below selects by index.
            this.cb_Encryption.Items.Add("NONE");
            this.cb_Encryption.Items.Add("TLS_12");
            this.cb_Encryption.SelectedIndex = 0;

            if (null != currentCriteria)
            {
                string[] providerTypes = currentCriteria.providerTypes;

                // A list as long as the box group is treated as "all types". Only the count is
                // compared, not the contents: six provider entries check the default box and
                // disable all six boxes without ticking any of them.
                if (providerTypes.Length == providerTypeCheckBoxes.Length)
                {
                    cb_providers_default.IsChecked = true;

                    foreach (CheckBox cb_providerType in providerTypeCheckBoxes)
                    {
                        cb_providerType.IsEnabled = false;
                    }
                }
                else
                {
                    // Otherwise each box whose Tag matches an entry is ticked and stays enabled.
                    // Entries that match no box are ignored.
                    foreach (CheckBox cb_providerType in providerTypeCheckBoxes)
                    {
                        foreach (string providerType in providerTypes)
                        {
                            if (cb_providerType.Tag.ToString() == providerType)
                            {
                                cb_providerType.IsChecked = true;
                                break;
                            }
                        }
                    }
                }

                // Same rule for connection types; four entries select the default.
                string[] connectionTypes = currentCriteria.connectionTypes;

                if (connectionTypes.Length == connectionTypeCheckBoxes.Length)
                {
                    cb_connections_default.IsChecked = true;

                    foreach (CheckBox cb_connectionType in connectionTypeCheckBoxes)
                    {
                        cb_connectionType.IsEnabled = false;
                    }
                }
                else
                {
                    foreach (CheckBox cb_connectionType in connectionTypeCheckBoxes)
                    {
                        foreach (string connectionType in connectionTypes)
                        {
                            if (cb_connectionType.Tag.ToString() == connectionType)
                            {
                                cb_connectionType.IsChecked = true;
                                break;
                            }
                        }
                    }
                }

                // Same rule for device types; three entries select the default.
                string[] deviceTypes = currentCriteria.deviceTypes;

                if (deviceTypes.Length == deviceTypeCheckBoxes.Length)
                {
                    cb_devices_default.IsChecked = true;

                    foreach (CheckBox cb_deviceType in deviceTypeCheckBoxes)
                    {
                        cb_deviceType.IsEnabled = false;
                    }
                }
                else
                {
                    foreach (CheckBox cb_deviceType in deviceTypeCheckBoxes)
                    {
                        foreach (string deviceType in deviceTypes)
                        {
                            if (cb_deviceType.Tag.ToString() == deviceType)
                            {
                                cb_deviceType.IsChecked = true;
                                break;
                            }
                        }
                    }
                }

                // Host and port are pre-filled only when an address is present. Without one,
                // encryption stays at the NONE set above.
                InetAddress inetAddress = currentCriteria.inetAddress;
                {
                    if (null != inetAddress)
                    {
                        this.tb_Host.Text = inetAddress.host;
                        this.tb_Port.Text = "" + inetAddress.port;

                        if (inetAddress.encryptionScheme == EncryptionScheme.TLS_12)
                        {
                            this.cb_Encryption.SelectedIndex = 1;
                        }
                    }
                }
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The fill methods run before port validation. When the port is rejected, the member
            // arrays and the property set/remove calls have already taken effect, but Save is
            // skipped and the dialog stays open.
            fillProviderTypes();
            fillConnectionTypes();
            fillDeviceTypes();

            // SelectedItem is one of the two strings added in loadControls.
            m_Encryption = cb_Encryption.SelectedItem.ToString();

            m_Host = tb_Host.Text;

            string portStr = tb_Port.Text;

            // -1 marks "no port". Empty text skips validation and keeps -1. Text such as "abc"
            // fails to parse, becomes -1 and is rejected. "70000" parses but is out of range and
            // is rejected.
            m_Port = -1;
            if (portStr.Length > 0)
            {
                try
                {
                    m_Port = int.Parse(portStr);
                }
                catch (Exception)
                {
                    m_Port = -1;
                }
    
                if (m_Port < 0 || m_Port > 65535)
                {
                    MessageBox.Show("Invalid port", "ERROR");
                    return;
                }
            }

            this.propertyFile.set("connectionHost", m_Host);
            // The raw text is stored, not the parsed number, so an empty port is saved as an empty
            // value.
            this.propertyFile.set("connectionPort", portStr);
            this.propertyFile.set("encryptionScheme", m_Encryption);
            this.propertyFile.Save();

            // Setting DialogResult to true is what lets a ShowDialog caller see acceptance.
            DialogResult = true;

            m_DoDeviceConfig = true;
            m_DoDeviceConfigReset = false;

            Close();
        }

        /// <summary>
        /// Nothing is saved and no result fields are filled.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_DoDeviceConfig = false;
            m_DoDeviceConfigReset = false;

            DialogResult = false;
            Close();
        }

        /// <summary>
        /// This also returns true like OK, so the caller must check DoDeviceConfigReset to tell the
        /// two apart. The property file and result fields are left untouched.
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            m_DoDeviceConfigReset = true;
            m_DoDeviceConfig = false;

            DialogResult = true;
            Close();
        }

        public bool DoDeviceConfig()
        {
            return m_DoDeviceConfig;
        }

        public bool DoDeviceConfigReset()
        {
            return m_DoDeviceConfigReset;
        }

        public string getHost()
        {
            return m_Host;
        }

        public int getPort()
        {
            return m_Port;
        }

        public string getEncryption()
        {
            return m_Encryption;
        }

        /// <summary>
        /// Null means "use defaults", per fillProviderTypes.
        /// </summary>
        public string[] getProviderTypes()
        {
            return m_ProviderTypes;
        }

        public string[] getConnectionTypes()
        {
            return m_ConnectionTypes;
        }

        public string[] getDeviceTypes()
        {
            return m_DeviceTypes;
        }

        /// <summary>
        /// When default is checked, the result is null and the key is removed. Otherwise the Tags
        /// of the ticked boxes are collected in array order: two ticked boxes give a two-element
        /// array stored as "tagA,tagB". With none ticked, the result is an empty array and the
        /// stored value is an empty string.
        /// </summary>
        private void fillProviderTypes()
        {
            if (cb_providers_default.IsChecked ?? false)
            {
                m_ProviderTypes = null;
                this.propertyFile.remove(PROVIDER_TYPES_PROPERTY);
                return;
            }

            List<string> list = new List<string>();

            foreach (CheckBox cb_provider in providerTypeCheckBoxes)
            {
                if (cb_provider.IsChecked ?? false)
                {
                    list.Add(cb_provider.Tag.ToString());
                }
            }

            m_ProviderTypes = list.ToArray();

            this.propertyFile.set(
                PROVIDER_TYPES_PROPERTY, string.Join(",", m_ProviderTypes));
        }

        /// <summary>
        /// Same scheme as fillProviderTypes, over the connection boxes.
        /// </summary>
        private void fillConnectionTypes()
        {
            if (cb_connections_default.IsChecked ?? false)
            {
                m_ConnectionTypes = null;
                this.propertyFile.remove(CONNECTION_TYPES_PROPERTY);
                return;
            }

            List<string> list = new List<string>();

            foreach (CheckBox cb_connection in connectionTypeCheckBoxes)
            {
                if (cb_connection.IsChecked ?? false)
                {
                    list.Add(cb_connection.Tag.ToString());
                }
            }

            m_ConnectionTypes = list.ToArray();

            this.propertyFile.set(
                CONNECTION_TYPES_PROPERTY, string.Join(",", m_ConnectionTypes));
        }

        /// <summary>
        /// Same scheme as fillProviderTypes, over the device boxes.
        /// </summary>
        private void fillDeviceTypes()
        {
            if (cb_devices_default.IsChecked ?? false)
            {
                m_DeviceTypes = null;
                this.propertyFile.remove(DEVICE_TYPES_PROPERTY);
                return;
            }

            List<string> list = new List<string>();

            foreach (CheckBox cb_device in deviceTypeCheckBoxes)
            {
                if (cb_device.IsChecked ?? false)
                {
                    list.Add(cb_device.Tag.ToString());
                }
            }

            m_DeviceTypes = list.ToArray();

            this.propertyFile.set(
                DEVICE_TYPES_PROPERTY, string.Join(",", m_DeviceTypes));
        }

        private void cb_providers_default_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked true gives !true, so the boxes are disabled. False gives true, so they are
            // enabled. For an indeterminate state, the null negates to null, and ?? turns it into
            // true, which enables them.
            bool enable = !(cb_providers_default.IsChecked) ?? true;

            foreach (CheckBox cb_provider in providerTypeCheckBoxes)
            {
                cb_provider.IsEnabled = enable;
            }
        }

        private void cb_connections_default_Click(object sender, RoutedEventArgs e)
        {
            // Same mapping as the provider default box, applied to the connection boxes.
            bool enable = !(cb_connections_default.IsChecked) ?? true;

            foreach (CheckBox cb_connection in connectionTypeCheckBoxes)
            {
                cb_connection.IsEnabled = enable;
            }
        }

        private void cb_devices_default_Click(object sender, RoutedEventArgs e)
        {
            // Same mapping as the provider default box, applied to the device boxes.
            bool enable = !(cb_devices_default.IsChecked) ?? true;

            foreach (CheckBox cb_device in deviceTypeCheckBoxes)
            {
                cb_device.IsEnabled = enable;
            }
        }
    }
}
