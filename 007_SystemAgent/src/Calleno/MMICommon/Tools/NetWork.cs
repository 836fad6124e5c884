/*
 * Caches the TCP/IP settings of one network adapter from the registry and writes changes back to
 * it. The constructor opens the adapter key under HKEY_LOCAL_MACHINE for writing and reads each
 * value once. ConvertStringsKeyValue turns a missing, single-string or multi-string value into a
 * string array. The settings with setters (address, mask, gateway, WINS, DNS, DHCP flag) update
 * the cached field and then write the same value to the open key. The DHCP-assigned values are
 * snapshots taken at construction and are not re-read afterwards.
 */
using System;
using OpenNETCF.Win32;

namespace Calleno.MMICommon.Tools
{
    public class NetWork
    {
        /// <summary>
        /// Candidate adapter key paths; the constructor replaces its starting path with
        /// REG_IPPATH_ARM, so only the EMAC1 key is ever opened.
        /// </summary>
        private const string REG_IPPATH1st     = "Comm\\PCI\\E100CE1\\Parms\\TCPIP";
        private const string REG_IPPATH2nd     = "Comm\\PCI\\E1Q51CE61\\Parms\\TCPIP";
        //Machine Name\Registery Key
        private const string REG_IPPATH_ARM    = "Comm\\EMAC1\\Parms\\TCPIP";
        /// <summary>
        /// Value names under the adapter key; the Dhcp ones are only read, the others are also
        /// written by the property setters.
        /// </summary>
        private const string REG_ENABLEDHCP    = "EnableDHCP";
        private const string REG_IPADDRESS     = "IPAddress";
        private const string REG_SUBNETMASK    = "SubnetMask";
        private const string REG_DEFGATEWAY    = "DefaultGateway";
        private const string REG_WINS          = "WINS";
        private const string REG_DNS           = "DNS";
        private const string REG_DHCPIPADDRESS = "DhcpIPAddress";
        private const string REG_DHCPSUBNETMASK= "DhcpSubnetMask";
        private const string REG_DHCPDEFGATEWAY= "DhcpDefaultGateway";
        private const string REG_DHCPWINS      = "DhcpWINS";
        private const string REG_DHCPDNS       = "DhcpDNS";
        //----
        private int m_EnabledDHCP;
        //----
        private RegistryKey KEY_IPParam;
        /// <summary>
        /// Each array starts with one null element so ConvertStringsKeyValue can store a missing or
        /// single-string value at index 0; a multi-string value replaces the array.
        /// </summary>
        private string[] m_IPAddress    = new string[1];
        private string[] m_SubnetMask   = new string[1];
        private string[] m_DefGateway   = new string[1];
        private string[] m_WINS         = new string[1];
        private string[] m_DNS          = new string[1];
        private string[] m_DhcpIPAddress = new string[1];
        private string[] m_DhcpSubnetMask = new string[1];
        private string[] m_DhcpDefGateway = new string[1];
        private string[] m_DhcpWINS       = new string[1];
        private string[] m_DhcpDNS        = new string[1];
        
        //----Methods
        public NetWork()
        {
            string szPath = REG_IPPATH1st;
            #region Machine Name\Registery Key
            // This assignment is unconditional, so the REG_IPPATH1st value set just above never
            // reaches OpenSubKey.
            szPath = REG_IPPATH_ARM;
            #endregion
            // The key is opened writable because the setters call SetValue on this same handle.
            KEY_IPParam = Registry.LocalMachine.OpenSubKey(szPath, true);
            // When the key is absent the fields keep their initial state: each array holds one
            // null element and m_EnabledDHCP stays 0.
            if (KEY_IPParam == null) { return; }
            //--Reading Value From Registry ------------------------
            object oKeyValue;
            oKeyValue = KEY_IPParam.GetValue(REG_IPADDRESS);
            ConvertStringsKeyValue(ref m_IPAddress, oKeyValue);
            //--- SubnetMask
            oKeyValue = KEY_IPParam.GetValue(REG_SUBNETMASK);
            ConvertStringsKeyValue(ref m_SubnetMask, oKeyValue);
            //--- Default Gateway
            oKeyValue = KEY_IPParam.GetValue(REG_DEFGATEWAY);
            ConvertStringsKeyValue(ref m_DefGateway, oKeyValue);
            //--- Enable DHCP
            oKeyValue = KEY_IPParam.GetValue(REG_ENABLEDHCP);
            // A missing EnableDHCP value counts as 1, so a key without it reports DHCP as on.
            if (oKeyValue == null)
            {
                m_EnabledDHCP = 1;
            }
            else
            {
                m_EnabledDHCP = Convert.ToInt32(oKeyValue);
            }
            //--- WINS
            oKeyValue = KEY_IPParam.GetValue(REG_WINS);
            ConvertStringsKeyValue(ref m_WINS, oKeyValue);
            //--- DNS
            oKeyValue = KEY_IPParam.GetValue(REG_DNS);
            ConvertStringsKeyValue(ref m_DNS, oKeyValue);
            //--- Dhcp
            oKeyValue = KEY_IPParam.GetValue(REG_DHCPIPADDRESS);
            ConvertStringsKeyValue(ref m_DhcpIPAddress, oKeyValue);
            oKeyValue = KEY_IPParam.GetValue(REG_DHCPSUBNETMASK);
            ConvertStringsKeyValue(ref m_DhcpSubnetMask, oKeyValue);
            oKeyValue = KEY_IPParam.GetValue(REG_DHCPDEFGATEWAY);
            ConvertStringsKeyValue(ref m_DhcpDefGateway, oKeyValue);
            oKeyValue = KEY_IPParam.GetValue(REG_DHCPWINS);
            ConvertStringsKeyValue(ref m_DhcpWINS, oKeyValue);
            oKeyValue = KEY_IPParam.GetValue(REG_DHCPDNS);
            ConvertStringsKeyValue(ref m_DhcpDNS, oKeyValue);
        }
        //--------------------------------------------------------
        private static void ConvertStringsKeyValue(ref string[] KeyStrings, Object KeyValue)
        {
            // Missing value: element 0 of the caller's existing array becomes empty and the array
            // keeps its length of one.
            if(KeyValue == null)
            {
                KeyStrings[0] = "";
                return;
            }
            try
            {
                // A multi-string value casts directly and replaces the caller's array reference,
                // so the length follows the registry.
                KeyStrings = (string[])KeyValue;
            }
            catch
            {
                // A plain string value lands in element 0; a value that is neither string[] nor
                // string makes this cast throw InvalidCastException out of the catch.
                KeyStrings[0] = (string)KeyValue;
            }
        }
        //--------------------------------------------------------
        public string[] IPAddress
        {
            get{
                // Returns the cached array itself, so editing its elements changes the cache
                // without touching the registry; only assigning through the setter writes.
                return m_IPAddress;
            }
            set{
                m_IPAddress = value;
                // The field is updated before the write, so if SetValue throws the cache already
                // holds the new value.
                KEY_IPParam.SetValue(REG_IPADDRESS, m_IPAddress);
            } 
        }
        //----
        public string[] SubnetMask
        {
            get{
                return m_SubnetMask;
            }
            set{
                m_SubnetMask = value;
                KEY_IPParam.SetValue(REG_SUBNETMASK, m_SubnetMask);
            } 
        }
        //----
        public string[] DefaultGateway
        {
            get{
                return m_DefGateway;
            } 
            set{ 
                m_DefGateway = value;
                KEY_IPParam.SetValue(REG_DEFGATEWAY, m_DefGateway);
            }
        }
        //----
        public int EnableDHCP
        {
            get{
                return m_EnabledDHCP;
            } 
            set{
                m_EnabledDHCP = value;
                // Stored as the int passed in; the getter hands back the cached number, not a
                // fresh read.
                KEY_IPParam.SetValue(REG_ENABLEDHCP, m_EnabledDHCP);
            }
        }
        //----
        public string[] WINS
        {
            get{
                return m_WINS;
            }
            set{
                m_WINS = value;
                KEY_IPParam.SetValue(REG_WINS, m_WINS);
            } 
        }
        //----
        public string[] DNS
        {
            get{
                return m_DNS;
            } 
            set{ 
                m_DNS = value;
                KEY_IPParam.SetValue(REG_DNS, m_DNS);
            }
        }
            //----
        public string[] DHCPIPAddress
        {
            // Read once in the constructor; a DHCP lease renewed later is not reflected here.
            get{
                return m_DhcpIPAddress;
            }
        }
        //----
        public string[] DHCPSubnetMask
        {
            get{
                return m_DhcpSubnetMask;
            }
        }
        //----
        public string[] DHCPDefaultGateway
        {
            get{
                return m_DhcpDefGateway;
            } 
        }
        //----
        public string[] DHCPWINS
        {
            get{
                return m_DhcpWINS;
            }
        }
        //----
        public string[] DHCPDNS
        {
            get{
                return m_DhcpDNS;
            } 
        }
    }
}
