/*
 * Reads and writes the network settings of one or two network ports, plus one redirector
 * connection entry, through the registry using OpenNETCF.Win32. The constructor opens or creates
 * HKEY_CURRENT_USER\Comm\ReDir\Connections\CNC and reads its RemoteName value. It then opens one
 * writable HKEY_LOCAL_MACHINE TCPIP key per port and caches every value in arrays indexed as
 * [port][entry]. Each property getter returns the cached array, and each setter replaces the cache
 * and writes that value back to the same open key straight away. The open keys stay held in fields
 * for the object's lifetime, so every write needs the constructor to have succeeded first.
 */
using System;
using OpenNETCF.Win32;
namespace Calleno.MMICommon
{
    public class NetworkSetting
    {
        //　REDIR Registry 路徑
        private const string REG_REDIR_PATH = @"Comm\ReDir\Connections";
        //　連線端 Registry 虛擬磁區
        private const string REG_CONNECTION = "CNC";
        // 　虛擬磁區－類型( REG_DWORD, 需為 1 )
        private const string REG_CONNECTIONTYPE = "Type";
        // 　虛擬磁區－輸出端命名( REG_SZ, CNC )
        private const string REG_CONNECTIONREMOTE = "RemoteName";

        // 　IP Address Registry path--
        private string[] REG_IPPATH = new string[]{
            @"Comm\PCI\E100CE1\Parms\TCPIP",
            @"Comm\PCI\E1Q51CE61\Parms\TCPIP",};
         private const string REG_IPPATH1st = @"Comm\PCI\E100CE1\Parms\TCPIP";
        private const string REG_IPPATH2nd = @"Comm\PCI\E1Q51CE61\Parms\TCPIP";
        private const string REG_IPPATH_ARM = @"Comm\EMAC1\Parms\TCPIP";
        // 　IP Address－位址
        private const string REG_IPADDRESS = "IPAddress";
        // 　IP Address－子網路遮罩
        private const string REG_SUBNETMASK = "SubnetMask";
        // 　IP Address－預設閘道
        private const string REG_DEFGATEWAY = "DefaultGateway";
        // 　IP Address－啟用DHCP
        private const string REG_ENABLEDHCP = "EnableDHCP";
        // 　IP Address－取得Windows網路名稱為伺服器的ＩＰ位址
        private const string REG_WINS = "WINS";
        // 　IP Address－網域名稱伺服器
        private const string REG_DNS = "DNS";

        /// <summary>
        /// Value names with the Dhcp prefix, read and written exactly like the fixed settings
        /// above, each into its own cache.
        /// </summary>
        private const string REG_DHCPIPADDRESS = "DhcpIPAddress";
        private const string REG_DHCPSUBNETMASK = "DhcpSubnetMask";
        private const string REG_DHCPDEFGATEWAY = "DhcpDefaultGateway";
        private const string REG_DHCPWINS = "DhcpWINS";
        private const string REG_DHCPDNS = "DhcpDNS";

        /// <summary>
        /// Set only when Connections is missing and has to be built step by step; otherwise left
        /// null.
        /// </summary>
        private RegistryKey KEY_Comm;               //       開檔－ 路徑－Comm
        private RegistryKey KEY_ReDir;              //       開檔－Comm路徑－ReDir
        private RegistryKey KEY_ReDirConnect;    //       開檔－ReDir路徑－Connections
        /// <summary>
        /// Slot 1 stays null when only one port is opened, so every property ending in 2 then
        /// throws a NullReferenceException on set.
        /// </summary>
        private RegistryKey[] KEY_IPParam = new RegistryKey[2];    //       開檔－REG IP 路徑
        private RegistryKey KEY_SubReDir;               //       開檔－Connections 之子機碼

        private string m_RemoteName;

        /// <summary>
        /// Outer index is the port (0 or 1). Each inner array starts as two null strings but may be
        /// replaced by whatever string array the registry returns, of any length.
        /// </summary>
        private string[][] m_IPAddress = new string[2][];
        private string[][] m_SubnetMask = new string[2][];
        private string[][] m_DefGateway = new string[2][];
        private string[][] m_WINS = new string[2][];
        private string[][] m_DNS = new string[2][];
        /// <summary>
        /// One EnableDHCP value per port; 1 when the registry has no value.
        /// </summary>
        private int[] m_EnabledDHCP = new int[2];

        private string[][] m_DhcpIPAddress = new string[2][];
        private string[][] m_DhcpSubnetMask = new string[2][];
        private string[][] m_DhcpDefGateway = new string[2][];
        private string[][] m_DhcpWINS = new string[2][];
        private string[][] m_DhcpDNS = new string[2][];
        /// <summary>
        /// Number of ports read in the constructor. It stays 1 unless Platform.isATOM is true.
        /// </summary>
        private int m_PortCount = 1;
        public NetworkSetting()
        {
            // Pre-size every inner array, so ConvertStringsKeyValue can write slot 0 without
            // allocating, and port-2 getters return an array rather than null.
            for (int i = 0; i < 2; i++)
            {
                m_IPAddress[i] = new string[2];
                m_SubnetMask[i] = new string[2];
                m_DefGateway[i] = new string[2];
                m_WINS[i] = new string[2];
                m_DNS[i] = new string[2];
                m_DhcpIPAddress[i] = new string[2];
                m_DhcpSubnetMask[i] = new string[2];
                m_DhcpDefGateway[i] = new string[2];
                m_DhcpWINS[i] = new string[2];
                m_DhcpDNS[i] = new string[2];
            }
            // On ATOM, only one port is read when IsTCPMode returns true; otherwise both
            // REG_IPPATH entries are read.
            if (Platform.isATOM)
            {
                if (Calleno.OpenCNC.OcApiTCP.IsTCPMode())
                {
                    m_PortCount = 1;
                }
                else
                {
                    m_PortCount = 2;
                }
            }
            // Opened writable because the RemoteName setter and Add write through KEY_SubReDir,
            // which comes from this key.
            KEY_ReDirConnect = Registry.CurrentUser.OpenSubKey(REG_REDIR_PATH, true);
            if (KEY_ReDirConnect == null)
            {
                // Builds the Comm\ReDir\Connections chain one level at a time, opening Comm if it
                // exists and creating it if not.
                KEY_Comm = Registry.CurrentUser.OpenSubKey(@"Comm", true);
                if (KEY_Comm == null)
                {
                    KEY_Comm = Registry.CurrentUser.CreateSubKey("Comm");
                }
                // CreateSubKey opens ReDir if it already exists, so an existing ReDir is reused
                // rather than duplicated.
                KEY_ReDir = KEY_Comm.CreateSubKey("ReDir");
                if (KEY_ReDir == null)
                {
                    // Fallback puts ReDir directly under HKEY_CURRENT_USER, not under Comm, so
                    // Connections then lives at ReDir\Connections.
                    KEY_ReDir = Registry.CurrentUser.CreateSubKey("ReDir");
                }
                KEY_ReDirConnect = KEY_ReDir.CreateSubKey("Connections");
            }
            // The CNC subkey holds the Type and RemoteName values; it is created empty if absent.
            KEY_SubReDir = KEY_ReDirConnect.OpenSubKey(REG_CONNECTION, true);
            if (KEY_SubReDir == null)
            {
                KEY_SubReDir = KEY_ReDirConnect.CreateSubKey(REG_CONNECTION);
            }

            object KeyValue = KEY_SubReDir.GetValue(REG_CONNECTIONREMOTE);
            // A missing RemoteName value becomes an empty string, so the getter never returns
            // null.
            if (KeyValue == null)
            {
                m_RemoteName = "";
            }
            else
            {
                m_RemoteName = KeyValue.ToString();
            }

            // On ARM, port 1 uses the EMAC1 adapter path instead of the first PCI path; port 2's
            // path is unchanged.
            if (Platform.isARM)
            {
                REG_IPPATH[0] = REG_IPPATH_ARM; //WEC7
            }

            // Runs m_PortCount times, so with one port, KEY_IPParam[1] and all port-2 caches keep
            // their initial contents.
            for (int i = 0; i < m_PortCount; i++)
            {
                KEY_IPParam[i] = Registry.LocalMachine.OpenSubKey(REG_IPPATH[i], true);

                // A missing adapter key aborts construction with RegistryException. No object is
                // returned, although the CurrentUser keys opened above have already been created.
                if (KEY_IPParam[i] == null)
                    throw new RegistryException();
                KeyValue = KEY_IPParam[i].GetValue(REG_IPADDRESS);
                ConvertStringsKeyValue(ref m_IPAddress[i], KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_SUBNETMASK);
                ConvertStringsKeyValue(ref m_SubnetMask[i], KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_DEFGATEWAY);
                ConvertStringsKeyValue(ref m_DefGateway[i], KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_ENABLEDHCP);
                // Absent EnableDHCP reads as 1. A present value goes through Convert.ToInt32, so a
                // DWORD stored there becomes its integer.
                if (KeyValue == null)
                    m_EnabledDHCP[i] = 1;
                else
                    m_EnabledDHCP[i] = Convert.ToInt32(KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_WINS);
                ConvertStringsKeyValue(ref m_WINS[i], KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_DNS);
                ConvertStringsKeyValue(ref m_DNS[i], KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_DHCPIPADDRESS);
                ConvertStringsKeyValue(ref m_DhcpIPAddress[i], KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_DHCPSUBNETMASK);
                ConvertStringsKeyValue(ref m_DhcpSubnetMask[i], KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_DHCPDEFGATEWAY);
                ConvertStringsKeyValue(ref m_DhcpDefGateway[i], KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_DHCPWINS);
                ConvertStringsKeyValue(ref m_DhcpWINS[i], KeyValue);
                KeyValue = KEY_IPParam[i].GetValue(REG_DHCPDNS);
                ConvertStringsKeyValue(ref m_DhcpDNS[i], KeyValue);
            }
        }

        /// <summary>
        /// Fills a cache slot from a raw registry value. Null writes "" into slot 0 and leaves slot
        /// 1 as it was. A string array replaces the whole array reference, which is why KeyStrings
        /// is passed by ref. Any other value goes to the catch.
        /// </summary>
        private void ConvertStringsKeyValue(ref string[] KeyStrings, object KeyValue)
        {
            if (KeyValue == null)
            {
                KeyStrings[0] = "";
                return;
            }
            try
            {
                // For a multi-string value the cast succeeds, and the cache becomes the registry's
                // own array. For example, three entries give a length-3 array, and the pre-sized
                // two-slot array is dropped.
                KeyStrings = (string[])KeyValue;
            }
            catch
            {
                // For a single string value the array cast throws and the catch stores the string
                // in slot 0, so slot 1 stays null. A value that is neither a string array nor a
                // string makes this cast throw out of the catch.
                KeyStrings[0] = (string)KeyValue;
            }
        }

        /// <summary>
        /// Port 1 address list. The getter hands back the cached array itself, so editing its
        /// elements changes the cache but not the registry. Only assigning the property writes the
        /// registry.
        /// </summary>
        public string[] IPAddress1
        {
            get
            {
                return m_IPAddress[0];
            }
            set
            {
                m_IPAddress[0] = value;
                KEY_IPParam[0].SetValue(REG_IPADDRESS, m_IPAddress[0]);
            }
        }

        /// <summary>
        /// Port 2 counterpart. It reads the default two-null array and throws on set unless the
        /// constructor opened two ports.
        /// </summary>
        public string[] IPAddress2
        {
            get
            {
                return m_IPAddress[1];
            }
            set
            {
                m_IPAddress[1] = value;
                KEY_IPParam[1].SetValue(REG_IPADDRESS, m_IPAddress[1]);
            }
        }
        /// <summary>
        /// Same cache-then-write pattern as IPAddress1, for the SubnetMask value of port 1.
        /// </summary>
        public string[] SubnetMask1
        {
            get
            {
                return m_SubnetMask[0];
            }
            set
            {
                m_SubnetMask[0] = value;
                KEY_IPParam[0].SetValue(REG_SUBNETMASK, m_SubnetMask[0]);
            }
        }

        public string[] SubnetMask2
        {
            get
            {
                return m_SubnetMask[1];
            }
            set
            {
                m_SubnetMask[1] = value;
                KEY_IPParam[1].SetValue(REG_SUBNETMASK, m_SubnetMask[1]);
            }
        }

        /// <summary>
        /// Same pattern for DefaultGateway. Assigning writes the whole array, whatever its length,
        /// as the new registry value.
        /// </summary>
        public string[] DefaultGateway1
        {
            get
            {
                return m_DefGateway[0];
            }
            set
            {
                m_DefGateway[0] = value;
                KEY_IPParam[0].SetValue(REG_DEFGATEWAY, m_DefGateway[0]);
            }
        }

        public string[] DefaultGateway2
        {
            get
            {
                return m_DefGateway[1];
            }
            set
            {
                m_DefGateway[1] = value;
                KEY_IPParam[1].SetValue(REG_DEFGATEWAY, m_DefGateway[1]);
            }
        }

        /// <summary>
        /// Writes an int, stored through SetValue as a numeric value. Any integer is accepted; no
        /// range check is made here.
        /// </summary>
        public int EnableDHCP1
        {
            get
            {
                return m_EnabledDHCP[0];
            }
            set
            {
                m_EnabledDHCP[0] = value;
                KEY_IPParam[0].SetValue(REG_ENABLEDHCP, m_EnabledDHCP[0]);
            }
        }

        public int EnableDHCP2
        {
            get
            {
                return m_EnabledDHCP[1];
            }
            set
            {
                m_EnabledDHCP[1] = value;
                KEY_IPParam[1].SetValue(REG_ENABLEDHCP, m_EnabledDHCP[1]);
            }
        }

        /// <summary>
        /// Same pattern for the WINS list of port 1. The constructor's empty-value case gives { "",
        /// null } until assigned.
        /// </summary>
        public string[] WINS1
        {
            get
            {
                return m_WINS[0];
            }
            set
            {
                m_WINS[0] = value;
                KEY_IPParam[0].SetValue(REG_WINS, m_WINS[0]);
            }
        }

        public string[] WINS2
        {
            get
            {
                return m_WINS[1];
            }
            set
            {
                m_WINS[1] = value;
                KEY_IPParam[1].SetValue(REG_WINS, m_WINS[1]);
            }
        }

        /// <summary>
        /// Same pattern for the DNS list of port 1.
        /// </summary>
        public string[] DNS1
        {
            get
            {
                return m_DNS[0];
            }
            set
            {
                m_DNS[0] = value;
                KEY_IPParam[0].SetValue(REG_DNS, m_DNS[0]);
            }
        }

        public string[] DNS2
        {
            get
            {
                return m_DNS[1];
            }
            set
            {
                m_DNS[1] = value;
                KEY_IPParam[1].SetValue(REG_DNS, m_DNS[1]);
            }
        }

        /// <summary>
        /// Writes the DhcpIPAddress value. The cache and the registry hold whatever was last
        /// assigned here or read at construction.
        /// </summary>
        public string[] DHCPIPAddress1
        {
            get
            {
                 return m_DhcpIPAddress[0];
            }
            set
            {
                m_DhcpIPAddress[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPIPADDRESS, m_DhcpIPAddress[0]);
            }
        }

        public string[] DHCPIPAddress2
        {
            get
            {
                 return m_DhcpIPAddress[1];
            }
            set
            {
                m_DhcpIPAddress[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPIPADDRESS, m_DhcpIPAddress[1]);
            }
        }

        /// <summary>
        /// Port 1 DhcpSubnetMask; its port-2 counterpart below needs the second adapter key.
        /// </summary>
        public string[] DHCPSubnetMask1
        {
            get
            {
                return m_DhcpSubnetMask[0];
            }
            set
            {
                m_DhcpSubnetMask[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPSUBNETMASK, m_DhcpSubnetMask[0]);
            }
        }

        public string[] DHCPSubnetMask2
        {
            get
            {
                return m_DhcpSubnetMask[1];
            }
            set
            {
                m_DhcpSubnetMask[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPSUBNETMASK, m_DhcpSubnetMask[1]);
            }
        }

        /// <summary>
        /// Port 1 DhcpDefaultGateway, cached and written like the static gateway.
        /// </summary>
        public string[] DHCPDefaultGateway1
        {
            get
            {
                return m_DhcpDefGateway[0];
            }
            set
            {
                m_DhcpDefGateway[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPDEFGATEWAY, m_DhcpDefGateway[0]);
            }
        }

        public string[] DHCPDefaultGateway2
        {
            get
            {
                return m_DhcpDefGateway[1];
            }
            set
            {
                m_DhcpDefGateway[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPDEFGATEWAY, m_DhcpDefGateway[1]);
            }
        }

        /// <summary>
        /// Port 1 DhcpWINS, cached and written like the static WINS list.
        /// </summary>
        public string[] DHCPWINS1
        {
            get
            {
                return m_DhcpWINS[0];
            }
            set
            {
                m_DhcpWINS[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPWINS, m_DhcpWINS[0]);
            }
        }

        public string[] DHCPWINS2
        {
            get
            {
                return m_DhcpWINS[1];
            }
            set
            {
                m_DhcpWINS[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPWINS, m_DhcpWINS[1]);
            }
        }

        /// <summary>
        /// Port 1 DhcpDNS. It and DHCPDNS2 follow the same pattern as every other pair.
        /// </summary>
        public string[] DHCPDNS1
        {
            get
            {
                return m_DhcpDNS[0];
            }
            set
            {
                m_DhcpDNS[0] = value;
                KEY_IPParam[0].SetValue(REG_DHCPDNS, m_DhcpDNS[0]);
            }
        }

        public string[] DHCPDNS2
        {
            get
            {
                return m_DhcpDNS[1];
            }
            set
            {
                m_DhcpDNS[1] = value;
                KEY_IPParam[1].SetValue(REG_DHCPDNS, m_DhcpDNS[1]);
            }
        }


        /// <summary>
        /// Getter returns the value cached at construction or by the last set. It does not reflect
        /// writes made through Add.
        /// </summary>
        public string RemoteName
        {
            get
            {
                return m_RemoteName;
            }
            set
            {
                m_RemoteName = value;
                // Type is written as 1 before RemoteName on every set, matching the rule that the
                // Type DWORD must be 1.
                KEY_SubReDir.SetValue(REG_CONNECTIONTYPE, 1);
                KEY_SubReDir.SetValue(REG_CONNECTIONREMOTE, m_RemoteName);
            }
        }

        /// <summary>
        /// Writes the same two values as the RemoteName setter, but leaves m_RemoteName unchanged.
        /// So after Add, the RemoteName getter still returns the earlier name until the object is
        /// rebuilt.
        /// </summary>
        public void Add(string RemotePath)
        {
            KEY_SubReDir.SetValue(REG_CONNECTIONTYPE, 1);
            KEY_SubReDir.SetValue(REG_CONNECTIONREMOTE, RemotePath);
        }
    }
}
