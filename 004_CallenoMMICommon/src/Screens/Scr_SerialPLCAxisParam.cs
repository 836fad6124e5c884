/*
 * Supplies the serial PLC axis parameter page to ParamTableScreen: a single table, offered only
 * when at least one serial PLC axis exists, filled from the parameter schema.
 */
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>The serial PLC axes' parameter table (SerialPLCAxisParam.xml).</summary>
    public class Scr_SerialPLCAxisParam : ParamTableScreen
    {
        public Scr_SerialPLCAxisParam()
        {
            ScreenName = "Scr_SerialPLCAxisParam";
            Text = "Scr_SerialPLCAxisParam";
            AddAction("DoShowSPLCAParam", new DoActionHandler(ShowScreen));
        }

        protected override string PageFile { get { return "SerialPLCAxisParam.xml"; } }
        /// <summary>
        /// One table covers all serial PLC axes, so the count is 1 or 0 and DeviceName gives the
        /// same title for any index.
        /// </summary>
        protected override int DeviceCount { get { return SerialPLCAxis.NumOfAxis > 0 ? 1 : 0; } }
        protected override string DeviceName(int nDevice) { return ResMap.Lookup("Browser::SPLCAParam::Title"); }

        protected override void LoadZone(int nDevice)
        {
            TParamSpec[] tSchema = SerialPLCAxis.Param.GetSchema();
            // A zone of one row with one entry per schema item, each keyed by its parameter number
            // as text; nDevice is not used.
            m_Zone = new TParamDescriptorZone(EParamType.SPLCAParam, 1, tSchema.Length);
            for (int i = 0; i < tSchema.Length; i++)
                m_Zone[0, i].LoadParamInfo(tSchema[i].No.ToString(), tSchema[i]);
        }
    }
}
