/*
 * Turns the machine's current axis positions into G-code lines and inserts them into a program
 * editor, either through direct calls or through bits of a PLC R register read in GetTeachAction.
 * SetScreenComponent must supply the editor and the coordinate browser before any other call, and
 * SetUseRegister chooses the register. Straight moves (G00, G01 or a bare point) list only the
 * axes whose position differs from the last value found above the caret. An arc takes two presses:
 * the first stores a middle point, and the second uses the current position as the end and the
 * last taught end as the start, then inserts a G02 or G03 line with centre offsets. The arc flag,
 * the stored end and middle coordinates and the centre fields are shared across these calls.
 */
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// This class is some common function about Teaching
    /// </summary>
    public class TeachFunc
    {
        #region <Members>
        /// <summary>
        /// Sentinel returned by GetPreCoordValue when no earlier coordinate is found;
        /// GetCoordinateValue then sees the axis as changed and writes it.
        /// </summary>
        private const double NoCoordData = -9.999999999e+09; // no previous coordinate found
        private const int ArcPlaneUndefined = 0;
        /// <summary>
        /// 17, 18 and 19 are the G-code plane numbers (G17 XY, G18 ZX, G19 YZ) that GetArcMacro
        /// writes for these planes; 0 means no plane is chosen.
        /// </summary>
        private const int ArcPlaneXY = 17;
        private const int ArcPlaneZX = 18;
        private const int ArcPlaneYZ = 19;
        private Calleno.OpenCNC.Forms.OCText OCT_ProgEditor = null;
        private Calleno.OpenCNC.Forms.OCBrowser OCB_TeachCoord = null;
        /// <summary>
        /// Stays true from the first PutArc press, which stores the middle point, until the arc is
        /// inserted or cancelled.
        /// </summary>
        private bool m_in_Arc = false; // if pressed arc function key
        /// <summary>
        /// Set when GetCoordinateValue writes axis index 0, 1 or 2, and after each inserted arc;
        /// PutArc uses these as the arc's start point.
        /// </summary>
        private double m_EndX = 0;  // the arc plane's first axis(ex: G17->X,Y is first)
        private double m_EndY = 0;  // the arc plane's second axis
        private double m_EndZ = 0;  // the third axis of arc plane
        /// <summary>
        /// Captured on the first PutArc press from absolute positions, already rounded to the
        /// axis's displayed decimals.
        /// </summary>
        private double m_Arc_Mid_1 = 0; // the middle position of first axis
        private double m_Arc_Mid_2 = 0; // the middle position of second axis
        /// <summary>
        /// GetTeachAction compares each register read with this value and acts only when the value
        /// has changed.
        /// </summary>
        private Int64 m_pre_regvalue = 0; // avoid duplicate button teach
        private int m_register_no = 1;  // use which register
        /// <summary>
        /// Public so callers can preset the plane; GetTeachAction also changes it from register
        /// bits.
        /// </summary>
        public int m_ArcPlane = 17;   // current arc plane
        /// <summary>
        /// Written by GetCircleCenter and read by GetArcMacro straight after that call.
        /// </summary>
        private double ArcCenterX = 0;
        private double ArcCenterY = 0;
        #endregion

        #region <Property>
        public bool ArcInputMode
        {
            get
            {
                return m_in_Arc;
            }
        }
        #endregion

        #region <Methods>
        /// <summary>
        /// which register running to support teach function
        /// 1 or 2
        /// </summary>
        /// <param name="reg_no"></param>
        public void SetUseRegister(Int32 reg_no)
        {
            // Index into Cnc.PLC.RRegister, read by GetTeachAction for key bits and by
            // InsertTeachString for its 0x8000 bit.
            m_register_no = reg_no;
        }
        /// <summary>
        /// set two important objects for teach display and use
        /// </summary>
        /// <param name="txtEditor">program editor. and gets line text data.</param>
        /// <param name="ScreenBrowser">get coordinate, gcode mode ,arc middle label..</param>
        public void SetScreenComponent(Calleno.OpenCNC.Forms.OCText txtEditor, Calleno.OpenCNC.Forms.OCBrowser ScreenBrowser)
        {
            // Both are dereferenced without null checks by the teach methods, so this call must
            // come before them.
            OCT_ProgEditor = txtEditor;
            OCB_TeachCoord = ScreenBrowser;
        }
        private string GetValue(string LineText)
        {
            // Splits on upper-case letters, spaces and semicolons and returns the first piece,
            // which is the number following an address letter: "01X10Y5" gives "01" and "10.5;"
            // gives "10.5". Lower-case letters and "=" are not separators.
            char[] seps = "ABCDEFGHIJKLMNOPQRSTUVWXYZ ;".ToCharArray();
            string[] gcode;
            gcode = LineText.Split(seps);
            if (gcode.Length > 0)
            {
                return gcode[0];
            }
            else
            {
                return "0";
            }
        }
        private double GetPreCoordValue(string AxisTeachName)
        {
            Int32 nLine = OCT_ProgEditor.LineNo;
            bool bExistName = false;
            bool bIsGcode = false;
            string CoordValue = "";
            while (nLine >= 0)
            {
                string strProgBuffer = (string)OCT_ProgEditor.LineText[nLine];
                // Spaces are removed so that "G01 X10" becomes "G01X10" before parsing.
                strProgBuffer = strProgBuffer.Replace(" ", "");
                strProgBuffer.Trim();
                if (strProgBuffer.Length <= 0)
                {
                    if (nLine == 0)
                    {
                        return NoCoordData;
                    }
                    nLine -= 1;
                    continue;
                }
                // A line starting with G must carry G00 to G03 (the number after G, e.g. "02" in
                // "G02X5"). Any other G number ends the search with NoCoordData, so an arc line
                // written as "G17 G02 ..." stops it and the next move lists every axis again.
                // bIsGcode stays set for the rest of the scan.
                if (strProgBuffer.StartsWith("G") == true)
                {
                    string strBuffer = strProgBuffer.Substring(1, strProgBuffer.Length - 1);
                    Int32 GcodeValue = Utility.FastIntParse(GetValue(strBuffer));
                    if (GcodeValue >= 0 && GcodeValue <= 3)
                        bIsGcode = true;
                    else
                    {
                        return NoCoordData;
                    }
                }
                // Only the nearest line containing the axis supplies the value; lines above it are
                // then searched only for the G00–G03 line.
                if (bExistName == false)
                {
                    // Names longer than one character are written as "NAME=value" by
                    // GetCoordinateValue, so they are searched for with the "=" attached.
                    if (AxisTeachName.Length > 1)
                    {
                        int nPos = strProgBuffer.IndexOf(AxisTeachName + "=");
                        if (nPos >= 0)
                        {
                            CoordValue = GetValue(strProgBuffer.Substring(nPos + AxisTeachName.Length + 1)); // last item is a "equal" character

                            bExistName = true;
                        }
                    }
                    else
                    {
                        // A single-letter name accepts both "X=5", where the value is read after
                        // the "=", and "X5". Example: "G01X10Y5" searched for "Y" finds position
                        // 5; GetValue("5") holds no "=", so CoordValue is "5".
                        int nPos = strProgBuffer.IndexOf(AxisTeachName);
                        while (nPos >= 0 && bExistName == false)
                        {
                            string strValue = GetValue(strProgBuffer.Substring(nPos + 1));
                            int nPos2 = strValue.IndexOf("=");
                            if (nPos2 == 0)
                            {
                                CoordValue = GetValue(strValue.Substring(1));
                                bExistName = true;
                            }
                            else if (nPos2 > 0)
                            {
                                nPos = strProgBuffer.Substring(nPos + 1).IndexOf(AxisTeachName);
                                continue;
                            }
                            else
                            {
                                CoordValue = GetValue(strValue);
                                bExistName = true;
                            }
                        }
                    }
                }
                // A value is returned only once a G00–G03 line has been seen at or below the
                // current line, so a point line such as "    X10" takes its motion code from a G
                // line above it. A value that fails to convert moves the scan on to the previous
                // line.
                if (bExistName && bIsGcode)
                {
                    double fVal;
                    try
                    {
                        fVal = Convert.ToDouble(CoordValue);
                        return fVal;
                    }
                    catch { }
                }
                nLine -= 1;
                if (nLine < 0)
                {
                    return NoCoordData;
                }
            }
            return 0; // can't reach here
        }
        private int IsPLCAxis(int AxisID)
        {
            // Converts the zero-based index to a one-based axis number and checks its C bit: axes
            // 1–3 use CBit 66–68, 4–5 use 260–261, 6 uses 69, and 7–16 use 262–271. Returns 1 when
            // that bit reads 0xff; e.g. index 4 (axis 5) checks CBit 261.
            AxisID = AxisID + 1;
            if (AxisID >= 1 && AxisID <= 3 && Calleno.OpenCNC.Cnc.PLC.CBit[66 + (AxisID - 1)] == 0xff)
                return 1;
            if (AxisID == 6 && Calleno.OpenCNC.Cnc.PLC.CBit[69] == 0xff)
                return 1;
            if (AxisID >= 4 && AxisID <= 5 && Calleno.OpenCNC.Cnc.PLC.CBit[260 + (AxisID - 4)] == 0xff)
                return 1;
            if (AxisID >= 7 && AxisID <= 16 && Calleno.OpenCNC.Cnc.PLC.CBit[262 + (AxisID - 7)] == 0xff)
                return 1;
            else
                return 0;
        }
        private string GetCoordFormat(int AxisID)
        {
            // Appends State[260 + AxisID] decimal zeros, with a one-based AxisID; a count of 3
            // gives "0.000".
            string strFormat = "0.";
            for (int i = 0; i < Calleno.OpenCNC.Cnc.State[260 + AxisID]; i++)
            {
                strFormat += "0";
            }
            return strFormat;
        }
        private string GetCoordinateValue()
        {
            string strAxisName;
            string strStarGcode;
            string strStarValue;
            string strTempValue = "";
            // Indexes 0–8 are checked; axes with AxisCorrespond 0 or flagged by IsPLCAxis are left
            // out.
            for (int i = 0; i < 9; i++)
            {
                int nAxis = Machine.Param.AxisCorrespond[i];
                if (nAxis != 0 && IsPLCAxis(i) == 0)
                {
                    // The raw State value is scaled by the axis's decimal count: 123456 with 3
                    // decimals gives 123.456. GetCoordFormat(i + 1) reads the same State[261 + i]
                    // count, so the printed digits match this scaling.
                    double fValue = Calleno.OpenCNC.Cnc.State[181 + i] / System.Math.Pow(10, Calleno.OpenCNC.Cnc.State[261 + i]);
                    strAxisName = Machine.Axis.GetName(i);
                    strStarGcode = GetCoordFormat(i + 1);
                    // Only axes whose position differs from the last programmed value are written.
                    // The comparison is exact, so the text parsed back from the program must equal
                    // this double. An empty result means no axis changed.
                    if (GetPreCoordValue(strAxisName) != fValue)
                    {
                        strStarValue = strAxisName;
                        // Multi-letter names are written as "NAME=1.500" and single letters
                        // directly as "X1.500"; each item is followed by a space.
                        if (strAxisName.Length != 0)
                        {
                            if (strAxisName.Length > 1)//if is multil chatacter
                                strStarValue = strAxisName + "=" + fValue.ToString(strStarGcode);
                            else
                                strStarValue = strAxisName + fValue.ToString(strStarGcode);
                        }
                        strTempValue += strStarValue + " ";
                        // Only the first three indexes feed the arc start point, and only when
                        // they were written.
                        if (i == 0)
                            m_EndX = fValue;
                        if (i == 1)
                            m_EndY = fValue;
                        if (i == 2)
                            m_EndZ = fValue;
                    }
                }
            }
            return strTempValue;
        }
        private void InsertTeachString(string LineData)
        {
            // Insertion is refused while the machine is busy and the editor holds the program that
            // is currently running.
            if (Machine.Status.isBusy && Calleno.OpenCNC.Cnc.EditProgramName == Calleno.OpenCNC.Cnc.State.CurrentProgram)
            {
                ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::Program::EditProhibit"),
                    OpenCNC.ResMap.Lookup("MMI::Program::Title"));
                OCT_ProgEditor.Focus();
                return;
            }
            try
            {
                // At column 0 the caret moves to the line start and the text plus "\r" goes in
                // above the caret's line, after which the caret is repositioned from the current
                // line. Anywhere else the caret moves to the end of its line and "\r" plus the
                // text adds a new line below.
                if (OCT_ProgEditor.Col == 0)
                {
                    OCT_ProgEditor.SelectionStart = OCT_ProgEditor.SelectionStart - OCT_ProgEditor.Col;
                    OCT_ProgEditor.SelectionText = LineData + "\r";
                    OCT_ProgEditor.SelectionStart = OCT_ProgEditor.SelectionStart - OCT_ProgEditor.Col - OCT_ProgEditor.LineText[OCT_ProgEditor.LineNo].Length;
                }
                else
                {
                    OCT_ProgEditor.SelectionStart = OCT_ProgEditor.SelectionStart - OCT_ProgEditor.Col + OCT_ProgEditor.LineText[OCT_ProgEditor.LineNo].Length;
                    OCT_ProgEditor.SelectionText = "\r" + LineData;
                }
                // When bit 0x8000 of the selected R register is set, the 256 characters ending at
                // the start of the caret's line are deleted after the insertion.
                int RL_TeachPosOption = 0x8000;
                int nValue = Calleno.OpenCNC.Cnc.PLC.RRegister[m_register_no];
                if ((RL_TeachPosOption & nValue) == RL_TeachPosOption)// teach pos function value
                {
                    OCT_ProgEditor.SelectionStart = OCT_ProgEditor.SelectionStart - OCT_ProgEditor.Col - 256;
                    OCT_ProgEditor.SelectionLength = 256;
                    OCT_ProgEditor.SelectionText = "";
                }
                OCT_ProgEditor.Focus();
            }
            catch (Exception e)
            {
                ShowMessageBox.Show(e.Message);
            }
        }
        public void PutData(string data)
        {
            // Empty text is ignored, so no blank line is inserted.
            if (data.Length != 0)
                InsertTeachString(data);
        }
        public void PutRapid(object sender, System.EventArgs e)
        {
            // A pending arc must first be cancelled through the Yes/No prompt; if the user
            // declines, nothing is inserted.
            if (m_in_Arc)
                if (!CancelArcMiddle())
                    return;
            string strRapid = "G00 ";
            string strCoordVal = GetCoordinateValue();
            strRapid = strRapid + strCoordVal;
            // Nothing is inserted when no axis changed, so a bare "G00 " never appears.
            if (strCoordVal.Length != 0)
                InsertTeachString(strRapid);
        }
        public void PutLine(object sender, System.EventArgs e)
        {
            if (m_in_Arc)
                if (!CancelArcMiddle())
                    return;
            string strLine = "G01 ";
            string strCoordVal = GetCoordinateValue();
            strLine = strLine + strCoordVal;
            if (strCoordVal.Length != 0)
                InsertTeachString(strLine);
        }
        public void PutPoint(object sender, System.EventArgs e)
        {
            if (m_in_Arc)
                if (!CancelArcMiddle())
                    return;
            // A point line has no G code, only four spaces; GetPreCoordValue later looks above it
            // for the G00–G03 line it belongs to.
            string strPoint = "    ";
            string strCoordVal = GetCoordinateValue();
            strPoint = strPoint + strCoordVal;
            if (strCoordVal.Length != 0)
                InsertTeachString(strPoint);
        }
        private bool ArcHasPLCAxis(int ArcPlane)
        {
            // Returns true when either axis of the plane is not configured (AxisCorrespond 0) or
            // its C bit reads 0xff; an undefined plane is checked as XY.
            switch (ArcPlane)
            {
                case ArcPlaneUndefined:
                case ArcPlaneXY:
                    if (Machine.Param.AxisCorrespond[0] == 0 || Machine.Param.AxisCorrespond[1] == 0) // user doesn't have X or Y
                        return true;
                    if (Calleno.OpenCNC.Cnc.PLC.CBit[66] == 0xff || Calleno.OpenCNC.Cnc.PLC.CBit[67] == 0xff) // X/Y axis are PLC axis
                        return true;
                    break;
                case ArcPlaneZX:
                    if (Machine.Param.AxisCorrespond[0] == 0 || Machine.Param.AxisCorrespond[2] == 0) // user doesn't have X or Z
                        return true;
                    if (Calleno.OpenCNC.Cnc.PLC.CBit[66] == 0xff || Calleno.OpenCNC.Cnc.PLC.CBit[68] == 0xff) // X/Z axis are PLC axis
                        return true;
                    break;
                case ArcPlaneYZ:
                    if (Machine.Param.AxisCorrespond[1] == 0 || Machine.Param.AxisCorrespond[2] == 0) // user doesn't have Y or Z
                        return true;
                    if (Calleno.OpenCNC.Cnc.PLC.CBit[67] == 0xff || Calleno.OpenCNC.Cnc.PLC.CBit[68] == 0xff) // Y/Z axis are PLC axis
                        return true;
                    break;
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// get absolute coordinate value of each axis
        /// </summary>
        /// <param name="AxisID">(X=1,Y=2,Z=3,...)</param>
        /// <returns></returns>
        private string GetABSCoordValue(int AxisID)
        {
            // AxisID is one-based, so State[180 + AxisID] is the same position GetCoordinateValue
            // reads as State[181 + i]. Example: raw 5000 with 2 decimals gives "50.00"; with 0
            // decimals the format is "0" and no decimal point is printed.
            int nAxis = (int)Calleno.OpenCNC.Cnc.State[260 + AxisID];
            double fValue = Calleno.OpenCNC.Cnc.State[180 + AxisID] / System.Math.Pow(10, (double)nAxis);
            string strFormat = "0";
            if (nAxis > 0)
            {
                strFormat = "0.";
                for (int i = 0; i < nAxis; i++)
                {
                    strFormat += "0";
                }
            }
            return fValue.ToString(strFormat);
        }

        public void PutArc(object sender, System.EventArgs e)
        {
            string strFirst;
            string strThird;
            string strMacro;
            double fFirst;
            double fThird;
            double fEndFirst;
            double fEndSecond;
            int nCOOR_1;  // identify corresponding axis ex X=1 Y=2 Z=3
            int nCOOR_2;
            // Each plane chooses which two one-based axis positions form the arc's coordinates and
            // which stored end values serve as its start.
            switch (m_ArcPlane)
            {
                case ArcPlaneXY:
                    if (ArcHasPLCAxis(ArcPlaneXY))
                    {
                        ShowMessageBox.Show("XY" + OpenCNC.ResMap.Lookup("MMI::TeachArc::PlaneAxisError"),
                        OpenCNC.ResMap.Lookup("MMI::Teach::Title"));
                        OCT_ProgEditor.Focus();
                        return;
                    }
                    nCOOR_1 = 1;
                    nCOOR_2 = 2;
                    fEndFirst = m_EndX;
                    fEndSecond = m_EndY;
                    break;
                case ArcPlaneZX:
                    if (ArcHasPLCAxis(ArcPlaneZX))
                    {
                        ShowMessageBox.Show("ZX" + OpenCNC.ResMap.Lookup("MMI::TeachArc::PlaneAxisError"),
                        OpenCNC.ResMap.Lookup("MMI::Teach::Title"));
                        OCT_ProgEditor.Focus();
                        return;
                    }
                    nCOOR_1 = 1;
                    nCOOR_2 = 3;
                    fEndFirst = m_EndX;
                    fEndSecond = m_EndZ;
                    break;
                case ArcPlaneYZ:
                    if (ArcHasPLCAxis(ArcPlaneYZ))
                    {
                        ShowMessageBox.Show("YZ" + OpenCNC.ResMap.Lookup("MMI::TeachArc::PlaneAxisError"),
                        OpenCNC.ResMap.Lookup("MMI::Teach::Title"));
                        OCT_ProgEditor.Focus();
                        return;
                    }
                    nCOOR_1 = 2;
                    nCOOR_2 = 3;
                    fEndFirst = m_EndY;
                    fEndSecond = m_EndZ;
                    break;
                // With no plane chosen the XY axes are used, and a missing or flagged axis returns
                // without any message.
                default:
                    if (ArcHasPLCAxis(ArcPlaneUndefined))
                        return;
                    nCOOR_1 = 1;
                    nCOOR_2 = 2;
                    fEndFirst = m_EndX;
                    fEndSecond = m_EndY;
                    break;
            }
            // On the first press the current position becomes the middle point and is shown on the
            // two labels. On the second press the current position becomes the end point.
            if (!m_in_Arc)
            {
                m_in_Arc = true;
                strFirst = GetABSCoordValue(nCOOR_1);
                // Values are converted back from the formatted text, so they carry only the axis's
                // displayed decimals.
                m_Arc_Mid_1 = Convert.ToDouble(strFirst);
                OCB_TeachCoord.ComponentProperty["Lab_ArcFirstValue.Caption"] = strFirst; //hard code
                strThird = GetABSCoordValue(nCOOR_2);
                m_Arc_Mid_2 = Convert.ToDouble(strThird);
                OCB_TeachCoord.ComponentProperty["Lab_ArcSecondValue.Caption"] = strThird; //hard code
            }
            else
            {
                strFirst = GetABSCoordValue(nCOOR_1);
                fFirst = Convert.ToDouble(strFirst);
                strThird = GetABSCoordValue(nCOOR_2);
                fThird = Convert.ToDouble(strThird);
                // An empty macro means the three points give no usable circle, either because they
                // are nearly in line or because two of them coincide. The user is told, and arc
                // mode stays on so the end point can be taught again.
                if (GetArcMacro(m_ArcPlane, fEndFirst, fEndSecond, m_Arc_Mid_1, m_Arc_Mid_2, fFirst, fThird).Length != 0)
                {
                    strMacro = GetArcMacro(m_ArcPlane, fEndFirst, fEndSecond, m_Arc_Mid_1, m_Arc_Mid_2, fFirst, fThird);//fixed variable, defined by m_EndX, m_EndY
                    InsertTeachString(strMacro);//In this sequency, m_EndX,... is ambiguous
                    // After insertion, the start point for the next move becomes the absolute
                    // position of axes 1–3, and arc mode ends.
                    strFirst = GetABSCoordValue(1);
                    m_EndX = Convert.ToDouble(strFirst);
                    strFirst = GetABSCoordValue(2);
                    m_EndY = Convert.ToDouble(strFirst);
                    strFirst = GetABSCoordValue(3);
                    m_EndZ = Convert.ToDouble(strFirst);
                    OCB_TeachCoord.ComponentProperty["Lab_ArcFirstValue.Caption"] = ""; //hard code
                    OCB_TeachCoord.ComponentProperty["Lab_ArcSecondValue.Caption"] = ""; //hard code
                    m_in_Arc = false;
                }
                else
                {
                    ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::TeachArc::Parallel"), OpenCNC.ResMap.Lookup("MMI::TeachArc::Title"));
                }
            }
            // When the method reaches its end, the TeachArcCancel key is enabled only while a
            // middle point is pending.
            CustomApi.Fbr_FunctionKey.Button["TeachArcCancel"].Enabled = m_in_Arc;
        }
        public void PutRadius()
        {

        }
        /// <summary>
        /// decide what cmd from teach button
        /// </summary>
        public void GetTeachAction()
        {
            Int64 nKey;

            // GetPLCKey
            Int64 nC_value = (Int64)Calleno.OpenCNC.Cnc.PLC.RRegister[m_register_no];
            if (nC_value == this.m_pre_regvalue)		// 避免脈動
            {
                this.m_pre_regvalue = nC_value;
                return;
            }
            // Acting only on a change means a held key fires once. For example, 0→1 runs a rapid,
            // 1→1 does nothing, and 1→0 finds no bit set and does nothing.
            this.m_pre_regvalue = nC_value;
            if (this.m_ArcPlane != ArcPlaneUndefined)
            {
                nKey = 1;//bits[XY]
                Int64 m_BitXY;
                if ((nKey << 7) == 0)
                    m_BitXY = 0;
                else
                    m_BitXY = 1;
                nKey = 1;//bits[ZX]
                Int64 m_BitZX;
                if ((nKey << 8) == 0)
                    m_BitZX = 0;
                else
                    m_BitZX = 1;
                nKey = 1;//bits[YZ]
                Int64 m_BitYZ;
                if ((nKey << 9) == 0)
                    m_BitYZ = 0;
                else
                    m_BitYZ = 1;
                if (m_BitXY == 0 && m_BitZX == 0 && m_BitYZ == 0)
                {
                    if (this.m_in_Arc)
                    {
                        this.m_in_Arc = false;
                    }
                    this.m_ArcPlane = ArcPlaneUndefined;
                    this.OCB_TeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = OpenCNC.ResMap.Lookup("MMI::TeachArc::XAxis"); //hard code
                    this.OCB_TeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = OpenCNC.ResMap.Lookup("MMI::TeachArc::YAxis"); //hard code
                }
            }
            // Bits 7, 8 and 9 select the XY, ZX and YZ planes. Choosing a different plane drops
            // any pending middle point without a prompt and relabels the two arc axes.
            nKey = 1; //b0000 0000 1000 0000
            nKey = nKey << 7;
            if ((nKey & nC_value) == nKey && this.m_ArcPlane != ArcPlaneXY)//XY
            {
                if (this.m_in_Arc)
                {
                    this.m_in_Arc = false;
                }
                this.m_ArcPlane = ArcPlaneXY;
                this.OCB_TeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = OpenCNC.ResMap.Lookup("MMI::TeachArc::XAxis"); //hard code
                this.OCB_TeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = OpenCNC.ResMap.Lookup("MMI::TeachArc::YAxis"); //hard code
            }
            nKey = 1; //b0000 0001 0000 0000
            nKey = nKey << 8;
            if ((nKey & nC_value) == nKey && this.m_ArcPlane != ArcPlaneZX)//ZX
            {
                if (this.m_in_Arc)
                {
                    this.m_in_Arc = false;
                }
                this.m_ArcPlane = ArcPlaneZX;
                this.OCB_TeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = OpenCNC.ResMap.Lookup("MMI::TeachArc::XAxis"); //hard code
                this.OCB_TeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = OpenCNC.ResMap.Lookup("MMI::TeachArc::ZAxis"); //hard code
            }
            nKey = 1; //b0000 0010 0000 0000
            nKey = nKey << 9;
            if ((nKey & nC_value) == nKey && this.m_ArcPlane != ArcPlaneYZ)//YZ
            {
                if (this.m_in_Arc)
                {
                    this.m_in_Arc = false;
                }
                this.m_ArcPlane = ArcPlaneYZ;
                this.OCB_TeachCoord.ComponentProperty["Lab_ArcFirstAxis.Caption"] = OpenCNC.ResMap.Lookup("MMI::TeachArc::YXAxis"); //hard code
                this.OCB_TeachCoord.ComponentProperty["Lab_ArcSecondAxis.Caption"] = OpenCNC.ResMap.Lookup("MMI::TeachArc::ZAxis"); //hard code

            }
            // Bits 0 to 3 teach rapid, line, arc and point, in that order. While an arc is
            // pending, rapid, line and point first ask to cancel it and then return, so no later
            // bit in the same value is handled.
            nKey = 1; //b0000 0000 0000 0001
            if ((nKey & nC_value) == nKey)
            {
                if (this.m_in_Arc)
                {
                    if (this.CancelArcMiddle())
                        this.PutRapid(this, new EventArgs());
                    return;
                }
                else
                    this.PutRapid(this, new EventArgs());
            }

            nKey = 1; //b0000 0000 0000 0010
            nKey = nKey << 1;
            if ((nKey & nC_value) == nKey)
            {
                if (this.m_in_Arc)
                {
                    if (this.CancelArcMiddle())
                        this.PutLine(this, new EventArgs());
                    return;
                }
                else
                    this.PutLine(this, new EventArgs());

            }
            nKey = 1; //b0000 0000 0000 0100
            nKey = nKey << 2;
            // The arc bit calls PutArc directly, which either stores the middle point or finishes
            // the arc.
            if ((nKey & nC_value) == nKey)
            {
                this.PutArc(this, new EventArgs());
            }
            nKey = 1; //b0000 0000 0000 1000
            nKey = nKey << 3;
            if ((nKey & nC_value) == nKey)
            {
                if (this.m_in_Arc)
                {
                    if (this.CancelArcMiddle())
                        this.PutPoint(this, new EventArgs());
                    return;
                }
                else
                    this.PutPoint(this, new EventArgs());
            }
        }
        public bool CancelArcMiddle()
        {
            // Returns true only when an arc was pending and the user answered Yes; it then clears
            // the middle-point labels and disables the TeachArcCancel key.
            if (m_in_Arc)
            {
                MMI_MessageBox.InputButton inputButton = MMI_MessageBox.InputButton.YesNo;
                if (ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::Teach::CancelArc"),
                    OpenCNC.ResMap.Lookup("MMI::Teach::Title"), inputButton) == DialogResult.Yes)
                {
                    m_in_Arc = false;
                    OCB_TeachCoord.ComponentProperty["Lab_ArcFirstValue.Caption"] = ""; //hard code
                    OCB_TeachCoord.ComponentProperty["Lab_ArcSecondValue.Caption"] = ""; //hard code
                    CustomApi.Fbr_FunctionKey.Button["TeachArcCancel"].Enabled = m_in_Arc;
                    return true;
                }
            }
            return false;
        }
        private void InsertLine()
        {
            // The empty string goes through InsertTeachString, which adds a blank line using the
            // same placement rules.
            InsertTeachString("");
        }
        /// <summary>
        /// Finds the centre of the circle through start (x1,y1), middle (x2,y2) and end (x3,y3) as
        /// the crossing of the perpendicular bisectors of p1p2 and p2p3. It stores the centre in
        /// ArcCenterX and ArcCenterY and returns 1, or returns -1 without a centre.
        /// </summary>
        private int GetCircleCenter(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double k1 = 0;
            double k2 = 0;
            double b1 = 0;
            double b2 = 0;
            double ax = x1 - x2;
            double ay = y1 - y2;
            double bx = x3 - x2;
            double by = y3 - y2;
            double angle;
            double cos_value = ax * bx + ay * by;
            // cos_pow is zero when the middle point equals the start or the end point.
            double cos_pow = System.Math.Sqrt(ax * ax + ay * ay) * System.Math.Sqrt(bx * bx + by * by);

            if (cos_pow == 0) return -1;
            angle = System.Math.Acos(cos_value / cos_pow);
            angle = (angle * 180) / 3.1415926;

            // The angle at the middle point is in degrees; below 1° or above 179° the points count
            // as almost in line and are rejected.
            if (angle < 1 || angle > 179)
                return -1;

            if (y1 == y2)
                ArcCenterX = ((x1 + x2) / 2);
            else
            {
                // Slope and intercept of the bisector of p1p2 through its midpoint; when y1 == y2
                // that bisector is vertical and fixes x instead.
                k1 = (x1 - x2) / (-(y1 - y2));
                b1 = ((y1 + y2) / 2) - k1 * ((x1 + x2) / 2);
            }
            if (y2 == y3)
                ArcCenterX = ((x2 + x3) / 2);
            else
            {
                k2 = (x2 - x3) / (-(y2 - y3));
                b2 = ((y2 + y3) / 2) - k2 * ((x2 + x3) / 2);
            }
            if (y1 == y2 && y2 != y3)
                ArcCenterY = k2 * ArcCenterX + b2;
            if (y1 != y2 && y2 == y3)
                ArcCenterY = k1 * ArcCenterX + b1;
            if (y1 != y2 && y2 != y3)
            {
                // Example: (0,0), (1,1), (2,0) gives k1 = -1, b1 = 1, k2 = 1 and b2 = -1, so x =
                // (-1 - 1) / (-1 - 1) = 1 and y = -1 * 1 + 1 = 0.
                ArcCenterX = (b2 - b1) / (k1 - k2);
                ArcCenterY = k1 * ArcCenterX + b1;
            }
            if (y1 == y2 && y2 == y3)
            {
                ArcCenterX = (x1 + x3) / 2;
                ArcCenterY = y1;
            }
            return 1;
        }
        /// <summary>
        /// Sign of the cross product (p1 - o) x (p3 - o). A zero result returns 0.
        /// Example: p1 (0,0), p3 (2,0), o (1,0) gives 0.
        /// </summary>
        private int VectorCross(double px1, double py1, double px3, double py3, double ox1, double oy1)
        {
            double result;
            // Positive when p3 lies counter-clockwise from p1 as seen from o.
            result = (px1 - ox1) * (py3 - oy1) - (px3 - ox1) * (py1 - oy1);
            if (result > 0)
                return 1;
            else if (result < 0)
                return -1;
            else
                return 0;
        }
        /// <summary>
        /// Tells on which side of the chord from (lx1,ly1) to (lx3,ly3) two points lie. It returns
        /// 1 when both are on the same side or either lies on the chord, and -1 when they are on
        /// opposite sides. GetArcMacro passes the middle point and the centre; a centre on the
        /// middle point's side means the arc spans more than 180°.
        /// </summary>
        private int IsArcLarge_180(double lx1, double ly1, double lx3, double ly3, double px1, double py1, double px2, double py2)
        {
            double k, b;
            double v1, v2;
            // Horizontal and vertical chords compare y or x offsets directly, avoiding a zero or
            // infinite slope.
            if (ly1 == ly3)
            {
                v1 = (py1 - ly1);
                v2 = (py2 - ly1);
            }
            else if (lx1 == lx3)
            {
                v1 = (px1 - lx1);
                v2 = (px2 - lx1);
            }
            else
            {
                k = ((ly1 - ly3) / (lx1 - lx3));
                b = ly1 - k * lx1;
                v1 = (px1 * k - py1 + b);
                v2 = (px2 * k - py2 + b);
            }
            if ((v1 * v2) >= 0.0)
                return 1;
            else
                return -1;
        }
        private string GetArcMacro(int ArcPlane, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double fTemp;
            // For ZX the two coordinates are swapped so the geometry runs in (Z, X) order; the
            // output below swaps them back into X and Z words.
            if (ArcPlane == ArcPlaneZX)
            {
                fTemp = x1;
                x1 = y1;
                y1 = fTemp;
                fTemp = x2;
                x2 = y2;
                y2 = fTemp;
                fTemp = x3;
                x3 = y3;
                y3 = fTemp;
            }
            if (GetCircleCenter(x1, y1, x2, y2, x3, y3) == (-1))
                return "";
            double dI, dJ, dK;
            // i is the turning sign from start to end around the centre, and j tells whether the
            // centre lies on the middle point's side of the chord; i * j > 0 selects G02,
            // otherwise G03.
            int i = VectorCross(x1, y1, x3, y3, ArcCenterX, ArcCenterY);
            // With the center on the chord, the middle point gives the direction instead.
            if (i == 0)
                i = VectorCross(x1, y1, x3, y3, x2, y2);
            // Example: for start (0,0), middle (1,1) and end (2,0), the centre (1,0) lies on the
            // chord. So i comes from the middle point: (0-1)(0-1) - (2-1)(0-1) = 2, giving i = 1.
            // j = 1 because the centre is on the chord, so the result is G02 with I = 1 and J = 0.
            int j = IsArcLarge_180(x1, y1, x3, y3, x2, y2, ArcCenterX, ArcCenterY);
            dI = ArcCenterX - x1;//the value is relative
            dJ = ArcCenterY - y1;
            string strMacro = "";
            string strGcode;
            if ((i * j) > 0)
                strGcode = "G02 ";
            else
                strGcode = "G03 ";
            string strCoordVal;
            // Each axis's decimals come from GetCoordFormat; with three decimals the example above
            // becomes "G17 G02 X2.000 Y0.000 I1.000 J0.000".
            string fStrFirst = GetCoordFormat(1);
            string fStrSecond = GetCoordFormat(2);
            string fStrThird = GetCoordFormat(3);
            switch (ArcPlane)
            {
                case ArcPlaneXY:
                    strMacro = "G17 ";
                    strMacro += strGcode;
                    strCoordVal = "X" + x3.ToString(fStrFirst) + " Y" + y3.ToString(fStrSecond) + " I" + dI.ToString(fStrFirst) + " J" + dJ.ToString(fStrSecond);
                    break;
                case ArcPlaneZX:
                    strMacro = "G18 ";
                    strMacro += strGcode;
                    strCoordVal = "X" + y3.ToString(fStrFirst) + " Z" + x3.ToString(fStrThird) + " I" + dJ.ToString(fStrFirst) + " K" + dI.ToString(fStrThird);// if plane is ZX, x as 1,y as 2 , x as second axis and y as third
                    break;
                case ArcPlaneYZ:
                    strMacro = "G19 ";
                    strMacro += strGcode;
                    strCoordVal = "Y" + x3.ToString(fStrSecond) + " Z" + y3.ToString(fStrThird) + " J" + dI.ToString(fStrSecond) + " K" + dJ.ToString(fStrThird);
                    break;
                // With no plane chosen, the XY words are written without a plane code.
                default:
                    strMacro += strGcode;
                    strCoordVal = "X" + x3.ToString(fStrFirst) + " Y" + y3.ToString(fStrSecond) + " I" + dI.ToString(fStrFirst) + " J" + dJ.ToString(fStrSecond);
                    break;
            }
            strMacro += strCoordVal;
            return strMacro;
        }
        #endregion
    } /// end of class
}
