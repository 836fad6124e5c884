// Stands in for Microsoft.WindowsCE.Forms (.NET Compact Framework): InputPanel and its input methods, kept in the
// registry as on CE (HKCR\CLSID\{id} with an IsSIPInputMethod subkey and the name as default value;
// HKCU\ControlPanel\Sip DefaultIM names the current one).
using System.Collections.Generic;
using Microsoft.Win32;

namespace Microsoft.WindowsCE.Forms
{
    public class InputMethod
    {
        internal readonly string Clsid;
        internal InputMethod(string clsid, string name) { Clsid = clsid; Name = name; }
        public string Name { get; private set; }
    }

    public class InputPanel
    {
        const string SipKey = @"ControlPanel\Sip";

        public List<InputMethod> InputMethods
        {
            get
            {
                List<InputMethod> list = new List<InputMethod>();
                using (RegistryKey clsids = Registry.ClassesRoot.OpenSubKey("CLSID"))
                    if (clsids != null)
                        foreach (string id in clsids.GetSubKeyNames())
                            using (RegistryKey k = clsids.OpenSubKey(id))
                            using (RegistryKey sip = k == null ? null : k.OpenSubKey("IsSIPInputMethod"))
                                if (sip != null) list.Add(new InputMethod(id, (k.GetValue("") ?? id).ToString()));
                return list;
            }
        }

        public InputMethod CurrentInputMethod
        {
            get
            {
                string id;
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(SipKey)) id = k == null ? null : k.GetValue("DefaultIM") as string;
                return InputMethods.Find(m => string.Equals(m.Clsid, id, System.StringComparison.OrdinalIgnoreCase));
            }
            set
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(SipKey)) k.SetValue("DefaultIM", value.Clsid);
            }
        }
    }
}
