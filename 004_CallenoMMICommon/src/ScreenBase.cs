/*
 * Serves as the base panel for MMI screens. It registers browser and cycle-edit controls, follows
 * which one last reported focus and which component inside it has focus, and passes their actions
 * up to a host through events. It also runs the show and hide sequence for the screen and its
 * child panels. A screen is loaded lazily on first show: InitComponent runs, isLoaded is set, and
 * mouse handlers are hooked onto every nested control. In popup mode it adds a title label and
 * close button, draws a border, and lets the screen be dragged within platform bounds. The title
 * and close-button flags must be set before SetPopupbase(true), because InitScrPopupBase reads
 * them only once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// This class provides a base class for other MMI screens
    /// </summary>
    public class ScreenBase : Panel
    {
        #region Event

        /// <summary>
        /// The host reacts to these events. Each one is raised only through its matching Raise
        /// method below, and that method does nothing when no handler is attached.
        /// </summary>
        public event DoPutHintEventHandler DoPutHint;

        public delegate void DoPutHintEventHandler(object sender, HintEventArgs e);

        public event DoExitScreenEventHandler DoExitScreen;

        public event DoExitScreenEventHandler DoExitScreenWithoutFenu;

        public delegate void DoExitScreenEventHandler(object sender, EventArgs e);

        public event DoChangeFenuEventHandler DoChangeFenu;

        public delegate void DoChangeFenuEventHandler(object sender, HintEventArgs e);

        public event DoChangeFenuButtonEventHandler DoChangeFenuButton;

        public delegate void DoChangeFenuButtonEventHandler(object sender, FenuEventArgs e);

        public event DoShowHelpEventHandler DoShowHelp;

        public event DoBrowserActionEventHandler DoBrowserAction;

        public event DoStopActionEventHandler DoStopAction;

        public event DoReadInputHandler DoReadInput;

        public delegate void DoShowHelpEventHandler(object sender, CncHelpEventArgs e);

        public delegate void DoBrowserActionEventHandler(object sender, ActionEventArgs e);

        public delegate void DoStopActionEventHandler(object sender, ActionEventArgs e);

        public delegate void DoReadInputHandler(object sender, ScreenBase e);

        public event DoSwitchScreenHandler DoSwitchScreen;

        public event DoBackPreScreenHandler DoBackPreScreen;

        public delegate void DoSwitchScreenHandler(object sender, bool isPreScreenRefresh);

        public delegate void DoBackPreScreenHandler(object sender, EventArgs e);

        public event DoLockScreenHandler DoLockScreen;

        public delegate void DoLockScreenHandler(object sender, ScreenBase e);

        public event DoUnLockScreenHandler DoUnLockScreen;

        public delegate void DoUnLockScreenHandler(object sender, ScreenBase e);

        /// <summary>
        /// ChildControl_MouseMove calls this whenever the pointer position changes to a real
        /// coordinate.
        /// </summary>
        public CustomApi.MouseHandler MouseHandlerProc;
        public CustomApi.KeyHandler KeyHandlerProc;

        public event DoSendValueToInputLine SendValueToInputLine;

        public delegate void DoSendValueToInputLine(string KeyBoardValue);

        public delegate void DoActionHandler(object sender, ActionEventArgs e);

        #endregion

        /// <summary>
        /// LoadScreen sets this to true. DoShow checks it to load only once, and DoPreHide and
        /// DoHide check it so On_PreHide and On_Hide only run on a loaded screen.
        /// </summary>
        public bool isLoaded = false;
        public ScreenPriority LockScreenPriority = ScreenPriority.Default;
        private string m_InputLineValue;
        public string ScreenName = "";
        /// <summary>
        /// Starting at -1 makes the first real mouse move always count as a change of position.
        /// </summary>
        private int prevX = -1;
        private int prevY = -1;
        /// <summary>
        /// The child screen shown inside this one. setScreenHide and On_Hide hide it first, and
        /// DoHide clears it.
        /// </summary>
        public ScreenBase ActivePanel;

        public string InputLineValue
        {
            get { return m_InputLineValue; }
            set { m_InputLineValue = value; }
        }

        /// <summary>
        /// Its m_Type starts as the enum default None, so SetFakeFocus, ProcessKeyInFinish and
        /// ComponentProperty do nothing useful until a registered control reports a focus change.
        /// </summary>
        public BrowserAndCycleEdit m_ActiveBrowserOrCycleEdit = new BrowserAndCycleEdit();
        /// <summary>
        /// The name of the focused component inside the active control. It is used as the prefix of
        /// property keys such as ".left" or ".CustomKeyBoard".
        /// </summary>
        public string m_FocusComponent = "";

        /// <summary>
        /// 處理Fenu按下時呼叫動作
        /// </summary>
        private Dictionary<string, DoActionHandler> m_DictionaryActions = new Dictionary<string, DoActionHandler>();

        /// <summary>
        /// 動作管理入口
        /// </summary>
        public Dictionary<string, DoActionHandler> ActionsDictionary
        {
            get { return m_DictionaryActions; }
        }

        /// <summary>
        /// The focus handlers search these lists by PageName to find which registered control took
        /// focus.
        /// </summary>
        private List<OCBrowser> m_BrowserList = new List<OCBrowser>();

        private List<OCCycleEdit> m_CycleEditList = new List<OCCycleEdit>();

        /// <summary>
        /// Does nothing for null. Otherwise it subscribes to focus changes, actions and the four
        /// page security error events, then adds the browser to both the search list and the
        /// panel's Controls.
        /// </summary>
        public void AddBrowserControlIntoScreen(OCBrowser Browser)
        {
            if (Browser == null) { return; }
            Browser.OnFocusChanged += Browser_OnFocusChanged;
            Browser.DoAction += RaiseBrowserAction;
            Browser.OnPageSecurityErr_MachineType += OnPageSecurityErr;
            Browser.OnPageSecurityErr_MakerID += OnPageSecurityErr;
            Browser.OnPageSecurityErr_ModelInfo += OnPageSecurityErr;
            Browser.OnPageSecurityErr_SerialNo += OnPageSecurityErr;
            m_BrowserList.Add(Browser);
            this.Controls.Add(Browser);
        }

        /// <summary>
        /// The path is resolved once, when each instance is constructed.
        /// </summary>
        private string m_PageSecurityErrXML = Paths.Res.RePath(@"\Common\AppData\PageSecurityErr.xml");

        /// <summary>
        /// Whichever of the four security errors a browser reports, that same browser loads the
        /// shared error page.
        /// </summary>
        private void OnPageSecurityErr(object sender, EventArgs e)
        {
            if (sender is OCBrowser) {
                var Browser = (OCBrowser)sender;
                Browser.LoadPage(m_PageSecurityErrXML, true);
            }
        }

        /// <summary>
        /// The cycle-edit overload registers focus and action handlers only, with no security error
        /// events.
        /// </summary>
        public void AddBrowserControlIntoScreen(OCCycleEdit CycleEdit)
        {
            if (CycleEdit == null) { return; }
            CycleEdit.OnFocusChanged += CycleEdit_OnFocusChanged;
            CycleEdit.DoAction += RaiseBrowserAction;
            m_CycleEditList.Add(CycleEdit);
            this.Controls.Add(CycleEdit);
        }

        /// <summary>
        /// Hides the fake focus at the old control and component before switching, then shows it at
        /// the new one. SetFakeFocus reads both m_ActiveBrowserOrCycleEdit and m_FocusComponent, so
        /// this order matters. Matching is by PageName, not by sender. If two registered editors
        /// share a PageName, both match in turn and the last one stays active.
        /// </summary>
        private void CycleEdit_OnFocusChanged(object sender, OCCycleEdit.BrowserEventArgs e)
        {
            for (int i = 0; i < m_CycleEditList.Count; i++) {
                if (m_CycleEditList[i].PageName == e.PageName) {
                    SetFakeFocus(FakeFocus.HideFakeFocus);
                    m_ActiveBrowserOrCycleEdit.m_Type = BrowserType.Cycleedit;
                    m_ActiveBrowserOrCycleEdit.m_Cycleedit = m_CycleEditList[i];
                    m_FocusComponent = e.ComponentName;
                    SetFakeFocus(FakeFocus.ShowFakeFocus);
                }
            }
        }

        /// <summary>
        /// These values are cast to int and passed to the controls' SetFakeFocus: 0 hides, 1 shows.
        /// </summary>
        public enum FakeFocus
        {
            HideFakeFocus = 0,
            ShowFakeFocus = 1
        }

        public enum ScreenPriority
        {
            Default = 0,
            PopupAlarm = 1,
            UserTime = 2
        }

        /// <summary>
        /// Same sequence as CycleEdit_OnFocusChanged, but it searches the browser list and sets the
        /// type to OCBrowser.
        /// </summary>
        private void Browser_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            for (int i = 0; i < m_BrowserList.Count; i++) {
                if (m_BrowserList[i].PageName == e.PageName) {
                    SetFakeFocus(FakeFocus.HideFakeFocus);
                    m_ActiveBrowserOrCycleEdit.m_Type = BrowserType.OCBrowser;
                    m_ActiveBrowserOrCycleEdit.m_Browser = m_BrowserList[i];
                    m_FocusComponent = e.ComponentName;
                    SetFakeFocus(FakeFocus.ShowFakeFocus);
                }
            }
        }

        /// <summary>
        /// 設定panel的子項目獲得焦點
        /// </summary>
        public virtual void SetChildFocus()
        {
            Focus();
        }

        /// <summary>
        /// Stores the text only. Subclasses override this to act on it.
        /// </summary>
        public virtual void ReadInputLine(string InputValue)
        {
            InputLineValue = InputValue;
        }

        /// <summary>
        /// 處理Fenu Button事件
        /// </summary>
        public virtual void ProcessAction(object sender, ActionEventArgs e)
        {
        }

        /// <summary>
        /// 處理鍵盤按下事件
        /// </summary>
        public virtual void ScreenKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// 載入頁面時加的動作
        /// </summary>
        public virtual void On_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// FENU順換頁時加的動作
        /// </summary>
        public virtual void On_Show(object sender, ActionEventArgs e)
        {
        }

        public virtual void On_PreHide(object sender, ActionEventArgs e)
        {
        }

        /// <summary>
        /// The active child panel is hidden through DoHide before this screen raises the unlock
        /// request with a null screen argument.
        /// </summary>
        public virtual void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null) {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            RaiseUnLockScreen(this, null);
        }

        /// <summary>
        /// Screen與Parent之間的值與函式連結，所有Screen均必需設定此Function，在此設定這個Screen的動作按鈕
        /// </summary>
        public virtual void InitByParent()
        {
        }

        public enum BrowserType
        {
            None = 0,
            OCBrowser = 1,
            Cycleedit = 2
        }

        /// <summary>
        /// OCBrowser and OCCycleedit 與 Screen 連接
        /// </summary>
        public class BrowserAndCycleEdit
        {
            /// <summary>
            /// Selects which of the two references is read. Setting one does not clear the other,
            /// and only the one named by m_Type is used.
            /// </summary>
            public BrowserType m_Type;
            public OCBrowser m_Browser;
            public OCCycleEdit m_Cycleedit;

            /// <summary>
            /// 取得Component Property, DllAction 中的取得Component 屬性會用到此Function
            /// </summary>
            /// <param name="PropertyName">屬性名稱</param>
            /// <returns>傳回屬性名稱的值</returns>
            public string ComponentProperty(string PropertyName)
            {
                // Returns an empty string when m_Type is None. Otherwise it returns the control's
                // property value for the given name.
                string RtValue = "";
                switch (m_Type) {
                    case BrowserType.OCBrowser:
                        RtValue = m_Browser.ComponentProperty[PropertyName];
                        break;
                    case BrowserType.Cycleedit:
                        RtValue = m_Cycleedit.ComponentProperty[PropertyName];
                        break;
                }
                return RtValue;
            }
        }

        public class CncHelpEventArgs : EventArgs
        {
            public string HelpFile;
            public string HelpSession;

            public CncHelpEventArgs(string Str_HelpFile, string Str_HelpSession)
            {
                HelpFile = Str_HelpFile;
                HelpSession = Str_HelpSession;
            }
        }

        public class HintEventArgs : EventArgs
        {
            public string Hint;

            public HintEventArgs(string Str_Hint)
            {
                Hint = Str_Hint;
            }
        }

        public class FenuEventArgs : EventArgs
        {
            public string FenuName;
            public string ButtonName;
            public string DoAction;

            public FenuEventArgs(string Str_Fenu, string Str_Button, string Str_Action)
            {
                FenuName = Str_Fenu;
                ButtonName = Str_Button;
                DoAction = Str_Action;
            }
        }

        /// <summary>
        /// For a popup, the area leaves a 2-pixel left margin and room for the border. For example,
        /// Width 730, Height 420 and a 20-pixel title give (2, 20, 725, 393); without a title it is
        /// (2, 3, 725, 413). A non-popup screen uses its whole area.
        /// </summary>
        public virtual Rectangle GetClientRect()
        {
            Rectangle rect;
            if (IsPopup)
            {
                if (m_bShowTitle && Lab_Title != null) {
                    rect = new Rectangle(2, Lab_Title.Height, Width - 5, Height - Lab_Title.Height - 7);
                }
                else {
                    rect = new Rectangle(2, 3, Width - 5, Height - 7);
                }
            }
            else
            {
                rect = new Rectangle(0, 0, Width, Height);
            }
            return rect;
        }

        /// <summary>
        /// Passes this screen to DllAction so the action can read its component properties.
        /// </summary>
        public virtual void DoDllAction(string dllID)
        {
            DllAction.DoAction(dllID, this);
        }

        /// <summary>
        /// Forwards the end of keyboard input to whichever control has focus. Nothing happens when
        /// the type is None.
        /// </summary>
        public virtual void ProcessKeyInFinish()
        {
            switch (m_ActiveBrowserOrCycleEdit.m_Type) {
                case BrowserType.Cycleedit:
                    m_ActiveBrowserOrCycleEdit.m_Cycleedit.ProcessKeyInFinish();
                    return;
                case BrowserType.OCBrowser:
                    m_ActiveBrowserOrCycleEdit.m_Browser.ProcessKeyInFinish();
                    return;
            }
        }

        #region Raise Function

        public void RaisePutHint(object sender, HintEventArgs e)
        {
            if (DoPutHint != null)
                DoPutHint(sender, e);
        }

        public void RaiseExitScreenEvent(object sender)
        {
            if (DoExitScreen != null)
                DoExitScreen(sender, null);
        }

        public void RaiseExitScreenWithoutFenuEvent(object sender)
        {
            if (DoExitScreenWithoutFenu != null)
                DoExitScreenWithoutFenu(sender, null);
        }

        public void RaiseChangeFenu(object sender, HintEventArgs e)
        {
            if (DoChangeFenu != null)
                DoChangeFenu(sender, e);
        }

        public void RaiseChangeFenuButton(object sender, FenuEventArgs e)
        {
            if (DoChangeFenuButton != null)
                DoChangeFenuButton(sender, e);
        }

        public void RaiseShowHelp(object sender, CncHelpEventArgs e)
        {
            if (DoShowHelp != null)
                DoShowHelp(sender, e);
        }

        /// <summary>
        /// Always raises with this screen as the sender, not the control that fired, so handlers
        /// see the screen.
        /// </summary>
        public void RaiseBrowserAction(object sender, ActionEventArgs e)
        {
            if (DoBrowserAction != null)
                DoBrowserAction(this, e);
        }

        public void SetFakeFocus(FakeFocus ShowOrHide)
        {
            // Uses whatever m_FocusComponent holds at the moment of the call, which is why the
            // focus handlers change that name between the hide call and the show call.
            if (m_ActiveBrowserOrCycleEdit == null) { return; }
            switch (m_ActiveBrowserOrCycleEdit.m_Type) {
                case BrowserType.Cycleedit:
                    m_ActiveBrowserOrCycleEdit.m_Cycleedit.SetFakeFocus(m_FocusComponent, (int)ShowOrHide);
                    return;
                case BrowserType.OCBrowser:
                    m_ActiveBrowserOrCycleEdit.m_Browser.SetFakeFocus(m_FocusComponent, (int)ShowOrHide);
                    return;
            }
        }

        public void RaiseStopAction(object sender, ActionEventArgs e)
        {
            if (DoStopAction != null)
                DoStopAction(sender, e);
        }

        public void RaiseReadInputLine(object sender, ScreenBase e)
        {
            if (DoReadInput != null)
                DoReadInput(sender, e);
        }

        public void RaiseSwitchScreen(object sender, bool isPreScreenRefresh)
        {
            if (DoSwitchScreen != null)
                DoSwitchScreen(sender, isPreScreenRefresh);
        }

        //For multi-screen functions
        public void RaiseSwitchScreenAndLock(object sender, bool isPreScreenRefresh)
        {
            // The lock request is raised even when no switch handler is attached.
            if (DoSwitchScreen != null)
                DoSwitchScreen(sender, isPreScreenRefresh);

            RaiseLockScreen(sender, null);
        }

        public void RaiseBackPreScreen(object sender, EventArgs e)
        {
            if (DoBackPreScreen != null)
                DoBackPreScreen(sender, e);
        }

        public void RaiseLockScreen(object sender, ScreenBase e)
        {
            if (DoLockScreen != null)
                DoLockScreen(sender, e);
        }

        public void RaiseUnLockScreen(object sender, ScreenBase e)
        {
            if (DoUnLockScreen != null)
                DoUnLockScreen(sender, e);
        }

        public void RaiseSendValueToInputLine(string value)
        {
            if (SendValueToInputLine != null)
                SendValueToInputLine(value);
        }

        #endregion

        public void PutMainTitle(string titleString)
        {
            // Writes to the shared background browser in CustomApi, not to a control of this
            // screen.
            CustomApi.OCB_Backgnd.ComponentProperty["Lab_ScreenTitle.Caption"] = titleString;
        }

        /// <summary>
        /// Set Screen can't be accessed. Supposed All Child Screen of it are DoPreHide and DoHiden. 
        /// </summary>
        /// <param name="screen"></param>
        public void setScreenHide(ScreenBase screen)
        {
            // Recurses to the innermost child first, so nested panels get PreHide and Hide before
            // their parents. Each level goes through PreHide, becomes invisible, moves to the
            // back, then Hide.
            if (screen.ActivePanel != null) {
                setScreenHide(screen.ActivePanel);
            }
            DoPreHide(screen);
            screen.Visible = false;
            screen.SendToBack();
            DoHide(screen);
        }

        /// <summary>
        /// Set Screen Show
        /// </summary>
        /// <param name="screen"></param>
        public void setScreenShow(ScreenBase screen)
        {
            // Shows the screen before DoShow, so the load and On_Show run on a visible screen.
            screen.Visible = true;
            screen.BringToFront();
            DoShow(screen);
        }

        /// <summary>
        /// Set Screen visible and focus.
        /// </summary>
        /// <param name="screen"></param>
        public void setScreenFront(ScreenBase screen)
        {
            // Unlike setScreenShow, this does not load the screen or call On_Show. It only brings
            // the screen forward and gives it focus.
            screen.Visible = true;
            screen.BringToFront();
            screen.Focus();
        }

        /// <summary>
        /// PreHide means that the screen is in hiding procedure. As soon as Pre-Hide be done, this screen has no right to access.
        /// Since all child screen are all DoPreHide, Parent Screen doesn't need to DoPreHide.
        /// </summary>
        /// <param name="screen"></param>
        public void DoPreHide(ScreenBase screen)
        {
            if (screen.isLoaded) {
                screen.On_PreHide(this, null);
            }
        }

        /// <summary>
        /// Hide means that the screen is in hiding procedure. As soon as Pre-Hide be done, this screen has no right to access.
        /// Since all child screen are all DoHide, Parent Screen doesn't need to DoHide.
        /// </summary>
        /// <param name="screen"></param>
        public virtual void DoHide(ScreenBase screen)
        {
            // Clears the hint line with an empty string. The m_bShow and m_bMoving flags reset
            // here belong to the instance calling DoHide, not to the screen passed in.
            if (screen.isLoaded) {
                screen.On_Hide(this, null);
            }
            RaisePutHint(this, new HintEventArgs(""));
            screen.ActivePanel = null;
            m_bShow = false;
            m_bMoving = false;
        }

        public virtual void DoShow(ScreenBase screen)
        {
            // The first show loads the screen. On_Show runs only after that, followed by
            // SetChildFocus.
            if (!screen.isLoaded) {
                LoadScreen(screen);
            }
            screen.On_Show(this, null);
            screen.SetChildFocus();
            // Setting m_bShow to true lets the mouse-down and mouse-up handlers start and stop a
            // drag.
            m_bShow = true;
        }

        public void WriteInputModification(string FocusName, string OldValue, string NewValue)
        {
            // Records which component changed and its old and new values in the input history
            // file.
            OC_LogSave.WriteInputHistorytoFile(FocusName, OldValue, NewValue);
        }

        /// <summary>
        /// Load all the information of Screen when the Screen is accessed first time.
        /// </summary>
        public virtual void InitComponent()
        {
        }

        /// <summary>
        /// Load Screen even the Screen is not accessed.
        /// </summary>
        public void PreLoad()
        {
            // MMIConfig sets the list of preLoad screen.
            if (MMIConfig.isPreLoad(ScreenName))
                LoadScreen(this);
        }

        /// <summary>
        /// 新增Action，其中第一參數action爲cnc傳遞過來的ActionName
        /// </summary>
        /// <param name="action">指定接受傳送動作的名稱</param>
        /// <param name="handler">指定動作的方法</param>
        public void AddAction(string action, DoActionHandler handler)
        {
            // Throws ArgumentException if the action name is already present.
            m_DictionaryActions.Add(action, handler);
        }

        public string GetKeyBoardXML()
        {
            // When the focused component is "Txt_A", this reads the property
            // "Txt_A.CustomKeyBoard" from the active control.
            return m_ActiveBrowserOrCycleEdit.ComponentProperty(m_FocusComponent + ".CustomKeyBoard");
        }

        public void GetFocusComponentLocationAndSize(ref Point location, ref Size size)
        {
            // The position is the screen's Location plus the component's left and top, parsed from
            // strings. For example, a screen at (100, 50) with left "20" and top "30" gives (120,
            // 80). Width and Height are taken as they are, with no offset.
            location.X = Location.X + Convert.ToInt32(m_ActiveBrowserOrCycleEdit.ComponentProperty(m_FocusComponent + ".left"));
            location.Y = Location.Y + Convert.ToInt32(m_ActiveBrowserOrCycleEdit.ComponentProperty(m_FocusComponent + ".top"));
            size.Width = Convert.ToInt32(m_ActiveBrowserOrCycleEdit.ComponentProperty(m_FocusComponent + ".Width"));
            size.Height = Convert.ToInt32(m_ActiveBrowserOrCycleEdit.ComponentProperty(m_FocusComponent + ".Height"));
        }

        private bool m_bIsPopup;
        private bool m_bShowTitle = true;
        private bool m_bShowCloseButton = true;
        private Button Btn_Close;
        private Label Lab_Title;

        /// <summary>
        /// 設定這個Control是不是視窗型態
        /// </summary>
        public bool IsPopup
        {
            get { return m_bIsPopup; }
            set { this.m_bIsPopup = value; }
        }

        public bool IsMovable
        {
            get { return m_bMovable; }
            set { this.m_bMovable = value; }
        }

        private bool m_bShow;
        private bool m_bMovable;
        private bool m_bMoving;
        private Point m_pRefPt;
        private Pen m_SelPen = new Pen(Color.Black);

        /// <summary>
        /// Acts only when the value is true. Passing false does not undo popup mode.
        /// InitScrPopupBase builds the controls from the current title and close-button flags.
        /// </summary>
        public void SetPopupbase(bool isPopup)
        {
            if (isPopup) {
                this.IsPopup = isPopup;
                InitScrPopupBase();
            }
        }

        /// <summary>
        /// Load Screen information from XML resource,
        /// Screen should be loaded before first access.
        /// </summary>
        /// <param name="screen"></param>
        public void LoadScreen(ScreenBase screen)
        {
            // InitComponent runs first so that the controls it creates receive the mouse handlers.
            // The handlers hooked belong to this instance, so dragging moves the instance that
            // called LoadScreen.
            screen.InitComponent();
            screen.isLoaded = true;
            AddControlsMouseMoveEvent(screen.Controls);
            AddControlsMouseClickEvent(screen.Controls);
        }

        public virtual void LockScreen()
        {
        }

        public virtual void UnLockScreen()
        {
        }

        /// <summary>
        /// Inital Screen Base
        /// </summary>
        private void InitScrPopupBase()
        {
            // The close button starts at a scaled (700, 0). OnResize later pins it to the right
            // edge.
            if (m_bShowCloseButton) {
                Btn_Close = new Button();
                Btn_Close.TabIndex = 100;
                Btn_Close.Location = ReLayout.Point(700, 0);
                Btn_Close.Size = ReLayout.Size(30, 20);
                Btn_Close.Text = "X";
                Btn_Close.Click += Btn_Close_Click;
                this.Controls.Add(Btn_Close);
            }

            if (m_bShowTitle) {
                // The label is created only when a title is wanted. Its size is scaled through
                // ReLayout, and its font is scaled by ScreenStretch.
                Lab_Title = new Label();
                Lab_Title.Location = ReLayout.Point(2, 2);
                Lab_Title.Size = ReLayout.Size(730, 20);
                Lab_Title.TextAlign = ContentAlignment.TopCenter;
                Lab_Title.BackColor = Color.FromArgb(0, 128, 255);
                Lab_Title.ForeColor = Color.Black;
                Lab_Title.Font = new Font(MMIConfig.DefAppFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            }

            // The client size is set from a scaled 724 by 410 before the title label joins the
            // panel's controls.
            this.ClientSize = ReLayout.Size(724, 410);
            this.Controls.Add(Lab_Title);
        }

        public bool CloseButtonVisible
        {
            set { m_bShowCloseButton = value; }
        }

        public void PutTitleString(String Title)
        {
            if (Lab_Title != null) {
                Lab_Title.Text = Title;
                Lab_Title.TabStop = true;
            }
        }

        public Color TitleForeColor
        {
            set
            {
                if (Lab_Title != null) {
                    Lab_Title.ForeColor = value;
                }
            }
        }

        public Color TitleBackColor
        {
            set
            {
                if (Lab_Title != null) {
                    Lab_Title.BackColor = value;
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // Keeps the popup chrome matched to the new width: the close button moves to Width
            // minus its own width at y 2, and the title stretches to the full width.
            if (IsPopup) {
                if (Btn_Close != null) {
                    Btn_Close.Location = new Point(Width - Btn_Close.Width, 2);
                }
                if (Lab_Title != null) {
                    Lab_Title.Size = new Size(Width, Lab_Title.Height);
                }
            }
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (IsPopup) {
                // Draws a one-pixel black border just inside the bottom and right edges.
                e.Graphics.DrawRectangle(m_SelPen, 0, 0, Width - 2, Height - 2);
            }
            base.OnPaint(e);
        }

        public virtual void Btn_Close_Click(object sender, EventArgs e)
        {
            RaiseExitScreenEvent(sender);
        }

        /// <summary>
        /// 設定程式的外表不顯示
        /// </summary>
        public virtual void SetTitleBarVisible(Boolean isShow)
        {
            // Both flags take the same value. They only have an effect if set before SetPopupbase
            // builds the popup controls.
            m_bShowTitle = isShow;
            m_bShowCloseButton = isShow;
        }

        /// <summary>
        /// 利用滑鼠來移動Control
        /// </summary>
        private void ChildControl_MouseDown(object sender, MouseEventArgs e)
        {
            // A drag starts only while the screen is shown and movable. The pointer position is
            // stored relative to the control under it.
            if (!m_bShow) {
                return;
            }
            if (!m_bMovable) {
                return;
            }
            m_pRefPt = new Point(e.X, e.Y);
            m_bMoving = true;
        }

        private void ChildControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (!m_bShow) {
                return;
            }
            if (!m_bMovable) {
                return;
            }
            m_bMoving = false;
        }

        private void ChildControl_MouseMove(object sender, MouseEventArgs e)
        {
            // The external mouse callback fires only when the position differs from the last event
            // and neither coordinate is -1.
            if (e.X != prevX || e.Y != prevY) {
                if (e.X != -1 && e.Y != -1 && MouseHandlerProc != null) {
                    MouseHandlerProc();
                }
            }

            prevX = e.X;
            prevY = e.Y;

            if (!m_bMoving) {
                return;
            }
            // The reference point is never updated. The control under the pointer moves with the
            // screen, so after each move the pointer sits back at the same relative point. For
            // example, with a reference of (10, 10) and a move to (15, 12), the screen shifts by
            // (5, 2).
            Point pCurRefPt = new Point(e.X, e.Y);
            if (pCurRefPt == m_pRefPt) {
                return;
            }
            int nDiffX = pCurRefPt.X - m_pRefPt.X;
            int nDiffY = pCurRefPt.Y - m_pRefPt.Y;
            MoveScreen(Location.X + nDiffX, Location.Y + nDiffY);
        }

        /// <summary>
        /// 移動Screen
        /// </summary>
        private void MoveScreen(int nX, int nY)
        {
            // The whole move is rejected if any edge would leave the platform screen. For example,
            // with width 730 and nScrWidth 1024, nX 300 fails because 300 + 730 = 1030.
            if (nX < 0 || nX + Size.Width > Platform.nScrWidth || nY < 0 || nY + Size.Height > Platform.nScrHeight) {
                return;
            }
            Location = new Point(nX, nY);
            Refresh();
        }

        /// <summary>
        /// Add a MouseMove event in Screen base to let all Controls in Screen have the same Mouse Event.
        /// </summary>
        /// <param name="controls"></param>
        private void AddControlsMouseMoveEvent(Control.ControlCollection controls)
        {
            // Recurses so that controls nested at any depth report mouse moves. Child controls
            // gain a new subscription on each call.
            foreach (Control ctrl in controls) {
                ctrl.MouseMove += ChildControl_MouseMove;
                if (ctrl.Controls.Count > 0) {
                    AddControlsMouseMoveEvent(ctrl.Controls);
                }
            }
            // Removing the handler before adding it keeps the panel's own handler attached only
            // once across repeated loads.
            this.MouseMove -= ChildControl_MouseMove;
            this.MouseMove += ChildControl_MouseMove;
        }

        /// <summary>
        /// Add a MouseClick event in Screen base to let all Controls in Screen have the same Mouse Event.
        /// </summary>
        /// <param name="controls"></param>
        private void AddControlsMouseClickEvent(Control.ControlCollection controls)
        {
            // Same recursive hookup as for mouse moves, for the press and release events that
            // start and end a drag.
            foreach (Control ctrl in controls) {
                ctrl.MouseDown += ChildControl_MouseDown;
                ctrl.MouseUp += ChildControl_MouseUp;
                if (ctrl.Controls.Count > 0) {
                    AddControlsMouseClickEvent(ctrl.Controls);
                }
            }
            this.MouseDown -= ChildControl_MouseDown;
            this.MouseDown += ChildControl_MouseDown;
            this.MouseUp -= ChildControl_MouseUp;
            this.MouseUp += ChildControl_MouseUp;
        }
    }
}
