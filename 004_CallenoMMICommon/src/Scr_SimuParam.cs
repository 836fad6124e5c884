/*
 * Provides a screen for editing simulation display parameters. An OCBrowser page loaded from
 * SimuParam.xml holds the input fields. When the screen is switched to, LoadParamSet copies values
 * from Cnc.RegistryVar into those fields, and SaveParamSet writes them back when the DoOK action
 * fires. The path and cursor colours are each stored as one packed integer but shown as separate
 * R, G and B fields plus a palette index, which OCB_SimuParam_OnValueChanged keeps in step with a
 * preview swatch while the user edits. Field values travel only as strings, through
 * ComponentProperty keys of the form "Name.Property".
 */
using System;
using System.Text;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.Drawing;
using Calleno;
using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon
{
    public class Scr_SimuParam : ScreenBase
    {
        /// <summary>
        /// Browser control holding every input field. It is null until InitComponent runs, which is
        /// why OnResize checks it before use.
        /// </summary>
        private OCBrowser OCB_SimuParam;
        /// <summary>
        /// Sixteen-row palette, one row per palette index, with R, G and B as decimal strings in
        /// columns 0, 1 and 2. Keeping them as strings lets rows be assigned to and compared with
        /// ComponentProperty values without parsing.
        /// </summary>
        string[,] Colour;

        /// <summary>
        /// Takes the position and size of a panel that shares this screen's parent, so the screen
        /// covers exactly the same area.
        /// </summary>
        public void SiblingPanelLearning(Panel LearnPanel)
        {
            Location = LearnPanel.Location;
            Size = LearnPanel.Size;
        }

        /// <summary>
        /// Used when the screen is placed inside the panel itself: it starts at the panel's origin
        /// and takes the panel's size.
        /// </summary>
        public void ParentPanelLearning(Panel LearnPanel)
        {
            Location = ReLayout.Point(0, 0);
            Size = LearnPanel.Size;
        }

        public override void ScreenKeyDown(object sender, KeyEventArgs e)
        {
            // F9 is the only key handled here; it opens this screen's help page, and all other
            // keys are ignored by this method.
            if (e.KeyData == Keys.F9)
                RaiseShowHelp(this, new CncHelpEventArgs("HelpSimuParam.htm", ""));
        }

        /// <summary>
        /// Loads the field layout page, then forces OnResize so the browser fits the client
        /// rectangle rather than the fixed position set in InitComponent. When called from
        /// InitComponent, e is null.
        /// </summary>
        public override void On_Load(object sender, EventArgs e)
        {
            OCB_SimuParam.LoadPage(Paths.Res.RePath(@"\Common\AppData\SimuParam.xml"), true);
            OnResize(e);
        }

        public override void On_Show(object sender, ActionEventArgs e)
        {
            PutTitleString(ResMap.Lookup("MMI::Simu::ParamSet"));
            OCB_SimuParam.Visible = true;
            // Refreshing is on only while the screen is shown. InitComponent creates the browser
            // with refreshing off, and On_Hide turns it off again.
            OCB_SimuParam.RefreshEnabled = true;
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
            OCB_SimuParam.RefreshEnabled = false;
            // An empty hint clears whatever hint the browser last put on the shared hint line.
            RaisePutHint(this, new HintEventArgs(""));
        }

        public Scr_SimuParam()
        {
            // The palette must be filled before CreateScreen and PreLoad run, because LoadParamSet
            // and the value handler both index it.
            Colour = new string[16, 3] { 
            { "0", "0", "0" }, 
            {"0", "0", "128" }, 
            {"0", "128", "0" }, 
            {"0", "128", "128" }, 
            {"128", "0", "0" }, 
            {"128", "0", "128" }, 
            {"128", "128", "0" }, 
            {"192", "192", "192" }, 
            {"128", "128", "128" }, 
            {"0", "0", "255" }, 
            {"0", "255", "0" }, 
            {"0", "255", "255" }, 
            {"255", "0", "0" }, 
            {"255", "0", "255" }, 
            {"255", "255", "0" }, 
            {"255", "255", "255" } 
            };

            this.CreateScreen();
            this.PreLoad();
        }

        public override void InitComponent()
        {
            // The isLoaded guard stops the browser from being created, and its handlers attached,
            // a second time.
            if (!isLoaded)
            {
                OCB_SimuParam = new OCBrowser();
                AddBrowserControlIntoScreen(OCB_SimuParam);
                OCB_SimuParam.HStretch = ReLayout.HStretch;
                OCB_SimuParam.VStretch = ReLayout.VStretch;
                // This placement is provisional; the On_Load call below resizes the browser to the
                // client rectangle.
                OCB_SimuParam.Location = new Point(0, 20);
                OCB_SimuParam.Size = new Size(this.Width, this.Height);
                OCB_SimuParam.BorderStyle = BorderStyle.Fixed3D;
                OCB_SimuParam.BackColor = Color.FromArgb(64, 128, 128);
                OCB_SimuParam.OnValueChanged += new OCBrowser.BrowserEventHandler(this.OCB_SimuParam_OnValueChanged);
                OCB_SimuParam.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_SimuParam_OnHintChanged);
                OCB_SimuParam.RefreshEnabled = false;
                this.On_Load(this, null);
            }
        }


        private void CreateScreen()
        {

            // Setting ClientSize raises a resize before the browser exists, so OnResize must
            // tolerate a null browser.
            this.ClientSize = ReLayout.Size(724, 410);
            this.ScreenName = "Scr_SimuParam";
            // Actions are bound by name. DoSimuSetting shows the screen filled with fresh registry
            // values, and DoOK stores the fields back into the registry.
            AddAction("DoSimuSetting", new DoActionHandler(this.SwitchSimuParamScr));
            AddAction("DoOK", new DoActionHandler(this.SaveParamSet));


        }

        private void SwitchSimuParamScr(System.Object sender, EventArgs e)
        {
            // The screen is switched to first and filled afterwards. As a result, each opening
            // shows the current registry values rather than edits left over from the last visit.
            RaiseSwitchScreen(this, true);
            LoadParamSet();
            OCB_SimuParam.Focus();
        }



        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = GetClientRect();
            if (OCB_SimuParam != null)
            {
                // The browser always fills the whole client rectangle returned by GetClientRect.
                OCB_SimuParam.Location = new Point(rect.X, rect.Y);
                OCB_SimuParam.Size = new Size(rect.Width, rect.Height);
            }
            base.OnResize(e);
        }

        public override void SetChildFocus()
        {
            OCB_SimuParam.Focus();
        }
        #region OCBrowserEvent
        private void OCB_SimuParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            // Forwards the browser's own hint text instead of anything carried in the event
            // arguments.
            RaisePutHint(this, new HintEventArgs(OCB_SimuParam.HintLine));
        }
        private void OCB_SimuParam_OnValueChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // Choosing a palette index overwrites the three path channel fields with row i of the
            // palette, then rebuilds the swatch as "R,G,B". An empty index is ignored. A non-empty
            // index must lie in 0..15, the palette's row range.
            if (e.ComponentName == "Inp_PathColor")
            {
                if (OCB_SimuParam.ComponentProperty["Inp_PathColor.Value"].Length != 0)
                {
                    int value = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_PathColor.Value"]);

                    OCB_SimuParam.ComponentProperty["Inp_PathR.Value"] = Colour[value, 0];
                    OCB_SimuParam.ComponentProperty["Inp_PathG.Value"] = Colour[value, 1];
                    OCB_SimuParam.ComponentProperty["Inp_PathB.Value"] = Colour[value, 2];

                    string R_Value = OCB_SimuParam.ComponentProperty["Inp_PathR.Value"];
                    string G_Value = OCB_SimuParam.ComponentProperty["Inp_PathG.Value"];
                    string B_Value = OCB_SimuParam.ComponentProperty["Inp_PathB.Value"];

                    OCB_SimuParam.ComponentProperty["Dis_PathColor.BackColor"] = R_Value + "," + G_Value + "," + B_Value;

                }
            }
            // Editing a single channel rebuilds the swatch from all three fields. The palette
            // index field is left as it was.
            if (e.ComponentName == "Inp_PathR" ||
                e.ComponentName == "Inp_PathG" ||
                e.ComponentName == "Inp_PathB")
            {
                string R_Value = OCB_SimuParam.ComponentProperty["Inp_PathR.Value"];
                string G_Value = OCB_SimuParam.ComponentProperty["Inp_PathG.Value"];
                string B_Value = OCB_SimuParam.ComponentProperty["Inp_PathB.Value"];

                OCB_SimuParam.ComponentProperty["Dis_PathColor.BackColor"] = R_Value + "," + G_Value + "," + B_Value;
            }

            // Same steps as for the path colour, applied to the cursor channel fields and cursor
            // swatch.
            if (e.ComponentName == "Inp_CursorColor")
            {
                if (OCB_SimuParam.ComponentProperty["Inp_CursorColor.Value"].Length != 0)
                {
                    int value = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_CursorColor.Value"]);

                    OCB_SimuParam.ComponentProperty["Inp_CursorR.Value"] = Colour[value, 0];
                    OCB_SimuParam.ComponentProperty["Inp_CursorG.Value"] = Colour[value, 1];
                    OCB_SimuParam.ComponentProperty["Inp_CursorB.Value"] = Colour[value, 2];

                    string R_Value = OCB_SimuParam.ComponentProperty["Inp_CursorR.Value"];
                    string G_Value = OCB_SimuParam.ComponentProperty["Inp_CursorG.Value"];
                    string B_Value = OCB_SimuParam.ComponentProperty["Inp_CursorB.Value"];

                    OCB_SimuParam.ComponentProperty["Dis_CursorColor.BackColor"] = R_Value + "," + G_Value + "," + B_Value;

                }
            }

            // As with the path channels, only the cursor swatch is rebuilt; the cursor palette
            // index stays unchanged.
            if (e.ComponentName == "Inp_CursorR" ||
                e.ComponentName == "Inp_CursorG" ||
                e.ComponentName == "Inp_CursorB")
            {
                string R_Value = OCB_SimuParam.ComponentProperty["Inp_CursorR.Value"];
                string G_Value = OCB_SimuParam.ComponentProperty["Inp_CursorG.Value"];
                string B_Value = OCB_SimuParam.ComponentProperty["Inp_CursorB.Value"];

                OCB_SimuParam.ComponentProperty["Dis_CursorColor.BackColor"] = R_Value + "," + G_Value + "," + B_Value;
            }

        }
        #endregion

        /// <summary>
        /// Unpacks each stored colour with B in the low byte, then G, then R, by repeated % 256 and
        /// / 256. Example: 66051 gives B = 66051 % 256 = 3 and quotient 258, then G = 258 % 256 = 2
        /// and quotient 1, then R = 1.
        /// </summary>
        private void LoadParamSet()
        {
            int PathColor = Cnc.RegistryVar[4001];
            int PathR, PathG, PathB;
            int quotient;
            PathB = PathColor % 256;
            quotient = PathColor / 256;
            OCB_SimuParam.ComponentProperty["Inp_PathB.Value"] = PathB.ToString();
            PathG = quotient % 256;
            quotient /= 256;
            OCB_SimuParam.ComponentProperty["Inp_PathG.Value"] = PathG.ToString();
            PathR = quotient % 256;
            // The final division is not used afterwards, so any bits above the third byte are
            // dropped.
            quotient /= 256;
            OCB_SimuParam.ComponentProperty["Inp_PathR.Value"] = PathR.ToString();

            // The swatch uses the same "R,G,B" string format the value handler writes.
            OCB_SimuParam.ComponentProperty["Dis_PathColor.BackColor"] 
                = PathR.ToString() + "," + PathG.ToString() + "," + PathB.ToString();
            // Looks for the palette row whose three strings equal the fields; int.ToString writes
            // no leading zeros, so it matches the palette's format. With no break, a later match
            // would win. If no row matches, the palette index field keeps its earlier value.
            for (int i = 0; i < 16;i++)
            {
                if (OCB_SimuParam.ComponentProperty["Inp_PathR.Value"] == Colour[i, 0] &&
                    OCB_SimuParam.ComponentProperty["Inp_PathG.Value"] == Colour[i, 1] &&
                    OCB_SimuParam.ComponentProperty["Inp_PathB.Value"] == Colour[i, 2])
                {
                    OCB_SimuParam.ComponentProperty["Inp_PathColor.Value"] = i.ToString();
                }
            }

            int CursorColor = Cnc.RegistryVar[4002];
            int CursorR, CursorG, CursorB;
            CursorB = CursorColor % 256;
            quotient = CursorColor / 256;
            OCB_SimuParam.ComponentProperty["Inp_CursorB.Value"] = CursorB.ToString();
            CursorG = quotient % 256;
            quotient /= 256;
            OCB_SimuParam.ComponentProperty["Inp_CursorG.Value"] = CursorG.ToString();
            CursorR = quotient % 256;
            quotient /= 256;
            OCB_SimuParam.ComponentProperty["Inp_CursorR.Value"] = CursorR.ToString();

            OCB_SimuParam.ComponentProperty["Dis_CursorColor.BackColor"] 
                = CursorR.ToString() + "," + CursorG.ToString() + "," + CursorB.ToString();
            // Same palette lookup as for the path colour, applied to the cursor fields.
            for (int i = 0; i < 16; i++)
            {
                if (OCB_SimuParam.ComponentProperty["Inp_CursorR.Value"] == Colour[i, 0] &&
                    OCB_SimuParam.ComponentProperty["Inp_CursorG.Value"] == Colour[i, 1] &&
                    OCB_SimuParam.ComponentProperty["Inp_CursorB.Value"] == Colour[i, 2])
                {
                    OCB_SimuParam.ComponentProperty["Inp_CursorColor.Value"] = i.ToString();
                }

            }

            // The remaining fields are copied as plain integers; the two text fields are read with
            // GetString instead.
            OCB_SimuParam.ComponentProperty["Inp_VertAngle.Value"] = Cnc.RegistryVar[4031].ToString();
            OCB_SimuParam.ComponentProperty["Inp_HoriAngle.Value"] = Cnc.RegistryVar[4032].ToString();
            OCB_SimuParam.ComponentProperty["Inp_XMin.Value"] = Cnc.RegistryVar[4033].ToString();
            OCB_SimuParam.ComponentProperty["Inp_YMin.Value"] = Cnc.RegistryVar[4034].ToString();
            OCB_SimuParam.ComponentProperty["Inp_ZMin.Value"] = Cnc.RegistryVar[4035].ToString();
            OCB_SimuParam.ComponentProperty["Inp_XMax.Value"] = Cnc.RegistryVar[4036].ToString();
            OCB_SimuParam.ComponentProperty["Inp_YMax.Value"] = Cnc.RegistryVar[4037].ToString();
            OCB_SimuParam.ComponentProperty["Inp_ZMax.Value"] = Cnc.RegistryVar[4038].ToString();
            OCB_SimuParam.ComponentProperty["Inp_DrawMode.Value"] = Cnc.RegistryVar[4000].ToString();
            OCB_SimuParam.ComponentProperty["Inp_Quadrant.Value"] = Cnc.RegistryVar[4003].ToString();
            OCB_SimuParam.ComponentProperty["Inp_SimuMode.Value"] = Cnc.RegistryVar[4030].ToString();
            OCB_SimuParam.ComponentProperty["Inp_Start.Value"] = Cnc.RegistryVar.GetString(4004);
            OCB_SimuParam.ComponentProperty["Inp_End.Value"] = Cnc.RegistryVar.GetString(4006);
            return;
        }

        /// <summary>
        /// Empty channel fields count as 0. The packing is the inverse of LoadParamSet and
        /// round-trips only while each channel stays within 0..255. Example: R = 1, G = 2, B = 3
        /// gives (1*256+2)*256+3 = 66051.
        /// </summary>
        private void SaveParamSet(System.Object sender, EventArgs e)
        {
            //Color
            {
                int PathR = 0, PathG = 0, PathB = 0;
                int PathColor;
                if (OCB_SimuParam.ComponentProperty["Inp_PathR.Value"].Length != 0)
                {
                    PathR = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_PathR.Value"]);

                }

                if (OCB_SimuParam.ComponentProperty["Inp_PathG.Value"].Length != 0)
                {
                    PathG = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_PathG.Value"]);
                }

                if (OCB_SimuParam.ComponentProperty["Inp_PathB.Value"].Length != 0)
                {
                    PathB = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_PathB.Value"]);
                }
                PathColor = ((PathR * 256) + PathG) * 256 + PathB;
                Cnc.RegistryVar[4001] = PathColor;

                int CursorR = 0, CursorG = 0, CursorB = 0;
                int CursorColor;
                if (OCB_SimuParam.ComponentProperty["Inp_CursorR.Value"].Length != 0)
                {
                    CursorR = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_CursorR.Value"]);
                }
                if (OCB_SimuParam.ComponentProperty["Inp_CursorG.Value"].Length != 0)
                {
                    CursorG = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_CursorG.Value"]);
                }
                if (OCB_SimuParam.ComponentProperty["Inp_CursorB.Value"].Length != 0)
                {
                    CursorB = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_CursorB.Value"]);

                }
                CursorColor = ((CursorR * 256) + CursorG) * 256 + CursorB;
                Cnc.RegistryVar[4002] = CursorColor;
            }


            // An empty field leaves its registry value unchanged. These fields are parsed as
            // doubles using the current culture and then cast, which truncates toward zero: "12.7"
            // stores 12 and "-3.9" stores -3.
            if (OCB_SimuParam.ComponentProperty["Inp_VertAngle.Value"].Length != 0)
            {
                Cnc.RegistryVar[4031] = (int)Convert.ToDouble(OCB_SimuParam.ComponentProperty["Inp_VertAngle.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_HoriAngle.Value"].Length != 0)
            {
                Cnc.RegistryVar[4032] = (int)Convert.ToDouble(OCB_SimuParam.ComponentProperty["Inp_HoriAngle.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_XMin.Value"].Length != 0)
            {
                Cnc.RegistryVar[4033] = (int)Convert.ToDouble(OCB_SimuParam.ComponentProperty["Inp_XMin.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_YMin.Value"].Length != 0)
            {
                Cnc.RegistryVar[4034] = (int)Convert.ToDouble(OCB_SimuParam.ComponentProperty["Inp_YMin.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_ZMin.Value"].Length != 0)
            {
                Cnc.RegistryVar[4035] = (int)Convert.ToDouble(OCB_SimuParam.ComponentProperty["Inp_ZMin.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_XMax.Value"].Length != 0)
            {
                Cnc.RegistryVar[4036] = (int)Convert.ToDouble(OCB_SimuParam.ComponentProperty["Inp_XMax.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_YMax.Value"].Length != 0)
            {
                Cnc.RegistryVar[4037] = (int)Convert.ToDouble(OCB_SimuParam.ComponentProperty["Inp_YMax.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_ZMax.Value"].Length != 0)
            {
                Cnc.RegistryVar[4038] = (int)Convert.ToDouble(OCB_SimuParam.ComponentProperty["Inp_ZMax.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_DrawMode.Value"].Length != 0)
            {
                Cnc.RegistryVar[4000] = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_DrawMode.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_Quadrant.Value"].Length != 0)
            {
                Cnc.RegistryVar[4003] = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_Quadrant.Value"]);
            }
            if (OCB_SimuParam.ComponentProperty["Inp_SimuMode.Value"].Length != 0)
            {
                Cnc.RegistryVar[4030] = Utility.FastIntParse(OCB_SimuParam.ComponentProperty["Inp_SimuMode.Value"]);
            }
            // Only strings of 1 to 7 characters are stored. An empty or longer string is replaced
            // by a single space, so this slot is overwritten on every save.
            if (OCB_SimuParam.ComponentProperty["Inp_Start.Value"].Length > 0 &&
                OCB_SimuParam.ComponentProperty["Inp_Start.Value"].Length < 8)
            {
                Cnc.RegistryVar.PutString(4004, OCB_SimuParam.ComponentProperty["Inp_Start.Value"]);
            }
            else
            {
                Cnc.RegistryVar.PutString(4004, " ");
            }
            // Same length rule as the start field, applied to its own slot.
            if (OCB_SimuParam.ComponentProperty["Inp_End.Value"].Length > 0 &&
                OCB_SimuParam.ComponentProperty["Inp_End.Value"].Length < 8)
            {
                Cnc.RegistryVar.PutString(4006, OCB_SimuParam.ComponentProperty["Inp_End.Value"]);
            }
            else
            {
                Cnc.RegistryVar.PutString(4006, " ");
            }
            return;
        }
	}
}
