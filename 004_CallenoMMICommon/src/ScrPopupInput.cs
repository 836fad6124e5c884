/*
 * Shows a small popup input screen with up to three labelled text boxes, set up by one of three
 * browser actions for absolute, incremental or mass modification. Each action switches to this
 * screen and calls SetLayout to set the labels, the title and how many boxes are active. It then
 * places the screen with SetLocationAndSize and records the ModifyType. Up and Down cycle focus
 * among the active boxes. Return moves on to the next box, or, on the last one, goes back to the
 * previous screen and raises ScrPopupInputModifyFinish. Callers then read the entries through
 * GetTxtBoxContent and GetModifyType.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen will show while modify some data
    /// </summary>
    public class ScrPopupInput : ScreenBase
    {
        #region "VARIABLE DECLARE"

        private Label lab_First;
        private Label lab_Second;
        private Label lab_Third;
        private TextBox txt_First;
        private TextBox txt_Second;
        private TextBox txt_Third;

        /// <summary>
        /// Number of active text boxes, at most 3 as set by SetLayout; focus cycling and the Return
        /// check both wrap at this count.
        /// </summary>
        private int m_Max_txtNum = 1;
        /// <summary>
        /// One-based index of the box that has focus. The GotFocus handlers keep it current, so
        /// mouse clicks and arrow-key moves agree on which box is active.
        /// </summary>
        private int m_CurTxtNum = 1;

        #endregion

        #region "ENUMERATE DECLARE"

        public enum ModifyType
        {
            Type_First,
            Type_Second,
            Type_Third,
            Type_Absolute,
            Type_Incremental,
            Type_MassModify
        }

        private enum TxtBoxMoveDir
        {
            Dir_Forward,
            Dir_Backward
        }

        #endregion

        /// <summary>
        /// Defaults to Type_Absolute until a Do action or SetModifyType changes it; the three Do
        /// actions set Absolute, Incremental and MassModify respectively.
        /// </summary>
        ModifyType m_ModifyType = ModifyType.Type_Absolute;

        #region "SETUP FUNCTIONS"

        /// <summary>
        /// Clamps num to at most 3, so SetLayout(5, ...) uses three boxes. All three labels and
        /// boxes are written whatever num is; the boxes past num are only left out of focus cycling
        /// and the Return check. The screen is preloaded first when needed, so that it is loaded
        /// before its controls are written.
        /// </summary>
        public void SetLayout(int num, string L_First, string L_Second, string L_Third, string Title, string Default1, string Default2, string Default3)
        {
            if (!isLoaded)
            {
                this.PreLoad();
            }

            m_Max_txtNum = (num < 3) ? num : 3;
            lab_First.Text = L_First;
            lab_Second.Text = L_Second;
            lab_Third.Text = L_Third;

            txt_First.Text = Default1;
            txt_Second.Text = Default2;
            txt_Third.Text = Default3;

            // The title goes both to PutTitleString and to the form's own Text.
            PutTitleString(Title);
            this.Text = Title;
        }

        public void SetLocationAndSize(Point Location, Size Size)
        {
            // Size and location both pass through ReLayout, so callers give values in the same
            // units as the coordinates used in InitComponent.
            this.Size = ReLayout.Size(Size.Width, Size.Height);
            this.Location = ReLayout.Point(Location.X, Location.Y);
        }

        public override void SetChildFocus()
        {
            // Initial focus goes to the first box, whose GotFocus handler sets m_CurTxtNum back to
            // 1.
            txt_First.Focus();
        }

        #endregion

        public ScrPopupInput()
            : base()
        {
            this.CreateScreen();
            // Action names must match exactly the strings the browser dispatches, including the
            // misspelled "Absoltue". An action with '_' is dispatched by the upper-cased text
            // before it, so "DoExitScrPopup_Input" is registered as "DOEXITSCRPOPUP".
            AddAction("DoAbsoltueModifyValue", DoAbsoltueModifyValue);
            AddAction("DoIncrementalModifyValue", DoIncrementalModifyValue);
            AddAction("DoMassModifyValue", DoMassModifyValue);
            AddAction("GetScrPopupInput", GetScrPopupInput);
            AddAction("DOEXITSCRPOPUP", DoExitScrPopup_Input);
        }

        /// <summary>
        /// Builds the three rows once, guarded by isLoaded. Labels sit at x 8 and text boxes at x
        /// 110, on rows at y 33, 73 and 113, all scaled through ReLayout, with fonts scaled by
        /// MMIConfig.FontStretch. Every box shares txt_KeyDown and has its own GotFocus handler
        /// that records its index.
        /// </summary>
        public override void InitComponent()
        {
            if (!isLoaded)
            {
                //●Component initialization

                lab_First = new Label();
                lab_Second = new Label();
                lab_Third = new Label();
                txt_First = new TextBox();
                txt_Second = new TextBox();
                txt_Third = new TextBox();

                //  lab_First
                lab_First.Location = ReLayout.Point(8, 33);
                lab_First.Size = ReLayout.Size(100, 24);
                lab_First.Name = "lab_First";
                lab_First.TabIndex = 6;
                lab_First.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                //	lab_Second
                lab_Second.Location = ReLayout.Point(8, 73);
                lab_Second.Size = ReLayout.Size(100, 24);
                lab_Second.Name = "lab_Second";
                lab_Second.TabIndex = 7;
                lab_Second.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                //	lab_Third
                lab_Third.Location = ReLayout.Point(8, 113);
                lab_Third.Size = ReLayout.Size(100, 24);
                lab_Third.Name = "lab_Third";
                lab_Third.TabIndex = 7;
                lab_Third.Font = new Font(MMIConfig.DefAppFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                //	txt_First
                txt_First.Location = ReLayout.Point(110, 33);
                txt_First.Size = ReLayout.Size(180, 27);
                txt_First.Name = "txt_First";
                txt_First.TabIndex = 4;
                txt_First.Font = new Font(MMIConfig.ProgFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                txt_First.Text = "";
                txt_First.KeyDown += new KeyEventHandler(this.txt_KeyDown);
                txt_First.GotFocus += new System.EventHandler(txt_First_GotFocus);
                //	txt_Second
                txt_Second.Location = ReLayout.Point(110, 73);
                txt_Second.Size = ReLayout.Size(180, 27);
                txt_Second.Name = "txt_First";
                txt_Second.TabIndex = 5;
                txt_Second.Font = new Font(MMIConfig.ProgFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                txt_Second.Text = "";
                txt_Second.KeyDown += new KeyEventHandler(this.txt_KeyDown);
                txt_Second.GotFocus += new System.EventHandler(txt_Second_GotFocus);
                //	txt_Third
                txt_Third.Location = ReLayout.Point(110, 113);
                txt_Third.Size = ReLayout.Size(180, 27);
                txt_Third.Name = "txt_Third";
                txt_Third.TabIndex = 5;
                txt_Third.Font = new Font(MMIConfig.ProgFontType, 12f * MMIConfig.FontStretch, FontStyle.Regular);
                txt_Third.Text = "";
                txt_Third.KeyDown += new KeyEventHandler(this.txt_KeyDown);
                txt_Third.GotFocus += new System.EventHandler(txt_Third_GotFocus);
                //Setup Screen (ClientSize - Client area rectangle)
                this.ClientSize = ReLayout.Size(300, 150);
                //Setup Screen (Add Controls)
                this.Controls.Add(this.txt_First);
                this.Controls.Add(this.txt_Second);
                this.Controls.Add(this.txt_Third);
                this.Controls.Add(this.lab_First);
                this.Controls.Add(this.lab_Second);
                this.Controls.Add(this.lab_Third);
            }
        }

        private void CreateScreen()
        {
            this.CloseButtonVisible = false;
            this.Name = "Scr_Input";
        }

        #region "EVENTS"

        private void txt_Third_GotFocus(System.Object sender, EventArgs e)
        {
            m_CurTxtNum = 3;
        }

        private void txt_Second_GotFocus(System.Object sender, EventArgs e)
        {
            m_CurTxtNum = 2;
        }

        private void txt_First_GotFocus(System.Object sender, EventArgs e)
        {
            m_CurTxtNum = 1;
        }

        /// <summary>
        /// 鍋功能鍵
        /// 轉向
        /// </summary>
        private void txt_KeyDown(System.Object sender, KeyEventArgs e)
        {
            // Down and Up move focus forward and backward through the active boxes, and Return
            // either advances or finishes input; the checks are independent ifs, and other keys
            // fall through to the text box.
            if ((e.KeyCode == Keys.Down))
            {
                GotoNextTextBox(TxtBoxMoveDir.Dir_Forward);
            }

            if ((e.KeyCode == Keys.Up))
            {
                GotoNextTextBox(TxtBoxMoveDir.Dir_Backward);
            }

            if ((e.KeyCode == Keys.Return))
            {
                OnTxtReturnHappen();
            }
        }

        private void GotoNextTextBox(TxtBoxMoveDir dir)
        {
            if (dir == TxtBoxMoveDir.Dir_Forward)
            {
                // Forward wraps with modulo: with three boxes 1→2, 2→3 and 3→(3%3)+1=1, while with
                // one box (1%1)+1 keeps focus on the first.
                m_CurTxtNum = (m_CurTxtNum % m_Max_txtNum) + 1;
            }
            else
            {
                // Backward wraps from the first box to the last active one, e.g. 1→0→3 when three
                // boxes are active.
                m_CurTxtNum--;
                if (m_CurTxtNum == 0)
                {
                    m_CurTxtNum = m_Max_txtNum;
                }
            }
            // Focus() also fires the matching GotFocus handler, which writes the same value into
            // m_CurTxtNum again.
            switch (m_CurTxtNum)
            {
                case 1:
                    this.txt_First.Focus();
                    break;
                case 2:
                    this.txt_Second.Focus();
                    break;
                case 3:
                    this.txt_Third.Focus();
                    break;
                default:
                    break;
            }
        }

        private void OnTxtReturnHappen()
        {
            //檢查是否是最後的一行
            int TxtNum = (m_CurTxtNum % m_Max_txtNum);
            // A remainder of 0 means the focused box is the last active one. With three boxes, box
            // 3 gives 3%3=0 and finishes, while box 2 gives 2 and moves on; with one box, Return
            // always finishes.
            if ((TxtNum == 0))
            {
                txt_KeyInFinish();
            }
            else
            {
                GotoNextTextBox(TxtBoxMoveDir.Dir_Forward);
            }
        }

        private void txt_KeyInFinish()
        {
            // Returns to the previous screen before raising ScrPopupInputModifyFinish. The text
            // boxes keep their contents, so whatever handles that action can still read them
            // through GetTxtBoxContent and GetModifyType.
            RaiseBackPreScreen(this, null);
            RaiseBrowserAction(this, new ActionEventArgs("ScrPopupInputModifyFinish"));
        }

        #endregion

        #region "DO SOME DIRECT ACTIONS"

        private void DoAbsoltueModifyValue(System.Object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this, true);
            // One box labelled from resource key MMI::Scr_Input::New, with an empty default. The
            // 300 by 70 size leaves the second and third rows, placed at y 73 and 113, below the
            // screen's height.
            SetLayout(1, ResMap.Lookup("MMI::Scr_Input::New")
            , "", "", ResMap.Lookup("MMI::Scr_Input_Absolute"), "", "", "");
            SetLocationAndSize(new Point(250, 200), new Size(300, 70));
            m_ModifyType = ModifyType.Type_Absolute;
        }

        private void DoIncrementalModifyValue(System.Object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this, true);
            // Same one-box layout and placement as the absolute case, differing only in label,
            // title and the recorded ModifyType.
            SetLayout(1, ResMap.Lookup("MMI::Scr_Input::Modify")
            , "", "", ResMap.Lookup("MMI::Scr_Input_Incremental"), "", "", "");
            SetLocationAndSize(new Point(250, 200), new Size(300, 70));
            m_ModifyType = ModifyType.Type_Incremental;
        }

        private void DoMassModifyValue(System.Object sender, EventArgs e)
        {
            this.RaiseSwitchScreen(this, true);
            // Three boxes labelled From, End and Modify by resource key. Passing null as the
            // defaults clears the boxes, since a WinForms TextBox turns a null Text into an empty
            // string. The 300 by 150 size, placed higher at y 160, reaches past the third row at y
            // 113.
            SetLayout(3, ResMap.Lookup("MMI::Scr_Input::From")
            , ResMap.Lookup("MMI::Scr_Input::End")
            , ResMap.Lookup("MMI::Scr_Input::Modify")
            , ResMap.Lookup("MMI::Scr_Input_Mass"), null, null, null);
            SetLocationAndSize(new Point(250, 160), new Size(300, 150));
            m_ModifyType = ModifyType.Type_MassModify;
        }

        private void GetScrPopupInput(System.Object sender, EventArgs e)
        {
            // Only raises ReturnScrPopupInput and reads no box itself, leaving the receiver to
            // fetch the values through GetTxtBoxContent.
            RaiseBrowserAction(this, new ActionEventArgs("ReturnScrPopupInput"));
        }

        private void DoExitScrPopup_Input(System.Object sender, EventArgs e)
        {
            // Leaves without raising ScrPopupInputModifyFinish, so the entries are not reported;
            // SIPKeyBoard is hidden as well.
            RaiseBackPreScreen(this, e);
            SIPKeyBoard.Hide();
        }

        #endregion

        public ModifyType GetModifyType()
        {
            return m_ModifyType;
        }

        public void SetModifyType(ModifyType type)
        {
            m_ModifyType = type;
        }

        /// <summary>
        /// Maps 1, 2 and 3 to the first, second and third box, and returns an empty string for any
        /// other number. The screen is preloaded first when needed, so the boxes can be read before
        /// the popup has been shown.
        /// </summary>
        public string GetTxtBoxContent(int num)
        {
            if (!isLoaded)
            {
                this.PreLoad();
            }
            string ret = "";
            switch (num)
            {
                case 1:
                    ret = this.txt_First.Text;
                    break;
                case 2:
                    ret = this.txt_Second.Text;
                    break;
                case 3:
                    ret = this.txt_Third.Text;
                    break;
                default:
                    break;
            }
            return ret;
        }

    }
}
