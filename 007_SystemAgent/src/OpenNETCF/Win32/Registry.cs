/*
 * Serializes chosen HKEY_LOCAL_MACHINE branches into XML. For each listed path, the key and all
 * its subkeys are walked depth-first, and each value becomes a flat RegValue element carrying key,
 * subkey, name, type, value and a SetValue action. All elements go under one WindowsRegistry
 * element created from the caller's document. That element is returned without being attached to
 * the document, so the caller must append it.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;

namespace OpenNETCF.Win32
{
    public class Registry
    {
        public static XmlElement DumpWindowsRegistry(XmlDocument TargetXML, List<string> KeysList)
        {
            XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");
            for (int i = 0; i < KeysList.Count; i++)
            {
                string KeyName = KeysList[i];
                // A path that does not exist yields null, which DumpKey ignores, so a missing key
                // is skipped without error.
                RegistryKey regKey = LocalMachine.OpenSubKey(KeyName, true);
                DumpKey(regKey, TargetXML, WindowsRegistry_Node);
            }
            return WindowsRegistry_Node;
        }

        static void DumpKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null) return;
            // Makes the path relative to the root: a name such as \HKEY_LOCAL_MACHINE\Software\A
            // becomes Software\A.
            string RegValue_subkey = Key.Name.Replace("\\HKEY_LOCAL_MACHINE\\", "");
            string[] RegValueNames = Key.GetValueNames();
            // The names array is indexed up to ValueCount, so the two counts must agree.
            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");
                Object RegValue_value = Key.GetValue(RegValueNames[i]);
                // Binary and multi-string values have no text form that the installer reads back, so
                // they are left out, and a restore leaves them as they are.
                if (RegValue_value is byte[] || RegValue_value is string[]) continue;
                string RegValue_type = Key.GetType(RegValueNames[i]);
                RegValue_Node.SetAttribute("name", RegValueNames[i]);
                RegValue_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                RegValue_Node.SetAttribute("subkey", RegValue_subkey);
                RegValue_Node.SetAttribute("type", RegValue_type);
                // Values are written through ToString, so a value boxed as an int is stored as
                // decimal text.
                RegValue_Node.SetAttribute("value", RegValue_value.ToString());
                RegValue_Node.SetAttribute("action", "SetValue");
                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            // Subkeys are visited after the key's own values, so each key's values come before
            // those of its children.
            string[] KeyNames = Key.GetSubKeyNames();
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey subKey = Key.OpenSubKey(KeyNames[i]);
                DumpKey(subKey, TargetXML, WindowsRegistry_Node);
            }
        }
        public static readonly RegistryKey LocalMachine = new RegistryKey(0x80000002u, "\\HKEY_LOCAL_MACHINE", true, true);
        public static readonly RegistryKey CurrentUser = new RegistryKey(0x80000001u, "\\HKEY_CURRENT_USER", true, true);
        public static readonly RegistryKey ClassesRoot = new RegistryKey(0x80000000u, "\\HKEY_CLASSES_ROOT", true, true);
        public static readonly RegistryKey Users = new RegistryKey(0x80000003u, "\\HKEY_USERS", true, true);
    }
}
