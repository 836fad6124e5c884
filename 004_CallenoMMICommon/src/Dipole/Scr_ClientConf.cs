/*
 * Edits the remote connection settings (server IP, retry count, retry delay and timeout) that are
 * kept in an XML file, through a browser page. The nested ConfigFile loads the document lazily on
 * the first get or set, then keeps it in static fields, and every set saves the whole file. Load
 * and show read the values into the Org* fields, which DoUndo restores, and into the str* fields,
 * which the user edits. Closing an editor copies the focused input into its str* field. The three
 * connect actions write the str* values with a TransferMode of 1, 0 or 2, and all actions are
 * registered by name in the constructor.
 */
using System;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Dipole
{
    public class Scr_ClientConf : ScreenBase
    {
        /// <summary>
        /// Created once in InitComponent; OnResize checks for null because it can run before that.
        /// </summary>
        private OCBrowser OCB_NetworkConnect;
        /// <summary>
        /// Name of the last focused component, set by OnFocusChanged; it picks which str* field
        /// OnEditorClose updates.
        /// </summary>
        private string EditField;
        /// <summary>
        /// The str* fields are working values kept as text; only DoTestConnect converts the timeout
        /// to a number.
        /// </summary>
        string strServerIP = "";
        string strErrRetry = "";
        string strErrWait = "";
        string strTimeOut = "";
        /// <summary>
        /// Org* values are the baseline from the last load or show; OrgTransferMode has no str*
        /// counterpart and only DoUndo writes it back.
        /// </summary>
        string OrgServerIP = "";
        string OrgErrRetry = "";
        string OrgErrWait = "";
        string OrgTransferMode = "";
        string OrgTimeOut = "";
        /// <summary>
        /// CreateScreen sets size and name before PreLoad runs, and action names are registered
        /// last.
        /// </summary>
        public Scr_ClientConf()  //Constructor
        {
            CreateScreen();
            PreLoad();
            InitFenuActionDic();
        }
        /// <summary>
        /// All state is static, so every instance shares one loaded document; the instance
        /// constructor does nothing.
        /// </summary>
        public class ConfigFile
        {
            static ConfigFile()
            {
                // The path is resolved once, and the cleared flag makes the first get or set load
                // the file.
                m_ConfigFilePath = Paths.Res.RePath(@"Common\DipoleSettings.xml");
                m_bInited = false;
            }

            public ConfigFile()
            {
            }

            /// <summary>
            /// InitConfigNode runs before the try, so a failed load reaches the caller, while
            /// failures inside the try only show a message.
            /// </summary>
            public static void SetConfigNodeValue(string strTarget, string strValue)
            {
                if (!m_bInited)
                {
                    InitConfigNode();
                }

                try
                {
                    System.Xml.XmlElement mTargetNode = m_ConfigXmlDoc.DocumentElement;
                    System.Xml.XmlElement mRootNode = (System.Xml.XmlElement)mTargetNode.SelectSingleNode("/DipoleInfo");
                    // GetElementsByTagName searches all descendants, and only the first match is
                    // updated, so duplicate tags after it keep their old text.
                    if (mRootNode.GetElementsByTagName(strTarget).Count != 0)
                        mRootNode.GetElementsByTagName(strTarget).Item(0).InnerText = strValue;
                    else
                    {
                        System.Xml.XmlElement myXmlElement = m_ConfigXmlDoc.CreateElement(strTarget);
                        myXmlElement.InnerText = strValue;
                        // If the root has no children, LastChild is null and InsertAfter puts the
                        // new element first.
                        mRootNode.InsertAfter(myXmlElement, mRootNode.LastChild);
                    }
                    // Each call saves the whole document, so writing five values saves the file
                    // five times.
                    m_ConfigXmlDoc.Save(m_ConfigFilePath);
                }
                catch
                {
                    ShowMessageBox.Show("Error: Scr_NetConn => SetConfigNodeValue " + m_ConfigFilePath);
                }
            }

            /// <summary>
            /// Returns "" for a missing tag and has no try, so load errors or a missing root reach
            /// the caller.
            /// </summary>
            public static string GetConfigNodeValue(string strTarget)
            {
                if (!m_bInited)
                {
                    InitConfigNode();
                }
                System.Xml.XmlElement mTargetNode = m_ConfigXmlDoc.DocumentElement;
                // The absolute path only matches when the document root is named DipoleInfo;
                // otherwise this is null.
                System.Xml.XmlElement mRootNode = (System.Xml.XmlElement)mTargetNode.SelectSingleNode("/DipoleInfo");
                string Value;
                if (mRootNode.GetElementsByTagName(strTarget).Count != 0)
                    Value = mRootNode.GetElementsByTagName(strTarget).Item(0).InnerText;
                else
                    Value = "";

                return Value;
            }

            private static void InitConfigNode()
            {
                // m_bInited is set only after Load succeeds, so a failed load is tried again on
                // the next call.
                m_ConfigXmlDoc = new System.Xml.XmlDocument();
                m_ConfigXmlDoc.Load(m_ConfigFilePath);
                m_bInited = true;
            }

            static string m_ConfigFilePath;
            static bool m_bInited;
            static System.Xml.XmlDocument m_ConfigXmlDoc;
        } //End of ConfigFile Class

        public override void On_Load(object sender, EventArgs e)
        {
            try
            {
                // Fills the baseline and working values but not the inputs; On_Show does that.
                OCB_NetworkConnect.LoadPage(Paths.Res.RePath(@"\Common\AppData\RemoteConnSet.xml"), true);
                OrgServerIP = ConfigFile.GetConfigNodeValue("ServerIP");
                OrgErrRetry = ConfigFile.GetConfigNodeValue("RetryMax");
                OrgErrWait = ConfigFile.GetConfigNodeValue("DelayTime");
                OrgTransferMode = ConfigFile.GetConfigNodeValue("TransferMode");
                OrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
                strServerIP = OrgServerIP;
                strErrRetry = OrgErrRetry;
                strErrWait = OrgErrWait;
                strTimeOut = OrgTimeOut;
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => On_Load");
            }
        }

        public override void On_Show(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            try
            {
                OCB_NetworkConnect.LoadPage(Paths.Res.RePath(@"\Common\AppData\RemoteConnSet.xml"), true);
                OrgServerIP = ConfigFile.GetConfigNodeValue("ServerIP");
                OrgErrRetry = ConfigFile.GetConfigNodeValue("RetryMax");
                OrgErrWait = ConfigFile.GetConfigNodeValue("DelayTime");
                OrgTransferMode = ConfigFile.GetConfigNodeValue("TransferMode");
                OrgTimeOut = ConfigFile.GetConfigNodeValue("TimeOut");
                strServerIP = OrgServerIP;
                strErrRetry = OrgErrRetry;
                strErrWait = OrgErrWait;
                strTimeOut = OrgTimeOut;
                // Inputs are refilled from the file on each show, so unsaved edits from an earlier
                // visit are dropped.
                OCB_NetworkConnect.ComponentValue["Inp_ServerIP"] = OrgServerIP;
                OCB_NetworkConnect.ComponentValue["Inp_ErrRetry"] = OrgErrRetry;
                OCB_NetworkConnect.ComponentValue["Inp_RetryWait"] = OrgErrWait;
                OCB_NetworkConnect.ComponentValue["Inp_TimeOut"] = OrgTimeOut;
                // Refresh runs only while the screen is visible; On_Hide turns it off.
                OCB_NetworkConnect.RefreshEnabled = true;
                OCB_NetworkConnect.Focus();
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => On_Show");
            }
        }

        public override void On_Hide(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            OCB_NetworkConnect.RefreshEnabled = false;
        }

        private void InitFenuActionDic()
        {
            AddAction("DoConnectRemoteServer", new DoActionHandler(DoConnectRemoteServer));
            AddAction("DoTestConnect", new DoActionHandler(DoTestConnect));
            AddAction("DoRemoteConnect", new DoActionHandler(DoRemoteConnect));
            AddAction("DoKernelConnect", new DoActionHandler(DoKernelConnect));
            AddAction("DoAutoConnect", new DoActionHandler(DoAutoConnect));
            AddAction("DoUndo", new DoActionHandler(DoUndo));

        }

        public override void SetChildFocus()
        {
            OCB_NetworkConnect.Focus();
        }

        /// <summary>
        /// test if connect Remote Server
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoTestConnect(object sender, EventArgs e)
        {
            try
            {
                // Empty or non-numeric timeout text throws here and ends in the message box.
                ClientErrorConf.TestConnect(strServerIP, Convert.ToUInt32(strTimeOut));
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
        }

        private void DoRemoteConnect(object sender, EventArgs e)
        {
            try
            {
                //write configuration to file
                ConfigFile.SetConfigNodeValue("ServerIP", strServerIP);
                // SetConfigNodeValue catches its own failures, so later values are still written
                // after one fails.
                ConfigFile.SetConfigNodeValue("RetryMax", strErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", strErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", strTimeOut);
                // DoKernelConnect and DoAutoConnect below repeat this write with TransferMode "0"
                // and "2".
                ConfigFile.SetConfigNodeValue("TransferMode", "1");
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
            // The confirmation shows even when a write failed.
            ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::SetRemoteKernel"));
        }

        private void DoConnectRemoteServer(object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this, false);
        }

        private void DoKernelConnect(object sender, EventArgs e)
        {
            try
            {
                //write configuration to file
                ConfigFile.SetConfigNodeValue("ServerIP", strServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", strErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", strErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", strTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", "0");
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
            ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::SetLocalKernel"));
        }

        private void DoAutoConnect(object sender, EventArgs e)
        {
            try
            {
                //write configuration to file
                ConfigFile.SetConfigNodeValue("ServerIP", strServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", strErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", strErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", strTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", "2");
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
            ShowMessageBox.Show(ResMap.Lookup("Browser::RemoteConnSet::SetRemoteKernelatLan"));
        }

        /// <summary>
        /// Restores the values captured at the last load or show, both in the file and in the input
        /// fields. The str* edit fields are reset too, so a later connect action writes the restored
        /// values.
        /// </summary>
        private void DoUndo(object sender, EventArgs e)
        {
            try
            {
                ConfigFile.SetConfigNodeValue("ServerIP", OrgServerIP);
                ConfigFile.SetConfigNodeValue("RetryMax", OrgErrRetry);
                ConfigFile.SetConfigNodeValue("DelayTime", OrgErrWait);
                ConfigFile.SetConfigNodeValue("TimeOut", OrgTimeOut);
                ConfigFile.SetConfigNodeValue("TransferMode", OrgTransferMode);
            }
            catch
            {
                ShowMessageBox.Show("Error: Scr_NetConn => ProcessAction");
            }
            // The inputs and str* fields are reset outside the try, so they change even when the
            // file writes failed.
            OCB_NetworkConnect.ComponentValue["Inp_ServerIP"] = OrgServerIP;
            OCB_NetworkConnect.ComponentValue["Inp_ErrRetry"] = OrgErrRetry;
            OCB_NetworkConnect.ComponentValue["Inp_RetryWait"] = OrgErrWait;
            OCB_NetworkConnect.ComponentValue["Inp_TimeOut"] = OrgTimeOut;
            strServerIP = OrgServerIP;
            strErrRetry = OrgErrRetry;
            strErrWait = OrgErrWait;
            strTimeOut = OrgTimeOut;
        }

        public override void InitComponent()
        {
            // isLoaded keeps the browser from being created twice; On_Load is called with null
            // event data to read the baseline.
            if (!this.isLoaded)
            {
                #region OCB_NetworkParameter
                this.OCB_NetworkConnect = new OCBrowser();
                this.AddBrowserControlIntoScreen(this.OCB_NetworkConnect);
                this.OCB_NetworkConnect.HStretch = ReLayout.HStretch;
                this.OCB_NetworkConnect.VStretch = ReLayout.VStretch;
                this.OCB_NetworkConnect.Location = new System.Drawing.Point(0, 0);
                this.OCB_NetworkConnect.Size = new System.Drawing.Size(Width, Height);
                this.OCB_NetworkConnect.BorderStyle = System.Windows.Forms.BorderStyle.None;

                this.OCB_NetworkConnect.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_NetworkConnect_OnHintChanged);
                this.OCB_NetworkConnect.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_NetworkConnect_OnFocusChanged);
                this.OCB_NetworkConnect.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_NetworkConnect_OnRequestEdit);
                this.OCB_NetworkConnect.OnEditorClose += new OCBrowser.EditorCloseEventHandler(OCB_NetworkConnect_OnEditorClose);

                // Refresh stays off until On_Show.
                this.OCB_NetworkConnect.RefreshEnabled = false;
                #endregion OCB_NetworkParameter
                 this.On_Load(this,null);
            }
        }

        void OCB_NetworkConnect_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(OCB_NetworkConnect.HintLine));
        }

        void OCB_NetworkConnect_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            EditField = e.ComponentName;
        }

        void OCB_NetworkConnect_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Without the "EditRemoteServer" right, the input-line request is raised instead and
            // the edit is marked handled.
            if (!AuthoManager.CheckActionValid("EditRemoteServer"))
            {
                RaiseReadInputLine(this, this);
                e.bHandled = true;
            }
        }

        void OCB_NetworkConnect_OnEditorClose(object sender, OpenCNC.Forms.OCBrowser.EditorCloseEventArgs e)
        {
            // At most one branch matches, and only the field focused when the editor closed is
            // copied into its str* value.
            if (EditField == "Inp_ServerIP")
            {
                strServerIP = OCB_NetworkConnect.ComponentValue["Inp_ServerIP"].ToString();
            }
            if (EditField == "Inp_ErrRetry")
            {
                strErrRetry = OCB_NetworkConnect.ComponentValue["Inp_ErrRetry"].ToString();
            }
            if (EditField == "Inp_RetryWait")
            {
                strErrWait = OCB_NetworkConnect.ComponentValue["Inp_RetryWait"].ToString();
            }
            if (EditField == "Inp_TimeOut")
            {
                strTimeOut = OCB_NetworkConnect.ComponentValue["Inp_TimeOut"].ToString();
            }
            OCB_NetworkConnect.Focus();
        }
        private void CreateScreen()
        {
            // ReLayout.Size scales the 724 by 410 design size.
            this.ClientSize = ReLayout.Size(724, 410);
            ScreenName = "Scr_ClientConf";
        }

        protected override void OnResize(System.EventArgs e)	// Control on form resize
        {
            System.Drawing.Rectangle m_ClientRect = this.GetClientRect();
            if (OCB_NetworkConnect != null)
            {
                // The browser fills the client rectangle on each resize before the base handler
                // runs.
                OCB_NetworkConnect.Location = new System.Drawing.Point(m_ClientRect.X, m_ClientRect.Y);
                OCB_NetworkConnect.Size = new System.Drawing.Size(m_ClientRect.Width, m_ClientRect.Height);
            }
            base.OnResize(e);
        }

    }
}
