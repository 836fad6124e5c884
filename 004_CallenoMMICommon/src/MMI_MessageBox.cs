/*
 * Builds a small prompt box whose buttons (none, OK, OK/Cancel or Yes/No) are chosen by
 * constructor arguments and created in CreateScreen, which must run after those arguments are
 * stored. Callers then size and center it with SetLayout, and can change its text from other
 * threads through SetPrompt or close it through CloseSafe. Button clicks and the Escape, F1 and F2
 * keys set DialogResult and close the box unless auto mode is on. In auto mode a one-second timer
 * counts down WaitTime, rewrites the prompt with the seconds left and then closes with Cancel.
 * Mouse moves and key presses are also forwarded to static callbacks shared by every instance.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using static Calleno.MMICommon.CustomApi;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Summary description for MMI_ShowMessageBox.
    /// </summary>
    public class MMI_MessageBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lab_Prompt;
        private System.Windows.Forms.Button btn_Ok;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_Yes;
        private System.Windows.Forms.Button btn_No;

        /// <summary>
        /// Last mouse position seen by MMI_MessageBox_MouseMove; -1 means none has been recorded
        /// yet, so the first move with real coordinates counts as a change.
        /// </summary>
        private int prevX = -1;
        private int prevY = -1;

        /// <summary>
        /// Set by btn_KeyDown and cleared at the end of btn_KeyUp, so a key-up acts only when its
        /// key-down reached this box first; a key pressed elsewhere and released here is ignored.
        /// </summary>
        bool keyDownOnly = false;

        #region [ enum area ]
        /// <summary>
        /// the default-button of MMI_MessageBox
        /// </summary>
        public enum ButtonDefault
        {
            /// <summary>
            /// default button left
            /// </summary>
            Button1,
            /// <summary>
            /// default button right
            /// </summary>
            Button2

        }

        /// <summary>
        /// the style of the inputbutton
        /// </summary>
        public enum InputButton
        {
            /// <summary>
            /// NO BUTTON
            /// </summary>
            None,
            /// <summary>
            /// left Ok...right Cancel
            /// </summary>
            OKCancel,
            /// <summary>
            /// left Yes...right No
            /// </summary>
            YesNo,
            /// <summary>
            /// center Ok
            /// </summary>
            OK

        }
        #endregion
        InputButton m_nButtonStyle = InputButton.None;
        ButtonDefault m_nButton = ButtonDefault.Button1;
        /// <summary>
        /// Static, so one assignment serves every box: MouseHandlerProc runs when the pointer moves
        /// and KeyHandlerProc on key-downs, and each is skipped while null.
        /// </summary>
        public static MouseHandler MouseHandlerProc = null;
        public static KeyHandler KeyHandlerProc = null;

        /// <summary>
        /// the constructor of MMI_MessageBox ,and call InitializeCompent.
        /// </summary>
        public MMI_MessageBox()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        /// <summary>
        /// the constructor of MMI_MessageBox ,and call InitializeCompent.
        /// </summary>
        /// <param name="buttons">double button or one button</param>
        public MMI_MessageBox(InputButton buttons)
        {
            //
            // Required for Windows Form Designer support
            //
            m_nButtonStyle = buttons;
            // The style must be stored before InitializeComponent, because CreateScreen, called
            // from it, reads m_nButtonStyle to pick the controls and sizes.
            InitializeComponent();
        }
        /// <summary>
        /// the constructor of MMI_MessageBox ,and call InitializeCompent.
        /// </summary>
        /// <param name="buttons">double button or one button</param>
        /// <param name="nButton">OK & cancel/Yes or No</param>
        public MMI_MessageBox(InputButton buttons, ButtonDefault nButton)
        {
            //
            // Required for Windows Form Designer support
            //

            m_nButtonStyle = buttons;
            // Both fields are read by CreateScreen inside InitializeComponent, so they are
            // assigned first.
            m_nButton = nButton;
            InitializeComponent();
        }

        /// <summary>
        /// create the form ..
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MMI_ShowMessageBox";
            this.Text = "";
            this.MouseMove += new MouseEventHandler(MMI_MessageBox_MouseMove);
            this.ResumeLayout(false);

            CreateScreen();
        }

        /// <summary>
        /// create the controls with action
        /// </summary>
        private void CreateScreen()
        {
            // btn_KeyDown and btn_KeyUp are hooked on the form as well as on each button, so the
            // keys work whichever of them has focus; the form's second key-down handler forwards
            // to KeyHandlerProc.
            this.KeyDown += new KeyEventHandler(btn_KeyDown);
            this.KeyUp += new KeyEventHandler(btn_KeyUp);
            this.KeyDown += new KeyEventHandler(this.MMI_MessageBox_KeyDown);

            //
            //prompt
            //
            lab_Prompt = new Label();
            lab_Prompt.Location = ReLayout.Point(30, 15);
            // Without buttons the label takes the taller area the buttons would otherwise use.
            if (this.m_nButtonStyle == InputButton.None)
            {
                lab_Prompt.Size = ReLayout.Size(260, 140);
            }
            else
            {
                lab_Prompt.Size = ReLayout.Size(260, 50);
            }
            lab_Prompt.Font = new System.Drawing.Font("PMingLiU", 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
            lab_Prompt.Text = "Prompt";
            //
            //button
            //
            switch (this.m_nButtonStyle)
            {
                // The two-button styles add two buttons, OK adds a single centered button, and
                // None adds none, leaving only the label.
                case InputButton.OKCancel:
                    #region [ create button OKCancel ]

                    btn_Ok = new System.Windows.Forms.Button();
                    btn_Cancel = new System.Windows.Forms.Button();

                    //
                    //ok button control
                    //
                    btn_Ok.Location = ReLayout.Point(10, 75);
                    btn_Ok.Size = ReLayout.Size(60, 24);
                    btn_Ok.Font = new System.Drawing.Font("PMingLiU", 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
                    btn_Ok.Text = ResMap.Lookup("MMI::Common::BtnOK");
                    btn_Ok.Click += new EventHandler(btn_Click);
                    btn_Ok.KeyDown += new KeyEventHandler(btn_KeyDown);
                    btn_Ok.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                    btn_Ok.KeyUp += new KeyEventHandler(btn_KeyUp);

                    //
                    //cancel button control
                    //
                    btn_Cancel.Location = ReLayout.Point(90, 75);
                    btn_Cancel.Size = ReLayout.Size(60, 24);
                    btn_Cancel.Font = new System.Drawing.Font("PMingLiU", 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
                    btn_Cancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
                    btn_Cancel.Click += new EventHandler(btn_Click);
                    btn_Cancel.KeyDown += new KeyEventHandler(btn_KeyDown);
                    btn_Cancel.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                    btn_Cancel.KeyUp += new KeyEventHandler(btn_KeyUp);

                    // The default choice changes only the tab order: the chosen button gets
                    // TabIndex 0, while the positions stay fixed, with OK or Yes on the left and
                    // Cancel or No on the right.
                    if (m_nButton == ButtonDefault.Button1)
                    {
                        this.btn_Ok.TabIndex = 0;
                        this.btn_Cancel.TabIndex = 1;
                    }

                    if (m_nButton == ButtonDefault.Button2)
                    {
                        this.btn_Cancel.TabIndex = 0;
                        this.btn_Ok.TabIndex = 1;
                    }

                    this.Controls.Add(btn_Ok);
                    this.Controls.Add(btn_Cancel);

                    #endregion
                    break;
                case InputButton.YesNo:
                    #region [ create button YesNo ]

                    btn_Yes = new System.Windows.Forms.Button();
                    btn_No = new System.Windows.Forms.Button();

                    //
                    //y button control
                    //
                    btn_Yes.Location = ReLayout.Point(10, 75);
                    btn_Yes.Size = ReLayout.Size(60, 24);
                    btn_Yes.Font = new System.Drawing.Font("PMingLiU", 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
                    btn_Yes.Text = ResMap.Lookup("MMI::Common::BtnYes");
                    btn_Yes.Click += new EventHandler(btn_Click);
                    btn_Yes.KeyDown += new KeyEventHandler(btn_KeyDown);
                    btn_Yes.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                    btn_Yes.KeyUp += new KeyEventHandler(btn_KeyUp);

                    //
                    //n button control
                    //
                    btn_No.Location = ReLayout.Point(90, 75);
                    btn_No.Size = ReLayout.Size(60, 24);
                    btn_No.Font = new System.Drawing.Font("PMingLiU", 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
                    btn_No.Text = ResMap.Lookup("MMI::Common::BtnNo");
                    btn_No.Click += new EventHandler(btn_Click);
                    btn_No.KeyDown += new KeyEventHandler(btn_KeyDown);
                    btn_No.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
                    btn_No.KeyUp += new KeyEventHandler(btn_KeyUp);

                    if (m_nButton == ButtonDefault.Button1)
                    {
                        this.btn_Yes.TabIndex = 0;
                        this.btn_No.TabIndex = 1;
                    }

                    if (m_nButton == ButtonDefault.Button2)
                    {
                        this.btn_No.TabIndex = 0;
                        this.btn_Yes.TabIndex = 1;
                    }

                    this.Controls.Add(btn_Yes);
                    this.Controls.Add(btn_No);
                    #endregion
                    break;
                case InputButton.OK:
                    #region [ create button Ok ]

                    btn_Ok = new System.Windows.Forms.Button();
                    btn_Cancel = new System.Windows.Forms.Button();

                    //
                    //ok button control
                    //
                    btn_Ok.Location = ReLayout.Point(120, 75);
                    btn_Ok.Size = ReLayout.Size(60, 24);
                    btn_Ok.Font = new System.Drawing.Font("PMingLiU", 12 * MMIConfig.FontStretch, System.Drawing.FontStyle.Regular);
                    btn_Ok.Text = ResMap.Lookup("MMI::Common::BtnOK");
                    btn_Ok.Click += new EventHandler(btn_Click);
                    btn_Ok.KeyUp += new KeyEventHandler(btn_KeyUp);
                    btn_Ok.KeyDown += new KeyEventHandler(btn_KeyDown);
                    btn_Ok.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);

                    this.Controls.Add(btn_Ok);
                    #endregion
                    break;
            }

            this.Controls.Add(lab_Prompt);
            // This height replaces the size set in InitializeComponent; SetLayout later recomputes
            // it from the prompt text.
            if (m_nButtonStyle == InputButton.None)
            {
                this.ClientSize = ReLayout.Size(292, 60);
            }
            else
            {
                this.ClientSize = ReLayout.Size(292, 120);
            }

            //延時器
            tmr_1000ms = new Timer();
            // The timer is created disabled; MMI_MessageBox_Actived starts it only in auto mode
            // with a non-zero wait time.
            tmr_1000ms.Interval = 1000;
            tmr_1000ms.Enabled = false;
            tmr_1000ms.Tick += new EventHandler(tmr_1000ms_Tick);

            // A starting position only; SetLayout moves the box to the center of the primary
            // screen.
            this.Location = ReLayout.Point(150, 150);

            this.Load += new EventHandler(MMI_MessageBox_Load);
            this.Activated += new EventHandler(MMI_MessageBox_Actived);
        }

        /// <summary>
        /// Runs on every key-down outside auto mode; Cnc.ResetCNC is called only when the key code
        /// equals the case value.
        /// </summary>
        private void GroupFunctionKeyAction(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.NumPad9 | Keys.F17:
                    Cnc.ResetCNC();
                    break;
            }

        }
        /// <summary>
        /// button keydown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // In auto mode keys and clicks do nothing, so the countdown or CloseSafe closes the
            // box.
            if (m_bAutoMode)
            {
                return;
            }
            //
            //txt must be keydown then close
            //

            keyDownOnly = true;
            GroupFunctionKeyAction(e);
            return;
        }/// <summary>
        /// ScreenSaver_KeyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScreenSaver_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Forwards each key-down on a button to the shared KeyHandlerProc, even in auto mode,
            // since this handler does not check m_bAutoMode.
            if (KeyHandlerProc != null)
            {
                KeyHandlerProc();
            }
        }


        /// <summary>
        /// button keyup ..
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (m_bAutoMode)
            {
                return;
            }
            // Escape, F1 and F2 act only after a matching key-down; keyDownOnly is cleared below
            // whatever the key, so each press is handled once.
            if (keyDownOnly)
            {
                switch (e.KeyCode)
                {
                    // Escape gives Abort when UseEsc is set and Cancel otherwise; for Yes/No it
                    // gives No, or, with UseEsc set, returns at once, leaving the box open and
                    // keyDownOnly still set.
                    case System.Windows.Forms.Keys.Escape:
                        switch (this.m_nButtonStyle)
                        {
                            case InputButton.None:
                            case InputButton.OKCancel:
                            case InputButton.OK:
                                if (m_bUseEsc)
                                {
                                    this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                                }
                                else
                                {
                                    this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                                }
                                this.Close();
                                break;
                            case InputButton.YesNo:
                                if (m_bUseEsc)
                                {
                                    return;
                                }
                                this.DialogResult = System.Windows.Forms.DialogResult.No;
                                this.Close();
                                break;
                            default:
                                break;
                        }
                        SIPKeyBoard.Hide();
                        break;
                    // F1 confirms: OK for the None, OK and OK/Cancel styles, and Yes for Yes/No.
                    case System.Windows.Forms.Keys.F1:
                        switch (this.m_nButtonStyle)
                        {
                            case InputButton.None:
                            case InputButton.OKCancel:
                            case InputButton.OK:
                                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                                this.Close();
                                break;
                            case InputButton.YesNo:
                                this.DialogResult = System.Windows.Forms.DialogResult.Yes;
                                this.Close();
                                break;
                            default:
                                break;

                        }
                        SIPKeyBoard.Hide();
                        break;
                    // F2 closes only the two-button styles, with Cancel or No; for None and OK the
                    // box stays open, though the on-screen keyboard is still hidden.
                    case System.Windows.Forms.Keys.F2:
                        switch (this.m_nButtonStyle)
                        {
                            case InputButton.OKCancel:
                                this.DialogResult = DialogResult.Cancel;
                                this.Close();
                                break;
                            case InputButton.YesNo:
                                this.DialogResult = DialogResult.No;
                                this.Close();
                                break;
                        }
                        SIPKeyBoard.Hide();
                        break;
                    default:
                        break;
                }
            }
            keyDownOnly = false;
        }

        /// <summary>
        /// MMI_MessageBox_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MMI_MessageBox_Load(object sender, System.EventArgs e)
        {
            // Each showing starts with DialogResult None, so a value set earlier does not carry
            // over.
            this.DialogResult = DialogResult.None;
        }

        /// <summary>
        /// MMI_MessageBox_Actived
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MMI_MessageBox_Actived(object sender, System.EventArgs e)
        {
            // The countdown starts on activation rather than on Load, so it begins once the box is
            // on screen.
            if (m_nWaitTime!=0 && m_bAutoMode)
            {                
                this.tmr_1000ms.Enabled = true;
            }
        }
        /// <summary>
        /// tmr_1000ms_tick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmr_1000ms_Tick(object sender, System.EventArgs e)
        {
            if (m_nWaitTime != 0 && m_bAutoMode)
            {
                // Each tick adds 1000 ms and shows the whole seconds left: with WaitTime 3000 the
                // ticks show 2, 1 and 0, and the fourth tick reaches the else branch and closes
                // the box about four seconds after activation.
                if (m_nReciprocalTime < m_nWaitTime)
                {
                    m_nReciprocalTime = m_nReciprocalTime + 1000;
                    string sPrompt = lab_Prompt.Text;
                    // Everything after the last space in the prompt is replaced by the remaining
                    // seconds; a prompt without a space keeps its whole text before the seconds.
                    int nSpace = sPrompt.LastIndexOf(" ");
                    // After the first tick the text ends with a space, a line break and the count,
                    // so later ticks cut at that space and replace only the old count; for example
                    // "Closing in 5" becomes "Closing in \n2", then "Closing in \n1".
                    lab_Prompt.Text = (nSpace < 0 ? sPrompt : sPrompt.Substring(0, nSpace)) + " \n" + ((m_nWaitTime - m_nReciprocalTime) / 1000).ToString();
                }
                else
                {
                    this.tmr_1000ms.Enabled = false;
                    // The countdown closes with Cancel through CloseSafe and then calls
                    // BackToReciprocalResultProc, if the caller assigned one.
                    this.CloseSafe();
                    if (this.BackToReciprocalResultProc != null)
                        this.BackToReciprocalResultProc();
                }
            }
        }
        /// <summary>
        /// button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Click(object sender, System.EventArgs e)
        {
            if (m_bAutoMode)
            {
                return;
            }
            // The result is chosen by comparing the button's text with the localized captions, so
            // it relies on ResMap returning the same strings used when the buttons were created;
            // text that matches none of them leaves DialogResult unchanged before Close.
            if ((sender as Button).Text == ResMap.Lookup("MMI::Common::BtnOK") == true)
                DialogResult = DialogResult.OK;
            else if ((sender as Button).Text == ResMap.Lookup("MMI::Common::BtnCancel") == true)
                DialogResult = DialogResult.Cancel;
            else if ((sender as Button).Text == ResMap.Lookup("MMI::Common::BtnYes") == true)
            {
                DialogResult = DialogResult.Yes;
            }
            else if ((sender as Button).Text == ResMap.Lookup("MMI::Common::BtnNo"))
            {
                DialogResult = DialogResult.No;
            }

            Close();
            // The on-screen keyboard is hidden after every button choice, as it is after the key
            // choices in btn_KeyUp.
            SIPKeyBoard.Hide();
            return;
        }
        /// <summary>
        /// SetLayout
        /// </summary>
        /// <param name="Prompt"></param>
        /// <param name="Title"></param>
        /// <param name="Default"></param>
        public void SetLayout(string Prompt, string Title, string Default)
        {
            this.Text = Title;

            //
            //size
            //
            SizeF PromptSize = this.CreateGraphics().MeasureString(Prompt, lab_Prompt.Font);

            // The prompt area is the measured text plus 10 pixels, but at least 200 by 75 scaled
            // units; a 150 by 20 measurement at stretch 1 gives 200 by 75, a form of 220 by 160
            // and buttons at y = 95.
            PromptSize.Width = (float)Math.Max((float)200 * ReLayout.HStretch, PromptSize.Width + 10);
            PromptSize.Height = (float)Math.Max((float)75 * ReLayout.VStretch, PromptSize.Height + 10);
            this.Width = (int)(PromptSize.Width + 20 * ReLayout.HStretch);
            this.Height = (int)(PromptSize.Height + 85 * ReLayout.VStretch);

            lab_Prompt.Text = Prompt;
            // The label is placed at a fixed pixel point, unlike the ReLayout positions set in
            // CreateScreen.
            lab_Prompt.Location = new Point(10, 10);
            lab_Prompt.Width = (int)PromptSize.Width;
            lab_Prompt.Height = (int)PromptSize.Height;

            // The null checks are needed because each style creates only some of the buttons; each
            // button keeps its X and moves 20 pixels below the prompt area.
            if (btn_Cancel != null)
                btn_Cancel.Location = new Point(btn_Cancel.Location.X, (int)(PromptSize.Height + 20));
            if (btn_Ok != null)
                btn_Ok.Location = new Point(btn_Ok.Location.X, (int)(PromptSize.Height + 20));
            if (btn_Yes != null)
                btn_Yes.Location = new Point(btn_Yes.Location.X, (int)(PromptSize.Height + 20));
            if (btn_No != null)
                btn_No.Location = new Point(btn_No.Location.X, (int)(PromptSize.Height + 20));
            // Centers the box on the primary screen, raised 50 pixels above the middle.
            this.Location = new System.Drawing.Point((Screen.PrimaryScreen.Bounds.Width - Width) / 2, (Screen.PrimaryScreen.Bounds.Height - Height) / 2 - 50);

            this.Focus();
        }

        delegate void SetCloseCallback();
        /// <summary>
        /// CloseSafe
        /// </summary>
        public void CloseSafe()
        {
            // When called from a thread other than the one that owns the form, the call is run
            // again on that thread through Invoke, which waits until it finishes; the timer's own
            // call runs directly.
            if (this.InvokeRequired)
            {
                SetCloseCallback d = new SetCloseCallback(CloseSafe);
                this.Invoke(d);
            }
            else
            {
                // Closing this way always reports Cancel, including at the end of the auto
                // countdown.
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }
        private void MMI_MessageBox_MouseMove(object sender, MouseEventArgs e)
        {
            // The callback fires only when the pointer position differs from the last event and
            // neither coordinate is -1, so repeated move events at one point are ignored.
            if (e.X != prevX || e.Y != prevY)
            {
                if (e.X != -1 && e.Y != -1)
                {
                    if (MouseHandlerProc != null)
                    {
                        MouseHandlerProc();
                    }
                }
            }
            // Recorded on every event, including ones that did not fire the callback, so the next
            // comparison uses the latest position.
            prevX = e.X;
            prevY = e.Y;
        }

        private void MMI_MessageBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (KeyHandlerProc != null)
            {
                KeyHandlerProc();
            }
        }

        delegate void SetTextCallback(string msg);
        /// <summary>
        /// change prompt
        /// </summary>
        /// <param name="msg"></param>
        public void SetPrompt(string msg)
        {
            // Uses the same thread handoff as CloseSafe: the text is always set on the thread that
            // owns the label.
            if (this.lab_Prompt.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(SetPrompt);
                this.Invoke(d, new object[] { msg });
            }
            else
            {
                this.lab_Prompt.Text = msg;
            }

        }
        /// <summary>
        /// Set value
        /// </summary>
        public bool Auto
        {
            // Write-only; turning auto mode on disables keys and clicks, but the countdown also
            // needs a non-zero WaitTime.
            set
            {
                m_bAutoMode = value;
            }
        }
        /// <summary>
        /// Set value
        /// </summary>
        public int WaitTime
        {
            set
            {
                // Setting a wait time also switches auto mode on; a value of 0 keeps auto mode
                // while the timer never starts.
                m_bAutoMode = true;
                m_nWaitTime = value;
            }
        }
        /// <summary>
        /// Set value
        /// </summary>
        public bool UseEsc
        {
            set
            {
                // Changes only Escape: it gives Abort instead of Cancel, and for Yes/No it does
                // nothing at all.
                m_bUseEsc = value;
            }
        }

        bool m_bAutoMode = false;
        int m_nWaitTime = 0;
        /// <summary>
        /// Milliseconds counted so far by the timer; nothing resets it, so it carries over if the
        /// same box is shown again.
        /// </summary>
        int m_nReciprocalTime = 0;
        bool m_bUseEsc = false;
        /// <summary>
        /// callback function definae
        /// </summary>
        public delegate void ReciprocalFinishCallBackFunc();
        /// <summary>
        /// delegate obj
        /// </summary>
        public ReciprocalFinishCallBackFunc BackToReciprocalResultProc;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and can update the label directly.
        /// </summary>
        private System.Windows.Forms.Timer tmr_1000ms;
    }
}
