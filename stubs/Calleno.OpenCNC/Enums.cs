// Stand-in for the controller SDK Calleno.OpenCNC: enums, with every name the callers use (equal values
// for the same meaning).
namespace Calleno.OpenCNC
{
    public enum EAlarmClassID
    {
        PLC = 0, Plc = 0, COR = 1, Coordinate = 1, MOT = 2, Motion = 2, SPD = 3, Spindle = 3, COM = 4, Compiler = 4,
        OP = 5, Operation = 5, PLCH = 6, PlcHint = 6, MLCHint = 6, MAR = 7, Macro = 7, MSG = 8, Message = 8,
        SERVO = 9, Servo = 9, System = 10, SYNQNET = 11, YASKAWA = 12, CUSTOMERPLC = 13, SPLCA = 13, SERIALPLCAXIS = 13,
        Drv_DELTA = 14, Drv_Delta = 14, Drv_YASKAWA = 15, Drv_Yaskawa = 15, Drv_CALLENO = 16, Drv_Yaskawa_hex = 16, RESERVE_001 = 17
    }

    public static partial class Cnc
    {
        public enum ECncMode
        {
            Auto = 0, AutoMemory = 0, ECNC_AUTO_MODE = 0, ACTIVE_INT_AUTO = 0, Mdi = 1, ManualDataInput = 1, ECNC_MDI_MODE = 1,
            MemoryStop = 2
        }

        public enum ECncStatus
        {
            Idle = 0, Ready = 0, Emergency = 1, SingleBlock = 2, FeedHold = 3, Run = 4, Running = 4, Machining = 4, eStart = 4
        }
    }
}
