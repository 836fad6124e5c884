using System.Drawing;
using System.Resources;

namespace WindowsFormsApplication1.Properties
{
    // The images of Resources.resx (the status lamps and the icons of the System and Debug buttons).
    internal class Resources
    {
        private static ResourceManager rm = new ResourceManager("WindowsFormsApplication1.Properties.Resources", typeof(Resources).Assembly);

        private static Bitmap Get(string name) { return (Bitmap)rm.GetObject(name); }

        internal static Bitmap SysInfo48x48 { get { return Get("SysInfo48x48"); } }
        internal static Bitmap Bug48x48 { get { return Get("Bug48x48"); } }
        internal static Bitmap Off { get { return Get("Off"); } }
        internal static Bitmap AlarmDark { get { return Get("AlarmDark"); } }
        internal static Bitmap AlarmLight { get { return Get("AlarmLight"); } }
        internal static Bitmap RunDark { get { return Get("RunDark"); } }
        internal static Bitmap RunLight { get { return Get("RunLight"); } }
    }
}
