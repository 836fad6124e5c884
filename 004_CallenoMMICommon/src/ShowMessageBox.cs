/*
 * Static entry points for the application's modal message box. The public overloads fill in
 * defaults (no buttons, first button default, Esc off) and all call the private Show. That method
 * refuses to open a second box with the same title; otherwise it builds an MMI_MessageBox, shows
 * it through MMIApi and disposes it.
 */
using System;
using static Calleno.MMICommon.MMI_MessageBox;
using System.Windows.Forms;

using Calleno.OpenCNC.Forms.MMITool;

namespace Calleno.MMICommon
{
    public class ShowMessageBox
    {

        public static DialogResult Show(string Prompt)
        {
            // The caption defaults to MessageBox.
            return Show(Prompt, "MessageBox", InputButton.None, ButtonDefault.Button1, false);
        }
        public static DialogResult Show(string Prompt, string Title)
        {
            return Show(Prompt, Title, InputButton.None, ButtonDefault.Button1, false);
        }
        public static DialogResult Show(string Prompt, string Title, InputButton buttons)
        {
            return Show(Prompt, Title, buttons, ButtonDefault.Button1, false);
        }
        public static DialogResult Show(string Prompt, string Title, InputButton buttons, bool bUseEsc)
        {
            return Show(Prompt, Title, buttons, ButtonDefault.Button1, bUseEsc);
        }
        public static DialogResult Show(string Prompt, string Title, InputButton buttons, ButtonDefault nButton)
        {
            return Show(Prompt, Title, buttons, nButton, false);
        }

        private static DialogResult Show(string Prompt, string Title, InputButton buttons, ButtonDefault nButton, bool bUseEsc)
        {
            //檢查目前是否已經有叫出的對話框
            //==========================
            Title += "   ";
            //==========================
            IntPtr hWnd;
            // The title was padded with three spaces, and that same padded text goes to SetLayout.
            // If a window with it is already open, Abort is returned and no second box is shown.
            hWnd = WinApi.FindWindow(null, Title);
            if (hWnd != IntPtr.Zero)
            {
                return DialogResult.Abort;
            }
            //==========================

            MMI_MessageBox msgBox = new MMI_MessageBox(buttons, nButton);
            // KeyPreview lets the MMIApi capture handlers see key presses before the box's own
            // controls.
            msgBox.KeyPreview = true;
            msgBox.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            msgBox.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            msgBox.SetLayout(Prompt, Title, "");


            msgBox.UseEsc = bUseEsc;

            // Blocks until the box closes; the box is disposed only after its result is taken.
            DialogResult Result = MMIApi.ShowDialogAndChangeFenu(msgBox, buttons);
            msgBox.Dispose();

            return Result;
        }
    }
}
