// Stand-in for the controller SDK's OCLabel control (Calleno.OpenCNC.Forms): a plain label.
using System.Windows.Forms;

namespace Calleno.OpenCNC.Forms
{
    public class OCLabel : Label
    {
    }
}
