/*
 * Static factory: getFlowChart returns a new base FlowChart on every call, and the private
 * constructor blocks instantiation.
 */
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public sealed class FlowChartFactory
    {
        private FlowChartFactory()
        { }

        public static FlowChart getFlowChart()
        {
            return new FlowChart();
        }
    }
}
