/*
 * Shows a pop-up with a find box and, optionally, a replace box. The constructor builds both rows
 * once. ShowFindBox hides the replace row and shrinks the form, and ShowReplaceBox shows the row
 * again at full height. Both then call SetLayout and On_Show, which puts focus in the find box.
 * Enter in either box moves focus to the other and selects its text, and Escape sends the form to
 * the back and hides SIPKeyBoard. Callers read the typed strings through FindInput and
 * ReplaceInput.
 */
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    public class MMI_Replace : ScreenBase 
    {
        /// <summary>
        /// The four controls are created once in CreateScreen, which runs from the constructor;
        /// later calls only relabel, show or hide them.
        /// </summary>
        private Label m_LabPromptFind; 
        private Label m_LabPromptReplace; 
        private TextBox m_TxtFindValue;
        private TextBox m_TxtReplaceValue;

        /// <summary>
        /// Set appearance of two Input Box
        /// </summary>
        public void SetLayout(string PromptFind,string PromptReplace,string Title,string Default1,string Default2)
        {           
            // Both boxes are overwritten with the defaults. ShowFindBox and ShowReplaceBox pass
            // each box's own current text, so earlier input survives when the box is reopened.
            m_LabPromptFind.Text   = PromptFind;
            m_LabPromptReplace.Text= PromptReplace;
            m_TxtFindValue.Text    = Default1;
            m_TxtReplaceValue.Text = Default2;
            PutTitleString(Title);
            Text = Title;
            // The keyboard is placed under the form, offset by one label height. For example, with
            // Top 100, Height 150 and a label 24 high, it is shown at y = 274, starting at the
            // form's Left.
            SIPKeyBoard.Show(Left, Top + Height + m_LabPromptFind.Height);
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            // ShowFindBox and ShowReplaceBox call this directly with null sender and args, so it
            // must not read either of them.
            m_TxtFindValue.Focus();
        }

        //**************************************************************
        // Function      : public MMI_Replace()
        //**************************************************************
        /// <summary>
        /// MMI_Replace class constructor method.
        /// </summary>        
        //**************************************************************
        public MMI_Replace() : base() { CreateScreen(); }
        private void CreateScreen()
        {
            // With no close button, the only way to dismiss the form that this class provides is
            // Escape in either text box.
            CloseButtonVisible = false;
            SetPopupbase(true);
            
            m_LabPromptFind = new Label();
            m_LabPromptReplace = new Label();
            m_TxtFindValue = new TextBox();
            m_TxtReplaceValue = new TextBox();
            // lab_PromptFind
            m_LabPromptFind.Location = ReLayout.Point(8, 33);
            m_LabPromptFind.Size =ReLayout.Size(100, 24);
            // The font size scales with MMIConfig.FontStretch; for example, a stretch of 1.5 gives
            // 12 * 1.5 = 18 points. The labels use DefAppFontType and the text boxes use
            // ProgFontType.
            m_LabPromptFind.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch , FontStyle.Regular);      
            m_LabPromptFind.Text = "Prompt Find";
            
            // lab_PromptReplace
            m_LabPromptReplace.Location = ReLayout.Point(8, 73);
            m_LabPromptReplace.Size = ReLayout.Size(100, 24);
            m_LabPromptReplace.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_LabPromptReplace.Text = "Prompt Replace";
            
            // txt_FindValue
            m_TxtFindValue.Location = ReLayout.Point(110, 33);
            m_TxtFindValue.Size = ReLayout.Size(180, 27);
            m_TxtFindValue.Font = new Font(MMIConfig.ProgFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_TxtFindValue.Text = "";
            m_TxtFindValue.KeyDown += new KeyEventHandler(m_TxtFindValue_KeyDown);
            
            // txt_ReplaceValue
            m_TxtReplaceValue.Location = ReLayout.Point(110, 73);
            m_TxtReplaceValue.Size = ReLayout.Size(180, 27);
            m_TxtReplaceValue.Font = new Font(MMIConfig.ProgFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            m_TxtReplaceValue.Text = "";
            m_TxtReplaceValue.KeyDown += new KeyEventHandler(m_TxtReplaceValue_KeyDown);

            // This is the two-row size. ShowFindBox cuts the height to 75, which drops the replace
            // row that starts at y 73.
            ClientSize = ReLayout.Size(300, 150);

            Controls.Add(m_TxtFindValue);
            Controls.Add(m_TxtReplaceValue);
            Controls.Add(m_LabPromptFind);
            Controls.Add(m_LabPromptReplace);
        }

             //============================================================
        // Key Press Event

        void m_TxtFindValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the replace box only when that box is visible, so in find-only
            // mode focus stays put. The replace text is still selected.
            if (e.KeyCode == Keys.Return) //Enter KeyDown
            {
                if (m_TxtReplaceValue.Visible) 
                {
                    m_TxtReplaceValue.Focus();
                }
                if (m_TxtReplaceValue.Text.Length > 0) //Highlight Text if it is availiable.
                {
                    m_TxtReplaceValue.SelectionStart  = 0;
                    m_TxtReplaceValue.SelectionLength = m_TxtReplaceValue.Text.Length;
                }
            }
            if (e.KeyCode == Keys.Escape)
            {
                // Escape does not set Visible to false; the Show methods call BringToFront to
                // raise the form again.
                SendToBack();
                SIPKeyBoard.Hide();
            }
        }

        /// <summary>
        /// This mirrors the find-box handler: Enter returns focus to the find box and selects all
        /// of its text.
        /// </summary>
        void m_TxtReplaceValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (m_TxtFindValue.Visible) 
                {
                    m_TxtFindValue.Focus();
                }
                if (m_TxtFindValue.Text.Length > 0)
                {
                    m_TxtFindValue.SelectionStart = 0;
                    m_TxtFindValue.SelectionLength = m_TxtFindValue.Text.Length;
                }
            }
            if (e.KeyCode == Keys.Escape)
            {
                SendToBack();
                SIPKeyBoard.Hide();
            }
        }

        //============================================================
        // FunctionPublic
        public string FindInput
        {
            // Reads the live text box, so the value is whatever is typed at the moment of the
            // call.
            get { return m_TxtFindValue.Text; }
            set { m_TxtFindValue.Text = value; }
        }
        public string ReplaceInput
        {
            get { return m_TxtReplaceValue.Text; }
            set { m_TxtReplaceValue.Text = value; }
        }

        public void ShowFindBox()
        {
            // Makes the form visible and raises it above other windows before it is relaid out.
            if (this.Visible == false) this.Visible = true;
            this.BringToFront();

            // Hides the replace label and box and shrinks the form to 300x75, leaving only the
            // find row at y 33.
            m_TxtReplaceValue.Visible = false;
            m_LabPromptReplace.Visible = false;
            ClientSize = ReLayout.Size(300, 75);

            // The replace prompt is passed as an empty string because its label is hidden. The
            // current texts are passed back as defaults, so the input is kept.
            this.SetLayout(Calleno.OpenCNC.ResMap.Lookup("MMI::Program::SearchStr"), "", Calleno.OpenCNC.ResMap.Lookup("MMI::Program::SearchTitle1"), m_TxtFindValue.Text, m_TxtReplaceValue.Text);
            On_Show(null, null);
        }

        public void ShowReplaceBox()
        {
            if (this.Visible == false) this.Visible = true;
            this.BringToFront();
            
            // Restores the replace row and the full 300x150 size that ShowFindBox may have
            // reduced.
            m_TxtReplaceValue.Visible = true;
            m_LabPromptReplace.Visible = true;
            ClientSize = ReLayout.Size(300, 150);
            
            SetLayout(Calleno.OpenCNC.ResMap.Lookup("MMI::Program::ReplaceSearch"), Calleno.OpenCNC.ResMap.Lookup("MMI::Program::ReplaceStr"), Calleno.OpenCNC.ResMap.Lookup("Fenu::ProgramReplace::Replace"),
                      m_TxtFindValue.Text, m_TxtReplaceValue.Text);
            On_Show(null, null); // Focus on "FindValue"

        }

        public void SetFindBoxSelected()
        {
            // Focuses the find box only if it is visible, but selects its whole text in any case
            // so the next keystroke replaces it.
            if(m_TxtFindValue.Visible) m_TxtFindValue.Focus();
            if (m_TxtFindValue.Text.Length > 0)
            {
                m_TxtFindValue.SelectionStart = 0;
                m_TxtFindValue.SelectionLength = m_TxtFindValue.Text.Length;
            }

        }
    }
}
