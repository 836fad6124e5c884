/*
 * On-screen keyboard screen for touch panels, driven by browser pages loaded from the common
 * AppData folder. The CustomKeyBoard action remembers the calling screen and loads that screen's
 * keyboard XML or the default one. It then places the keyboard next to the focused input and
 * switches to it. Key presses come back through ProcessAction, which edits the typed text held in
 * the page's SYNTECKEYBOARDVALUE caption. ENTER sends that text to the input line and tells the
 * caller the entry is finished, while ESC returns without sending. InitComponent must create the
 * browser before either action runs.
 */
using System;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using System.IO;

namespace Calleno.MMICommon
{
    public class Scr_KeyBoard : ScreenBase
    {
        // keyboard
        OCBrowser OCB_CustomKeyBoard;
        /// <summary>
        /// The screen that opened the keyboard. CustomKeyBoard sets it, and ESC and ENTER clear it.
        /// </summary>
        ScreenBase Scr_CallKeyBoard;

        string CallenoDefaultKeyBoardXML = "CallenoKeyBoard.xml";

        public Scr_KeyBoard()
        {
            CreateScreen();
        }

        void CreateScreen()
        {
            LoadScreen(this);

            this.ClientSize = ReLayout.Size(1, 1);
            ScreenName = "Scr_KeyBoard";
            AddAction("CustomKeyBoard", new DoActionHandler(CustomKeyBoard));
        }

        public override void InitComponent()
        {
            if (!isLoaded)
            {
                OCB_CustomKeyBoard = new OCBrowser();
                AddBrowserControlIntoScreen(OCB_CustomKeyBoard);

                this.Location = new Point(0, 0);
                // The screen stays at zero size until SetUpKeyBoard sizes it for a caller.
                this.Size = new Size(0, 0);

                OCB_CustomKeyBoard.Location = new Point(0, 0);
                OCB_CustomKeyBoard.LoadPage(
                    Paths.Res.RePath("\\Common\\AppData\\" + CallenoDefaultKeyBoardXML), true);

                CloseButtonVisible = false;
                SetTitleBarVisible(false);

                IsMovable = true;

                isLoaded = true;
            }
        }

        public void CustomKeyBoard(object sender, EventArgs e)
        {
            // Does nothing unless the machine parameter enables touch input.
            if (!Machine.Param.isTouchEnable)
                return;

            if (sender is ScreenBase)
            {
                Scr_CallKeyBoard = (ScreenBase)sender;

                // The screen switches only when the XML exists and both loading and placement
                // succeed; the typed value is cleared either way.
                if (SetUpKeyBoard())
                {
                    RaiseSwitchScreen(this, true);
                }

                OCB_CustomKeyBoard.ComponentProperty["SYNTECKEYBOARDVALUE.caption"] = "";
            }
        }

        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            string actionContent = e.Action;

            // keyboard pressed
            bool callenoKeyEvent;

            actionContent = actionContent.Trim();
            actionContent = actionContent.ToUpper();

            // The typed text lives only in this page property. It is read at the start of each
            // action and written back at the end.
            string nowValue = OCB_CustomKeyBoard.ComponentProperty["SYNTECKEYBOARDVALUE.caption"];

            callenoKeyEvent =
                e.Action.ToUpper().StartsWith("SYNTECKEYEVENT_");

            if (callenoKeyEvent)
            {
                string callenoKey =
                    e.Action.Substring("SYNTECKEYEVENT_".Length);

                // Matched case-sensitively against the original action text, so only the
                // upper-case names act as special keys. Any other suffix, such as "7", is appended
                // to the text.
                switch (callenoKey)
                {
                    case "BACKSPACE":
                        if (nowValue.Length > 0)
                            nowValue = nowValue.Substring(0, nowValue.Length - 1);
                        break;

                    case "CLEAR":

                        nowValue = "";
                        break;

                    case "ESC":
                        RaiseBackPreScreen(this, null);
                        Scr_CallKeyBoard = null;
                        break;

                    case "ENTER":
                        // Without a caller the method returns before the text is written back, so
                        // this ENTER changes nothing.
                        if (Scr_CallKeyBoard == null)
                        {
                            return;
                        }

                        // Returns to the previous screen before sending the value, then lets the
                        // caller finish its key-in.
                        RaiseBackPreScreen(this, null);
                        RaiseSendValueToInputLine(nowValue);

                        Scr_CallKeyBoard.ProcessKeyInFinish();
                        Scr_CallKeyBoard = null;

                        break;

                    default:
                        nowValue = nowValue + callenoKey;
                        break;
                }
            }

            // load pageofboard
            {
                // Checked on every action, so a keyboard page can switch to another XML layout.
                // The typed text survives because the property is written back below.
                callenoKeyEvent =
                    e.Action.ToUpper().StartsWith("LOADANOTHERKEYBOARD_");

                if (callenoKeyEvent)
                {
                    string callenoKey =
                        e.Action.Substring("LOADANOTHERKEYBOARD_".Length);

                    OCB_CustomKeyBoard.LoadPage(
                        Paths.Res.RePath("\\Common\\AppData\\" + callenoKey), true);
                }
            }
            OCB_CustomKeyBoard.ComponentProperty["SYNTECKEYBOARDVALUE.caption"] = nowValue;
        }


        public override void On_Show(object sender, ActionEventArgs e)
        {
            RaiseLockScreen(this, this);
        }

        bool SetUpKeyBoard()
        {
            // An empty name from the caller selects the default keyboard XML.
            string KeyBoardXML = Scr_CallKeyBoard.GetKeyBoardXML();

            if (KeyBoardXML.Length == 0)
            {
                KeyBoardXML = CallenoDefaultKeyBoardXML;
            }

            KeyBoardXML = Paths.Res.RePath("\\Common\\AppData\\" + KeyBoardXML);

            if (!File.Exists(KeyBoardXML))
            {
                return false;
            }

            try
            {
                // Errors in loading or placement make the method return false instead of throwing.
                SetKeyBoardLocationAndSize(KeyBoardXML);
            }
            catch
            {
                return false;
            }

            return true;
        }

        private void SetKeyBoardLocationAndSize(string XML)
        {
            // The first load is needed to read PageWidth and PageHeight. The page is loaded again
            // after the screen and browser take that size.
            OCB_CustomKeyBoard.LoadPage(XML, true);

            Point ComponentLocation = new Point(0, 0);
            Size ComponentSize = new Size(0, 0);
            Scr_CallKeyBoard.GetFocusComponentLocationAndSize(
                ref ComponentLocation, ref ComponentSize);

            Point KeyBoardLocation = new Point(0, 0);
            Size KeyBoardSize = new Size(OCB_CustomKeyBoard.PageWidth, OCB_CustomKeyBoard.PageHeight);

            AutoDeterminKeyBoardLocation(
                ComponentLocation, ComponentSize, KeyBoardSize,
                ref KeyBoardLocation);

            this.Location = KeyBoardLocation;
            this.Size = KeyBoardSize;

            OCB_CustomKeyBoard.Size = KeyBoardSize;

            OCB_CustomKeyBoard.LoadPage(XML, true);
        }

        /// <summary>
        /// Places the keyboard below the focused component, or above it when it would reach the
        /// screen bottom. When needed, it shifts the keyboard left so it ends at the right screen
        /// edge. Example on a 1024x768 screen with a 400x250 keyboard and a field at (900,600) of
        /// height 30: X becomes 1024-400=624. Since 630+250=880 is not below 768, Y becomes
        /// 600-250=350.
        /// </summary>
        private void AutoDeterminKeyBoardLocation(
            Point ComponentLocation, Size ComponentSize,
            Size KeyBoardSize, ref Point Location)
        {
            int ScrSizeHeight = Platform.nScrHeight;
            int ScrSizeWidth = Platform.nScrWidth;

            int nowLocationX = ComponentLocation.X;
            int nowLocationY;

            int nowSizeX = nowLocationX + KeyBoardSize.Width;
            // The comparison is strict, so a keyboard that would end exactly at the screen edge is
            // also moved.
            if (nowSizeX < ScrSizeWidth)
            {
                Location.X = nowLocationX;
            }
            else
            {
                Location.X = ScrSizeWidth - KeyBoardSize.Width;
            }

            int OpSizeY = ComponentLocation.Y + ComponentSize.Height;
            nowLocationY = OpSizeY + KeyBoardSize.Height;

            if (nowLocationY < ScrSizeHeight)
            {
                Location.Y = OpSizeY;
            }
            else
            {
                Location.Y = ComponentLocation.Y - KeyBoardSize.Height;
            }
        }
    }
}
