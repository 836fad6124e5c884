/*
 * Shows a small text-entry dialog. The constructor builds a prompt label, a text box and OK/Cancel
 * buttons, with sizes scaled through ReLayout and fonts through MMIConfig.FontStretch. Callers
 * fill it with SetLayout, read the text through InputValue and read DialogResult after it closes.
 * The dialog closes when a button is clicked, with the result chosen by matching the button's
 * caption against resource strings, or when a key is released on a child control: F1/Return give
 * OK and F2/Escape give Cancel. Key releases are ignored until more than 500 ms after
 * m_ActionArriveTimeTick, and only count if one of these controls saw a key-down first.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class MMI_Input : Form
    {
        private System.Windows.Forms.Label lab_Prompt;
        private System.Windows.Forms.Button btn_Ok;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.TextBox txt_InputValue;
        /// <summary>
        /// Start of the window in which key releases are ignored. It is set from a masked TickCount
        /// at construction, and callers can replace it through ActionArriveTimeTick.
        /// </summary>
        private int m_ActionArriveTimeTick;
        /// <summary>
        /// Set by any KeyDown on the text box or buttons and cleared by each KeyUp that passes the
        /// time check. A key-up whose key-down went to another window therefore does not act here.
        /// </summary>
        private bool keyDownOnly;

        /// <summary>
        /// Write-only, so a caller can restart the 500 ms key guard from a tick of its own.
        /// </summary>
        public int ActionArriveTimeTick
        {
            set { m_ActionArriveTimeTick = value; }
        }


        /// <summary>
        /// Overwrites the prompt, default text, title and location set in CreateScreen. x and y are
        /// used as given, unlike the ReLayout-scaled location set in the constructor.
        /// </summary>
        public void SetLayout(string Prompt, string Title, string Default, int x, int y)
        {
            lab_Prompt.Text = Prompt;
            txt_InputValue.Text = Default;
            this.Text = Title;
            this.Location = new System.Drawing.Point(x, y);
            txt_InputValue.Focus();
        }
        public MMI_Input()
        {
            // InitializeComponent sets a 292x273 client size first, and CreateScreen then replaces
            // it with the scaled 292x123.
            InitializeComponent();
            CreateScreen();
        }
        private void InitializeComponent()
        {
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Text = "Title";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
        }
        private void CreateScreen()
        {
            // Masking with int.MaxValue clears the sign bit so the stored tick is never negative.
            // btn_KeyUp applies the same mask, so both sides of its subtraction are in the same
            // range.
            m_ActionArriveTimeTick = Environment.TickCount & int.MaxValue;
            this.lab_Prompt = new System.Windows.Forms.Label();
            this.txt_InputValue = new System.Windows.Forms.TextBox();
            this.btn_Ok = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();

            //lab_Prompt
            this.lab_Prompt.Location = ReLayout.Point(16, 8);
            this.lab_Prompt.Size = ReLayout.Size(260, 24);
            this.lab_Prompt.Font = new Font("PMingLiU", 12 * MMIConfig.FontStretch, FontStyle.Regular);
			this.lab_Prompt.Text = "Prompt";

            //txt_InputValue
            this.txt_InputValue.Location = ReLayout.Point(16, 48);
            this.txt_InputValue.Size = ReLayout.Size(260, 27);
            this.txt_InputValue.Font = new Font("PMingLiU", 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.txt_InputValue.Text = "";
            // The key handlers are attached to each child control rather than the form, so the
            // keys only work while one of those controls has focus.
            this.txt_InputValue.KeyDown += new KeyEventHandler(this.btn_KeyDown);
            this.txt_InputValue.KeyUp += new KeyEventHandler(this.btn_KeyUp);

            //OK
            this.btn_Ok.Location = ReLayout.Point(140, 90);
            this.btn_Ok.Size = ReLayout.Size(60, 27);
            this.btn_Ok.Font = new Font("PMingLiU", 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.btn_Ok.Text = ResMap.Lookup("MMI::Common::BtnOK");
            this.btn_Ok.Click += new EventHandler(this.btn_Click);
            this.btn_Ok.KeyDown += new KeyEventHandler(this.btn_KeyDown);
            this.btn_Ok.KeyUp += new KeyEventHandler(this.btn_KeyUp);

            //Cancel
            this.btn_Cancel.Location = ReLayout.Point(216, 90);
            this.btn_Cancel.Size = ReLayout.Size(60, 27);
            this.btn_Cancel.Font = new Font("PMingLiU", 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.btn_Cancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            this.btn_Cancel.Click += new EventHandler(this.btn_Click);
            this.btn_Cancel.KeyDown += new KeyEventHandler(this.btn_KeyDown);
            this.btn_Cancel.KeyUp += new KeyEventHandler(this.btn_KeyUp);

            // MMI_Input
            this.ClientSize = ReLayout.Size(292, 123);
            this.Location = ReLayout.Point(150, 150);

            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.txt_InputValue);
            this.Controls.Add(this.lab_Prompt);

            // Whenever the form itself receives focus, it is passed on to the text box.
            this.GotFocus += new EventHandler(this.MMI_Input_GotFocus);


            this.Load += new EventHandler(this.MMI_Input_Load);
        }
        private void MMI_Input_Load(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.None;
        }
        private void MMI_Input_GotFocus(object sender, EventArgs e)
        {
            txt_InputValue.Focus();
        }
        private void btn_KeyDown(object sender, KeyEventArgs e)
        {
            keyDownOnly = true;
        }
        private void btn_KeyUp(object sender, KeyEventArgs e)
        {
            // For example, with a stored tick of 10000, a release at 10400 gives a diff of 400 and
            // is ignored, while a release at 10600 gives 600 and is handled.
            int diff = (Environment.TickCount & int.MaxValue) - m_ActionArriveTimeTick;

            if (diff <= 500)
                return;

            if (keyDownOnly)
            {
                switch (e.KeyCode)
                {
                    case Keys.F2:
                    case Keys.Escape:
                        this.DialogResult = DialogResult.Cancel;
                        Close();
                        break;
                    case Keys.F1: 
                    case Keys.Return:
                        this.DialogResult = DialogResult.OK;
                        Close();
                        break;
                    default:
                        break;
                }
            }
            // Cleared whether or not the key matched, so each handled release needs a fresh
            // key-down.
            keyDownOnly = false;
        }
        private void btn_Click(object sender, EventArgs e)
        {
            // The result comes from the sender's caption compared with resource strings. Yes and
            // No are also checked, and a caption matching none of them closes the form with
            // DialogResult left unchanged.
            if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnOK"))
            {
                DialogResult = DialogResult.OK;
            }
            else if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnCancel"))
            {
                DialogResult = DialogResult.Cancel;
            }
            else if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnYes"))
            {
                DialogResult = DialogResult.Yes;
            }
            else if (((Button)sender).Text == ResMap.Lookup("MMI::Common::BtnNo"))
            {
                DialogResult = DialogResult.No;
            }
            Close();
        }
        /// <summary>
        /// Appends the clicked button's caption to the text, or removes the last character when the
        /// caption is "&lt;-", then moves the caret to the end. On empty text, Substring throws and
        /// the empty catch leaves the text as it is.
        /// </summary>
        private void btn_NumKeypad_Click(object sender, EventArgs e)
        {
            string newChar = ((Button)sender).Text;

            if (newChar == "<-")
            {
                try
                {
                    txt_InputValue.Text = txt_InputValue.Text.Substring(0, txt_InputValue.Text.Length - 1);
                    txt_InputValue.SelectionStart = txt_InputValue.Text.Length;
                }
                catch { }
            }
            else
            {
                try
                {
                    txt_InputValue.Text += newChar;
                    txt_InputValue.SelectionStart = txt_InputValue.Text.Length;
                }
                catch { }
            }
            txt_InputValue.Focus();
        }

        public string InputValue
        {
            get { return txt_InputValue.Text; }
            set
            {
                txt_InputValue.Text = value;
            }
        }
        /// <summary>
        /// Returns the previous mask character so the caller can restore it. Per TextBox, '\0'
        /// means the text is shown unmasked.
        /// </summary>
        public char SetPasswordChar(char PChar)
        {
            char OldChar = this.txt_InputValue.PasswordChar;

            this.txt_InputValue.PasswordChar = PChar;

            return OldChar;
        }
    }
}
