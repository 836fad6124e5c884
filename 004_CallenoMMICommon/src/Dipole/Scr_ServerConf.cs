/*
 * Shows and edits two kernel-server settings, an auto-start value and a timeout, which are stored
 * as child elements of a DipoleInfo root in a fixed XML file. On load and on each show, the screen
 * loads a browser page, reads both values through the nested ConfigFile helper, and puts them into
 * the page's Inp_IsAutoStart and Inp_TimeOut fields. When the browser's editor closes, the edit is
 * copied into a pending string, and pending strings reach the file only when the DoSetKernelServ
 * action runs. Two other registered actions start a server executable and switch screens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Dipole
{
    public class Scr_ServerConf : ScreenBase
    {
        #region "測試連線動作傳遞參數"
        /// <summary>
        /// Pending values: set from the file on load and show, replaced when the editor closes, and
        /// written back by DoSetKernelServ.
        /// </summary>
        private string strIsAutoStart = "";
        private string strTimeOut = "";
        /// <summary>
        /// Values as last read from the file, set alongside the pending values in On_Load and
        /// On_Show.
        /// </summary>
        private string OrgIsAutoStart = "";
        private string OrgTimeOut = "";
        #endregion 
        #region "ConfigFile"
        /// <summary>
        /// Static helper around one fixed XML file. Each Get or Set call loads the whole file, and
        /// Set saves it again, so nothing is cached between calls.
        /// </summary>
        public class ConfigFile
        {
            private static string ConfigFilePath;

            static ConfigFile()
            {
                ConfigFilePath = "";
                ConfigFilePath = @"\DiskC\Shared\DOTNET\DipoleSettings.xml";
            }

            /// <summary>
            /// Set kernel file value
            /// </summary>
            public static void SetConfigNodeValue(string strTarget, string strValue)
            {
                // Any failure ends in the catch with a message box and is not rethrown. This
                // includes a root element other than DipoleInfo, where SelectSingleNode yields
                // null and the next call throws.
                try
                {
                    //
                    // 判斷檔案存在,如無檔案則產生新檔
                    //
                    if (!System.IO.File.Exists(ConfigFilePath))
                    {
                        // A missing file is first created with empty KernelServer and TimeOut
                        // elements, so a first Set on a new system can still succeed.
                        InitialConfigNodeValue(ConfigFilePath);
                    }
                    //
                    //檢查檔案存在,如無檔案表示產生新檔失敗
                    //
                    if (!System.IO.File.Exists(ConfigFilePath))
                    {
                        // If creation failed, the value is dropped without any message.
                        return;
                    }
                    //
                    //載入XML檔案
                    //
                    System.Xml.XmlDocument myXDoc = new System.Xml.XmlDocument();
                    // With no resolver, external DTDs or entities named in the file are not
                    // fetched while loading.
                    myXDoc.XmlResolver = null;
                    myXDoc.Load((string)ConfigFilePath);
                    //
                    //取得根節點DataBase
                    //
                    System.Xml.XmlElement xmlRoot = myXDoc.DocumentElement;
                    // The absolute path matches only when the document root itself is DipoleInfo.
                    System.Xml.XmlElement xmlDataBase = (XmlElement)xmlRoot.SelectSingleNode(@"/DipoleInfo");
                    //
                    //判斷節點存在
                    //
                    if (xmlDataBase.GetElementsByTagName(strTarget).Count != 0)
                    {
                        // GetElementsByTagName searches all descendants, so if a name occurs more
                        // than once, only the first match in document order is updated.
                        xmlDataBase.GetElementsByTagName(strTarget).Item(0).InnerText = strValue;
                    }
                    else
                    {
                        // 節點不存在
                        System.Xml.XmlElement xmlConfigString = myXDoc.CreateElement(strTarget);
                        xmlConfigString.InnerText = strValue;
                        // An unknown name is appended as the root's last child, so Set can add new
                        // keys; for example, Set("Port", "5000") adds <Port>5000</Port> at the
                        // end.
                        xmlDataBase.InsertAfter(xmlConfigString, xmlDataBase.LastChild);
                    }
                    // 儲存XML檔
                    myXDoc.Save((string)ConfigFilePath);
                }
                catch
                {
                    ShowMessageBox.Show("Error: Scr_NetConn => SetConfigNodeValue " + ConfigFilePath);
                }

            }//SetConfigNodeValue--------------------------------------------------------*/

            /// <summary>
            /// Get kernel file value
            /// </summary>
            public static string GetConfigNodeValue(string strTarget)
            {
                // Returns an empty string when the file is missing and cannot be created, when the
                // element is absent, or when anything throws, so callers cannot tell these cases
                // from a stored empty value.
                string strValue = "";
                try
                {
                    // 
                    // 判斷檔案存在,如無檔案則產生新檔
                    //
                    if (!System.IO.File.Exists(ConfigFilePath))
                    {
                        InitialConfigNodeValue(ConfigFilePath);
                    }
                    //
                    // 檢查檔案存在,如無檔案表示產生新檔失敗
                    //
                    if (!System.IO.File.Exists(ConfigFilePath))
                    {
                        return strValue;
                    }
                    //
                    //載入XML檔案
                    //
                    System.Xml.XmlDocument myXDoc = new System.Xml.XmlDocument();
                    myXDoc.XmlResolver = null;
                    myXDoc.Load((string)ConfigFilePath);
                    //
                    //取得根節點DataBase
                    //
                    System.Xml.XmlElement xmlRoot = myXDoc.DocumentElement;
                    System.Xml.XmlElement xmlDataBase = (XmlElement)xmlRoot.SelectSingleNode(@"/DipoleInfo");
                    //
                    //判斷節點存在
                    //
                    if (xmlDataBase.GetElementsByTagName(strTarget).Count != 0)
                    {
                        strValue = xmlDataBase.GetElementsByTagName(strTarget).Item(0).InnerText;
                    }
                }
                catch
                {
                    ShowMessageBox.Show("Error: Scr_NetConn => GetConfigNodeValue " + ConfigFilePath);
                }//Try Catch

                return strValue;
            }//GetConfigNodeValue--------------------------------------------------------*/

            /// <summary>
            /// Writes a fresh file whose root DipoleInfo holds empty KernelServer and TimeOut
            /// elements, with newline and tab text nodes for layout. No XML declaration is written,
            /// and the null encoding makes the writer use UTF-8.
            /// </summary>
            private static void InitialConfigNodeValue(string strPath)
            {
                // If the constructor itself throws, for example because the folder does not exist,
                // the exception leaves this method and is reported by the calling Get or Set.
                System.Xml.XmlTextWriter XTW = new System.Xml.XmlTextWriter(strPath, null);
                try
                {
                    XTW.WriteStartElement("DipoleInfo");
                    XTW.WriteString("\r\n");
                    XTW.WriteString("\t");
                    //KernelServer
                    XTW.WriteStartElement("KernelServer");
                    XTW.WriteEndElement();
                    XTW.WriteString("\r\n");
                    XTW.WriteString("\t");
                    //TimeOut
                    XTW.WriteStartElement("TimeOut");
                    XTW.WriteEndElement();
                    XTW.WriteString("\r\n");
                    XTW.WriteEndElement();
                    XTW.WriteString("\r\n");

                    XTW.Close();
                }
                catch 
                {
                    // Closes the writer after a failed write so the file handle is released before
                    // the caller checks for the file.
                    if (XTW != null) { XTW.Close(); };
                }//Try Catch
            }//Function          
        }//Class

        #endregion //自訂義闡述XML組態設定檔

        /// <summary>
        /// The screen's only child control. It stays null until InitComponent creates it, which is
        /// why OnResize checks it.
        /// </summary>
        private OCBrowser OCB_KernelServ;
        /// <summary>
        /// Name of the browser component that last received focus; OnEditorClose uses it to decide
        /// which pending value to update.
        /// </summary>
        private string EditField;

        #region "建構子"
        /// <summary>
        /// CreateScreen sets size and screen name first, and the three action names are registered
        /// last through the base class's AddAction, which maps each name to its handler.
        /// </summary>
        public Scr_ServerConf()
        {
            CreateScreen();
            PreLoad();
            InitFenuActionDic();
        }

        private void InitFenuActionDic()
        {
            AddAction("DoStartKernelServer", new DoActionHandler(DoStartKernelServer));
            AddAction("DoSetKernelServ", new DoActionHandler(DoSetKernelServ));
            AddAction("DoConnectKernelServer", new DoActionHandler(DoConnectKernelServer));
        }
        #endregion

        #region "自訂義FENU啟動/儲存動作函式"
        /// <summary>
        /// Launches the server executable with the NO_UI argument only if the file exists;
        /// otherwise it shows a not-found message that includes the path.
        /// </summary>
        private void DoStartKernelServer(Object sender, EventArgs e)
        {
            //启动KernelServer
            try
            {
                string KernelServerPath = @"\DiskC\Shared\DOTNET\OCAPIServer_WinCE.exe";
                if (System.IO.File.Exists(KernelServerPath))
                {
                    System.Diagnostics.Process.Start(KernelServerPath, "NO_UI");//啓動WINCEKernelServer
                    // The start message appears only when PLC S bit 98 reads 0 right after the
                    // launch call.
                    if (Cnc.PLC.SBit[98] == 0)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("Browser::KernelParamSet::ServerStart"));
                    }
                }
                else
                {
                    ShowMessageBox.Show(ResMap.Lookup("Browser::KernelParamSet::ServerNotExist") + " : " + KernelServerPath);
                }
            }
            catch
            {
                // Any launch error is reported with a fixed text rather than the exception
                // message.
                ShowMessageBox.Show("Error: Scr_KernelServ => ProcessAction");
            }
        }
        /// <summary>
        /// 設定kernelserver
        /// </summary>
        private void DoSetKernelServ(Object sender, EventArgs e)
        {
            // Writes the pending values, not what the browser shows. Each call loads and saves the
            // file on its own, so if the second call fails, the first value is already saved.
            ConfigFile.SetConfigNodeValue("KernelServer", strIsAutoStart);
            ConfigFile.SetConfigNodeValue("TimeOut", strTimeOut);
        }
        /// <summary>
        /// 切换到Dipole连线界面
        /// </summary>
        private void DoConnectKernelServer(Object sender, EventArgs e)
        {
            RaiseSwitchScreen(this, false);
        }
        #endregion //自訂義FENU啟動/儲存動作函式

        #region "Override設定函式"
        /// <summary>
        /// Runs the setup once, because isLoaded keeps a second browser from being added. Refresh
        /// starts off and is turned on only by On_Show.
        /// </summary>
        public override void InitComponent()
        {
            if (!isLoaded)
            {
                this.OCB_KernelServ = new OCBrowser();
                this.AddBrowserControlIntoScreen(this.OCB_KernelServ);
                //
                this.OCB_KernelServ.HStretch = MMICommon.Tools.ReLayout.HStretch;
                this.OCB_KernelServ.VStretch = MMICommon.Tools.ReLayout.VStretch;
                //
                OCB_KernelServ.Location = new System.Drawing.Point(0, 0);
                OCB_KernelServ.Size = new System.Drawing.Size(this.Width, this.Height);
                OCB_KernelServ.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.OCB_KernelServ.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_KernelServ_OnHintChanged);
                this.OCB_KernelServ.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_KernelServ_OnFocusChanged);
                this.OCB_KernelServ.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_KernelServ_OnRequestEdit);
                this.OCB_KernelServ.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_KernelServ_OnEditorClose);
                //
                this.OCB_KernelServ.RefreshEnabled = false;
                //
                this.On_Load(this, null);
            }
        }

        public override void SetChildFocus()
        {
            this.OCB_KernelServ.Focus();
        }

        public override void ScreenKeyDown(Object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Reloads the page and resets both fields and both pending values from the file, which
        /// discards unsaved edits.
        /// </summary>
        public override void On_Load(Object sender, EventArgs e)
        {
            this.OCB_KernelServ.LoadPage(Paths.Res.RePath(@"\Common\AppData\KernelParamSet.xml"), true);
            this.OrgIsAutoStart = ConfigFile.GetConfigNodeValue("KernelServer");
            strIsAutoStart = OrgIsAutoStart;
            this.OCB_KernelServ.ComponentValue["Inp_IsAutoStart"] = OrgIsAutoStart;
            this.OrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
            strTimeOut = OrgTimeOut;
            this.OCB_KernelServ.ComponentValue["Inp_TimeOut"] = OrgTimeOut;
        }

        /// <summary>
        /// Repeats the On_Load reads so the fields match the file each time the screen appears,
        /// then enables refresh and takes focus.
        /// </summary>
        public override void On_Show(Object sender, ActionEventArgs e)
        {
            this.OCB_KernelServ.LoadPage(Paths.Res.RePath(@"\Common\AppData\KernelParamSet.xml"), true);
            this.OrgIsAutoStart = ConfigFile.GetConfigNodeValue("KernelServer");
            strIsAutoStart = OrgIsAutoStart;
            this.OCB_KernelServ.ComponentValue["Inp_IsAutoStart"] = OrgIsAutoStart;
            this.OrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
            strTimeOut = OrgTimeOut;
            this.OCB_KernelServ.ComponentValue["Inp_TimeOut"] = OrgTimeOut;
            this.OCB_KernelServ.RefreshEnabled = true;
            this.OCB_KernelServ.Focus();
        }

        /// <summary>
        /// Stops browser refresh while the screen is hidden; On_Show turns it back on.
        /// </summary>
        public override void On_Hide(Object sender, ActionEventArgs e)
        {
            this.OCB_KernelServ.RefreshEnabled = false;
        }
        #endregion

        private void CreateScreen()
        {
            this.ClientSize = MMICommon.Tools.ReLayout.Size(724, 410);
            this.ScreenName = "Scr_ServerConf";
        }

        /// <summary>
        /// Keeps the browser filling the client rectangle. The null check covers resizes that
        /// happen before InitComponent creates it.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle ClientRect = GetClientRect();

            if (OCB_KernelServ != null)
            {
                OCB_KernelServ.Location = new Point(ClientRect.X, ClientRect.Y);
                OCB_KernelServ.Size = new Size(ClientRect.Width, ClientRect.Height);
            }
            base.OnResize(e);
        }
        //---------------------------------------------------------------*/
        // Browser Event Bridge
        //---------------------------------------------------------------*/
        private void OCB_KernelServ_OnHintChanged(Object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's current hint text to the screen's hint line.
            RaisePutHint(this, new HintEventArgs(OCB_KernelServ.HintLine));
        }

        private void OCB_KernelServ_OnFocusChanged(Object sender, OCBrowser.BrowserEventArgs e)
        {
            this.EditField = e.ComponentName;
        }

        private void OCB_KernelServ_OnRequestEdit(Object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Without the EditKernelServer right, the request goes to the input line, and the
            // browser editor is not opened.
            if (!AuthoManager.CheckActionValid("EditKernelServer"))
            {
                RaiseReadInputLine(this, this);
                e.bHandled = true;//返回True不會進入編輯模式
            }
        }

        private void OCB_KernelServ_OnEditorClose(Object sender, OCBrowser.EditorCloseEventArgs e)
        {
            // Only these two fields feed pending values. EditField comes from the last focus
            // change, so the value copied belongs to the field focused when the editor closed.
            if (this.EditField == "Inp_IsAutoStart")
            {
                strIsAutoStart = this.OCB_KernelServ.ComponentValue["Inp_IsAutoStart"].ToString();
            }
            if (this.EditField == "Inp_TimeOut")
            {
                strTimeOut = this.OCB_KernelServ.ComponentValue["Inp_TimeOut"].ToString();
            }
            this.OCB_KernelServ.Focus();
        }
    }
}
