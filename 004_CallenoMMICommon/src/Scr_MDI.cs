/*
 * Provides the MDI input screen, where the operator edits the MDIBlock file in the NC directory.
 * Without axes groups, one editor, OCT_MDI, holds the whole file. With axes groups, the file is
 * split at the "$2" marker: OCT_MDI shows the part from BOF to "$2", and OCT_MDI2 shows the part
 * from "$2" to EOF. PLC R-register 21 picks the layout: 1 shows only the first editor, 2 shows
 * only the second, and any other value shows both side by side. On_Show loads the file, or creates
 * it if it is missing. A polling timer follows R21 and leaves the screen when R-register 13 is not
 * 3. On_Hide saves modified text unless the machine is busy.
 */
namespace Calleno.MMICommon
{
    using System;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Calleno.MMICommon.Tools;
    using static Calleno.OpenCNC.Cnc;
    using Calleno.OpenCNC.Forms;
    using System.IO;

	/// Class of MMIRefer Screen MDI
    public class Scr_MDI : ScreenBase
    {
        #region 私有屬性
        /// <summary>
        /// Pre R-Register 21 Value
        /// </summary>
        private int PreR21 = -1;
        /// <summary>
        /// Selection is at MDI $1 
        /// </summary>
        private bool bSelFirst = true;
        #endregion
        #region 建構函數

        /// <summary>
        /// CreateScreen runs before PreLoad, so the client size, screen name and action handlers
        /// are already set when the base preparation runs.
        /// </summary>
        public Scr_MDI()
        {
            this.CreateScreen();
            this.PreLoad();
        }

        #endregion
        #region 組態Function

        /// <summary>
        /// 初始化畫面元件
        /// </summary>
        public override void InitComponent()
        {
            // Controls are only built while isLoaded is false, so each label, editor and the timer
            // is created at most once per screen instance.
            if (!this.isLoaded)
            {
                #region Create Control
                this.OCL_ProgTitle = new OCLabel();
                this.OCL_ProgTitle2 = new OCLabel();
                this.OCT_MDI = new OCText();
                this.OCT_MDI2 = new OCText();
                #endregion
                #region Component tmr_100ms
                this.tmr_100ms = new Timer();
                this.tmr_100ms.Enabled = false;
                // Despite the field name, the tick fires every 300 ms. The timer starts disabled
                // and runs only between On_Show and On_Hide.
                this.tmr_100ms.Interval = 300;
                this.tmr_100ms.Tick += new EventHandler(this.tmr_100ms_Tick);
                #endregion
                #region Component OCL_ProgTitle
                this.OCL_ProgTitle.Location = new System.Drawing.Point(0, 0);
                this.OCL_ProgTitle.Size = new System.Drawing.Size(this.Width, 25);
                this.OCL_ProgTitle.BorderStyle = BorderStyle.Fixed3D;
                // This placeholder title is replaced by OCT_MDI_OnSelChanged, ShowSinglePanel or
                // ShowMultiPanel once the caret position is known.
                this.OCL_ProgTitle.Text = OpenCNC.ResMap.Lookup("MMI::Program::EditName") + "MDIBlock          Line：           Column： ";
                this.OCL_ProgTitle.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 10f * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                #endregion
                #region Component OCL_ProgTitle2
                this.OCL_ProgTitle2.Location =  new System.Drawing.Point(0, 0);
                this.OCL_ProgTitle2.Size = new System.Drawing.Size(this.Width, 25);
                this.OCL_ProgTitle2.BorderStyle = BorderStyle.Fixed3D;
                this.OCL_ProgTitle2.Text = OpenCNC.ResMap.Lookup("MMI::Program::EditName") + "MDIBlock $2   Line：    Column： ";
                this.OCL_ProgTitle2.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 10f * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                #endregion
                #region Component OCT_MDI
                // The first editor starts in edit mode and the second in select mode, which
                // matches the initial bSelFirst value of true.
                this.OCT_MDI.OpMode = OCText.EOpMode.opmEdit;
                this.OCT_MDI.Location =  new System.Drawing.Point(0, 25);
                this.OCT_MDI.Size = new System.Drawing.Size(this.Width, this.Height - 25);
                this.OCT_MDI.BorderStyle = BorderStyle.Fixed3D;
                this.OCT_MDI.BackColor = MMIConfig.ScrMDIBackColor;
                this.OCT_MDI.ForeColor = MMIConfig.ScrMDIForeColor;
                this.OCT_MDI.Text = "";
                // Both editors share this handler, and it refreshes both titles whichever editor
                // raised the event.
                this.OCT_MDI.OnSelChanged += new EventHandler(this.OCT_MDI_OnSelChanged);
                this.OCT_MDI.Font = new System.Drawing.Font(MMIConfig.ProgFontType, (float)MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                #endregion
                #region Component OCT_MDI2
                this.OCT_MDI2.OpMode = OCText.EOpMode.opmSelect;
                this.OCT_MDI2.Location = new System.Drawing.Point(0, 25);
                this.OCT_MDI2.Size = new System.Drawing.Size(this.Width, this.Height - 25);
                this.OCT_MDI2.BorderStyle = BorderStyle.Fixed3D;
                this.OCT_MDI2.BackColor = MMIConfig.ScrMDIBackColor;
                this.OCT_MDI2.ForeColor = MMIConfig.ScrMDIForeColor;
                this.OCT_MDI2.Text = "";
                this.OCT_MDI2.OnSelChanged += new EventHandler(this.OCT_MDI_OnSelChanged);
                this.OCT_MDI2.Font = new System.Drawing.Font(MMIConfig.ProgFontType, (float)MMIConfig.ScrParam_ProgFontSize * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
                #endregion
                #region Add Control To this
                this.Controls.Add(this.OCL_ProgTitle);
                this.Controls.Add(this.OCL_ProgTitle2);
                this.Controls.Add(this.OCT_MDI);
                this.Controls.Add(this.OCT_MDI2);
                #endregion
                // On_Load only calls OnResize, so this lays the new controls out against the
                // current client rectangle.
                this.On_Load(this, null);
            }
        }
        #endregion

        #region Create Screen
        /// <summary>
        /// Create Screen
        /// </summary>
        private void CreateScreen()
        {
            this.ClientSize = ReLayout.Size(405, 300);
            this.ScreenName = "Scr_MDI";

            this.CloseButtonVisible = false;

            // "DoMDIOk" and "DoExitMDI" are bound to the same handler, so both return to the
            // previous screen without any extra save step here.
            this.AddAction("DoMDI", new ScreenBase.DoActionHandler(this.DoMDI));
            this.AddAction("DoExitMDI", new ScreenBase.DoActionHandler(this.DoExitMDI));
            this.AddAction("DoMDIOk", new ScreenBase.DoActionHandler(this.DoExitMDI));
            this.AddAction("DoClearMDI", new ScreenBase.DoActionHandler(DoClearMDI));
            this.AddAction("ChangeMDIProgram", new ScreenBase.DoActionHandler(ChangeMDIProgram));

        }
        #endregion

        #region DoAction

        private void DoMDI(object sender, System.EventArgs e)
        {
            this.RaiseSwitchScreen(this, true);
        }


        private void DoExitMDI(object sender, System.EventArgs e)
        {
            this.RaiseBackPreScreen(this, e);
        }
        #endregion

        #region Panel And Screen Learning Change
        /// <summary>
        /// 根據指定Panel的位置，Size隨著變化
        /// </summary>
        /// <param name="LearnPanel">要參考學習的Panel</param>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            this.Location = LearnPanel.Location;
            this.Size = LearnPanel.Size;
        }
        /// <summary>
        /// Unlike SiblingPanelLearning, this takes only the size from the panel and resets the
        /// location to ReLayout.Point(0,0).
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            this.Location =  ReLayout.Point(0,0);
            this.Size = LearnPanel.Size;
        }
        #endregion

        /// <summary>
        /// Set To Child Focus
        /// </summary>
        public override void SetChildFocus()
        {
            // With axes groups, focus goes to the editor that bSelFirst selects. Without them,
            // focus always goes to OCT_MDI. In both cases, focus is given only if that editor is
            // in edit mode.
            if (Machine.isEnableAxesGroup)
            {

                if (bSelFirst)
                {
                    if (OCT_MDI != null)
                        if (OCT_MDI.OpMode == OCText.EOpMode.opmEdit)
                            OCT_MDI.Focus();
                }
                else
                {
                    if (OCT_MDI2 != null)

                        if (OCT_MDI2.OpMode == OCText.EOpMode.opmEdit)
                            OCT_MDI2.Focus();
                }
            }
            else
            {
                if (OCT_MDI != null)
                    if (OCT_MDI.OpMode == OCText.EOpMode.opmEdit)
                        OCT_MDI.Focus();
            }
        }

        /// <summary>
        /// On ScreenKeyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // While a panel is active, it receives every key and this screen handles none of them.
            if (this.ActivePanel != null)
            {
                ActivePanel.ScreenKeyDown(this, e);
                return;
            }

            // Only edit keys change editability. Both editors stay locked after a refusal until an
            // edit key arrives while neither condition holds.
            if (KeyBoard.CheckKeyEditProg(e.KeyValue))
            {
                // C-bit 89 equal to 255 blocks editing before the busy check runs, so it produces
                // its own message even when the machine is busy too.
                if (PLC.CBit[89] == 255)
                {
                    this.OCT_MDI.isEditable = false;
                    this.OCT_MDI2.isEditable = false;
                    ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::Program::C89EditProhibit"));
                    return;
                }
                //活動狀態下禁止修改程式
                if (Machine.Status.isBusy)
                {
                    this.OCT_MDI.isEditable = false;
                    this.OCT_MDI2.isEditable = false;
                    ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::Program::EditProhibit"));
                    return;
                }
                else
                {
                    this.OCT_MDI.isEditable = true;
                    this.OCT_MDI2.isEditable = true;
                }
            }
        }

        /// <summary>
        /// On_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void On_Load(object sender, System.EventArgs e)
        {
            this.OnResize(e);
        }
        /// <summary>
        /// On_Show
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void On_Show(object sender, ActionEventArgs e)
        {
            this.tmr_100ms.Enabled = true;
            this.PutTitleString("MDI Input");

            // R21 is captured at show time, so the timer reacts only to changes made after the
            // screen appears.
            PreR21 = PLC.RRegister[21];
            try
            {
                if (File.Exists(Paths.CncDir.NC + @"\MDIBlock"))
                {
                    if (Machine.isEnableAxesGroup)
                    {
                        // The start line of the "$2" section is taken from the file on disk before
                        // the editors load it.
                        Machine.AxesGroup.MDIProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + @"\MDIBlock", "$2");
                        // Both editors read the same file. The "$2" marker is the end bound for
                        // the first editor and the start bound for the second.
                        OCT_MDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "BOF", "$2");
                        OCT_MDI2.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "$2", "EOF");

                        if (PreR21 == 1)
                        {
                            this.ShowSinglePanel(OCT_MDI, OCL_ProgTitle);
                            CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
                            OCT_MDI.OpMode = OCText.EOpMode.opmSelect;
                            OCT_MDI.LineNo = 1;
                            OCT_MDI.OpMode = OCText.EOpMode.opmEdit;
                            OCT_MDI.Focus();
                            bSelFirst = true;
                        }
                        else if (PreR21 == 2)
                        {
                            this.ShowSinglePanel(OCT_MDI2, OCL_ProgTitle2);
                            CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
                            OCT_MDI2.OpMode = OCText.EOpMode.opmSelect;
                            OCT_MDI2.LineNo = 1;
                            OCT_MDI2.OpMode = OCText.EOpMode.opmEdit;
                            OCT_MDI2.Focus();
                            bSelFirst = false;
                        }
                        else
                        {
                            // Any R21 value other than 1 or 2 (for example 0) gives the two-editor
                            // layout. This is the only layout in which the SelectMDI key is made
                            // visible, so the operator can switch editors.
                            this.ShowMultiPanel();
                            CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = true;
                            OCT_MDI.OpMode = OCText.EOpMode.opmSelect;
                            OCT_MDI.LineNo = 1;
                            OCT_MDI.OpMode = OCText.EOpMode.opmEdit;
                            OCT_MDI2.OpMode = OCText.EOpMode.opmSelect;
                            OCT_MDI2.LineNo = 1;
                            OCT_MDI2.OpMode = OCText.EOpMode.opmEdit;
                            OCT_MDI.Focus();
                            bSelFirst = true;
                        }
                    }
                    else
                    {
                        OCT_MDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock");
                        OCT_MDI.Focus();
                    }
                }
                else
                {
                    // A missing file is first created with one empty line. With axes groups,
                    // CreateMDIFile then overwrites it with the section markers.
                    StreamWriter sw = new StreamWriter(Paths.CncDir.NC + @"\MDIBlock", false);
                    sw.WriteLine("");
                    sw.Close();

                    if (Machine.isEnableAxesGroup)
                    {
                        // For example, if getModeGroupCoordNumber returns 3, the file becomes the
                        // lines "$1", "$2" and "$3" before it is split into the two editors.
                        CreateMDIFile(true, true);
                        Machine.AxesGroup.MDIProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + @"\MDIBlock", "$2");
                        OCT_MDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "BOF", "$2");
                        OCT_MDI2.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "$2", "EOF");

                        if (PreR21 == 1)
                        {                            
                            this.ShowSinglePanel(OCT_MDI, OCL_ProgTitle);                            
                            CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
                            OCT_MDI.Focus();
                            OCT_MDI.Clear();
                        }
                        else if(PreR21 == 2)
                        {
                            this.ShowSinglePanel(OCT_MDI2, OCL_ProgTitle2);
                            CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
                            OCT_MDI2.Focus();
                            OCT_MDI2.Clear();
                        }
                        else
                        {
                            this.ShowMultiPanel();
                            CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = true;
                            OCT_MDI.Focus();
                            OCT_MDI.Clear();
                        }
                    }
                    else
                    {
                        OCT_MDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock");
                        OCT_MDI.Focus();
                        OCT_MDI.Clear();
                    }
                }
            }
            catch (Exception exception_1)
            {
                // Any failure during loading is shown to the operator, and focus falls back to the
                // first editor.
                ShowMessageBox.Show(exception_1.Message, "MDI Input");
                OCT_MDI.Focus();
            }


        }
        /// <summary>
        /// On_Hide
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // The timer is stopped first, so a tick cannot switch layouts while the text is being
            // saved.
            this.tmr_100ms.Enabled = false;
            try
            {
                // While the machine is busy, modified text is not saved. The method returns early,
                // and the edits remain only in the editors.
                if (Machine.Status.isBusy)
                {
                    if ((this.OCT_MDI.Modified == true) || (this.OCT_MDI2.Modified == true))
                    {
                        ShowMessageBox.Show("MDIBlock " + OpenCNC.ResMap.Lookup("MMI::Program::SaveFileInhibit"));
                        return;
                    }
                }
                if (Machine.isEnableAxesGroup)
                {
                    // If either editor is modified, both write to the same MDIBlock path, first
                    // OCT_MDI and then OCT_MDI2.
                    if ((this.OCT_MDI.Modified == true) || (this.OCT_MDI2.Modified == true))
                    {
                        this.OCT_MDI.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
                        this.OCT_MDI2.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
                    }

                    // The start line of the "$2" section is read again from the file on disk, so
                    // it reflects any save just made.
                    Machine.AxesGroup.MDIProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + @"\MDIBlock", "$2");
                }
                else
                {
                    if (this.OCT_MDI.Modified == true)
                        this.OCT_MDI.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
                }
            }
            catch (Exception exception_1)
            {
                ShowMessageBox.Show(exception_1.Message, "MDI Input");
            }
            this.tmr_100ms.Enabled = false;
        }


        /// <summary>
        /// The StreamWriter opens the file in overwrite mode, so earlier content is replaced.
        /// Without axes groups, the file becomes one empty line.
        /// </summary>
        private void CreateMDIFile(bool bPart1, bool bPart2)
        {
            StreamWriter sw = new StreamWriter(Paths.CncDir.NC + @"\MDIBlock");

            if (Machine.isEnableAxesGroup == false)
            {
                sw.WriteLine("");
            }
            else
            {
                if (bPart1)
                {
                    sw.WriteLine("$1");
                }

                if (bPart2)
                {
                    // Markers run from "$2" up to the group count inclusive. If the count is below
                    // 2, no marker after "$1" is written.
                    for (int i = 2; i <= OpenCNC.Cnc.OptionProtect.getModeGroupCoordNumber(); i++)
                    {
                        sw.WriteLine("$" + i.ToString());
                    }
                }
            }
            sw.Close();
        }
        /// <summary>
        /// 清除刪除MDI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoClearMDI(object sender, System.EventArgs e)
        {
            // Without axes groups, the text is cleared only in the editor, and the file is
            // unchanged until On_Hide saves it. With axes groups, PreR21 picks which section is
            // reset, the same way it picks the layout in On_Show.
            if (Machine.isEnableAxesGroup == false)
            {                
                OCT_MDI.Clear();
            }
            else
            {
                if (PreR21 == 1)
                {                    
                    // The marker text is saved over this editor's section of the file, which is
                    // then reloaded, so the section is cleared on disk as well.
                    OCT_MDI.Text = "$1\n";
                    OCT_MDI.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
                    OCT_MDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "BOF", "$2");
                    OCT_MDI.OpMode = OCText.EOpMode.opmSelect;
                    OCT_MDI.LineNo = 1;
                    OCT_MDI.OpMode = OCText.EOpMode.opmEdit;
                }
                else if (PreR21 == 2)
                {
                    OCT_MDI2.Text = "$2\n";
                    OCT_MDI2.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
                    OCT_MDI2.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "$2", "EOF");
                    OCT_MDI2.OpMode = OCText.EOpMode.opmSelect;
                    OCT_MDI2.LineNo = 1;
                    OCT_MDI2.OpMode = OCText.EOpMode.opmEdit;
                }
                else
                {                    
                    // In the two-editor layout, both sections are reset to their markers and
                    // saved, first then second. Each editor is then reloaded with its own bounds.
                    OCT_MDI.Text = "$1\n";
                    OCT_MDI2.Text = "$2\n";
                    OCT_MDI.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
                    OCT_MDI2.SaveFile(Paths.CncDir.NC + @"\MDIBlock");
                    OCT_MDI.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "BOF", "$2");
                    OCT_MDI2.LoadFile(Paths.CncDir.NC + @"\MDIBlock", "$2", "EOF");

                    if (bSelFirst)                    
                    {
                        OCT_MDI.LineNo = 1;
                        OCT_MDI.OpMode = OCText.EOpMode.opmEdit;
                        OCT_MDI2.OpMode = OCText.EOpMode.opmSelect;                    
                    }
                    else
                    { 
                        OCT_MDI2.LineNo = 1;
                        OCT_MDI2.OpMode = OCText.EOpMode.opmEdit;
                        OCT_MDI.OpMode = OCText.EOpMode.opmSelect;
                    }
                }
                // The "$2" start line is recomputed in every grouped case, because clearing
                // changes the length of the file on disk.
                Machine.AxesGroup.MDIProg2StartLineNo = NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + @"\MDIBlock", "$2");
            }
        }

        /// <summary>
        /// 改變雙態程式的功能鍵描述
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeMDIProgram(object sender, System.EventArgs e)
        {
            // Flips bSelFirst and swaps the edit and select modes, so exactly one editor stays
            // editable. Focus moves to the editor that becomes editable.
            if (bSelFirst)
            {
                bSelFirst = !bSelFirst;
                OCT_MDI2.Focus();
                OCT_MDI2.OpMode = OCText.EOpMode.opmEdit;
                OCT_MDI.OpMode = OCText.EOpMode.opmSelect;
            }
            else
            {
                bSelFirst = !bSelFirst;
                OCT_MDI.Focus();
                OCT_MDI.OpMode = OCText.EOpMode.opmEdit;
                OCT_MDI2.OpMode = OCText.EOpMode.opmSelect;
            }
        }

        /// <summary>
        /// 改變間距觸發
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // The local ClientSize hides the form property and holds GetClientRect. Each title is
            // 25 × ScreenStretch pixels tall at the top, with its editor filling the rest. For
            // example, with a stretch of 1.5 and a height of 300, the title is 37 px and the
            // editor 263 px. Both pairs get the same rectangle and overlap; ShowSinglePanel and
            // ShowMultiPanel later set their visibility and placement.
            Rectangle ClientSize = this.GetClientRect();
            if (OCL_ProgTitle != null)
            {
                OCL_ProgTitle.Location = new Point(ClientSize.X, ClientSize.Y);
                OCL_ProgTitle.Size = new Size(ClientSize.Width, (int)(25 * MMIConfig.ScreenStretch));
            }

            if (OCT_MDI != null)
            {
                OCT_MDI.Location = new Point(ClientSize.X, ClientSize.Y + (int)(25 * MMIConfig.ScreenStretch));
                OCT_MDI.Size = new Size(ClientSize.Width, ClientSize.Height - (int)(25 * MMIConfig.ScreenStretch));
            }
            if (OCL_ProgTitle2 != null)
            {
                OCL_ProgTitle2.Location = new Point(ClientSize.X, ClientSize.Y);
                OCL_ProgTitle2.Size = new Size(ClientSize.Width, (int)(25 * MMIConfig.ScreenStretch));
            }
            if (OCT_MDI2 != null)
            {
                OCT_MDI2.Location = new Point(ClientSize.X, ClientSize.Y + (int)(25 * MMIConfig.ScreenStretch));
                OCT_MDI2.Size = new Size(ClientSize.Width, ClientSize.Height - (int)(25 * MMIConfig.ScreenStretch));
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Event OCT_MDI_OnSelChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OCT_MDI_OnSelChanged(object sender, EventArgs e)
        {
            // The displayed line is LineNo plus one, so a LineNo of 0 shows "Line： 1". The column
            // is shown unchanged.
            int Line;
            if (Machine.isEnableAxesGroup)
            {
                // With axes groups, both titles are rebuilt on every selection change, even if
                // only one editor moved.
                Line = OCT_MDI.LineNo + 1;
                OCL_ProgTitle.Text = OpenCNC.ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$1   Line： " + Line.ToString() + "   Column： " + OCT_MDI.Col.ToString();

                Line = OCT_MDI2.LineNo + 1;
                OCL_ProgTitle2.Text = OpenCNC.ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$2   Line： " + Line.ToString() + "   Column： " + OCT_MDI2.Col.ToString();
            }
            else
            {
                Line = OCT_MDI.LineNo + 1;

                OCL_ProgTitle.Text = OpenCNC.ResMap.Lookup("MMI::Program::EditName") + "MDIBlock          Line： " + Line.ToString() + "          Column： " + OCT_MDI.Col.ToString();
            }
        }

        /// <summary>
        /// MMI Timer Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmr_100ms_Tick(object sender, EventArgs e)
        {
            // The title string is written again on every tick.
            this.PutTitleString("MDI Input");
            int DataR21 = PLC.RRegister[21];

            // When R-register 13 is not 3, the exit event is raised, but the rest of the tick
            // still runs.
            if (PLC.RRegister[13] != 3)
            {
                this.RaiseExitScreenEvent(this);
            }
            try
            {
                // R21 changes are acted on only with axes groups. Without them, PreR21 keeps its
                // old value.
                if (DataR21 != PreR21)
                {
                    if (Machine.isEnableAxesGroup)
                    {
                        PreR21 = DataR21;
                        // The layout is reapplied only if the file exists. Unlike On_Show, the
                        // caret lines are not reset, and the file is not reloaded.
                        if (File.Exists(Paths.CncDir.NC + @"\MDIBlock"))
                        {
                            if (PreR21 == 1)
                            {
                                this.ShowSinglePanel(OCT_MDI, OCL_ProgTitle);
                                CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
                                OCT_MDI.Focus();
                                bSelFirst = true;
                            }
                            else if (PreR21 == 2)
                            {
                                this.ShowSinglePanel(OCT_MDI2, OCL_ProgTitle2);
                                CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = false;
                                OCT_MDI2.Focus();
                                bSelFirst = false;
                            }
                            else
                            {
                                // The two-editor layout resets bSelFirst to true, because
                                // ShowMultiPanel always makes the first editor the editable one.
                                this.ShowMultiPanel();
                                CustomApi.Fbr_FunctionKey.Button["SelectMDI"].Visible = true;
                                OCT_MDI.Focus();
                                bSelFirst = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exception_1)
            {
                ShowMessageBox.Show(exception_1.Message, "MDI Input");
            }
        }

        /// <summary>
        /// 當只顯示其中一個編輯框
        /// </summary>
        /// <param name="EditPtr"></param>
        /// <param name="TitlePtr"></param>
        public void ShowSinglePanel(OCText EditPtr, OCLabel TitlePtr)
        {
            // The screen is moved and sized to fixed ReLayout values. The chosen editor is brought
            // to the front and set to edit mode. The other editor's mode is left as it was.
            this.Location = ReLayout.Point(195, 100);
            this.Size = ReLayout.Size(410, 320);
            EditPtr.BringToFront();
            EditPtr.OpMode = OCText.EOpMode.opmEdit;

            int Line = EditPtr.LineNo + 1;

            // Any editor other than OCT_MDI2 is handled as the first one. In that branch, the
            // title uses OCT_MDI's column, and the second pair is hidden and sent behind.
            if (EditPtr != OCT_MDI2)
            {
                OCL_ProgTitle.Text = OpenCNC.ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$1          Line： " + Line.ToString() + "          Column： " + OCT_MDI.Col.ToString();
                OCL_ProgTitle2.Visible = false;
                OCL_ProgTitle2.SendToBack();

                OCT_MDI2.Visible = false;
                OCT_MDI2.SendToBack();
            }
            else 
            {
                OCL_ProgTitle2.Text = OpenCNC.ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$2          Line： " + Line.ToString() + "          Column： " + OCT_MDI2.Col.ToString();
                OCL_ProgTitle.Visible = false;
                OCL_ProgTitle.SendToBack();

                OCT_MDI.Visible = false;
                OCT_MDI.SendToBack();
            }


            Rectangle ClientSize = this.GetClientRect();
            if (TitlePtr != null)
            {                
                // The title sits one title height down, at (0,25), and the editor below it at
                // (0,50). The editor's height is the client height minus 25 × ScreenStretch.
                TitlePtr.Location = ReLayout.Point(0,25);
                TitlePtr.Size = new Size(ClientSize.Width, (int)(25 * MMIConfig.ScreenStretch));                
                TitlePtr.Visible = true;                                
            }
                        
            if (EditPtr != null)
            {
                EditPtr.Location = ReLayout.Point(0, 50);
                EditPtr.Size = new Size(ClientSize.Width, ClientSize.Height - (int)(25 * MMIConfig.ScreenStretch));
                EditPtr.Visible = true;
            }            
        }

        /// <summary>
        /// 當顯示兩個編輯框
        /// </summary>
        public void ShowMultiPanel()
        {
            // The screen is widened, and the client width is split in half with integer division.
            // The first pair takes the left half and the second pair the right half. For example,
            // a width of 651 gives 325 px to each half, leaving 1 px unused.
            this.Location = ReLayout.Point(120, 80);
            this.Size = ReLayout.Size(650,320);
            OCT_MDI.BringToFront();
            OCT_MDI2.BringToFront();

            // The first editor is always made editable here, so callers set bSelFirst to true
            // alongside to keep the two in step.
            OCT_MDI.OpMode = OCText.EOpMode.opmEdit;
            OCT_MDI2.OpMode = OCText.EOpMode.opmSelect;

            Rectangle ClientSize = this.GetClientRect();

            int Line = OCT_MDI.LineNo + 1;

            OCL_ProgTitle.Text = OpenCNC.ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$1   Line： " + Line.ToString() + "   Column： " + OCT_MDI.Col.ToString();

            Line = OCT_MDI2.LineNo + 1;

            OCL_ProgTitle2.Text = OpenCNC.ResMap.Lookup("MMI::Program::EditName") + "MDIBlock,$2   Line： " + Line.ToString() + "   Column： " + OCT_MDI2.Col.ToString();
            
            if (OCL_ProgTitle != null)
            {                
                OCL_ProgTitle.Location = new Point(0, (int)(25 * MMIConfig.ScreenStretch));
                OCL_ProgTitle.Size = new Size(ClientSize.Width / 2, (int)(25 * MMIConfig.ScreenStretch));                
                OCL_ProgTitle.Visible = true;
            }
            
            if (OCT_MDI != null)
            {                
                OCT_MDI.Location = new Point(0, (int)(50 * MMIConfig.ScreenStretch));
                OCT_MDI.Size = new Size(ClientSize.Width / 2, ClientSize.Height - (int)(25 * MMIConfig.ScreenStretch));
                OCT_MDI.Visible = true;
            }
            
            if (OCL_ProgTitle2 != null)
            {                
                OCL_ProgTitle2.Location = new Point(ClientSize.Width / 2, (int)(25 * MMIConfig.ScreenStretch));
                OCL_ProgTitle2.Size = new Size(ClientSize.Width / 2, (int)(25 * MMIConfig.ScreenStretch));                
                OCL_ProgTitle2.Visible = true;
            }
            
            if (OCT_MDI2 != null)
            {                
                OCT_MDI2.Location = new Point(ClientSize.Width / 2, (int)(50 * MMIConfig.ScreenStretch));
                OCT_MDI2.Size = new Size(ClientSize.Width / 2, ClientSize.Height - (int)(25 * MMIConfig.ScreenStretch));
                OCT_MDI2.Visible = true;
            }
        }
        
        //##@@##Controls Define
        private OCLabel OCL_ProgTitle;
        /// <summary>
        /// Title label for the second editor. It is placed at the same spot as OCL_ProgTitle and is
        /// shown only in the grouped layouts that include the second section.
        /// </summary>
        private OCLabel OCL_ProgTitle2;
        /// <summary>
        /// Holds the whole MDIBlock file without axes groups, or the section from BOF to "$2" with
        /// them.
        /// </summary>
        private OCText OCT_MDI;
        /// <summary>
        /// Holds the section from "$2" to EOF. It is used only when axes groups are enabled.
        /// </summary>
        private OCText OCT_MDI2;
        /// <summary>
        /// Polls R13 and R21 while the screen is shown. It is enabled in On_Show and disabled in
        /// On_Hide.
        /// </summary>
        private Timer tmr_100ms;
        //##@@##
    }
}
