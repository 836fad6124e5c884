/*
 * Supplies one parameter table per connected serial servo to ParamTableScreen, with the parameter
 * titles taken from the driver list for that servo's vendor.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>Drive parameters of each connected serial servo (SerialParam.xml), read from the drive.</summary>
    public class Scr_SerialParam : ParamTableScreen
    {
        public Scr_SerialParam()
        {
            ScreenName = "Scr_SerialParam";
            Text = "Scr_SerialParam";
            AddAction("DoShowSerialParam", new DoActionHandler(ShowScreen));
        }

        protected override string PageFile { get { return "SerialParam.xml"; } }
        protected override int DeviceCount { get { return Machine.SerialServo.NumOfConnectServo; } }
        protected override string DeviceName(int nDevice) { return Machine.SerialServo.GetAxisInfo(nDevice).Name; }

        protected override void LoadZone(int nDevice)
        {
            Machine.SerialServo.AxisInfo tAxis = Machine.SerialServo.GetAxisInfo(nDevice);
            TunningCommandList tList = DriverInfo.GetDriverListByVendorID((int)tAxis.VendorID);
            // With no driver list for the vendor, this call leaves m_Zone as it was.
            if (tList == null)
                return;
            List<string> names = tList.GetAllParamTitleList();
            // One row with an entry per title, each loaded with its title, the driver list and the
            // servo's port id; e.g. 40 titles give entries [0,0] to [0,39].
            m_Zone = new TParamDescriptorZone(EParamType.SerialParam, 1, names.Count);
            for (int i = 0; i < names.Count; i++)
                m_Zone[0, i].LoadParamInfo(names[i], tList, tAxis.PortID);
        }
    }
}
