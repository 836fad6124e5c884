using System.Collections.Generic;
using Calleno.MMICommon;

namespace Calleno.IPlugins
{
    /// <summary>A plug-in assembly's entry class; its screen (or null) is added to the MMI.</summary>
    public interface IPlugin
    {
        ScreenBase PluginScreen { get; }
    }

    /// <summary>Registers, loads and hands out the plug-ins named in the Plugin.config files.</summary>
    public interface IPluginService
    {
        void AddPlugin(string pluginname, string pluginType, string pluginfile, string plugindescription);
        void RemovePlugin(string pluginname);
        IPlugin GetPlugin(string pluginname);
        Dictionary<PluginCollection, IPlugin> GetAllPlugin();
        void LoadAllPlugin();
        bool LoadPlugin(string pluginname);
        bool UnLoadPlugin(string pluginname);
        bool Contains(string pluginname);
        string[] GetAllPluginNames();
    }
}
