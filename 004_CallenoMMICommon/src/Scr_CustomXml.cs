/*
 * Hosts three views that share one client area: a page browser for custom XML screens, a
 * cycle-table editor and a list of .cyc files. Text commands arrive through ProcessAction and the
 * public handlers. Each command is either looked up in a table of parameterless handlers or parsed
 * by its prefix, which carries parameters such as sizes, register addresses and chained follow-up
 * commands. The name of the open .cyc file, without its extension, is the main shared state: it is
 * kept in m_OpenFileName and mirrored in registry variable 3980, so the same file is reopened on
 * the next start. The constructor must build the controls before the file system and the dispatch
 * table are set up.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using static Calleno.OpenCNC.Cnc;
using static Calleno.OpenCNC.Cnc.PLC;
using Calleno.MMICommon.OBControl;
using Paths = Calleno.MMICommon.Paths;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class Scr_CustomXml : ScreenBase_Ex
    {
        /// <summary>
        /// Extension given to every data file in the work directory; it is appended to the bare
        /// names the user types, and it is the filter of the file list.
        /// </summary>
        private const string N_EXTENSION_Name = ".cyc";
        /// <summary>
        /// Upper bound on the length of a typed file name. Each input dialog accepts only 1 to 80
        /// characters and otherwise does nothing.
        /// </summary>
        private const int MaxFileNameLen = 80;
        /// <summary>
        /// Which of the three overlapping views is in front. SetChildFocus uses it to pick the
        /// control that gets focus when no panel is active.
        /// </summary>
        enum EShowType { Browser = 1, CycleEdit, FileList }

        /// <summary>
        /// Import/export panel. While it is ActivePanel, actions, keys and input lines are
        /// forwarded to it.
        /// </summary>
        private ScrFilI_O m_FileI_E;
        private OCCycleEdit OC_CustomTable;
        private OB_Extension OCB_CustomXml;
        private OBFileList OB_FileList;
        private ScrPopupCustomPanel Scr_PopupCustomPan;
        /// <summary>
        /// Bare name of the open .cyc file, without directory or extension, e.g. "Part1" for
        /// "Part1.cyc". An empty string means no file is open, and the save and cycle commands then
        /// do nothing.
        /// </summary>
        private string m_OpenFileName;
        /// <summary>
        /// Latest value read from the focused component after an edit; it is handed to DllAction.
        /// </summary>
        private string InputString;
        /// <summary>
        /// Result of the last page load into the browser. It is passed to UpdateCoordData so
        /// coordinate updates match the kind of page loaded.
        /// </summary>
        private bool IsDotnetExtension;

        #region Override Methods

        public override void SetChildFocus()
        {
            // An open sub-panel, such as the import/export screen, takes focus before any of the
            // screen's own views.
            if (ActivePanel != null)
            {
                ActivePanel.SetChildFocus();
            }
            else
            {
                switch (m_ShowType)
                {
                    case EShowType.CycleEdit:
                        OC_CustomTable.Focus();
                        break;

                    case EShowType.FileList:
                        OB_FileList.Focus();
                        // The file list gets both the standard WinForms focus and its own SetFocus
                        // call.
                        OB_FileList.SetFocus();
                        break;

                    default:
                        // On browser pages, an extension component gets focus first; the browser
                        // itself is focused only when there is no such component.
                        if (!SetFocusToExtComp())
                        {
                            OCB_CustomXml.Focus();
                        }
                        break;
                }
            }
        }
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            // Copies the other panel's bounds as they are, because both panels share the same
            // parent coordinates.
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
        }
        public void ParentPanelLearning(Panel LearnPanel)
        {
            // The parent's size is copied, but the position is set to the origin, because this
            // screen lies inside the parent and its location is relative to it.
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
        }
        //把Panel置到最上層
        private void SwitchScreen(object sender, string ScreenName)
        {
            // The network device name needs an active share connection. A local device only needs
            // its directory to exist. In both cases the panel is not opened when the check fails.
            if (MMIApi.ExternalDevice() == "\\NetWork\\CNC")
            {
                if (!WNet.ConnectToNetDir())
                {
                    ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                    return;
                }
            }
            else
            {
                if (!Directory.Exists(MMIApi.ExternalDevice()))
                {
                    ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                    return;
                }
            }

            // Switching happens only once; a second import or export request while the panel is
            // already showing leaves it and the function-key bar as they are.
            if (ActivePanel != m_FileI_E)
            {

                if (ActivePanel != null) setScreenHide(ActivePanel);
                setScreenFront(m_FileI_E);
                DoShow(m_FileI_E);
                ActivePanel = m_FileI_E;
                RaiseChangeFenu(this, new HintEventArgs("FileImportExport"));
            }
        }
        private void FenuLinkChange(object sender, HintEventArgs e)
        {
            RaiseChangeFenu(this, e);
        }
        /// <summary>
        /// Maps upper-cased command names to handlers with no parameters. It is filled once by
        /// InitialLocalCustomAction; Dictionary.Add throws on a repeated key, so each name can be
        /// registered only once.
        /// </summary>
        private Dictionary<string, DoActionHandler> m_LocalCustomDoAction = new Dictionary<string, DoActionHandler>();
        public override void DoDllAction(string dllID)
        {
            // Passes the focused component name, the value typed and the value held before the
            // edit, so a DLL action can act on the edit or restore it.
            DllAction.DoAction(dllID, this, OCB_CustomXml, FocusName, InputString, OldStringBackup);
        }
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            // The work directory is read again from CustomApi on every action, so a change to the
            // database location takes effect without rebuilding the screen.
            m_WorkFilePath = CustomApi.m_XMLDB_DataBaseDir;
            string Action = e.Action;
            Action = Action.Trim();
            Action = Action.ToUpper();

            try
            {
                // Exact-match dispatch on the trimmed, upper-cased command. An unknown name throws
                // KeyNotFoundException, and the empty catch turns that into a fall-through to the
                // prefix commands below; an exception thrown by the handler itself also falls
                // through.
                m_LocalCustomDoAction[Action].Invoke(sender, e);
                return;
            }
            catch
            {
            }
            try
            {
                // Adds entries of the form "Key-ACTION(n)" to the key-binding list. The entries
                // are taken from e.Action and not from the upper-cased copy, so each key name
                // keeps its case and must match a Keys enum name such as "F5".
                if (Action.StartsWith("CUSTOMKEYACTS+="))
                {
                    if (m_CustomKeyActions == null) m_CustomKeyActions = new List<string>();

                    m_CustomKeyActions.AddRange(e.Action.Substring("CUSTOMKEYACTS+=".Length).Split(','));

                    // Removing the handler before adding it keeps exactly one subscription,
                    // however many times this command is sent.
                    CustomApi.OCC_Custom.KeyDown -= OCC_Custom_KeyDown;
                    CustomApi.OCC_Custom.KeyDown += OCC_Custom_KeyDown;
                    return;
                }
                if (Action.StartsWith("CUSTOMKEYACTS--"))
                {
                    // Detaches the key hook first, so it is gone even when the list was never
                    // created and Clear throws into the catch below.
                    CustomApi.OCC_Custom.KeyDown -= OCC_Custom_KeyDown;
                    m_CustomKeyActions.Clear();
                    return;
                }
                if (Action.StartsWith("CUSTOMKEYACTS-="))
                {
                    if (m_CustomKeyActions != null)
                    {
                        string[] lstAct = e.Action.Substring("CUSTOMKEYACTS-=".Length).Split(',');
                        foreach (string sAct in lstAct)
                        {
                            // Remove deletes only the first match, so the loop removes every copy
                            // of an entry that was added more than once.
                            while (m_CustomKeyActions.Contains(sAct))
                            {
                                m_CustomKeyActions.Remove(sAct);
                            }
                        }
                    }
                    return;
                }
            }
            catch
            {
            }

            // Commands not handled above go to the open sub-panel first, then to the base screen.
            // Focus is then set again, because the command may have changed the view.
            if (ActivePanel != null) ActivePanel.ProcessAction(sender, e);
            base.ProcessAction(sender, e);
            SetChildFocus();
        }
        #endregion

        #region Private Constants

        /// <summary>
        /// Value of the focused component when editing started; it is captured in the two
        /// RequestEdit handlers.
        /// </summary>
        private string OldStringBackup = "";
        /// <summary>
        /// Name of the focused component in whichever view last reported a focus change. It
        /// prefixes the property keys, e.g. "Edit1.Value".
        /// </summary>
        private string FocusName = "";
        private string XmlName = "";

        private EShowType m_ShowType = EShowType.Browser;

        /// <summary>
        /// Directory that holds the .cyc files; every file path in this class is built from it.
        /// </summary>
        private string m_WorkFilePath = "";
        /// <summary>
        /// Name of the table layout used by the open file. It picks the layout page
        /// "&lt;name&gt;.xml", is written into the file header, and is the cycle inserted for each
        /// new row.
        /// </summary>
        private string m_CustomTableName = "";
        /// <summary>
        /// Name of the page last loaded into the popup panel; reopening the same name skips the
        /// reload.
        /// </summary>
        private string m_CustomPanCache = "";

        #endregion

        #region Public Methods
        public void OCB_CustomXml_Load_Page_With_Property(string XmlName)
        {
            string ScreenName = ""; int Width; int Height; int Left; int Top; int isShowTitle;
            // Splits the command text into a page name and optional geometry. Values it cannot
            // read keep the defaults of 400x400 at (192,100) with a title bar.
            getScreenParameter(XmlName, out ScreenName, out Width, out Height, out Left, out Top, out isShowTitle);
            Size = ReLayout.Size(Width, Height);
            Location = ReLayout.Point(Left, Top);
            if (isShowTitle == 0)
            {
                // OnResize runs after the title bar is toggled, so the three views are resized to
                // the new client area that GetClientRect reports.
                SetTitleBarVisible(false);
                OnResize(new System.EventArgs());
            }
            else
            {
                 SetTitleBarVisible(true);
                 OnResize(new System.EventArgs());
                 PutTitleString(Disk.File.Name(ScreenName));
            }
            // Loads the bare page name through the same CUSTOMXML path that the full-screen
            // command uses.
            OCB_CustomXml_Load_Page(ScreenName);
        }
        private void getScreenParameter(string actionContent,out string fileName, out int width, out int height, out int left, out int top, out int isShowTitle)
        {
            width = 400;
            height = 400;
            left = 192;
            top = 100;
            isShowTitle = 1;
            fileName = "";
            // Three forms are accepted. A name ending in ".xml" is kept whole, e.g. "My_Page.xml"
            // stays "My_Page.xml". If the last segment contains "=", the name is followed by
            // KEY=value segments. Any other name is taken as the legacy form with trailing width
            // and height.
            string[] strlist = actionContent.Split('_');
            int iLen = strlist.Length;
            try
            {
                // Underscores split the name as well, so the segments are joined back with "_" to
                // rebuild it.
                if (strlist[iLen - 1].ToUpper().IndexOf(".XML") > -1)
                {
                    fileName = strlist[0];
                    for (int i = 1; i < iLen; i++)
                    {
                        fileName = fileName + "_" + strlist[i];
                    }
                    return;
                }
                else if (strlist[iLen - 1].ToUpper().IndexOf("=") > -1)
                {
                    // Scans from the end back to the segment that holds ".xml". For
                    // "Page.xml_W=500_T=0" it reads T=0 and then W=500, and it stops at
                    // "Page.xml", which becomes the name.
                    for (int i = iLen - 1; i >= 0; i--)
                    {
                        if (strlist[i].ToUpper().IndexOf(".XML") > -1)
                        {
                            fileName = strlist[0];
                            for (int j = 1; j <= i; j++)
                            {
                                fileName = fileName + "_" + strlist[j];
                            }
                            return;
                        }
                        else
                        {
                            // A segment without "=" as its second character stops the scan, and
                            // the name stays empty. A one-character segment throws here, and the
                            // catch restores the numeric defaults.
                            if (strlist[i][1] != '=')
                            {
                                return;
                            }
                            switch (strlist[i].ToUpper()[0])
                            {
                                // U and V are accepted but ignored.
                                case 'U': break;
                                case 'V': break;
                                // Values given as W=, H=, X=, Y= are taken as is; the caller scales
                                // all forms.
                                case 'W': width = Utility.FastIntParse(strlist[i].Substring(2)); break;
                                case 'H': height = Utility.FastIntParse(strlist[i].Substring(2)); break;
                                case 'X': left = Utility.FastIntParse(strlist[i].Substring(2)); break;
                                case 'Y': top = Utility.FastIntParse(strlist[i].Substring(2)); break;
                                case 'T': isShowTitle = Utility.FastIntParse(strlist[i].Substring(2)); break;
                            }
                        }
                    }
                }
                else
                {
                    // Legacy form "Name_Width_Height": the last two segments are sizes in base
                    // units, which the caller scales by the stretch factors, e.g. "Page_500_300"
                    // with HStretch 1.5 gives width 750. A name without them fails to parse and
                    // falls back to the defaults.
                    width = Utility.FastIntParse(strlist[iLen - 2]);
                    height = Utility.FastIntParse(strlist[iLen - 1]);
                    fileName = strlist[0];
                    for (int i = 1; i < iLen - 2; i++)
                    {
                        fileName = fileName + "_" + strlist[i];
                    }
                    return;
                }
            }
            catch
            {
                // The catch resets only the numeric outputs. fileName keeps whatever was already
                // assigned, which is still empty on every path that can throw before the name is
                // set.
                width = 400;
                height = 400;
                left = 192;
                top = 100;
                isShowTitle = 1;
            }
        }
        #endregion

        #region Private Methods

        public Scr_CustomXml()
            : this(false)
        {
        }

        public Scr_CustomXml(bool isPopup)
        {
            // CreateScreen must run first, because the next two steps set properties on the file
            // list and the cycle editor that it creates.
            CreateScreen(isPopup);
            InitiallCustomFileSystem();
            InitialLocalCustomAction();
        }

        private void InitiallCustomFileSystem()
        {
            // The directory is created if missing, and any failure is ignored; later file
            // operations then fail on their own.
            m_WorkFilePath = CustomApi.m_XMLDB_DataBaseDir;
            try
            {
                Disk.Dir.CheckAndCreate(m_WorkFilePath);
            }
            catch { }
            XMLDB.DatabaseLocation = m_WorkFilePath;
            XMLDB.SchemaLocation = Paths.Res.Maker.Common + "\\Schema";
            // The file list shows only .cyc files in the work directory, without their extension.
            OB_FileList.DirPath = m_WorkFilePath;
            OB_FileList.Filter = "*" + N_EXTENSION_Name;
            OB_FileList.ShowExtName = false;
            OC_CustomTable.CycleSchema = Paths.Res.Maker.Common + "\\Schema\\*.xml";
            // Starts the editor with an empty screen document, so it has valid content before any
            // table file is loaded.
            OC_CustomTable.LoadXML("<Screen Type=\"Calleno.CycleEditor\"></Screen>");
            m_OpenFileName = RegistryVar.GetString(3980);
            // Reopens the file recorded at the last session. If it is not a table file (missing,
            // or no CustomTableName element in its header), it is loaded as plain cycle data
            // instead.
            if (m_OpenFileName.Length > 0 && !LoadTableFile(m_OpenFileName)) XMLDB.loadCycleData(m_OpenFileName);
        }

        private void CreateScreen(bool isPopup)
        {
            OCB_CustomXml = new OB_Extension(this);
            OB_FileList = new OBFileList();
            m_FileI_E = new ScrFilI_O();
            // Both popups are marked as popup-based before they are placed on this screen.
            m_FileI_E.SetPopupbase(true);

            //CNC Browser
            this.AddBrowserControlIntoScreen(OCB_CustomXml);
            // The browser stretch factors come from the global layout, so pages scale in the same
            // way as the rest of the application.
            OCB_CustomXml.HStretch = ReLayout.HStretch;
            OCB_CustomXml.VStretch = ReLayout.VStretch;
            OCB_CustomXml.Location = new System.Drawing.Point(0, 0);
            OCB_CustomXml.Size = new System.Drawing.Size(this.Width, this.Height);
            OCB_CustomXml.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            OCB_CustomXml.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_CustomXml_OnHintChanged);
            OCB_CustomXml.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_CustomXml_OnFocusChanged);
            OCB_CustomXml.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_OnRequestEdit);
            OCB_CustomXml.OnValueChanged += new OCBrowser.BrowserEventHandler(OCB_CustomXml_OnValueChanged);

            //CNC Cycle Editor 
            OC_CustomTable = new OCCycleEdit();
            this.AddBrowserControlIntoScreen(OC_CustomTable);
            // The editor is given the same stretch factors, bounds and border as the browser,
            // because the two views overlap and only the one in front is seen.
            OC_CustomTable.HStretch = ReLayout.HStretch;
            OC_CustomTable.VStretch = ReLayout.VStretch;
            OC_CustomTable.Location = new System.Drawing.Point(0, 0);
            OC_CustomTable.Size = new System.Drawing.Size(this.Width, this.Height);
            OC_CustomTable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            OC_CustomTable.OnHintChanged += new OCCycleEdit.HintChangedEventHandler(OC_CustomTable_OnHintChanged);
            OC_CustomTable.OnFocusChanged += new OCCycleEdit.BrowserEventHandler(OC_CustomTable_OnFocusChanged);
            OC_CustomTable.OnErrorMessage += new OCCycleEdit.ErrorMessageEventHandler(OC_CustomTable_OnErrorMessage);
            OC_CustomTable.OnRequestEdit += new OCCycleEdit.RequestEditEventHandler(OC_CustomTable_OnRequestEdit);
            OC_CustomTable.OnValueChanged += new OCCycleEdit.BrowserEventHandler(OC_CustomTable_OnValueChanged);
            OC_CustomTable.Text = "OC_CustomTable";

            //Popup Panel
            Scr_PopupCustomPan = new ScrPopupCustomPanel();
            Scr_PopupCustomPan.SetPopupbase(true);
            // The popup panel uses scaled coordinates and starts hidden; POPUPPAN shows it and
            // DOCLOSEPOPUP hides it.
            Scr_PopupCustomPan.Location = ReLayout.Point(58, 0);
            Scr_PopupCustomPan.Size = ReLayout.Size(540, 460);
            Scr_PopupCustomPan.Parent = this;
            Scr_PopupCustomPan.Visible = false;
            // Actions raised inside the popup panel are passed on as this screen's own browser
            // actions.
            Scr_PopupCustomPan.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);

            if (!isPopup)
            {
                // Only a full-screen instance registers its editor as the shared
                // CustomApi.OCC_Custom. A popup instance leaves it alone, so the key bindings of
                // CUSTOMKEYACTS stay on the main editor.
                CustomApi.OCC_Custom = OC_CustomTable;
            }

            OB_FileList.BorderStyle = BorderStyle.Fixed3D;
            OB_FileList.BackColor = System.Drawing.Color.White;
            OB_FileList.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OB_FileList_OnFileSelected);
            // The font size is scaled by the global screen stretch, e.g. 12 pt at stretch 1.5
            // gives 18 pt.
            OB_FileList.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12.0F * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);

            //Screen
            m_FileI_E.Location = ReLayout.Point(0, 5);
            m_FileI_E.Size = ReLayout.Size(730, 460);
            // The import/export panel starts behind the other controls and hidden; SwitchScreen
            // brings it forward on demand.
            m_FileI_E.SendToBack();
            m_FileI_E.Visible = false;
            m_FileI_E.Text = "m_FileI_E";

            ClientSize = ReLayout.Size(724, 410);
            Controls.Add(OB_FileList);
            Controls.Add(m_FileI_E);

            // Runs last, because it loads pages into the browser, which must already be created
            // and configured.
            CustomXml_PreLoad();
        }

        private void InitialLocalCustomAction()
        {
            // Every key is upper case, because ProcessAction, CUSTOMFILE and CUSTOMTABLE
            // upper-case the command before the lookup.
            m_LocalCustomDoAction.Add("DOI_E_EXIT", DOI_E_EXIT);

            m_LocalCustomDoAction.Add("DOEXITPOPUP", DOEXITPOPUP);
            m_LocalCustomDoAction.Add("DOEXITPOPUPWITHOUTFENU", DOEXITPOPUPWITHOUTFENU);

            m_LocalCustomDoAction.Add("CUSTOMFILE_OPENFILE", CUSTOMFILE_OPENFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_LOADFILE", CUSTOMFILE_LOADFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_SAVEFILE", CUSTOMFILE_SAVEFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_SAVETO", CUSTOMFILE_SAVETO);
            m_LocalCustomDoAction.Add("CUSTOMFILE_SAVEAS", CUSTOMFILE_SAVEAS);
            m_LocalCustomDoAction.Add("CUSTOMFILE_COPYFILE", CUSTOMFILE_COPYFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_DELFILE", CUSTOMFILE_DELFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_RENFILE", CUSTOMFILE_RENFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_IMPORTFILE", CUSTOMFILE_IMPORTFILE);
            m_LocalCustomDoAction.Add("CUSTOMFILE_EXPORTFILE", CUSTOMFILE_EXPORTFILE);

            m_LocalCustomDoAction.Add("CUSTOMTABLE_SAVEFILE", CUSTOMTABLE_SAVEFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_LOADFILE", CUSTOMTABLE_LOADFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_RELOADFILE", CUSTOMTABLE_RELOADFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_APPENDLINE", CUSTOMTABLE_APPENDLINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_INSERTLINE", CUSTOMTABLE_INSERTLINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_DELETELINE", CUSTOMTABLE_DELETELINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_EDITMODE", CUSTOMTABLE_EDITMODE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_MONITORMODE", CUSTOMTABLE_MONITORMODE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_BROWSERMODE", CUSTOMTABLE_BROWSERMODE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_UNDO", CUSTOMTABLE_UNDO);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_TOPLINE", CUSTOMTABLE_TOPLINE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_NEWFILE", CUSTOMTABLE_NEWFILE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_SAVECYCLE", CUSTOMTABLE_SAVECYCLE);
            m_LocalCustomDoAction.Add("CUSTOMTABLE_LOADCYCLE", CUSTOMTABLE_LOADCYCLE);
        }

        private void CustomXml_PreLoad()
        {
            // The project file is read through Utility.StreamReader with a key name, not as plain
            // XML text.
            string XMLFileName = Paths.Res.Maker.RePath("Common\\AppData\\Project.beproj");
            if (File.Exists(XMLFileName))
            {
                XmlTextReader xTextReader = new XmlTextReader(Utility.StreamReader(XMLFileName, "PROJECT_FILE_KEY"));
                // With no resolver, external entities and DTDs in the project file are not
                // fetched.
                xTextReader.XmlResolver = null;
                while (xTextReader.Read())
                {
                    if (xTextReader.NodeType == XmlNodeType.Element && Str.Equ(xTextReader.Name, "FILE"))
                    {
                        // Moves from the FILE element to its first attribute, whatever its name,
                        // and takes that value as the page path.
                        xTextReader.MoveToNextAttribute();
                        if (xTextReader.Value.Length > 0)
                        {
                            // Only the file name and extension are kept; the page is always loaded
                            // from Common\AppData, whatever directory the project file records.
                            string strFilePath = Disk.File.NameAndExt(xTextReader.Value);
                            LoadPage_ExtComp(OCB_CustomXml, Paths.Res.RePath("\\Common\\AppData\\" + strFilePath), true);
                        }
                    }
                    else if (xTextReader.NodeType == XmlNodeType.Element && Str.Equ(xTextReader.Name, "RequestEditMode"))
                    {
                        // Steps from the element to its text node, which holds the mode name.
                        xTextReader.Read();
                        switch (xTextReader.Value.ToUpper())
                        {
                            case "REMODE_ENTER":
                                OCB_CustomXml.EditMode = OBControl.OB_Extension.RequestEditMode.Enter;
                                break;
                            case "REMODE_NUMORLETTERORSTAR":
                                OCB_CustomXml.EditMode = OBControl.OB_Extension.RequestEditMode.NumOrLetterOrStar;
                                break;
                            // Unknown or missing mode names fall back to Enter, the same as
                            // REMODE_ENTER.
                            default:
                                OCB_CustomXml.EditMode = OBControl.OB_Extension.RequestEditMode.Enter;
                                break;
                        }
                    }
                }
            }
        }
#region Override the Events of Windows Form
        
        protected override void OnResize(EventArgs e)
        {
            // All three views get the same rectangle; which one shows is decided only by z-order.
            Rectangle rect = base.GetClientRect();

            // The null checks cover resize events raised before CreateScreen has created the
            // controls.
            if (OCB_CustomXml != null)
            {
                OCB_CustomXml.Location = new Point(rect.X, rect.Y);
                OCB_CustomXml.Size = new Size(rect.Width, rect.Height);
            }
            if (OB_FileList != null)
            {
                OB_FileList.Location = new Point(rect.X, rect.Y);
                OB_FileList.Size = new Size(rect.Width, rect.Height);
            }
            if (OC_CustomTable != null)
            {
                OC_CustomTable.Location = new Point(rect.X, rect.Y);
                OC_CustomTable.Size = new Size(rect.Width, rect.Height);
            }
            // Base OnResize is called last, after the child bounds are set.
            base.OnResize(e);
        }
#endregion

        private void LoadXMLDBFile()
        {
            try
            {
                // Opens the selected file. The name is cut at its first dot, e.g. "Part1.cyc"
                // becomes "Part1". A name with no dot, or one starting with a dot, is skipped, and
                // so is any exception.
                m_OpenFileName = OB_FileList.GetFileName(OB_FileList.FileIndex);
                int dotLoc = m_OpenFileName.IndexOf(".");
                if (dotLoc > 0)
                {
                    m_OpenFileName = m_OpenFileName.Substring(0, dotLoc);
                    // The register is updated before the load, so the file is recorded as the last
                    // opened one even if loadCycleData fails.
                    RegistryVar.PutString(3980, m_OpenFileName);
                    XMLDB.loadCycleData(m_OpenFileName);
                }
            }
            catch { }
        }

        /// <summary>
        /// Commands from the "A=" part of the last CUSTOMFILESYSTEM request; they are replayed in
        /// order each time a file is chosen. The list stays set until another request with "A="
        /// replaces it.
        /// </summary>
        private string[] m_CustomFileSystemActions;

        private void OB_FileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // With no action list configured, choosing a file does nothing.
            if (m_CustomFileSystemActions == null) return;
            foreach (string sAction in m_CustomFileSystemActions)
            {
                RaiseBrowserAction(this, new ActionEventArgs(sAction));
            }
        }
        private void OC_CustomTable_OnHintChanged(object sender, OCCycleEdit.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(OC_CustomTable.HintLine));
        }
        private void OC_CustomTable_OnFocusChanged(object sender, OCCycleEdit.BrowserEventArgs e)
        {
            FocusName = e.ComponentName;
        }
        private void OC_CustomTable_OnErrorMessage(object sender, OCCycleEdit.ErrorMessageEventArgs e)
        {
            // Marks the error as handled and shows it in this screen's own message box under the
            // browser warning title.
            e.bHandled = true;
            ShowMessageBox.Show(e.ErrorMessageID, ResMap.Lookup("OCBrowser::WarningMsgBoxTitle"));
        }
        private void OCB_CustomXml_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            RaisePutHint(this, new HintEventArgs(OCB_CustomXml.HintLine));
        }
        private void OCB_CustomXml_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // A component with no EmptyVal property gets "confirm" when it gains focus.
            FocusName = e.ComponentName;
            if (OCB_CustomXml.ComponentProperty[FocusName + ".EmptyVal"] == "")
            {
                OCB_CustomXml.ComponentProperty[FocusName + ".EmptyVal"] = "confirm";
            }
        }
        private void OCB_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // Keeps the value from before the edit, so a DLL action can compare the new value with
            // it or restore it.
            OldStringBackup = OCB_CustomXml.ComponentProperty[FocusName + ".Value"];
        }
        private void OC_CustomTable_OnRequestEdit(object sender, OCCycleEdit.RequestEditEventArgs e)
        {
            OldStringBackup = OC_CustomTable.ComponentProperty[FocusName + ".Value"];
        }
        private void OCB_CustomXml_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            InputString = OCB_CustomXml.ComponentProperty[FocusName + ".Value"];
        }
        private void OC_CustomTable_OnValueChanged(object sender, OCCycleEdit.BrowserEventArgs e)
        {
            InputString = OCB_CustomXml.ComponentProperty[FocusName + ".Value"];
        }

        private void m_FileI_E_DoExitScreen(object sender, System.EventArgs e)
        {
            if (ActivePanel != null) setScreenHide(ActivePanel);
            // ".." as the function-key target returns the bar to its parent level.
            RaiseChangeFenu(this, new HintEventArgs(".."));
        }

        public void OCB_CustomXml_Load_Page(string filename)
        {
            // Adds the "CUSTOMXML_" prefix, so a direct load runs the same code as a command.
            CUSTOMXML(this, new ActionEventArgs("CUSTOMXML_" + filename));
        }

        private void SwitchToBrowser()
        {
            // Each switch records the mode for SetChildFocus, brings the view to the top of the
            // z-order and focuses it.
            m_ShowType = EShowType.Browser;
            OCB_CustomXml.BringToFront();
            OCB_CustomXml.Focus();
        }

        private void SwitchToCycleEdit()
        {
            m_ShowType = EShowType.CycleEdit;
            OC_CustomTable.BringToFront();
            OC_CustomTable.Focus();
        }

        private void SwitchToFileList()
        {
            m_ShowType = EShowType.FileList;
            OB_FileList.BringToFront();
            OB_FileList.Focus();
        }

        public bool ControlsExist(string ControlsName)
        {
            // Checks only the direct children of this screen, by exact Name.
            for (int i = 0; i < Controls.Count; i++)
            {
                System.Windows.Forms.Control control = Controls[i];
                if (control.Name == ControlsName)
                    return true;
            }
            return false;
        }
#endregion

#region Action

        public void CUSTOMFILE(object sender, ActionEventArgs e)
        {
            string Action = e.Action.ToUpper();

            try
            {
                // Exact-match dispatch first. Anything not in the table, or any handler that
                // throws, falls through to the NEWFILE prefix check.
                m_LocalCustomDoAction[Action].Invoke(sender, e);
                return;
            }
            catch
            {
            }
            if (Action.StartsWith("CUSTOMFILE_NEWFILE"))//新文件
            {
                string[] acts = null;
                // An optional "_A=act1,act2" suffix lists commands to send after the file is
                // created. They come from the upper-cased text, so they arrive in upper case.
                if (Action.IndexOf("_A=") >= 0)
                    acts = Action.Substring(Action.IndexOf("_A=") + 3).Split(',');
                if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"))
                    == DialogResult.OK && InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= MaxFileNameLen)
                {
                    // An existing name makes the command do nothing: no prompt, no overwrite and
                    // no follow-up commands.
                    if (!System.IO.File.Exists(m_WorkFilePath + "\\" + InputBox.InputValue + N_EXTENSION_Name))
                    {
                        // Creates empty data under the fixed set name and saves it under the typed
                        // name, then makes that file the open one and records it in register 3980.
                        XMLDB.newCycleData("CustomXMLDBData");
                        XMLDB.saveCycleData(InputBox.InputValue, "CustomXMLDBData");
                        OB_FileList.DirPath = m_WorkFilePath;
                        m_OpenFileName = InputBox.InputValue;
                        RegistryVar.PutString(3980, m_OpenFileName);
                        if (acts != null)
                        {
                            foreach (string sAct in acts)
                            {
                                RaiseBrowserAction(this, new ActionEventArgs(sAct));
                            }
                        }
                    }
                }
            }
        }

        public void LOADCYCFILE(object sender, ActionEventArgs e)
        {
            string Action = e.Action.ToUpper();
            if (Action.StartsWith("LOADCYCFILE_NAME="))
            {
                // Whatever follows "NAME=" is trimmed and used as the file name, upper-cased like
                // the rest of the command. An empty name loads nothing.
                string XMLDBFileName = Action.Substring("LOADCYCFILE_NAME=".Length).Trim();
                if (XMLDBFileName.Length > 0)
                {
                    XMLDB.loadCycleData(XMLDBFileName);
                }
            }
            else if (Action.StartsWith("LOADCYCFILE_STORAGE="))
            {
                // A STORAGE value is passed to CustomApi.ProcessCycFileName to get the file name;
                // an empty result loads nothing.
                string XMLDBFileName = CustomApi.ProcessCycFileName(Action.Substring("LOADCYCFILE_STORAGE=".Length));
                if (XMLDBFileName.Length > 0)
                {
                    XMLDB.loadCycleData(XMLDBFileName);
                }
            }
        }

        public void SAVECYCFILE(object sender, ActionEventArgs e)
        {
            string Action = e.Action.ToUpper();
            if (Action.StartsWith("SAVECYCFILE_NAME="))
            {
                string XMLDBFileName = Action.Substring("SAVECYCFILE_NAME=".Length);
                if (XMLDBFileName.Length > 0)
                {
                    // Saving needs a Yes in a dialog that shows the name with ".cyc" appended. Any
                    // other answer leaves the file as it was.
                    DialogResult dlg = ShowMessageBox.Show(ResMap.Lookup("MMI::CustomAct::SaveConfirm") + XMLDBFileName + ".cyc ?", ResMap.Lookup("MMI::CustomAct::Title"), MMI_MessageBox.InputButton.YesNo, false);
                    if (dlg == DialogResult.Yes)
                    {
                        XMLDB.saveCycleData(XMLDBFileName, "CustomXMLDBData");
                    }
                }
            }
            else if (Action.StartsWith("SAVECYCFILE_STORAGE="))
            {
                string XMLDBFileName = CustomApi.ProcessCycFileName(Action.Substring("SAVECYCFILE_STORAGE=".Length));
                if (XMLDBFileName.Length > 0)
                {
                    DialogResult dlg = ShowMessageBox.Show(ResMap.Lookup("MMI::CustomAct::SaveConfirm") + XMLDBFileName + ".cyc ?", ResMap.Lookup("MMI::CustomAct::Title"), MMI_MessageBox.InputButton.YesNo, false);
                    if (dlg == DialogResult.Yes)
                    {
                        XMLDB.saveCycleData(XMLDBFileName, "CustomXMLDBData");
                    }
                }
            }
        }

        public void CUSTOMXML(object sender, ActionEventArgs e)
        {
            string Action = e.Action.ToUpper();
            // The screen is switched in non-popup mode before the page is parsed. A sub-panel that
            // is open is hidden and cleared, so later actions and focus go to this screen's own
            // views.
            RaiseSwitchScreen(this, false);
            // Strips the 10-character "CUSTOMXML_" prefix; the rest is upper-cased to pick the branch,
            // while the page is loaded by its name as written (file names keep their case).
            string fileName = Action.Substring(10, Action.Length - 10);
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }
            // "CUSTOMFILESYSTEM" shows the file list instead of a page. The text after it carries
            // underscore-separated geometry, e.g.
            // "CUSTOMFILESYSTEM_X=10_W=600_F=12_A=CUSTOMFILE_LOADFILE" gives x 10, width 600, a
            // 12-point font, and an action list of one command.
            if (fileName.StartsWith("CUSTOMFILESYSTEM"))
            {
                if (fileName.IndexOf("A=") != -1)
                {
                    // Everything after the first "A=" is taken as a comma-separated command list.
                    // Its underscores also produce extra segments below, which the switch ignores.
                    m_CustomFileSystemActions = e.Action.ToUpper().Substring(e.Action.IndexOf("A=") + 2).Split(',');
                }

                string[] comAttrs = fileName.Substring(16).Split('_');
                foreach (string sAttr in comAttrs)
                {
                    // A segment counts only if it has at least three characters and "=" second;
                    // the empty segment before the first "_" and other fragments are skipped.
                    if (sAttr.Length >= 3 && sAttr[1] == '=')
                    {
                        switch (sAttr[0])
                        {
                            case 'X':
                                // X, Y, W and H are applied as raw pixels without ReLayout
                                // scaling; only F is multiplied by the screen stretch.
                                OB_FileList.Location = new System.Drawing.Point(Utility.FastIntParse(sAttr.Substring(2)), OB_FileList.Location.Y);
                                break;
                            case 'Y':
                                OB_FileList.Location = new System.Drawing.Point(OB_FileList.Location.X, Utility.FastIntParse(sAttr.Substring(2)));
                                break;
                            case 'W':
                                OB_FileList.Size = new System.Drawing.Size(Utility.FastIntParse(sAttr.Substring(2)), OB_FileList.Size.Height);
                                break;
                            case 'H':
                                OB_FileList.Size = new System.Drawing.Size(OB_FileList.Size.Width, Utility.FastIntParse(sAttr.Substring(2)));
                                break;
                            case 'N':
                                OB_FileList.NameLength = Utility.FastIntParse(sAttr.Substring(2));
                                break;
                            case 'D':
                                OB_FileList.DateLength = Utility.FastIntParse(sAttr.Substring(2));
                                break;
                            case 'S':
                                OB_FileList.SizeLength = Utility.FastIntParse(sAttr.Substring(2));
                                break;
                            case 'C':
                                OB_FileList.CommentLength = Utility.FastIntParse(sAttr.Substring(2));
                                break;
                            case 'F':
                                OB_FileList.Font = new System.Drawing.Font(OB_FileList.Font.Name, Utility.FastIntParse(sAttr.Substring(2)) * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                                break;
                        }
                    }
                }

                OB_FileList.DirPath = m_WorkFilePath;
                // The browser is disabled while the file list is in front, so it takes no input
                // through the list.
                OCB_CustomXml.Enabled = false;
                SwitchToFileList();
                OCB_CustomXml.UpdateCoordData(false);
            }
            else
            {
                SwitchToBrowser();
                OCB_CustomXml.Enabled = true;
                // Removes the extension components of the previous page before the new one is
                // loaded.
                DeleteExtComponent();
                // The command text after the prefix is used in its original case as the page path
                // under Common\AppData.
                IsDotnetExtension = LoadPage_ExtComp(OCB_CustomXml, Paths.Res.RePath("\\Common\\AppData\\" + e.Action.Substring(10)), true);
                DoShow(this);
                OCB_CustomXml.UpdateCoordData(IsDotnetExtension);
                // Records the page name in its upper-cased form.
                XmlName = fileName;
            }
        }
        public void CUSTOMTABLE(object sender, ActionEventArgs e)
        {
            // Switches in non-popup mode before dispatch. Only the part before the first "=" is
            // looked up, so "CUSTOMTABLE_TOPLINE=5" finds the TOPLINE handler, which then reads
            // the value from the full command.
            RaiseSwitchScreen(this, false);
            string Action = e.Action.ToUpper();
            int epos = Action.IndexOf("=");
            if (epos != -1)
            {
                Action = Action.Substring(0, epos);
            }
            try
            {
                m_LocalCustomDoAction[Action].Invoke(sender, e);
                return;
            }
            catch
            {
            }

            string sFullAction = e.Action.ToUpper();
            // "CUSTOMTABLE_PROPERTY_" is followed by a list of storage targets, e.g.
            // "LNO=R100,MODE=@5" writes the current line number to R register 100 and the mode
            // code to global variable 5. The list is kept in m_CycleEditorProperty.
            if (sFullAction.StartsWith("CUSTOMTABLE_PROPERTY_"))
            {
                m_CycleEditorProperty = sFullAction.Substring("CUSTOMTABLE_PROPERTY_".Length).Split(',');
                ProcessCEProperty();
            }
        }
        public void CUSTOMATTR(object sender, ActionEventArgs e)
        {
            string sFullAction = e.Action;
            // Both positions come from the trimmed text: tpos is the first index after "=", and
            // epos is the first index after the last dot before "=". For
            // "CUSTOMATTR_Btn1.Caption=Go", tpos is 24 and epos is 16, giving component "Btn1",
            // attribute "Caption" and value "Go".
            int tpos = sFullAction.Trim().IndexOf("=") + 1;
            int epos = sFullAction.Trim().LastIndexOf(".", tpos - 1) + 1;
            // Expected form "CUSTOMATTR_<component>.<attribute>=<value>": the 11-character prefix
            // is skipped, the last dot before "=" splits component from attribute, and the value
            // keeps its original case.
            string cname = sFullAction.Trim().Substring(11, epos - 1 - 11);
            string aname = sFullAction.Trim().Substring(epos, tpos - 1 - epos);
            string aval = sFullAction.Substring(tpos);
            OCB_CustomXml.ComponentProperty[cname + "." + aname] = aval;
        }
        public void CUSTOMDEFAULT(object sender, ActionEventArgs e)
        {
            // Drops the 14-character prefix and creates fresh cycle data under the remaining name,
            // in its original case.
            string para = e.Action.Substring("CUSTOMDEFAULT_".Length);
            XMLDB.newCycleData(para);
        }

        public void POPUPXML(object sender, ActionEventArgs e)
        {
            // Switches in popup mode, then skips the 9-character "POPUPXML_" prefix and loads the
            // page with its geometry.
            RaiseSwitchScreen(this, true);
            string fileName = e.Action.Substring(9);
            OCB_CustomXml_Load_Page_With_Property(fileName);
        }
        public void POPUPPAN(object sender, ActionEventArgs e)
        {
            string fileName = e.Action.Substring(9);
            // The popup is reloaded only when the requested page differs from the last one.
            // Closing does not clear the cache, so reopening the same page shows it as it was
            // left.
            if (fileName != m_CustomPanCache)
            {
                Scr_PopupCustomPan.OCB_CustomXml_Load_Page_With_Property(fileName);
                m_CustomPanCache = fileName;
            }
            Scr_PopupCustomPan.Visible = true;
            Scr_PopupCustomPan.BringToFront();
        }
        public void DOCLOSEPOPUP(object sender, ActionEventArgs e)
        {
            setScreenHide(Scr_PopupCustomPan);
        }

        private void DOI_E_EXIT(object sender, ActionEventArgs e)
        {
            // ActivePanel is cleared, so focus, keys and actions come back to this screen's views.
            // The file list is pointed at the work directory again to show files that were just
            // imported.
            setScreenHide(m_FileI_E);
            ActivePanel = null;
            OB_FileList.DirPath = m_WorkFilePath;
            OB_FileList.DisableRefresh();
        }

        private void DOEXITPOPUP(object sender, ActionEventArgs e)
        {
            RaiseExitScreenEvent(this);
        }
        private void DOEXITPOPUPWITHOUTFENU(object sender, ActionEventArgs e)
        {
            RaiseExitScreenWithoutFenuEvent(this);
        }

        private void CUSTOMFILE_OPENFILE(object sender, ActionEventArgs e)
        {
            if (m_OpenFileName.Length != 0)
            {
                // The current data is saved to the open file before the selected one is loaded, so
                // switching files keeps the changes.
                XMLDB.saveCycleData(m_OpenFileName, "CustomXMLDBData");
            }
            LoadXMLDBFile();
        }
        private void CUSTOMFILE_LOADFILE(object sender, ActionEventArgs e)
        {
            LoadXMLDBFile();
        }
        private void CUSTOMFILE_SAVEFILE(object sender, ActionEventArgs e)
        {
            if (m_OpenFileName.Length != 0)
            {
                XMLDB.saveCycleData(m_OpenFileName, "CustomXMLDBData");
            }
        }
        private void CUSTOMFILE_SAVETO(object sender, ActionEventArgs e)
        {
            // Writes the current data over the selected file with no confirmation, using its name
            // up to the first dot. The open file stays the same.
            string XMLDBFileName = OB_FileList.GetFileName(OB_FileList.FileIndex);
            int dotLoc = XMLDBFileName.IndexOf(".");
            if (dotLoc > 0)
            {
                XMLDBFileName = XMLDBFileName.Substring(0, dotLoc);
                XMLDB.saveCycleData(XMLDBFileName, "CustomXMLDBData");
            }
        }
        private void CUSTOMFILE_SAVEAS(object sender, ActionEventArgs e)
        {
            if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"))
                == DialogResult.OK && InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= MaxFileNameLen)
            {
                // An existing file is overwritten only after a Yes. The data is saved under the
                // new name, but m_OpenFileName still names the old file.
                if (System.IO.File.Exists(m_WorkFilePath + "\\" + InputBox.InputValue + N_EXTENSION_Name))
                {
                    MMI_MessageBox.InputButton iButton = MMI_MessageBox.InputButton.YesNo;
                    string s = InputBox.InputValue + ResMap.Lookup("MMI::Program::OverWrite");
                    if (ShowMessageBox.Show(s, ResMap.Lookup("MMI::FileMgr::Title"), iButton) != DialogResult.Yes)
                        return;
                }
                XMLDB.saveCycleData(InputBox.InputValue, "CustomXMLDBData");
                OB_FileList.DirPath = m_WorkFilePath;
            }
        }
        private void CUSTOMFILE_COPYFILE(object sender, ActionEventArgs e)
        {
            // Source is the selected entry with its extension; the target is the typed name plus
            // ".cyc".
            string RegistryPath = m_WorkFilePath + "\\" + OB_FileList.GetFileName(OB_FileList.FileIndex);
            if (InputBox.Show(ResMap.Lookup("MMI::Program::CopyFile"), ResMap.Lookup("MMI::FileMgr::Title"))
                == DialogResult.OK && InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= MaxFileNameLen)
            {
                // The copy target may not be the open file. The typed name is compared with the
                // bare open name by exact string match.
                if (InputBox.InputValue == m_OpenFileName)
                {
                    ShowMessageBox.Show(m_OpenFileName + ResMap.Lookup("MMI::Program::OverWriteInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
                string sNewName = m_WorkFilePath + "\\" + InputBox.InputValue + N_EXTENSION_Name;
                OB_FileList.CopyFile(RegistryPath, sNewName);
                OB_FileList.DirPath = m_WorkFilePath;
            }
        }
        private void CUSTOMFILE_DELFILE(object sender, ActionEventArgs e)
        {
            // The selected file cannot be deleted while it is the open file. The comparison is an
            // exact string match against the open name plus ".cyc".
            if (OB_FileList.GetFileName(OB_FileList.FileIndex) == m_OpenFileName + N_EXTENSION_Name)
            {
                ShowMessageBox.Show(OB_FileList.GetFileName(OB_FileList.FileIndex) + ResMap.Lookup("MMI::Program::DelFileInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                return;
            }
            string RegistryPath = m_WorkFilePath + "\\" + OB_FileList.GetFileName(OB_FileList.FileIndex);
            OB_FileList.DeleteFile(RegistryPath);
            OB_FileList.DirPath = m_WorkFilePath;
        }
        private void CUSTOMFILE_RENFILE(object sender, ActionEventArgs e)
        {
            // The same exact-match guard as delete: the open file cannot be renamed.
            if (OB_FileList.GetFileName(OB_FileList.FileIndex) == m_OpenFileName + N_EXTENSION_Name)
            {
                ShowMessageBox.Show(OB_FileList.GetFileName(OB_FileList.FileIndex) + ResMap.Lookup("MMI::Program::RenFileInhibit"));
                return;
            }
            string RegistryPath = m_WorkFilePath + "\\" + OB_FileList.GetFileName(OB_FileList.FileIndex);
            if (InputBox.Show(ResMap.Lookup("MMI::Program::RenFile"), ResMap.Lookup("MMI::FileMgr::Title"))
                == DialogResult.OK && InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= MaxFileNameLen)
            {
                string sNewName = m_WorkFilePath + "\\" + InputBox.InputValue + N_EXTENSION_Name;
                OB_FileList.RenameFile(RegistryPath, sNewName);
                OB_FileList.DirPath = m_WorkFilePath;
            }
        }
        private void CUSTOMFILE_IMPORTFILE(object sender, ActionEventArgs e)
        {
            // SwitchScreen checks that the external device is there and shows the panel. Import
            // copies from the device into the work directory, and export goes the other way with
            // the flag set to true.
            SwitchScreen(this, null);
            m_FileI_E.Set_I_E_Path(MMIApi.ExternalDevice(), m_WorkFilePath, false);
        }
        private void CUSTOMFILE_EXPORTFILE(object sender, ActionEventArgs e)
        {
            SwitchScreen(this, null);
            m_FileI_E.Set_I_E_Path(m_WorkFilePath, MMIApi.ExternalDevice(), true);
        }

        /// <summary>
        /// Key bindings of the form "Key-ACTION" or "Key-ACTION(n)". Each entry is matched against
        /// the KeyCode name of every key pressed in the shared cycle editor.
        /// </summary>
        private List<string> m_CustomKeyActions;
        private void OCC_Custom_KeyDown(object sender, KeyEventArgs e)
        {
            if (m_CustomKeyActions != null)
            {
                foreach (string sKeyAct in m_CustomKeyActions)
                {
                    // The first "-" ends the key name, so key names cannot contain "-" while
                    // actions can. Entries without a "-" are ignored.
                    int ipos = sKeyAct.IndexOf("-");
                    if (ipos >= 0)
                    {
                        string skey = sKeyAct.Substring(0, ipos);
                        // The key is marked handled by default. "(0)" lets it pass on, and a
                        // number that cannot be read leaves the default.
                        bool isHandled = true;
                        if (skey == e.KeyCode.ToString())
                        {
                            int pos1 = sKeyAct.IndexOf("(");
                            int pos2 = sKeyAct.IndexOf(")");
                            if (sKeyAct.IndexOf("(") >= 0 && sKeyAct.IndexOf(")") >= 0)
                            {
                                try
                                {
                                    // Example: "F5-CUSTOMTABLE_UNDO(0)" has ipos 2, so on F5 it
                                    // raises "CUSTOMTABLE_UNDO" and sets handled to false.
                                    isHandled = Convert.ToInt32(sKeyAct.Substring(pos1 + 1, pos2 - pos1 - 1)) == 0 ? false : true;
                                }
                                catch { }
                            }
                            else
                            {
                                // Without parentheses the action runs to the end of the entry.
                                pos2 = sKeyAct.Length;
                            }

                            // Every matching entry fires, in list order, and the last match
                            // decides e.Handled.
                            RaiseBrowserAction(this, new ActionEventArgs(sKeyAct.Substring(ipos+1, pos2-ipos-1)));
                            e.Handled = isHandled;
                        }
                    }
                }
            }
        }

        private void CUSTOMTABLE_SAVEFILE(object sender, ActionEventArgs e)
        {
            // Writes to the open file's name. The header is rebuilt from the table's own data
            // only, so cycle blocks merged by SaveCycle are not kept.
            SaveTableFile(m_OpenFileName);
        }
        private void CUSTOMTABLE_LOADFILE(object sender, ActionEventArgs e)
        {
            // A FileIndex below zero means nothing is selected, and the command does nothing.
            if (OB_FileList.FileIndex < 0) return;
            LoadTableFile(Path.GetFileNameWithoutExtension(OB_FileList.GetFileName(OB_FileList.FileIndex)));
        }
        private void CUSTOMTABLE_RELOADFILE(object sender, ActionEventArgs e)
        {
            LoadTableFile(m_OpenFileName);
        }
        private void CUSTOMTABLE_APPENDLINE(object sender, ActionEventArgs e)
        {
            // Append puts a new row of the table's cycle type after the current line, and insert
            // puts it at the current line; each brings the editor to the front.
            OC_CustomTable.InsertCycle(OC_CustomTable.LineNo + 1, m_CustomTableName);
            SwitchToCycleEdit();
        }
        private void CUSTOMTABLE_INSERTLINE(object sender, ActionEventArgs e)
        {
            OC_CustomTable.InsertCycle(OC_CustomTable.LineNo, m_CustomTableName);
            SwitchToCycleEdit();
        }
        private void CUSTOMTABLE_DELETELINE(object sender, ActionEventArgs e)
        {
            OC_CustomTable.DeleteCycle(OC_CustomTable.LineNo);
            SwitchToCycleEdit();
        }
        private void CUSTOMTABLE_EDITMODE(object sender, ActionEventArgs e)
        {
            OC_CustomTable.OpMode = OCCycleEdit.EOpMode.Edit;
            SwitchToCycleEdit();
        }
        private void CUSTOMTABLE_MONITORMODE(object sender, ActionEventArgs e)
        {
            // Monitor and browser modes change only the editor's mode; they do not bring the
            // editor forward.
            OC_CustomTable.OpMode = OCCycleEdit.EOpMode.Monitor;
        }
        private void CUSTOMTABLE_BROWSERMODE(object sender, ActionEventArgs e)
        {
            OC_CustomTable.OpMode = OCCycleEdit.EOpMode.Browser;
        }
        private void CUSTOMTABLE_UNDO(object sender, ActionEventArgs e)
        {
            OC_CustomTable.Undo();
        }
        private void CUSTOMTABLE_TOPLINE(object sender, ActionEventArgs e)
        {
            // Skips the 20 characters of "CUSTOMTABLE_TOPLINE=", e.g. "CUSTOMTABLE_TOPLINE=12"
            // scrolls the top line to 12.
            string Line = e.Action.ToUpper().Substring(20);
            OC_CustomTable.TopLine = Utility.FastIntParse(Line);
            SwitchToCycleEdit();
        }
        private void CUSTOMTABLE_NEWFILE(object sender, ActionEventArgs e)
        {
            // The text after "CUSTOMTABLE_NEWFILE=" names the table layout. With
            // "Tbl_A=ACT1,ACT2", the layout is "Tbl" and ACT1 and ACT2 are sent, in their original
            // case, only when the file is created.
            string sScrName = e.Action.Substring(20);
            if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"))
                == DialogResult.OK && InputBox.InputValue.Length > 0 && InputBox.InputValue.Length <= MaxFileNameLen)
            {
                string[] acts = null;
                if (sScrName.IndexOf("_A=") > 0)
                {
                    acts = e.Action.Substring(e.Action.IndexOf("_A=")+3).Split(',');
                    sScrName = sScrName.Substring(0, sScrName.IndexOf("_A="));
                }

                if (NewTableFile(InputBox.InputValue, sScrName) && acts != null)
                {
                    foreach (string sAct in acts)
                    {
                        RaiseBrowserAction(this, new ActionEventArgs(sAct));
                    }
                }
            }
        }

        private void CUSTOMTABLE_SAVECYCLE(object sender, ActionEventArgs e)
        {
            // Skips the 22 characters of "CUSTOMTABLE_SAVECYCLE=" or "CUSTOMTABLE_LOADCYCLE="
            // (both prefixes have the same length) to get the cycle name.
            string CycleName = e.Action.Substring(22);
            SaveCycle(CycleName);
        }
        private void CUSTOMTABLE_LOADCYCLE(object sender, ActionEventArgs e)
        {
            string CycleName = e.Action.Substring(22);
            LoadCycle(CycleName);
        }

        private void ProcessCEProperty()
        {
            // Writes editor state to each storage target in the last PROPERTY list. Each item is
            // "KEY=<type><address>", and it is read by prefix, so "LENGTHX=R1" would also match
            // LENGTH.
            if (m_CycleEditorProperty != null)
            {
                foreach (string sProp in m_CycleEditorProperty)
                {
                    if (sProp.StartsWith("LNO"))
                    {
                        PutCEProperty(OC_CustomTable.LineNo, sProp.Substring("LNO=".Length));
                    }
                    if (sProp.StartsWith("LENGTH"))
                    {
                        PutCEProperty(OC_CustomTable.Length, sProp.Substring("LENGTH=".Length));
                    }
                    if (sProp.StartsWith("MODE"))
                    {
                        int iMode = 0;
                        switch (OC_CustomTable.OpMode)
                        {
                            // Mode codes written out: Edit 0, Monitor 1, Browser 2.
                            case OCCycleEdit.EOpMode.Edit: iMode = 0; break;
                            case OCCycleEdit.EOpMode.Browser: iMode = 2; break;
                            case OCCycleEdit.EOpMode.Monitor: iMode = 1; break;
                        }
                        PutCEProperty(iMode, sProp.Substring("MODE=".Length));
                    }
                    if (sProp.StartsWith("MODIFY"))
                    {
                        PutCEProperty(OC_CustomTable.Modify ? 1 : 0, sProp.Substring("MODIFY=".Length));
                    }
                    if (sProp.StartsWith("CYCNAME"))
                    {
                        // One character after "CYCNAME=" picks the store, and the rest is the
                        // address. "CYCNAME=R20" writes the open file name with ".cyc" to R
                        // register 20. Other types, or an address that cannot be read, write
                        // nothing.
                        string sAddrType = sProp.Substring("CYCNAME=".Length, 1);
                        try
                        {
                            int iAddr = Convert.ToInt32(sProp.Substring("CYCNAME=".Length + 1));
                            switch (sAddrType)
                            {
                                case "@":
                                    GlobalVar.PutString(iAddr, m_OpenFileName + N_EXTENSION_Name);
                                    break;
                                case "R":
                                    RRegister.PutString(iAddr, m_OpenFileName + N_EXTENSION_Name);
                                    break;
                                case "L":
                                    RegistryVar.PutString(iAddr, m_OpenFileName + N_EXTENSION_Name);
                                    break;
                            }
                        }
                        catch { }
                    }
                }
            }
        }
        private void PutCEProperty(int Val, string Storage)
        {
            try
            {
                // Storage "R100" gives address 100 in the R registers. '@' writes a global
                // variable and 'L' a registry variable. An address that cannot be read, or any
                // other prefix, is ignored.
                int addr = Convert.ToInt32(Storage.Substring(1));
                switch (Storage[0])
                {
                    case '@': GlobalVar.PutNumeric(addr, Val); break;
                    case 'R': RRegister.PutInt(addr, Val); break;
                    case 'L': RegistryVar.PutNumeric(addr, Val); break;
                }
            }
            catch { }
        }
        /// <summary>
        /// Targets from the last CUSTOMTABLE_PROPERTY command, stored upper-case as
        /// "KEY=&lt;type&gt;&lt;address&gt;".
        /// </summary>
        private string[] m_CycleEditorProperty;

        private bool NewTableFile(string FileName, string TableName)
        {
            string XMLDBFileName = m_WorkFilePath + "\\" + FileName + N_EXTENSION_Name;
            if (System.IO.File.Exists(XMLDBFileName))
            {
                // The overwrite prompt names the text last typed in the input box, which is the
                // new file name for the NEWFILE command.
                string s = InputBox.InputValue + ResMap.Lookup("MMI::Program::OverWrite");
                if (ShowMessageBox.Show(s, ResMap.Lookup("MMI::FileMgr::Title"), MMI_MessageBox.InputButton.YesNo)
                    != DialogResult.Yes)
                {
                    return false;
                }
            }

            // The open file cannot be replaced. This check follows the overwrite prompt, so a
            // confirmed overwrite of the open file is still refused.
            if (FileName == m_OpenFileName)
            {
                ShowMessageBox.Show(FileName + ResMap.Lookup("MMI::Program::OverWriteInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                return false;
            }

            // The steps build the file from scratch: remove any old file, load the table's layout
            // page, start an empty cycle file, insert one row of the table's cycle, and create
            // fresh table data. It is saved before LoadTableFile, which needs the file on disk and
            // reads its table name back from the header.
            Disk.File.CheckAndRemove(XMLDBFileName);
            m_CustomTableName = TableName;
            LoadPage_ExtComp(OC_CustomTable, Paths.Res.RePath("Common\\AppData\\" + m_CustomTableName + ".xml"), true);
            OC_CustomTable.NewCycleFile(XMLDBFileName);
            OC_CustomTable.InsertCycle(0, m_CustomTableName);
            XMLDB.newCycleData(m_CustomTableName);
            SaveTableFile(FileName);
            OB_FileList.DirPath = m_WorkFilePath;
            LoadTableFile(FileName);
            return true;
        }
        private void SaveTableFile(string FileName)
        {
            // The header starts with the CustomTableName element that GetTableScreenName reads
            // back, followed by the table's current cycle data from XMLDB.
            OC_CustomTable.Header = "<CustomTableName>" + m_CustomTableName + "</CustomTableName>\n";
            OC_CustomTable.Header += XMLDB.getCycleData(m_CustomTableName);
            OC_CustomTable.SaveCycleFile(m_WorkFilePath + "\\" + FileName + N_EXTENSION_Name);
        }
        private void SaveCycle(string CycleName)
        {
            // Only works on an open file. A named block is replaced if present, either as a full
            // element up to the first "</Cycle>" after it, or in self-closing form; otherwise the
            // current data is appended. The whole file is then saved.
            if (m_OpenFileName.Length == 0) return;
            string sCycleStartTag = "<Cycle Name=\"" + CycleName + "\">";
            string sCycleEndTag = "<Cycle Name=\"" + CycleName + "\"/>";

            int oldloc = OC_CustomTable.Header.IndexOf(sCycleStartTag);
            if (oldloc != -1)
            {
                string sXmlContext = OC_CustomTable.Header.Substring(oldloc);
                // The end offset is counted from the block's start, so it is also the length to
                // remove, e.g. a block at 40 with its closing tag ending 120 characters later
                // removes 120 characters.
                int xmlEndloc = sXmlContext.IndexOf("</Cycle>") + "</Cycle>".Length;
                OC_CustomTable.Header = OC_CustomTable.Header.Remove(oldloc, xmlEndloc);
                OC_CustomTable.Header = OC_CustomTable.Header.Insert(oldloc, XMLDB.getCycleData(CycleName));
            }
            else if (OC_CustomTable.Header.IndexOf(sCycleEndTag) != -1)
            {
                int oldEndloc = OC_CustomTable.Header.IndexOf(sCycleEndTag);
                OC_CustomTable.Header = OC_CustomTable.Header.Remove(oldEndloc, sCycleEndTag.Length);
                OC_CustomTable.Header = OC_CustomTable.Header.Insert(oldEndloc, XMLDB.getCycleData(CycleName));
            }
            else
            {
                OC_CustomTable.Header += XMLDB.getCycleData(CycleName);
            }

            OC_CustomTable.SaveCycleFile(m_WorkFilePath + "\\" + m_OpenFileName + N_EXTENSION_Name);
        }
        private void LoadCycle(string CycleName)
        {
            // The reverse of SaveCycle: it copies the named block from the header into XMLDB. If
            // the name is not found, nothing changes.
            if (m_OpenFileName.Length == 0) return;
            string sCycleStartTag = "<Cycle Name=\"" + CycleName + "\">";
            string sCycleEndTag = "<Cycle Name=\"" + CycleName + "\"/>";
            int oldloc = OC_CustomTable.Header.IndexOf(sCycleStartTag);
            if (oldloc != -1)
            {
                string sXmlContext = OC_CustomTable.Header.Substring(oldloc);
                int xmlEndloc = sXmlContext.IndexOf("</Cycle>") + "</Cycle>".Length;
                XMLDB.putCycleData(sXmlContext.Substring(0, xmlEndloc));
            }
            else if (OC_CustomTable.Header.IndexOf(sCycleEndTag) != -1)
            {
                XMLDB.putCycleData(sCycleEndTag);
            }
        }
        /// <summary>
        /// Reads the file through the same keyed reader as the project file and returns the text of
        /// its first CustomTableName element. ScreenName is left unchanged when the file is
        /// missing, the element is absent or reading fails.
        /// </summary>
        private bool GetTableScreenName(string FilePath, ref string ScreenName)
        {
            if (!File.Exists(FilePath))
                return false;
            try
            {
                using (XmlTextReader xTextReader = new XmlTextReader(Utility.StreamReader(FilePath, "PROJECT_FILE_KEY")))
                {
                    xTextReader.XmlResolver = null;
                    while (xTextReader.Read())
                    {
                        if (xTextReader.NodeType == XmlNodeType.Element && Str.Equ(xTextReader.Name, "CustomTableName"))
                        {
                            xTextReader.Read();
                            ScreenName = xTextReader.Value;
                            return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        private bool LoadTableFile(string FileName)
        {
            // The file must exist and its header must name a table, otherwise the call returns
            // false and changes nothing else.
            string XMLDBFileName = m_WorkFilePath + "\\" + FileName + N_EXTENSION_Name;
            if (!File.Exists(XMLDBFileName))
                return false;
            if (!GetTableScreenName(XMLDBFileName, ref m_CustomTableName))
                return false;

            // The layout page is loaded before the file, so the editor has the table's columns
            // when the rows are read.
            LoadPage_ExtComp(OC_CustomTable, Paths.Res.RePath("Common\\AppData\\" + m_CustomTableName + ".xml"), true);
            OC_CustomTable.LoadCycleFile(XMLDBFileName);

            if (OC_CustomTable.Header.IndexOf("<Cycle Name=") >= 0)
            {
                // Everything from the first cycle block to the end of the header goes to XMLDB, so
                // all saved cycles become current data.
                XMLDB.putCycleData(OC_CustomTable.Header.Substring(OC_CustomTable.Header.IndexOf("<Cycle Name=")));
            }
            if (OC_CustomTable.UseExtendInputs)
                XMLDB.putCycleData(OC_CustomTable.LineXml[0]);
            
            // The file becomes the open one only after a load that succeeds, and it is recorded
            // for reopening at the next start.
            m_OpenFileName = FileName;
            RegistryVar.PutString(3980, m_OpenFileName);
            SwitchToCycleEdit();
            return true;
        }

        #endregion

#region Event
        //Screen 綁定快捷健的處理
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // Keys reach only an open sub-panel; the views' own key handling runs on their own
            // controls.
            if (ActivePanel != null)
                ActivePanel.ScreenKeyDown(sender, e);
        }
        //Show

        public override void On_Show(object sender, ActionEventArgs e)
        {
            // The page name "VERCONFICKWARNING" fills two version labels and links the
            // function-key bar to "ExitPopup" before the screen is shown.
            PutMainTitle(ResMap.Lookup("MMI::DlgScreen::Title"));

            if (Str.Equ(OCB_CustomXml.PageName, "VERCONFICKWARNING"))
            {
                OCB_CustomXml.ComponentProperty["Lab_MMIVerValue.Caption"] = Ver.Client();
                OCB_CustomXml.ComponentProperty["Lab_KernelVerValue.Caption"] = Ver.Kernel();
                CustomApi.Fbr_FunctionKey.LinkTo("ExitPopup");
            }

            base.On_Show(sender, e);
        }
        //Hide
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                // The sub-panel is hidden and released on hide, so the screen reopens on its own
                // views.
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            // Stops coordinate updates and file-list refresh while the screen is hidden.
            OCB_CustomXml.UpdateCoordData(false);
            OB_FileList.DisableRefresh();
            base.On_Hide(sender, e);
        }

        //Input
        public override void ReadInputLine(string Value)
        {
            // Input lines go only to an open sub-panel.
            if (ActivePanel != null)
                ActivePanel.ReadInputLine(Value);
        }
#endregion
    }
}
