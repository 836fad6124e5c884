// Stand-in for the controller SDK Calleno.OpenCNC: the licence checks. OptionProtect and UseTime refuse
// every key and enable no option; there is no use-time limit running (Status 0, TimeSet 0).
namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class OptionProtect
        {
            public static string Machine { get { return OcSettings.Get("Model"); } }
            public static string Model { get { return Machine; } }
            public static string SerialNo { get { return OcSettings.Get("SerialNo"); } }
            public static string PassSeed { get { return OcSettings.Get("PassSeed"); } }
            public static int Status { get { return 0; } }
            public static int TimeRemain { get { return 0; } }
            public static int getEnabledAxes() { return SimKernel.NumAxes; }
            public static int getModeGroupCoordNumber() { return 1; }
            public static int isFunctionEnabled(int id) { return 0; }
            public static int isOptionEnabled(int id) { return 0; }
            // 1 = input error: no key is accepted.
            public static int putPassKey(string key) { return 1; }
        }

        public static class UseTime
        {
            public static int Status { get { return 0; } }
            public static int TimeRemain { get { return 0; } }
            public static int TimeSet { get { return 0; } }
            public static int TimeStart { get { return 0; } }
            public static string PassSeed { get { return OptionProtect.PassSeed; } }
            // 0 = input error: no key is accepted.
            public static int putPassKey(string key) { return 0; }
        }
    }
}
