/*
 * Wraps a PluginService that loads every plugin when constructed and finds plugins by name.
 * GetAllPlugin must run before GetPlugin, because it is the only place the cached name-to-plugin
 * dictionary gets filled.
 */
using System;
using System.Collections.Generic;
using Calleno.IPlugins;

namespace Calleno.MMICommon
{
    public class Scr_Plugin
    {  
        PluginService ps;
        Dictionary<PluginCollection, IPlugin> plugins;

        /// <summary>
        /// 建構子
        /// </summary>
        public Scr_Plugin()
        {
            ps = new PluginService();
            ps.LoadAllPlugin();
        }
        /// <summary>
        /// 取得指定名稱的Plugin
        /// </summary>
        /// <returns>找不到時為null</returns>
        public IPlugin GetPlugin(string pluginname)
        {
            IPlugin ip = null;
            try
            {
                // Every key is checked without stopping, so if two plugins share a name, the last
                // match wins. A dictionary that was never filled throws here, which shows the
                // message box and returns null.
                foreach (PluginCollection pc in plugins.Keys)
                {
                    if (pc.Name == pluginname)
                        ip = plugins[pc];
                }
            }
            catch(Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
            return ip;
        }

        public Dictionary<PluginCollection, IPlugin> GetAllPlugin()
        {
            plugins = ps.GetAllPlugin();
            return plugins;
        }
    }
}
