/*
 * Modal dialog that collects an option password typed across six text boxes, next to a serial
 * value read from the CNC option protection. SetLayout clears the boxes, fills the labels and
 * positions the form, and ShowDialogAndChangeFenu then switches the function-key bar and on-screen
 * keyboard around ShowDialog. Per-box key and text handlers move focus through the txt_Collection
 * array. Enter, F1 or the OK button joins the trimmed boxes into InputValue and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.OpenCNC;
using System.Drawing;

namespace Calleno.MMICommon
{
    public class Frm_PassOption : System.Windows.Forms.Form
    {
        private Panel Pan_Pass;
        private Button btn_Ok;
        private Button btn_Cancel;
        private TextBox txt_Pass6;
        private TextBox txt_Pass5;
        private TextBox txt_Pass4;
        private TextBox txt_Pass3;
        private TextBox txt_Pass2;
        private TextBox txt_Pass1;
        /// <summary>
        /// Holds 8 entries so that box n sits at index n. Indexes 0 and 7 repeat boxes 6 and 1, so
        /// moving back from box 1 reaches box 6, and moving forward from box 6 reaches box 1,
        /// without bounds checks.
        /// </summary>
        private TextBox[] txt_Collection;
        private Label lab_TitlePassword;
        private Label lab_SerialValue;
        private Label lab_TitleSerial;
        private Label lab_PassStatus;
        /// <summary>
        /// Written only by InputProcess (the joined text) and InputEscape (empty), and read through
        /// InputValue.
        /// </summary>
        private string PasswordInput = "";
        /// <summary>
        /// Set by any key press on the form or a button, or by Escape, F1, F2 or Return in a box.
        /// KeyUp acts only while the flag is set, then clears it.
        /// </summary>
        private bool keyDownOnly;

        public Frm_PassOption()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Boxes 1 to 5 take up to 7 characters and box 6 up to 3. Only boxes 1 to 5 get
        /// TextChanged handlers, so filling box 6 does not move focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.KeyDown += new KeyEventHandler(btn_KeyDown);
            this.KeyUp += new KeyEventHandler(this.btn_KeyUp);

            this.Pan_Pass = new Panel();
            this.btn_Ok = new Button();
            this.btn_Cancel = new Button();
            this.txt_Pass6 = new TextBox();
            this.txt_Pass5 = new TextBox();
            this.txt_Pass4 = new TextBox();
            this.txt_Pass3 = new TextBox();
            this.txt_Pass2 = new TextBox();
            this.txt_Pass1 = new TextBox();
            this.lab_TitlePassword = new Label();
            this.lab_SerialValue = new Label();
            this.lab_TitleSerial = new Label();
            this.lab_PassStatus = new Label();

            #region Pan_Pass
            this.Pan_Pass.Controls.Add(this.btn_Cancel);
            this.Pan_Pass.Controls.Add(this.btn_Ok);
            this.Pan_Pass.Controls.Add(this.txt_Pass6);
            this.Pan_Pass.Controls.Add(this.txt_Pass5);
            this.Pan_Pass.Controls.Add(this.txt_Pass4);
            this.Pan_Pass.Controls.Add(this.txt_Pass3);
            this.Pan_Pass.Controls.Add(this.txt_Pass2);
            this.Pan_Pass.Controls.Add(this.txt_Pass1);
            this.Pan_Pass.Controls.Add(this.lab_TitlePassword);
            this.Pan_Pass.Controls.Add(this.lab_SerialValue);
            this.Pan_Pass.Controls.Add(this.lab_TitleSerial);
            this.Pan_Pass.Controls.Add(this.lab_PassStatus);
            this.Pan_Pass.Location = MMICommon.Tools.ReLayout.Point(0, 0);
            this.Pan_Pass.Size = MMICommon.Tools.ReLayout.Size(360, 173);
            this.Pan_Pass.TabIndex = 9;
            #endregion
            #region btn_Cancel
            this.btn_Cancel.Location = MMICommon.Tools.ReLayout.Point(266, 136);
            this.btn_Cancel.Size = MMICommon.Tools.ReLayout.Size(90, 30);
            this.btn_Cancel.TabIndex = 8;
            this.btn_Cancel.Font = new Font(MMIConfig.DefAppFontType,
                                            12 * MMIConfig.FontStretch,
                                            System.Drawing.FontStyle.Regular);
            this.btn_Cancel.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnCancel");
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            this.btn_Cancel.KeyDown += new KeyEventHandler(btn_KeyDown);
            this.btn_Cancel.KeyUp += new KeyEventHandler(btn_KeyUp);
            #endregion
            #region btn_Ok
            this.btn_Ok.Location = MMICommon.Tools.ReLayout.Point(160, 136);
            this.btn_Ok.Size = MMICommon.Tools.ReLayout.Size(90, 30);
            this.btn_Ok.TabIndex = 7;
            this.btn_Ok.Font = new Font(MMIConfig.DefAppFontType,
                                        12 * MMIConfig.FontStretch,
                                        System.Drawing.FontStyle.Regular);
            this.btn_Ok.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Common::BtnOK");
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            this.btn_Ok.KeyDown += new KeyEventHandler(btn_KeyDown);
            this.btn_Ok.KeyUp += new KeyEventHandler(btn_KeyUp);
            #endregion
            #region txt_Pass6
            this.txt_Pass6.Font = new Font(MMIConfig.DefAppFontType,
                                        12 * MMIConfig.FontStretch,
                                        System.Drawing.FontStyle.Regular);
            this.txt_Pass6.Location = MMICommon.Tools.ReLayout.Point(276, 101);
            this.txt_Pass6.MaxLength = 3;
            this.txt_Pass6.Size = MMICommon.Tools.ReLayout.Size(24, 26);
            this.txt_Pass6.TabIndex = 6;
            this.txt_Pass6.Text = "";
            this.txt_Pass6.KeyDown += new KeyEventHandler(this.txt_Pass6_KeyDown);
            this.txt_Pass6.KeyUp += new KeyEventHandler(this.btn_KeyUp);
            #endregion
            #region txt_Pass5
            this.txt_Pass5.Font = new Font(MMIConfig.DefAppFontType,
                                            12 * MMIConfig.FontStretch,
                                            System.Drawing.FontStyle.Regular);
            this.txt_Pass5.Location = MMICommon.Tools.ReLayout.Point(192, 101);
            this.txt_Pass5.MaxLength = 7;
            this.txt_Pass5.Size = MMICommon.Tools.ReLayout.Size(80, 26);
            this.txt_Pass5.TabIndex = 5;
            this.txt_Pass5.Text = "";
            this.txt_Pass5.KeyDown += new KeyEventHandler(this.txt_Pass5_KeyDown);
            this.txt_Pass5.KeyUp += new KeyEventHandler(this.btn_KeyUp);
            this.txt_Pass5.TextChanged += new System.EventHandler(this.txt_Pass5_TextChanged);
            #endregion
            #region txt_Pass4
            this.txt_Pass4.Font = new Font(MMIConfig.DefAppFontType,
                                            12 * MMIConfig.FontStretch,
                                            System.Drawing.FontStyle.Regular);
            this.txt_Pass4.Location = MMICommon.Tools.ReLayout.Point(108, 101);
            this.txt_Pass4.MaxLength = 7;
            this.txt_Pass4.Size = MMICommon.Tools.ReLayout.Size(80, 26);
            this.txt_Pass4.TabIndex = 4;
            this.txt_Pass4.Text = "";
            this.txt_Pass4.KeyDown += new KeyEventHandler(this.txt_Pass4_KeyDown);
            this.txt_Pass4.KeyUp += new KeyEventHandler(this.btn_KeyUp);
            this.txt_Pass4.TextChanged += new System.EventHandler(this.txt_Pass4_TextChanged);
            #endregion
            #region txt_Pass3
            this.txt_Pass3.Font = new Font(MMIConfig.DefAppFontType,
                                            12 * MMIConfig.FontStretch,
                                            System.Drawing.FontStyle.Regular);
            this.txt_Pass3.Location = MMICommon.Tools.ReLayout.Point(276, 71);
            this.txt_Pass3.MaxLength = 7;
            this.txt_Pass3.Size = MMICommon.Tools.ReLayout.Size(80, 26);
            this.txt_Pass3.TabIndex = 3;
            this.txt_Pass3.Text = "";
            this.txt_Pass3.KeyDown += new KeyEventHandler(this.txt_Pass3_KeyDown);
            this.txt_Pass3.KeyUp += new KeyEventHandler(this.btn_KeyUp);
            this.txt_Pass3.TextChanged += new System.EventHandler(this.txt_Pass3_TextChanged);
            #endregion
            #region txt_Pass2
            this.txt_Pass2.Font = new Font(MMIConfig.DefAppFontType,
                                            12 * MMIConfig.FontStretch,
                                            System.Drawing.FontStyle.Regular);
            this.txt_Pass2.Location = MMICommon.Tools.ReLayout.Point(192, 71);
            this.txt_Pass2.MaxLength = 7;
            this.txt_Pass2.Size = MMICommon.Tools.ReLayout.Size(80, 26);
            this.txt_Pass2.TabIndex = 2;
            this.txt_Pass2.Text = "";
            this.txt_Pass2.KeyDown += new KeyEventHandler(this.txt_Pass2_KeyDown);
            this.txt_Pass2.KeyUp += new KeyEventHandler(this.btn_KeyUp);
            this.txt_Pass2.TextChanged += new System.EventHandler(this.txt_Pass2_TextChanged);
            #endregion
            #region txt_Pass1
            this.txt_Pass1.Font = new Font(MMIConfig.DefAppFontType,
                                            12 * MMIConfig.FontStretch,
                                            System.Drawing.FontStyle.Regular);
            this.txt_Pass1.Location = MMICommon.Tools.ReLayout.Point(108, 71);
            this.txt_Pass1.MaxLength = 7;
            this.txt_Pass1.Size = MMICommon.Tools.ReLayout.Size(80, 26);
            this.txt_Pass1.TabIndex = 1;
            this.txt_Pass1.Text = "";
            this.txt_Pass1.KeyDown += new KeyEventHandler(this.txt_Pass1_KeyDown);
            this.txt_Pass1.KeyUp += new KeyEventHandler(this.btn_KeyUp);
            this.txt_Pass1.TextChanged += new System.EventHandler(this.txt_Pass1_TextChanged);
            #endregion
            #region lab_TitlePassword
            this.lab_TitlePassword.Font = new Font(MMIConfig.DefAppFontType,
                                                    12 * MMIConfig.FontStretch,
                                                    System.Drawing.FontStyle.Regular);
            this.lab_TitlePassword.Location = MMICommon.Tools.ReLayout.Point(8, 71);
            this.lab_TitlePassword.Size = MMICommon.Tools.ReLayout.Size(100, 24);
            this.lab_TitlePassword.Text = "Password";
            #endregion
            #region lab_SerialValue
            this.lab_SerialValue.Font = new Font(MMIConfig.DefAppFontType,
                                                    12 * MMIConfig.FontStretch,
                                                    System.Drawing.FontStyle.Regular);
            this.lab_SerialValue.Location = MMICommon.Tools.ReLayout.Point(108, 39);
            this.lab_SerialValue.Size = MMICommon.Tools.ReLayout.Size(228, 24);
            this.lab_SerialValue.Text = "1234";
            #endregion
            #region lab_TitleSerial
            this.lab_TitleSerial.Font = new Font(MMIConfig.DefAppFontType,
                                                    12 * MMIConfig.FontStretch,
                                                    System.Drawing.FontStyle.Regular);
            this.lab_TitleSerial.Location = MMICommon.Tools.ReLayout.Point(8, 39);
            this.lab_TitleSerial.Size = MMICommon.Tools.ReLayout.Size(100, 24);
            this.lab_TitleSerial.Text = "Serial:";
            #endregion
            #region lab_PassStatus
            this.lab_PassStatus.Font = new Font(MMIConfig.DefAppFontType,
                                                12 * MMIConfig.FontStretch,
                                                System.Drawing.FontStyle.Regular);
            this.lab_PassStatus.Location = MMICommon.Tools.ReLayout.Point(8, 7);
            this.lab_PassStatus.Size = MMICommon.Tools.ReLayout.Size(312, 24);
            #endregion
            #region Form
            this.txt_Collection = new TextBox[8] { this.txt_Pass6, this.txt_Pass1,
                                                    this.txt_Pass2, this.txt_Pass3,
                                                    this.txt_Pass4, this.txt_Pass5,
                                                    this.txt_Pass6, this.txt_Pass1 };

            this.Font = new Font(MMIConfig.DefAppFontType,
                                    12 * MMIConfig.FontStretch,
                                    System.Drawing.FontStyle.Regular);
            this.ClientSize = MMICommon.Tools.ReLayout.Size(372, 173);
            this.Controls.Add(this.Pan_Pass);
            this.Text = "Form1";
            #endregion
        }

        /// <summary>
        /// Clears all six boxes, sets localized captions, shows PassSeed as the serial and moves
        /// the form to (x, y). Any error is shown in a message box.
        /// </summary>
        public void SetLayout(int x, int y, string PasswordHintString)
        {
            try
            {
                txt_Pass1.Text = "";
                txt_Pass2.Text = "";
                txt_Pass3.Text = "";
                txt_Pass4.Text = "";
                txt_Pass5.Text = "";
                txt_Pass6.Text = "";

                this.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::OptionPassword::Title");
                this.lab_PassStatus.Text = PasswordHintString;
                this.lab_TitleSerial.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Password::CheckNo");
                this.lab_TitlePassword.Text = Calleno.OpenCNC.ResMap.Lookup("MMI::Password::PassNo");
                this.lab_SerialValue.Text = Calleno.OpenCNC.Cnc.OptionProtect.PassSeed;

                this.Pan_Pass.BringToFront();

                this.Location = new Point(x, y);
                this.txt_Pass1.Focus();
            }
            catch (Exception e)
            {
                ShowMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// The function-key bar uses the PassOptionOkCancel set while the dialog is open and
        /// returns to ".." afterwards. The on-screen keyboard appears just below the form and is
        /// hidden once ShowDialog returns.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDialogAndChangeFenu()
        {
            if (MMICommon.CustomApi.Fbr_FunctionKey != null)
            {
                MMICommon.CustomApi.Fbr_FunctionKey.LinkTo("PassOptionOkCancel");
            }

            SIPKeyBoard.Show(Left, Top + Height);
            DialogResult re = ShowDialog();

            if (MMICommon.CustomApi.Fbr_FunctionKey != null)
            {
                MMICommon.CustomApi.Fbr_FunctionKey.LinkTo("..");
            }

            SIPKeyBoard.Hide();
            return re;
        }

        private void btn_Ok_Click(object sender, System.EventArgs e)
        {
            InputProcess();
        }

        private void btn_Cancel_Click(object sender, System.EventArgs e)
        {
            // Returns Abort, unlike Escape or F2, which return Cancel and empty the input.
            DialogResult = DialogResult.Abort;
            this.Close();
        }

        /// <summary>
        /// Return or F1 accepts and Escape or F2 cancels, on key release; a release whose press did
        /// not set the flag is ignored.
        /// </summary>
        private void btn_KeyUp(object sender, KeyEventArgs e)
        {
            if (!keyDownOnly)
            {
                return;
            }
            switch (e.KeyCode)
            {
                case Keys.Return:
                case Keys.F1:
                    InputProcess();
                    break;
                case Keys.Escape:
                case Keys.F2:
                    InputEscape();
                    break;
            }
            keyDownOnly = false;
        }

        private void btn_KeyDown(object sender, KeyEventArgs e)
        {
            keyDownOnly = true;
        }

        /// <summary>
        /// 刪除、上下左右移動
        /// </summary>
        private void ProcessKeyDown(int index, Keys keyCode)
        {
            // For the accept and cancel keys this only sets the flag, and btn_KeyUp performs the
            // action.
            switch (keyCode)
            {
                case Keys.Escape:
                case Keys.F1:
                case Keys.F2:
                case Keys.Return:
                    keyDownOnly = true;
                    break;

                case Keys.Back:          //刪除
                    // Backspace at the start of a box deletes the last character of the previous
                    // box and moves the caret there. Box 1 is excluded, so it never reaches back
                    // to box 6.
                    if (index != 1)
                    {
                        if (txt_Collection[index].SelectionStart == 0)
                        {
                            if (txt_Collection[index - 1].TextLength > 0)
                            {
                                txt_Collection[index - 1].Text = txt_Collection[index - 1].Text.Remove(
                                                                txt_Collection[index - 1].TextLength - 1, 1);
                            }
                            txt_Collection[index - 1].SelectionStart = txt_Collection[index - 1].TextLength;
                            txt_Collection[index - 1].Focus();
                        }
                    }
                    break;

                // Down and Up always move a whole box, while Right and Left move only when the
                // caret is at the box's end or start. For example, Right at the end of box 6 uses
                // index 7, which is box 1.
                case Keys.Down:         //向下移動
                    txt_Collection[index + 1].SelectionStart = txt_Collection[index + 1].TextLength;
                    txt_Collection[index + 1].Focus();
                    break;

                case Keys.Right:        //向右移動
                    if (txt_Collection[index].SelectionStart >= txt_Collection[index].TextLength)
                    {
                        txt_Collection[index + 1].SelectionStart = 0;
                        txt_Collection[index + 1].Focus();
                    }
                    break;

                case Keys.Up:           //向上移動
                    txt_Collection[index - 1].SelectionStart = txt_Collection[index - 1].TextLength;
                    txt_Collection[index - 1].Focus();
                    break;

                case Keys.Left:        //向左移動
                    if (txt_Collection[index].SelectionStart <= 0)
                    {
                        txt_Collection[index - 1].SelectionStart = txt_Collection[index - 1].TextLength;
                        txt_Collection[index - 1].Focus();
                    }
                    break;
            }
        }

        private void txt_Pass1_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(1, e.KeyCode);
        }

        private void txt_Pass2_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(2, e.KeyCode);
        }

        private void txt_Pass3_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(3, e.KeyCode);
        }

        private void txt_Pass4_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(4, e.KeyCode);
        }

        private void txt_Pass5_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(5, e.KeyCode);
        }

        private void txt_Pass6_KeyDown(object sender, KeyEventArgs e)
        {
            ProcessKeyDown(6, e.KeyCode);
        }

        /// <summary>
        /// Moves focus to the next box once a box holds more than 4 characters and no '^'. For
        /// example, typing a 5th character into box 2 jumps to box 3, and box 5 leads to box 6.
        /// </summary>
        private void ProcessTextChanged(int index)
        {
            //計算處理以及下一個輸入框和選擇項目
            if ((txt_Collection[index].Text.IndexOf('^') == -1) &&
                (txt_Collection[index].Text.Length > 4))
            {
                txt_Collection[index + 1].Focus();
                txt_Collection[index + 1].SelectionStart = 0;
            }
        }

        private void txt_Pass1_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(1);
        }

        private void txt_Pass2_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(2);
        }

        private void txt_Pass3_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(3);
        }

        private void txt_Pass4_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(4);
        }

        private void txt_Pass5_TextChanged(object sender, EventArgs e)
        {
            ProcessTextChanged(5);
        }

        private void InputProcess()
        {
            // Each box is trimmed and the boxes are joined in order 1 to 6, so spaces inside a box
            // are kept and spaces at box edges are dropped.
            this.PasswordInput = txt_Pass1.Text.Trim() +
                                    txt_Pass2.Text.Trim() +
                                    txt_Pass3.Text.Trim() +
                                    txt_Pass4.Text.Trim() +
                                    txt_Pass5.Text.Trim() +
                                    txt_Pass6.Text.Trim();
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void InputEscape()
        {
            this.PasswordInput = "";
            DialogResult = DialogResult.Cancel;
            this.Close();
        }
        //--------------------------------------------------------------
        public string InputValue
        {
            // Holds the joined password after OK and is empty after Escape or F2.
            get
            {
                return PasswordInput;
            }
        }
    }
}
