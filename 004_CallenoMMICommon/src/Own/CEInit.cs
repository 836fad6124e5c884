using System;
using System.Xml;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// \DiskC\CEInit.xml names the install package that the start-up installer runs at the next
    /// boot; ReplaceInstallPackage puts a new package in place of the queued one.
    /// </summary>
    public static class CEInit
    {
        public const string ConfigFile = @"\DiskC\CEInit.xml";

        public static bool ReplaceInstallPackage(string szPackage)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                if (System.IO.File.Exists(ConfigFile))
                    doc.Load(ConfigFile);
                if (doc.DocumentElement == null)
                    doc.AppendChild(doc.CreateElement("CEInit"));
                XmlNode node = doc.DocumentElement.SelectSingleNode("InstallPackage");
                if (node == null)
                    node = doc.DocumentElement.AppendChild(doc.CreateElement("InstallPackage"));
                node.InnerText = szPackage;
                doc.Save(ConfigFile);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
