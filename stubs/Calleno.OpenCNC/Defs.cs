// Stand-in for the controller SDK Calleno.OpenCNC: index definitions of the simulated kernel's tables
// (see Kernel.cs) and other named constants the callers use.
namespace Calleno.OpenCNC
{
    public static class StateDef
    {
        public enum Idx { CurrentToolNum = 2, CoordSystem = 26, RadiusComp = 27 }
        public enum CoordSystem { G0068002 = 68002, G69 = 69 }
        public enum RadiusComp { G43 = 43, G43004 = 43004, G49 = 49 }
    }

    public enum StateItem { MachinePosition_Z = 103, AxisDecimalDigit = 261 }

    public static class SysVarDef
    {
        public enum Idx { NormalVecp_X = 1901, NormalVecp_Y = 1902, NormalVecp_Z = 1903 }
    }

    public static class RegistryDef
    {
        public enum Idx { CoordCase = 4100, CoordOrgX, CoordOrgY, CoordOrgZ, CoordP, CoordPhy, CoordPsy, CoordTheta, CoordP1X, CoordP1Y, CoordP1Z, CoordP2X, CoordP2Y, CoordP2Z }
    }

    public static class MachineDef
    {
        public enum RotaryAxisReference { X = 1, Y = 2, Z = 3 }
    }

    public static class RegMap
    {
        public enum RegisterDef { INPUT_MODE_TOOL = 4010 }
    }

    public enum SimuMode { Disable = 0, Simulation = 1, Drawing = 2, Machinig = 3, WorkListSimu = 4, Value = 5 }

    public enum LatheSelection { Tool = 0, Workpiece = 1 }

    // Start-up flag of the operator interface.
    public static class CncSetting { public static bool StartUp; }
}
