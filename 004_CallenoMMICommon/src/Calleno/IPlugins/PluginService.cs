/*
 * Reads plugin entries from XML config files into a registry keyed by entry, creates plugin
 * instances by reflection when asked, and edits the same config files. The constructor gathers the
 * config paths: one Plugin.config for each resource root that has one, then Plugin.Config in the
 * parameter directory. GetPluginSections then fills the plugins dictionary with one
 * PluginCollection per distinct Name, each mapped to null. LoadAllPlugin or LoadPlugin later
 * replace those nulls with instances built from the entry's Directory, File and Type, and
 * GetPlugin returns them. AddPlugin and RemovePlugin rewrite every config file through the one
 * shared XmlDocument but leave the dictionary unchanged. Most methods catch exceptions and show
 * the message in a message box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Calleno.MMICommon;

namespace Calleno.IPlugins
{
    public class PluginService : IPluginService
    {
        /// <summary>
        /// Registry of known plugins, keyed by PluginCollection instance. PluginCollection does not
        /// override equality, so every lookup by name scans the keys. A value stays null until
        /// LoadPlugin or LoadAllPlugin creates the instance.
        /// </summary>
        Dictionary<PluginCollection, IPlugin> plugins = new Dictionary<PluginCollection, IPlugin>();
        /// <summary>
        /// One XmlDocument is reused for every config file. Each Load replaces its whole content,
        /// so each method must finish with one file before it loads the next.
        /// </summary>
        private XmlDocument doc = new XmlDocument();
        /// <summary>
        /// Config file paths in read order: the resource-root files first, in the order of
        /// Paths.Res.ListRes, then the parameter-directory file last.
        /// </summary>
        List<string> ListPluginconfigpath = new List<string>();
        public PluginService()
        {
            // With no resolver, loading does not fetch external resources such as DTDs or entities
            // referenced from the config files.
            doc.XmlResolver = null;
            for (int i = 0; i < Paths.Res.ListRes.Count; i++)
			{
                if(File.Exists(Paths.Res.ListRes[i] + @"\Common\Plugin\Config\Plugin.config"))
                {
                    ListPluginconfigpath.Add(Paths.Res.ListRes[i] + @"\Common\Plugin\Config\Plugin.config");
                }
			}
            // This file is added last, so during loading its entries lose to any earlier entry
            // with the same Name.
            if (File.Exists(Paths.Dir.Param + @"\Plugin.Config"))
            {
                ListPluginconfigpath.Add(Paths.Dir.Param + @"\Plugin.Config");
            }
            // Loading runs only here, so later edits made through AddPlugin or RemovePlugin are
            // not read back into the dictionary.
            GetPluginSections();
        }

        private void GetPluginSections()
        {
            try
            {
                // The try wraps the whole loop. An exception from one file, such as bad XML or a
                // missing root element, also skips every file after it, while entries already
                // added stay.
                if (ListPluginconfigpath.Count <= 0)
                    return;
                for (int j = 0; j < ListPluginconfigpath.Count; j++)
                {
                    doc.Load(ListPluginconfigpath[j]);
                    XmlNode root = doc.DocumentElement;

                    XmlNodeList childs = root.ChildNodes;

                    //查詢出plugins目錄下的所有子節點
                    foreach (XmlNode child in childs)
                    {
                        if (child.Name == "Plugins")
                        {

                            XmlNodeList plugChilds = child.ChildNodes;

                            if (plugChilds.Count > 0)
                            {
                                for (int i = 0; i < plugChilds.Count; i++)
                                {
                                    // Any child that is not an element, such as a comment inside
                                    // Plugins, is skipped.
                                    XmlElement ele = plugChilds[i] as XmlElement;
                                    if (ele == null)
                                        continue;
                                    PluginCollection plugin = new PluginCollection();
                                    // GetAttribute returns an empty string for a missing
                                    // attribute, so an incomplete element still becomes an entry,
                                    // with empty fields.
                                    plugin.Name = ele.GetAttribute("Name");
                                    plugin.Type = ele.GetAttribute("Type");
                                    plugin.File = ele.GetAttribute("File");
                                    plugin.Description = ele.GetAttribute("Description");
                                    // The check is case-insensitive because the path is
                                    // upper-cased. For R\Common\Plugin\Config\Plugin.config the
                                    // directory R\Common\Plugin\Config becomes
                                    // R\Common\Plugin\Dll\, next to the Config folder. Other
                                    // files, such as the parameter-directory one, use the relative
                                    // folder Plugin\.
                                    if (!ListPluginconfigpath[j].ToUpper().Contains(@"\COMMON\PLUGIN"))
                                        plugin.Directory = "Plugin" + "\\";
                                    else
                                        plugin.Directory = @System.IO.Path.GetDirectoryName(ListPluginconfigpath[j]).Replace(@"Config", @"Dll" + "\\");
                                    //加入到MAP中，此時value值為NULL
                                    bool isDuplicatePugIn = false;
                                    // Names are compared with ==, so case matters. The first entry
                                    // seen with a given Name is kept. Later ones, from the same
                                    // file or a later file, are dropped without a message.
                                    foreach (PluginCollection plug in plugins.Keys)
                                    {
                                        if (plug.Name == plugin.Name)
                                        {
                                            isDuplicatePugIn = true;
                                            break;
                                        }
                                    }
                                    if(!isDuplicatePugIn)
                                        plugins.Add(plugin, null);
                                }
                            }

                        }
                    }
                }

               

            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Appends a Plugin element with the four given attributes to every Plugins node in every
        /// config file. Duplicate names are written as given, and the loader later keeps only the
        /// first of them.
        /// </summary>
        public void AddPlugin(string pluginname, string pluginType, string pluginfile, string plugindescription)
        {
            try
            {
                for (int j = 0; j < ListPluginconfigpath.Count; j++)
                {
                    doc.Load(ListPluginconfigpath[j]);
                    XmlNode root = doc.DocumentElement;

                    XmlNodeList childs = root.ChildNodes;

                    foreach (XmlNode child in childs)
                    {
                        if (child.Name == "Plugins")
                        {
                            XmlElement ele = doc.CreateElement("Plugin");

                            XmlAttribute nameAttr = doc.CreateAttribute("Name");
                            nameAttr.Value = pluginname;
                            ele.SetAttributeNode(nameAttr);

                            XmlAttribute TypeAttr = doc.CreateAttribute("Type");
                            TypeAttr.Value = pluginType;
                            ele.SetAttributeNode(TypeAttr);

                            XmlAttribute FileAttr = doc.CreateAttribute("File");
                            FileAttr.Value = pluginfile;
                            ele.SetAttributeNode(FileAttr);

                            XmlAttribute DesAttr = doc.CreateAttribute("Description");
                            DesAttr.Value = plugindescription;
                            ele.SetAttributeNode(DesAttr);

                            child.AppendChild(ele as XmlNode);
                        }
                    }

                    // Each file is saved inside the loop, so if a later file throws, the files
                    // before it keep their changes.
                    doc.Save(ListPluginconfigpath[j]);
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes every Plugin element whose Name attribute matches from each config file, walking
        /// the files from last to first, and saves each one. The dictionary entry and any loaded
        /// instance stay in place.
        /// </summary>
        public void RemovePlugin(string pluginname)
        {
            try
            {
                for (int j = ListPluginconfigpath.Count - 1; j >= 0; j--)
                {
                    doc.Load(ListPluginconfigpath[j]);
                    XmlNode root = doc.DocumentElement;

                    XmlNodeList childs = root.ChildNodes;

                    //查詢出plugins目錄下的所有子節點
                    foreach (XmlNode child in childs)
                    {
                        if (child.Name == "Plugins")
                        {

                            XmlNodeList plugChilds = child.ChildNodes;

                            if (plugChilds.Count > 0)
                            {
                                for (int i = 0; i < plugChilds.Count; i++)
                                {
                                    XmlElement ele = plugChilds[i] as XmlElement;
                                    if (ele != null && ele.GetAttribute("Name") == pluginname)
                                        child.RemoveChild(ele as XmlNode);
                                }
                            }

                        }
                    }

                    doc.Save(ListPluginconfigpath[j]);
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Linear scan by Name. The result is null both for an unknown name and for a known plugin
        /// that has not been loaded yet.
        /// </summary>
        public IPlugin GetPlugin(string pluginname)
        {
            IPlugin plugin = null;
            try
            {
                {
                    foreach (PluginCollection plu in plugins.Keys)
                    {
                        if (plu.Name == pluginname)
                            plugin = plugins[plu];
                    }
                }

            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
            return plugin;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy. Callers see later loads, and any change they
        /// make affects this service.
        /// </summary>
        public Dictionary<PluginCollection, IPlugin> GetAllPlugin()
        {
            return plugins;
        }

        public void LoadAllPlugin()
        {
            try
            {
                // The loop enumerates this copy so that assigning plugins[plu] does not alter the
                // collection being enumerated. The keys are the same objects, so the indexer
                // reaches the original entries.
                Dictionary<PluginCollection, IPlugin> pluginTmpDic = new Dictionary<PluginCollection, IPlugin>(plugins);
                {
                    // Each entry is instantiated again even if it is already loaded. A relative
                    // Directory such as Plugin\ resolves against the process's current directory.
                    // If the Type is not found, GetType returns null and CreateInstance throws,
                    // which ends the loop and leaves later plugins unloaded.
                    foreach (PluginCollection plu in pluginTmpDic.Keys)
                    {
                        //获取Plugins所在的程序集对象
                        Assembly ass = Assembly.LoadFrom(plu.Directory + plu.File);
                        //获取全限定名称(包含命名空间)的Type对象
                        Type typ = ass.GetType(plu.Type);
                        //创建Plugin对象
                        IPlugin plugin = (IPlugin)Activator.CreateInstance(typ);
                        plugins[plu] = plugin;
                    }
                }

            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when an instance was created and stored. An unknown name returns false
        /// with no message. A load or cast failure shows the message and returns false.
        /// </summary>
        public bool LoadPlugin(string pluginname)
        {
            bool isSuccess = false;
            try
            {
                if (this.Contains(pluginname))
                {
                    foreach (PluginCollection plu in plugins.Keys)
                    {
                        if (plu.Name == pluginname)
                        {
                            //获取Plugins所在的程序集对象
                            Assembly ass = Assembly.LoadFrom(plu.Directory + plu.File);
                            //获取全限定名称(包含命名空间)的Type对象
                            Type typ = ass.GetType(plu.Type);
                            //创建Plugin对象
                            IPlugin plugin = (IPlugin)Activator.CreateInstance(typ);
                            plugins[plu] = plugin;
                            isSuccess = true;
                            // Breaking right after the assignment stops the foreach over
                            // plugins.Keys from going on once the dictionary has been written to.
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                isSuccess = false;
                ShowMessageBox.Show(ex.Message);
            }

            return isSuccess;
        }

        public bool UnLoadPlugin(string pluginname)
        {
            bool isSuccess = false;
            try
            {
                GetPlugin(pluginname);
                isSuccess = true;

            }
            catch (Exception ex)
            {
                ShowMessageBox.Show(ex.Message);
            }

            return isSuccess;
        }

        /// <summary>
        /// Exact, case-sensitive match against the Name of every registered entry, whether loaded
        /// or not.
        /// </summary>
        public bool Contains(string pluginname)
        {
            List<string> PlugNames = new List<string>();
            foreach (PluginCollection plu in plugins.Keys)
            {
                PlugNames.Add(plu.Name);
            }
            return PlugNames.Contains(pluginname);
        }

        /// <summary>
        /// One name per registered entry, loaded or not. Names do not repeat because the loader
        /// keeps only the first entry with each Name.
        /// </summary>
        public string[] GetAllPluginNames()
        {
            List<string> pluName = new List<string>();
            foreach (PluginCollection plu in plugins.Keys)
            {
                pluName.Add(plu.Name);
            }
            return pluName.ToArray();
        }

    }

    /// <summary>
    /// 插件所包含的成员
    /// 1.插件名称
    /// 2.插件类型(全限定名称--包含命名空间)
    /// 3.插件路径(DLL的名称)
    /// </summary>
    public class PluginCollection
    {
        public string ID;
        public string Name;
        public string Type;
        public string File;
        public string Description;
        /// <summary>
        /// Folder prefix joined directly to File to build the assembly path, so it carries its own
        /// trailing backslash (Plugin\ or ...\Dll\).
        /// </summary>
        public string Directory;
    }

}
