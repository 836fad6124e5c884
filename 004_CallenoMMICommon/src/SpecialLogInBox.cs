/*
 * Modal login dialog driven mostly by keys. It offers "U" plus the end-user names from
 * AuthoManager, and a masked password box. InitAndShowDialog resets and fills the controls and
 * switches the function-key bar to "OkCancel" while ShowDialog runs. A key-down on either input
 * sets m_keyDownOnly, and the key-up handlers act only while it is set, then clear it. With
 * KeyPreview on, the form also forwards each key to MMIApi and to the static hooks. UserName and
 * UserPwd expose the chosen name and the typed password.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class SpecialLogInBox : Form
    {
        /// <summary>
        /// Optional hooks assigned from outside, and either may stay null. MouseHandlerProc runs on
        /// each mouse move over the form, and KeyHandlerProc after each form-level key-down.
        /// </summary>
        public static CustomApi.MouseHandler MouseHandlerProc;
        public static CustomApi.KeyHandler KeyHandlerProc;

        private System.Windows.Forms.Label lbl_Prompt;
        private System.Windows.Forms.Label lbl_Name;
        private System.Windows.Forms.Label lbl_Password;
        private System.Windows.Forms.ComboBox cbx_NameList;
        private System.Windows.Forms.TextBox tbx_Password;
        private System.Windows.Forms.Button btn_Ok;
        /// <summary>
        /// True while the name list is treated as dropped open. Return toggles it in
        /// cbx_NameList_KeyUp, and it decides what Down does there.
        /// </summary>
        private bool m_bCombBoxDropped;

        public string UserName { get { return cbx_NameList.Text; } }
        public string UserPwd{ get { return tbx_Password.Text; } }
        public SpecialLogInBox()
        {
            // KeyPreview lets SpecialLogInBox_KeyDown see keys before the focused control handles
            // them.
            KeyPreview = true;
            this.MouseMove += new MouseEventHandler(SpecialLogInBox_MouseMove);
            this.KeyDown += new KeyEventHandler(SpecialLogInBox_KeyDown);
            this.KeyUp += new KeyEventHandler(SpecialLogInBox_KeyUp); 
           
            lbl_Prompt = new System.Windows.Forms.Label();
            lbl_Prompt.Location = ReLayout.Point(30, 20);
            lbl_Prompt.Size = ReLayout.Size(270, 28);
            // Every font is scaled by MMIConfig.ScreenStretch and every position and size passes
            // through ReLayout, so the layout follows the configured screen scale.
            lbl_Prompt.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            lbl_Prompt.Text = ResMap.Lookup("Autho::PromptChooseNamePwd");
            Controls.Add(lbl_Prompt);

            lbl_Name = new System.Windows.Forms.Label();
            lbl_Name.Location = ReLayout.Point(35, 62);
            lbl_Name.Size = ReLayout.Size(60, 28);
            lbl_Name.TextAlign = ContentAlignment.TopLeft;  
            lbl_Name.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            lbl_Name.Text = ResMap.Lookup("Autho::Lab_Name");
            Controls.Add(lbl_Name);

            lbl_Password = new Label();
            lbl_Password.Location = ReLayout.Point(35, 102);
            lbl_Password.Size = ReLayout.Size(60, 28);
            lbl_Password.TextAlign = ContentAlignment.TopLeft;  
            lbl_Password.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            lbl_Password.Text = ResMap.Lookup("Autho::Lab_Password");
            Controls.Add(lbl_Password);

            tbx_Password = new TextBox();
            tbx_Password.Location = ReLayout.Point(100, 100);
            tbx_Password.Size = ReLayout.Size(190, 28);
            tbx_Password.TextAlign = HorizontalAlignment.Left;
            tbx_Password.Font = new Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            tbx_Password.KeyDown += new KeyEventHandler(Input_KeyDown);
            tbx_Password.KeyUp += new KeyEventHandler(tbx_Password_KeyUp);
            tbx_Password.PasswordChar = '*';
            Controls.Add(tbx_Password);

            cbx_NameList = new ComboBox();
            cbx_NameList.Location = ReLayout.Point(100, 60);
            cbx_NameList.Size = ReLayout.Size(190, 28);
            cbx_NameList.TabIndex = 1;
            cbx_NameList.Font = new Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            cbx_NameList.KeyDown += new KeyEventHandler(Input_KeyDown);
            cbx_NameList.KeyUp += new KeyEventHandler(cbx_NameList_KeyUp);
            // DropDownList allows only names from the list.
            cbx_NameList.DropDownStyle = ComboBoxStyle.DropDownList;
            Controls.Add(cbx_NameList);

            btn_Ok = new System.Windows.Forms.Button();
            btn_Ok.Location = ReLayout.Point(220, 140);
            btn_Ok.Size = ReLayout.Size(70, 25);
            btn_Ok.Text = ResMap.Lookup("MMI::Common::BtnOK");
            btn_Ok.Font = new System.Drawing.Font(MMIConfig.ProgFontType, 10 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            // The OK button is not a tab stop; keyboard movement between the two inputs is done
            // with Up and Down in the key-up handlers.
            btn_Ok.TabStop = false;
            btn_Ok.Click += new EventHandler(btn_Ok_Click);
            Controls.Add(btn_Ok);  

            Location = ReLayout.Point(230, 150);
            Size = ReLayout.Size(320, 200);
            Font = new System.Drawing.Font(MMIConfig.ProgFontType, 12 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            Text = ResMap.Lookup("Autho::TitleLogIn");
            MinimizeBox = false;
            MaximizeBox = false;
        }

        /// <summary>
        /// The platform's keybd_event from Coredll.dll, used to inject a key press when Return is
        /// pressed on the name list.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "keybd_event", SetLastError = true)]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        /// <summary>
        /// Each call starts fresh: the password is cleared, the drop state is reset, and the list
        /// is rebuilt with "U" first, then each end-user name that does not contain "SAMPLE". Index
        /// 0 selects "U". Returns the DialogResult set by the key handlers or the OK button.
        /// </summary>
        public DialogResult InitAndShowDialog()
        {
            m_bCombBoxDropped = false;
            tbx_Password.Text = "";
            cbx_NameList.Items.Clear();
            cbx_NameList.Items.Add("U");
            List<string> nameList = AuthoManager.GetEndUserNameList();
            for (int n = 0; n < nameList.Count; n++)
            {
                //skip sample
                if (nameList[n].IndexOf("SAMPLE") >= 0)
                    continue;
                cbx_NameList.Items.Add(nameList[n]);
            }
            cbx_NameList.SelectedIndex = 0;
            tbx_Password.Focus();
            CustomApi.Fbr_FunctionKey.LinkTo("OkCancel");
            DialogResult result = ShowDialog();
            // Once ShowDialog returns, the bar is linked back with "..".
            if (CustomApi.Fbr_FunctionKey != null)
                CustomApi.Fbr_FunctionKey.LinkTo("..");
            return result;
        }

        void Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
                e.Handled = true;   //keep focus

            m_keyDownOnly = true;
        }

        /// <summary>
        /// Pairs each key-up with a key-down on one of the inputs. A key whose down went elsewhere,
        /// with its up arriving here after focus moved, is ignored.
        /// </summary>
        private bool m_keyDownOnly;

        /// <summary>
        /// The first Return marks the list as dropped and injects a key press, and the next Return
        /// clears the mark. Down moves focus to the password box when the list is not dropped;
        /// otherwise it advances the selection, stopping at the last entry. F1 confirms, and Escape
        /// and F2 cancel.
        /// </summary>
        void cbx_NameList_KeyUp(object sender, KeyEventArgs e)
        {
            if (m_keyDownOnly)
            {
                switch (e.KeyCode)
                {
                    case Keys.Return:
                        if (m_bCombBoxDropped == false)
                        {
                            m_bCombBoxDropped = true;
                            keybd_event(0x73, 0, 0, 0);
                        }
                        else 
                        {
                            m_bCombBoxDropped = false;
                        }
                        break;
                    case Keys.Escape:
                        DialogResult = DialogResult.Cancel;
                        Close();
                        break;
                    case Keys.Down:
                        if (m_bCombBoxDropped == false)   //not dropped yet
                        {
                            if (tbx_Password != null)
                                tbx_Password.Focus();
                        }
                        else
                        {
                            //select down in combobox
                            if (cbx_NameList.SelectedIndex + 1 < cbx_NameList.Items.Count)
                                cbx_NameList.SelectedIndex++;                          
                        }                        
                        break;
                    case Keys.F1:
                        DialogResult = DialogResult.OK;
                        Close();
                        break;
                    case Keys.F2:
                        DialogResult = DialogResult.Cancel;
                        Close();
                        break;
                }
                m_keyDownOnly = false;
            }        
        }
        /// <summary>
        /// Return or F1 confirms, Escape or F2 cancels, and Up returns focus to the name list.
        /// </summary>
        void tbx_Password_KeyUp(object sender, KeyEventArgs e)
        {
            if (m_keyDownOnly)
            {
                switch (e.KeyCode)
                {
                    case Keys.Return:
                    case Keys.F1:
                        DialogResult = DialogResult.OK;
                        Close();
                        break;
                    case Keys.Escape:
                    case Keys.F2:
                        DialogResult = DialogResult.Cancel;
                        Close();
                        break;
                    case Keys.Up:
                        if (cbx_NameList != null)
                            cbx_NameList.Focus();
                        break;
                }
                m_keyDownOnly = false;
            }
        }

        void btn_Ok_Click(object sender, EventArgs e)
        {          
            DialogResult = DialogResult.OK;
            Close();
        }

        void SpecialLogInBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (MouseHandlerProc != null)
                MouseHandlerProc();
        }
        /// <summary>
        /// Letter and digit keys, from the top row or the numpad, set
        /// MMIApi.bProtectOPLogPostKeydown. A key code equal to Keys.NumPad9 | Keys.F17 calls
        /// Cnc.ResetCNC. Every key then goes to MMIApi.CaptureForm_KeyDown and, if set, to
        /// KeyHandlerProc.
        /// </summary>
        void SpecialLogInBox_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) || (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) || (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))
            {
                MMIApi.bProtectOPLogPostKeydown = true;
            }

            switch (e.KeyCode)
            {
                case Keys.NumPad9 | Keys.F17:
                    {
                        Cnc.ResetCNC();
                        break;
                    }
            }

            MMIApi.CaptureForm_KeyDown(sender, e);
            if (KeyHandlerProc != null)
                KeyHandlerProc();   //trigger key event              
        }
        /// <summary>
        /// Key-up goes only to MMIApi.CaptureForm_KeyUp.
        /// </summary>
        void SpecialLogInBox_KeyUp(object sender, KeyEventArgs e)
        {
            MMIApi.CaptureForm_KeyUp(sender, e);          
        }

    }

}
