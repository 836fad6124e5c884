/*
 * Extends the platform screen so pages loaded from XML files can hold extra components (simulation
 * views, text windows and file lists) that are read from the same page file, added as child
 * controls and refreshed from storage values. A page load fills the info lists and the control
 * list; On_Show refreshes everything, starts the timers and shows any pending file error, and
 * On_Hide stops the timers. The 1000 ms timer re-checks simulation views and text windows, and the
 * 300 ms timer moves the text line marker while the machine is busy. A second screen shows spindle
 * load and status on a browser page and rewrites those values every 300 ms while it is visible.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;
using System.IO;
using System.Xml;
using MI.OpenInstaller.Utility;
using Control = System.Windows.Forms.Control;
using Timer = System.Windows.Forms.Timer;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Base screen that owns its extra components through three per-kind info lists and one flat
    /// control list, m_objs; the info lists drive refreshing and deleting, while m_objs drives
    /// adding to Controls, z-order, focus and whether the 1000 ms timer runs.
    /// </summary>
    public class ScreenBase_Ex : ScreenBase
    {
        /// <summary>
        /// Set by ReloadText when a text window's file is missing or fails to load, and cleared
        /// whenever a text file is found; On_Show displays m_hintFileErr once and then resets both
        /// fields.
        /// </summary>
        private bool m_bHasErr_TextFile = false;
        private string m_hintFileErr = "";
        /// <summary>
        /// Both timers start disabled and are only switched by TimerUpdate, so they run only while
        /// the screen is shown.
        /// </summary>
        private Timer tmr_1000ms = new Timer();
        private Timer tmr_300ms = new Timer();
        /// <summary>
        /// Flat list of every extra control, filled by CollectAllObject after a page parse and by
        /// AddExtComponent.
        /// </summary>
        private List<Control> m_objs = new List<Control>();
        /// <summary>
        /// Per-kind descriptors parsed from the page XML; each holds the control plus the storage
        /// locations that drive it.
        /// </summary>
        private List<SimuView.Info> m_simusInfo = new List<SimuView.Info>();
        private List<TextWnd.Info> m_textsInfo = new List<TextWnd.Info>();
        private List<LtView.Info> m_ltviewsInfo = new List<LtView.Info>();

        public ScreenBase_Ex()
        {
            tmr_1000ms.Tick += new EventHandler(tmr_1000ms_Tick);
            tmr_1000ms.Interval = 1000;
            tmr_1000ms.Enabled = false;

            tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);
            tmr_300ms.Interval = 300;
            tmr_300ms.Enabled = false;
        }

        /// <summary>
        /// UpdateObjs runs before TimerUpdate so a text-file error found in this pass is already
        /// flagged when the check below runs.
        /// </summary>
        public override void On_Show(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            UpdateObjs();
            TimerUpdate(true);
            BringExtComponentsToFront();
            // The message is shown once per error; clearing the fields stops the next On_Show from
            // repeating it unless a reload fails again.
            if (m_bHasErr_TextFile)
            {
                ShowMessageBox.Show(m_hintFileErr);
                m_bHasErr_TextFile = false;
                m_hintFileErr = "";
            }
        }

        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            TimerUpdate(false);
        }

        /// <summary>
        /// Enabling is conditional: the 1000 ms timer needs at least one extra control and the 300
        /// ms timer at least one text window, so a page without them leaves both off.
        /// </summary>
        public void TimerUpdate(bool bEnabled)
        {
            if (bEnabled)
            {
                tmr_1000ms.Enabled = m_objs.Count > 0;
                tmr_300ms.Enabled = (m_textsInfo.Count > 0);
            }
            else
            {
                tmr_1000ms.Enabled = false;
                tmr_300ms.Enabled = false;
            }
        }

        /// <summary>
        /// Loads the page into the browser, then parses the same file for extra components; the
        /// parse must come first because AddExtComponentsToControls adds whatever CollectAllObject
        /// put into m_objs.
        /// </summary>
        public void LoadPage_ExtComp(OCBrowser browser, string filename, bool bShow)
        {
            browser.LoadPage(filename, bShow);
            GetExtComponentInfo(filename);
            AddExtComponentsToControls();
        }

        /// <summary>
        /// Same sequence for the extension browser, but passes back the result of its load call;
        /// parsing and adding run whatever that result is.
        /// </summary>
        public bool LoadPage_ExtComp(OB_Extension browser, string filename, bool bShow)
        {
            bool ret = browser.LoadPage_OB_Extension(filename, bShow);
            GetExtComponentInfo(filename);
            AddExtComponentsToControls();

            return ret;
        }

        /// <summary>
        /// Same sequence for the cycle editor.
        /// </summary>
        public void LoadPage_ExtComp(OCCycleEdit cycleeditor, string filename, bool bShow)
        {
            cycleeditor.LoadPage(filename, bShow);
            GetExtComponentInfo(filename);
            AddExtComponentsToControls();
        }

        /// <summary>
        /// Keeps the line marker of playing text windows in step with a system variable while the
        /// machine is busy.
        /// </summary>
        private void tmr_300ms_Tick(object sender, EventArgs e)
        {
            if (!Machine.Status.isNotBusy)
            {
                for (int i = 0; i < m_textsInfo.Count; i++)
                {
                    OCText comp = (OCText)m_textsInfo[i].obj;
                    // Only text windows in Play mode whose file storage is type "L" at index 4070
                    // follow the system variable.
                    if ((comp.OpMode == OCText.EOpMode.Play) &&
                        (m_textsInfo[i].fileStorage.type == "L") &&
                        (m_textsInfo[i].fileStorage.index == 4070))
                    {
                        try
                        {
                            // The variable is stored one-based; for example a value of 12 gives
                            // LineNo 11.
                            comp.LineNo = (int)Cnc.SystemVar[1, 1622] - 1;
                        }
                        catch
                        {
                            comp.LineNo = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each simulation view: sets visibility from the PLC bit, then mode and angles, and
        /// reloads the program only when the view ended up visible.
        /// </summary>
        private void UpdateObjs_SimuView()
        {
            int n = m_simusInfo.Count;
            for (int i = 0; i < n; i++)
            {
                UpdateVisibleState(m_simusInfo[i].obj, m_simusInfo[i].invisiStorage);
                UpdateMode(m_simusInfo[i].obj, m_simusInfo[i].mode, m_simusInfo[i].margin);
                UpdateAngle(m_simusInfo[i].obj, m_simusInfo[i].horzontalAngle, m_simusInfo[i].verticalAngle);
                // Hidden views skip the file check, so a program change is picked up once the view
                // becomes visible again.
                if (m_simusInfo[i].obj.Visible)
                {
                    ReloadSimu(m_simusInfo[i]);
                }
            }
        }

        /// <summary>
        /// Text windows are reloaded even when hidden, so their file-error flag is updated on every
        /// pass.
        /// </summary>
        private void UpdateObjs_TextWnd()
        {
            int n = m_textsInfo.Count;
            for (int i = 0; i < n; i++)
            {
                UpdateVisibleState(m_textsInfo[i].obj, m_textsInfo[i].invisiStorage);
                ReloadText(m_textsInfo[i]);
            }
        }

        /// <summary>
        /// File lists are refreshed only when visible, and only from UpdateObjs, because the 1000
        /// ms tick does not call this method.
        /// </summary>
        private void UpdateObjs_LtView()
        {
            int n = m_ltviewsInfo.Count;
            for (int i = 0; i < n; ++i)
            {
                UpdateVisibleState(m_ltviewsInfo[i].obj, m_ltviewsInfo[i].invisiStorage);
                if (m_ltviewsInfo[i].obj.Visible)
                {
                    ReloadLtview(m_ltviewsInfo[i]);
                }
            }
        }

        public void UpdateObjs()
        {
            UpdateObjs_SimuView();
            UpdateObjs_TextWnd();
            UpdateObjs_LtView();
        }

        /// <summary>
        /// Periodic refresh covers simulation views and text windows only; file lists are refreshed
        /// on show.
        /// </summary>
        private void tmr_1000ms_Tick(object sender, EventArgs e)
        {
            UpdateObjs_SimuView();
            UpdateObjs_TextWnd();
        }

        /// <summary>
        /// Adds a control directly, puts it into m_objs and Controls, and registers it in
        /// ExtCompManager.extComps under the given name with an info object matching its type; none
        /// of the three info lists change, so DeleteExtComponent and the refresh passes do not
        /// reach it.
        /// </summary>
        public void AddExtComponent(Control obj, string name)
        {
            m_objs.Add(obj);
            this.Controls.Add(obj);
            // Type tests run in order and any control that is not a simulation view, text window
            // or ListView is registered with a generic ComApi.ComInfo.
            if (obj is OCSimuView)
            {
                SimuView.Info simuInfo = new SimuView.Info();
                simuInfo.obj = obj;
                simuInfo.name = name;
                ExtCompManager.extComps.Add(name, simuInfo);
            }
            else if (obj is OCText)
            {
                TextWnd.Info textInfo = new TextWnd.Info();
                textInfo.obj = obj;
                textInfo.name = name;
                ExtCompManager.extComps.Add(name, textInfo);
            }
            else if(obj is ListView)
            {
                LtView.Info ltInfo = new LtView.Info();
                ltInfo.obj = obj;
                ltInfo.name = name;
                ExtCompManager.extComps.Add(name, ltInfo);
            }
            else
            {
                ComApi.ComInfo comInfo = new ComApi.ComInfo();
                comInfo.obj = obj;
                comInfo.name = name;
                ExtCompManager.extComps.Add(name, comInfo);
            }
        }

        /// <summary>
        /// Removes every component held in the three info lists from m_objs, Controls and the
        /// shared registry, disposes it, and empties the lists.
        /// </summary>
        public void DeleteExtComponent()
        {
            for (int i = 0; i < m_simusInfo.Count; i++)
            {
                m_objs.Remove(m_simusInfo[i].obj);
                this.Controls.Remove(m_simusInfo[i].obj);
                m_simusInfo[i].obj.Dispose();
                ExtCompManager.extComps.Remove(m_simusInfo[i].name);
            }
            m_simusInfo.Clear();

            for (int i = 0; i < m_textsInfo.Count; i++)
            {
                m_objs.Remove(m_textsInfo[i].obj);
                this.Controls.Remove(m_textsInfo[i].obj);
                m_textsInfo[i].obj.Dispose();
                ExtCompManager.extComps.Remove(m_textsInfo[i].name);
            }
            m_textsInfo.Clear();

            for (int i = 0; i < m_ltviewsInfo.Count; i++)
            {
                m_objs.Remove(m_ltviewsInfo[i].obj);
                this.Controls.Remove(m_ltviewsInfo[i].obj);
                m_ltviewsInfo[i].obj.Dispose();
                ExtCompManager.extComps.Remove(m_ltviewsInfo[i].name);
            }
            m_ltviewsInfo.Clear();
        }

        /// <summary>
        /// Parses the page file for component descriptors, appending them to the info lists, and
        /// then copies their controls into m_objs.
        /// </summary>
        private void GetExtComponentInfo(string filename)
        {
            // Any exception while loading or parsing is caught and ignored, so the page stays
            // loaded with whatever descriptors had been appended before the failure.
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources referenced from the page file are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(filename);
                XmlNode node = doc.DocumentElement;
                SimuView.GetInfos(node, filename, m_simusInfo);
                TextWnd.GetInfos(node, filename, m_textsInfo);
                LtView.GetInfos(node, filename, m_ltviewsInfo);

                // Each file list gets the selection handler, which writes the chosen name to
                // storage and raises the configured actions.
                for (int i = 0; i < m_ltviewsInfo.Count; i++)
                {
                    ((OBFileList)m_ltviewsInfo[i].obj).OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OBFileList_OnFileSelected);
                }

                CollectAllObject();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Finds the file list that has focus, writes the selected file name into its selection
        /// storage and raises its selection actions through the screen's browser action event.
        /// </summary>
        private void OBFileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            OBFileList newFiles = new OBFileList();
            for (int i = 0; i < m_ltviewsInfo.Count; i++)
            {
                newFiles = (OBFileList)m_ltviewsInfo[i].obj;
                if (newFiles.Focused)
                {
                    string value = newFiles.GetFileName(newFiles.FileIndex);
                    ComApi.PutStringToStorage(m_ltviewsInfo[i].selStorage, value);
                    RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs(m_ltviewsInfo[i].selActions));
                }
            }
        }

        /// <summary>
        /// Copies the controls from all three info lists into m_objs in the order simulation views,
        /// text windows, file lists.
        /// </summary>
        private void CollectAllObject()
        {
            for (int i = 0; i < m_simusInfo.Count; i++)
            {
                m_objs.Add(m_simusInfo[i].obj);
            }

            for (int i = 0; i < m_textsInfo.Count; i++)
            {
                m_objs.Add(m_textsInfo[i].obj);
            }

            for (int i = 0; i < m_ltviewsInfo.Count; i++)
            {
                m_objs.Add(m_ltviewsInfo[i].obj);
            }
        }

        /// <summary>
        /// Returns false when the registry's focused object is not among this screen's controls, so
        /// the caller can fall back to its own focus handling.
        /// </summary>
        protected bool SetFocusToExtComp()
        {
            int n = m_objs.IndexOf(ExtCompManager.focusedExtObj, 0);
            if (n < 0)
            {
                return false;
            }
            m_objs[n].Focus();
            return true;
        }

        /// <summary>
        /// Adds every control in m_objs to this screen's Controls collection.
        /// </summary>
        private void AddExtComponentsToControls()
        {
            for (int i = 0; i < m_objs.Count; i++)
            {
                this.Controls.Add(m_objs[i]);
            }
        }

        /// <summary>
        /// Brings controls forward in list order, so the last one in m_objs ends up on top where
        /// they overlap.
        /// </summary>
        public void BringExtComponentsToFront()
        {
            for (int i = 0; i < m_objs.Count; i++)
            {
                m_objs[i].BringToFront();
            }
        }

        /// <summary>
        /// Returns true only when the view was restarted because the program name or the file's
        /// write time changed; a failed storage read or a missing file returns false and leaves the
        /// view as it was.
        /// </summary>
        private bool ReloadSimu(SimuView.Info info)
        {
            OCSimuView obj = (OCSimuView)info.obj;
            bool bPathChanged = false;
            bool bModified = false;
            // A negative hr means the storage could not be read.
            ComApi.StorageString strVal = ComApi.GetStringFromStorage(info.fileStorage);
            if (strVal.hr < 0)
            {
                return false;
            }
            string nc_file;
            // A value without a backslash is treated as a name in the NC directory; for example
            // "PART.NC" becomes the NC directory path plus "\PART.NC", while "D:\x\PART.NC" is
            // used as given.
            if (strVal.strVal.IndexOf("\\") >= 0)
                nc_file = strVal.strVal;
            else
                nc_file = Paths.CncDir.NC + "\\" + strVal.strVal;
            if (!System.IO.File.Exists(nc_file))
            {
                return false;
            }
            string t = Disk.File.NameAndExt(nc_file);
            // The view stores only the name and extension, so the comparison uses
            // Disk.File.NameAndExt of the resolved path.
            if (!Str.Equ(t, obj.MainProgram, true))
            {
                bPathChanged = true;
            }
            // The modify check reads the time of the requested file, so a path change or an edit
            // of that file triggers a replay; the stored time is then taken from the new file.
            if (NcFile.LastWriteTime(nc_file) != info.currentFileModifyTime)
            {
                bModified = true;
            }
            if (bPathChanged || bModified)
            {
                obj.MainProgram = t;
                obj.GroupID = 1;
                info.currentFileModifyTime = NcFile.LastWriteTime(nc_file);
                // The view is aborted before playing so the new program starts from the beginning
                // with the stored margin.
                obj.Abort();
                obj.Play(info.margin);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the named file into the text window when the path or write time changed and
        /// returns true; errors are recorded in the error fields for On_Show instead of being
        /// raised.
        /// </summary>
        private bool ReloadText(TextWnd.Info info)
        {
            OCText obj = (OCText)info.obj;
            bool bPathChanged = false;
            bool bModified = false;
            ComApi.StorageString strVal = ComApi.GetStringFromStorage(info.fileStorage);
            if (strVal.hr < 0)
            {
                return false;
            }
            string nc_file;
            if (strVal.strVal.IndexOf("\\") >= 0)
                nc_file = strVal.strVal;
            else
                nc_file = Paths.CncDir.NC + "\\" + strVal.strVal;
            if (!System.IO.File.Exists(nc_file))
            {
                // The message text is looked up by resource key; with several text windows the
                // flags reflect the last window checked.
                m_bHasErr_TextFile = true;
                m_hintFileErr = ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                return false;
            }
            m_bHasErr_TextFile = false;
            m_hintFileErr = "";

            if (!Str.Equ(nc_file, obj.FileName, true))
            {
                bPathChanged = true;
            }
            // The write time is taken from the file the window currently shows, and after a
            // successful load it is read again from that window's file name.
            if (NcFile.LastWriteTime(obj.FileName) != info.currentFileModifyTime)
            {
                bModified = true;
            }
            if (bPathChanged || bModified)
            {
                try
                {
                    // Axes group 1 loads the section from "BOF" to "$2", group 2 from "$2" to
                    // "EOF", and any other value loads the whole file.
                    switch (info.nAxesGp)
                    {
                        case 1:
                            obj.LoadFile(nc_file, "BOF", "$2");
                            break;
                        case 2:
                            obj.LoadFile(nc_file, "$2", "EOF");
                            break;
                        default:
                            obj.LoadFile(nc_file);
                            break;
                    }
                    info.currentFileModifyTime = NcFile.LastWriteTime(obj.FileName);
                    return true;
                }
                catch
                {
                    m_bHasErr_TextFile = true;
                    m_hintFileErr = ResMap.Lookup("MMI::AssignMain::IsBinaryFile");
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// File lists reread their contents on every call, with no change check.
        /// </summary>
        private void ReloadLtview(LtView.Info info)
        {
            ((OBFileList)info.obj).RefreshFileList();
        }

        /// <summary>
        /// Each angle is applied only if its storage read succeeds, so one failed read leaves that
        /// angle unchanged while the other is still set.
        /// </summary>
        private void UpdateAngle(Control obj, ComApi.Storage horzontalAngle, ComApi.Storage verticalAngle)
        {
            ComApi.StorageVal val = ComApi.GetValFromStorage(horzontalAngle);
            if (val.hr >= 0)
            {
                ((OCSimuView)obj).HorzontalAngle = val.nVal;
            }
            val = ComApi.GetValFromStorage(verticalAngle);
            if (val.hr >= 0)
            {
                ((OCSimuView)obj).VerticalAngle = val.nVal;
            }
        }

        /// <summary>
        /// Applies a new mode from storage when it differs from the current one and lies in 0 to 4;
        /// out-of-range values are ignored.
        /// </summary>
        private void UpdateMode(Control obj, ComApi.Storage modeStorage, OCSimuView.TObjectMargin margin)
        {
            ComApi.StorageVal val = ComApi.GetValFromStorage(modeStorage);
            if (val.hr < 0)
            {
                return;
            }
            int newMode = (int)val.nVal;
            if ((int)((OCSimuView)obj).OpMode == newMode)
            {
                return;
            }
            if (newMode < 0 || newMode > 4)
            {
                return;
            }
            ((OCSimuView)obj).OpMode = (Calleno.OpenCNC.Forms.OCSimuView.EOpMode)newMode;
            // Mode 3 switches to the fixed margin from the page file, every other mode uses
            // automatic margins.
            if (newMode == 3)
            {
                ((OCSimuView)obj).AutoMargin = false;
                ((OCSimuView)obj).ObjectMargin = margin;
            }
            else
            {
                ((OCSimuView)obj).AutoMargin = true;
            }
        }

        /// <summary>
        /// Only "R" storages are read; any other type leaves Visible unchanged.
        /// </summary>
        private void UpdateVisibleState(Control obj, Calleno.MMICommon.ComApi.Storage invisibleStorage)
        {
            long val;
            if (invisibleStorage.type != "R")
            {
                return;
            }
            val = Cnc.PLC.RRegister[invisibleStorage.index];
            // The control is visible when the configured bit of the PLC R register is set; for
            // example bit 3 with register value 8 shows it, value 4 hides it.
            if ((val & (1 << invisibleStorage.bit)) == 0)
            {
                obj.Visible = false;
                return;
            }
            obj.Visible = true;
        }
    }

    /// <summary>
    /// Screen that shows six spindle load meters and override states on one browser page and
    /// rewrites them every 300 ms while shown.
    /// </summary>
    public class Scr_SpindleInfo : ScreenBase
    {
        private OCBrowser OCB_SpindleInfo;
        private Timer tmr_300ms;
        
        #region 初始化页面

        public override void SetChildFocus()
        {
            OCB_SpindleInfo.Focus();
        }

        /// <summary>
        /// 页面载入时的事件，载入主轴信息页面并依主轴设定显示负载组件
        /// </summary>
        public override void On_Load(object sender, EventArgs e)
        {
            OCB_SpindleInfo.LoadPage(Paths.Res.RePath(@"\Common\AppData\SpindleInfo.xml"), true);

            // Load components are shown only on serial-servo machines, for each of the six
            // spindles whose AxisSpindle parameter lies in 0 to 16; for example i = 0 makes
            // "Met_S1Loading", "Dis_S1Loading" and "Lab_S1Percent" visible.
            if (Machine.isSerialServo)
            {
                for (int i = 0; i < 6; i++)
                {
                    string tag = (i + 1).ToString();
                    if (Machine.Param.AxisSpindle[i] >= 0 && Machine.Param.AxisSpindle[i] < 17)
                    {
                        OCB_SpindleInfo.ComponentProperty["Met_S" + tag + "Loading.Visible"] = "True";
                        OCB_SpindleInfo.ComponentProperty["Dis_S" + tag + "Loading.Visible"] = "True";
                        OCB_SpindleInfo.ComponentProperty["Lab_S" + tag + "Percent.Visible"] = "True";
                    }
                }
            }
        }

        /// <summary>
        /// 每次显示时取得焦点、开启Timer并开启页面刷新
        /// </summary>        
        public override void On_Show(object sender, ActionEventArgs e)
        {
            // Timer and page refresh are switched on here and off again in On_Hide.
            tmr_300ms.Enabled = true;
            OCB_SpindleInfo.Focus();
            OCB_SpindleInfo.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            tmr_300ms.Enabled = false;
            // Any open panel is hidden and forgotten so the screen is shown without it next time.
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            OCB_SpindleInfo.RefreshEnabled = false;
        }
        #endregion

        private void tmr_300ms_Tick(object sender, EventArgs e) 
        {
            RefershSpindelInfo();
        }

        /// <summary>
        /// ClientSize is set before PreLoad, and OnResize guards against the browser not having
        /// been created yet.
        /// </summary>
        public Scr_SpindleInfo()
        {
            CreateScreen();
            PreLoad();
        }
        #region 事件处理 商用编辑器的内容
        /// <summary>
        /// 当页面接收到Action时所执行的程序
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
        }

        /// <summary>
        /// 处理页面按键
        /// </summary> 
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:

                    break;
                case Keys.Prior:

                    break;
                case Keys.Next:

                    break;
            }
        }
        #endregion

        /// <summary>
        /// 产生各个UI组件并加入到公共控件中
        /// </summary>
        #region 出生程式
        public override void InitComponent()
        {
            #region 初始画面组件
            // isLoaded guards against building the browser and timer twice.
            if (!isLoaded)
            {
                OCB_SpindleInfo = new OCBrowser();
                tmr_300ms = new Timer();
                tmr_300ms.Interval = 300;
                tmr_300ms.Enabled = false;                
                tmr_300ms.Tick += new EventHandler(tmr_300ms_Tick);

                AddBrowserControlIntoScreen(OCB_SpindleInfo);
                OCB_SpindleInfo.HStretch = ReLayout.HStretch;
                OCB_SpindleInfo.VStretch = ReLayout.VStretch;
                OCB_SpindleInfo.Location = new Point(0, 0);                
                OCB_SpindleInfo.Size = new Size(Width, Height);

                OCB_SpindleInfo.BorderStyle = BorderStyle.None;

                OCB_SpindleInfo.RefreshEnabled = false;
                // On_Load is called directly with null arguments once the browser exists, so the
                // page is loaded during initialization.
                On_Load(this, null);
            }
            #endregion
        }
        /// <summary>
        /// 亲自指名本画面矩形大小位置
        /// </summary>       
        private void CreateScreen()
        {

            ClientSize = ReLayout.Size(724, 410);
            ScreenName = "Scr_SpindleInfo";
        }
        /// <summary>
        /// 采窗体式切换，必需要有此程式产生对应的缩放
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Rectangle rectClient = base.GetClientRect();            
            // Resizes can arrive before InitComponent has created the browser, for example when
            // CreateScreen sets ClientSize.
            if (OCB_SpindleInfo != null)
            {
                OCB_SpindleInfo.Location = new Point(0, 0);                
                OCB_SpindleInfo.Size = new Size(rectClient.Width, rectClient.Height);
            }
            base.OnResize(e);
        }
        #endregion

        /// <summary>
        /// 新建属性函数段
        /// </summary>
        #region 自建属性函数段
        public void RefershSpindelInfo()
        {
            // The spindle value array is indexed 0 to 5 below, so it needs at least six entries.
            long[] spindleArray = Machine.Spindle.GetSpindelVal();
            for (int i = 0; i < 6; i++)
            {
                int nLoad = Machine.Spindle.LoadingRate(i);
                // Each of the six spindles writes the same load rate to its display caption and
                // its meter, and its value from the array to the override status label.
                OCB_SpindleInfo.ComponentProperty["Dis_S" + (i + 1).ToString() + "Loading.Caption"] = nLoad.ToString();
                OCB_SpindleInfo.ComponentProperty["Met_S" + (i + 1).ToString() + "Loading.MeterValue"] = nLoad.ToString();
                OCB_SpindleInfo.ComponentProperty["Lab_SpdOverrideStatus" + (i + 1).ToString() + ".Caption"] = spindleArray[i].ToString();
            }
        }
        #endregion
    }
}
