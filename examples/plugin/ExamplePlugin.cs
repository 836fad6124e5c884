// Example plugin: one screen that CncMon adds at start and shows on CUSTOMPLUGIN_Example.
using System.Windows.Forms;
using Calleno.IPlugins;
using Calleno.MMICommon;

namespace ExamplePlugin
{
    public class Plugin : IPlugin
    {
        readonly ScreenBase screen = new ExampleScreen();
        public ScreenBase PluginScreen { get { return screen; } }
    }

    public class ExampleScreen : ScreenBase
    {
        public ExampleScreen()
        {
            ScreenName = "ExampleScreen";
            Controls.Add(new Label { Text = "Example plugin", Dock = DockStyle.Fill });
        }
    }
}
