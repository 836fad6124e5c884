/*
 * Reads an XML description of a coordinate box into the CoordBoxInfo tag array and fills defaults
 * for missing tags. It then collects the enabled, visible machine axes that pass the axis-group
 * mask into AxisInfo and computes pixel geometry for the title, the axis labels and the value
 * displays. RetXmlData turns that state into XML text of Panel, Label and Display elements, with
 * one caption element and one value element per shown axis. Paging fields are set in the
 * constructor and moved by PageUp and PageDown, and CurrentDisplayAxis and
 * GetCurrentPageDisplayInfo read the current page's slice of AxisInfo.
 */
using System;
using System.Xml;
using System.Windows.Forms;

using Calleno.OpenCNC;

namespace Calleno.MMICommon.OBControl
{
	/// <summary>
	/// Holds the parsed settings, the per-axis rows and the computed layout for one coordinate box,
	/// all filled by the constructor.
	/// </summary>
	class CoordBoxNode
	{
		private string XMLDataIn = "";
		/// <summary>
		/// One row per shown axis, rows 0 to TotalShowAxis-1. The columns are: 0, the one-based
		/// axis number as text; 1, the caption such as "X" or "X2"; 2, the label component name; 3,
		/// the value component name; 4, the "K…" display source; 5, the axes group number.
		/// </summary>
		public string[,] AxisInfo = new string[16, 6];

		/// <summary>
		/// Indexed like tmpTag in the constructor, so index 10 is PAGESIZE and index 11 is
		/// COORDTYPE.
		/// </summary>
		public string[] CoordBoxInfo = new string[27];
		private const int NUMBER_CoordBox_Max_Tag = 27;
		private const int NUMBER_Supported_Axis = 16;
		private const int NUMBER_Show_Data_Store = 6;
		private const int NUMBER_Supported_Axis_Group = 4;
		/// <summary>
		/// The constructor's num as text, appended to every generated component name.
		/// </summary>
		private string No;
		private string TitleString = "";

		/// <summary>
		/// Paging state: the page numbers are one-based, and the show indexes are the half-open
		/// AxisInfo row range [Start_Show_Index, End_Show_Index) of the current page.
		/// </summary>
		public int Total_Page;
		public int Current_Page;
		public int Start_Show_Index;
		public int End_Show_Index;
		public int Pre_Page;
		public int TotalShowAxis;
		
		public int CoordBoxInfo_10;

		public string titleComponentName;
		
		private string XMLDataOut = "";
		private int Title_Top;
		private int Title_Left;
		private int Title_Width;
		private int Title_Height;
		private int Lab_Left;
		private int Lab_Width;
		private int Lab_Height;
		private int Lab_MaxLength;
		private int Disp_Left;
		private int Disp_Width;
		private int Disp_Height;
		private int Top ;
		private int Title_Botton;
		private int Panel_Botton;
		private int Lab_Region;
		private int Gap_Heigh;
		private int Gap_Width;

		/// <summary>
		/// Integer copies of the CoordBoxInfo entry with the same index. CoordBoxInfo_25 is set by
		/// CheckAxisGroupSourceVal as a 4-bit group mask, not parsed directly.
		/// </summary>
		private int CoordBoxInfo_1;
		private int CoordBoxInfo_2;
		private int CoordBoxInfo_3;
		private int CoordBoxInfo_4;
		private int CoordBoxInfo_6;
		private int CoordBoxInfo_14;
		private int CoordBoxInfo_18;
		private int CoordBoxInfo_23;
		private int CoordBoxInfo_25;
		/// <summary>
		/// Set by RetXmlData once a spindle axis is emitted as a Label that holds a fixed initial
		/// value.
		/// </summary>
		private bool m_bUpdateAxisValueOnTimer = false;

		public bool bUpdateAxisValueOnTimer
		{
			get { return m_bUpdateAxisValueOnTimer; }
		}

		//===============function==========
		public CoordBoxNode(string DataIn, int num)
		{
			XMLDataIn = DataIn;
			No = num.ToString();
			Current_Page = 1;  
			Pre_Page = 0;
			Total_Page = 1;

			//===========解析字串======	
			XmlDocument InReader = new XmlDocument();
			// LoadXml throws on malformed input, so the constructor fails before any field below
			// is set.
			InReader.LoadXml(DataIn);
			XmlNodeReader nodeReader = new XmlNodeReader(InReader);

			// j is the tmpTag index of the last element opened. A text node is stored under that
			// index, and unknown tags give -1, so their text is dropped.
			int j = 0;
			string[] tmpTag = new string[27]{ 
												"NAME",               //[0]
												"LEFT",				  //[1]
												"TOP",                //[2]
												"HEIGHT",             //[3]
												"WIDTH",              //[4]
												"BORDERSTYLE",        //[5]
												"FONTSIZE",           //[6]
												"FORECOLOR",          //[7]
												"BACKCOLOR",          //[8]
												"TITLE",              //[9]
												"PAGESIZE",           //[10]
												"COORDTYPE",          //[11]
												"LFORECOLOR",         //[12]
												"LBACKCOLOR",         //[13]
												"LFONTSIZE",		  //[14]
												"LBORDERSTYLE",       //[15]
												"VFORECOLOR",         //[16]
												"VBACKCOLOR",         //[17]
												"VFONTSIZE",          //[18]
												"VBORDERSTYLE",       //[19]
												"AXISNOTHOMECOLOR",   //[20]
												"AXISSELECTEDCOLOR",  //[21]
												"ALIGNMENT",          //[22]
												"INTERVAL",           //[23]     
												"VISIBLE",			  //[24]
                                                "AXISGROUPSOURCE",     //[25]
												"INVISIBLEDEVICE"	//[26]
			};   
			
			while (nodeReader.Read())
			{

				switch (nodeReader.NodeType)
				{
					case XmlNodeType.Element:
						// The tag match ignores case because the element name is upper-cased
						// before the lookup.
						j = System.Array.IndexOf(tmpTag, nodeReader.Name.ToUpper(), 0, NUMBER_CoordBox_Max_Tag);
						break;
						
					case XmlNodeType.Text:
						if ((j < NUMBER_CoordBox_Max_Tag) && (j >= 0))
						{
							CoordBoxInfo[j] = nodeReader.Value;
						}
						break;
				}
			}
			//===========define default =====
		  
	      
			if (CoordBoxInfo[1] == null)     CoordBoxInfo[1] = "0";             //left
			if (CoordBoxInfo[2] == null)     CoordBoxInfo[2] = "0";             //top
			if (CoordBoxInfo[3] == null)     CoordBoxInfo[3] = "100";           //height
			if (CoordBoxInfo[4] == null)     CoordBoxInfo[4] = "100";           //width
			if (CoordBoxInfo[5] == null)     CoordBoxInfo[5] = "0";             //BorderStyle
			if (CoordBoxInfo[6] == null)     CoordBoxInfo[6] = "12";            //FontSize
			if (CoordBoxInfo[7] == null)     CoordBoxInfo[7] = "0,0,0";         //ForeColor
			if (CoordBoxInfo[8] == null)     CoordBoxInfo[8] = "255,255,255";   //BackColor
			// Only "0" hides the title; a missing or other value becomes "1".
			if (CoordBoxInfo[9] != "0" && CoordBoxInfo[9] != "1") CoordBoxInfo[9] = "1"; //Title
			if (CoordBoxInfo[10] == null)    CoordBoxInfo[10] = "3";             //PageSize
			if (CoordBoxInfo[11] == null)    CoordBoxInfo[11] = "0";             //CoordType
			if (CoordBoxInfo[12] == null)    CoordBoxInfo[12] = CoordBoxInfo[7]; //LForeColor
			if (CoordBoxInfo[13] == null)    CoordBoxInfo[13] = CoordBoxInfo[8]; //LBackColor
			if (CoordBoxInfo[14] == null)    CoordBoxInfo[14] = CoordBoxInfo[6]; //LFontSize
			if (CoordBoxInfo[15] == null)    CoordBoxInfo[15] = "0";             //LBorderStyle
			if (CoordBoxInfo[16] == null)    CoordBoxInfo[16] = CoordBoxInfo[7]; //VForeColor
			if (CoordBoxInfo[17] == null)    CoordBoxInfo[17] = CoordBoxInfo[8]; //VBackColor
			if (CoordBoxInfo[18] == null)    CoordBoxInfo[18] = CoordBoxInfo[6]; //VFontSize
			if (CoordBoxInfo[19] == null)    CoordBoxInfo[19] = "1";             //VBorderStyle
			if (CoordBoxInfo[20] == null)    CoordBoxInfo[20] = CoordBoxInfo[16]; //AxisNotHomeColor
			if (CoordBoxInfo[21] == null)    CoordBoxInfo[21] = CoordBoxInfo[16]; //AxisSelectedColor
			if (CoordBoxInfo[23] == null)    CoordBoxInfo[23] = "0";				//interval
			if (CoordBoxInfo[24] == null)	CoordBoxInfo[24] = "TRUE";				//VISIBLE
            if (CoordBoxInfo[25] == null)	CoordBoxInfo[25] = "0";			//AxisGroupSource
			if (CoordBoxInfo[26] == null)	CoordBoxInfo[26] = "";					//InvisibleDevice

			// Must run before AxisName, which filters axes by the CoordBoxInfo_25 mask that this
			// call sets.
			CheckAxisGroupSourceVal();
			//===========解析AxisInfo	    ARRAY INDEX UPPER BOUND MUST BE POSITIVE  	
			AxisName();
			//===========define=======

            
			
			CoordBoxInfo_1  = Utility.FastIntParse (CoordBoxInfo[1]);
			CoordBoxInfo_2  = Utility.FastIntParse (CoordBoxInfo[2]);
			CoordBoxInfo_3  = Utility.FastIntParse (CoordBoxInfo[3]);
			CoordBoxInfo_4  = Utility.FastIntParse (CoordBoxInfo[4]);
			CoordBoxInfo_6  = Utility.FastIntParse (CoordBoxInfo[6]);
			CoordBoxInfo_10 = Utility.FastIntParse (CoordBoxInfo[10]);
			CoordBoxInfo_14 = Utility.FastIntParse (CoordBoxInfo[14]);
			CoordBoxInfo_18 = Utility.FastIntParse (CoordBoxInfo[18]);
			CoordBoxInfo_23 = Utility.FastIntParse (CoordBoxInfo[23]);

			// Needs the AxisInfo rows from AxisName and the COORDTYPE value.
			DetermineComponentName();
            SetTitleString();
			
			// Example: 7 shown axes with a page size of 3 give Ceiling(2.33) = 3 pages, and 0 axes
			// give 0 pages.
			Total_Page = Convert.ToInt32(Math.Ceiling(TotalShowAxis/(Convert.ToDouble(CoordBoxInfo[10]))));
		
			
			// On page 1 with a page size of 3, the rows are 0 to 3, cut back to TotalShowAxis when
			// fewer axes exist.
			Start_Show_Index = (Current_Page - 1) * CoordBoxInfo_10;
			End_Show_Index = Current_Page * CoordBoxInfo_10;
			if (End_Show_Index > TotalShowAxis)
				End_Show_Index = TotalShowAxis;
			
			// The title is inset 3 px, and its height is the font size plus 20. Example: left 10,
			// top 20, width 200, font 12 give a title at (13, 23) that is 194 wide and 32 high,
			// with its bottom at 55.
			if (TitleString.Length!=0)
			{
				Title_Left   = CoordBoxInfo_1 + 3;
				Title_Top    = CoordBoxInfo_2 + 3;
				Title_Width  = CoordBoxInfo_4 - 6;
				if (Title_Width < 0) Title_Width = 1;
				Title_Height = CoordBoxInfo_6 + 20;
				Title_Botton = Title_Top + Title_Height;
			}
			else
			{
				// With no title, the label area starts at the box top.
				Title_Botton = CoordBoxInfo_2;
			}

			//===============define for Label display=======
			Lab_Left = CoordBoxInfo_1 + 3;
			
			Lab_MaxLength = 0;
			// The label width is sized for the longest caption, so "X2" gives 2.
			for (int i = 0; i <  TotalShowAxis; i++)
			{
				if (AxisInfo[i, 1].Length > Lab_MaxLength)
					Lab_MaxLength =  AxisInfo[i, 1].Length;
			}
			
			// Example: LFONTSIZE 12 gives Gap_Width 1, Lab_Width 12*2 + 5 = 29 and Lab_Height 13.
			Gap_Width = CoordBoxInfo_14 / 8;
			Lab_Width = CoordBoxInfo_14 * Lab_MaxLength + (Gap_Width * 5);
			Lab_Height = CoordBoxInfo_14 + Gap_Width;
			
		    Disp_Left = Lab_Left + Lab_Width;
			// The value display takes the rest of the box width after the label and a 3 px margin,
			// and is held at 1 or more.
			Disp_Width = CoordBoxInfo_4 - Lab_Width - 3;
			if (Disp_Width < 0)	Disp_Width = 1;
			// The value height is the font size plus an eighth of it, so 12 gives 13.
			Disp_Height = CoordBoxInfo_18 + (CoordBoxInfo_18 / 8);
			Panel_Botton = CoordBoxInfo_2 +  CoordBoxInfo_3;		
			Lab_Region = Panel_Botton - Title_Botton;			
			// The unused height is split over page-size-plus-one gaps. Example: top 20 and height
			// 100 give a bottom at 120; with a title bottom of 55 the region is 65, three rows of
			// 13 use 39, and (65-39)/4 = 6.
			Gap_Heigh = (Lab_Region-(Lab_Height * CoordBoxInfo_10))/(CoordBoxInfo_10 + 1);
				
            if (Gap_Heigh < 1) Gap_Heigh = 1;
          
            // On a lathe, the X row is swapped into row 0 and the Z row into row 1. Columns 0 to 4
            // are swapped, so the names from DetermineComponentName move with their axis, but
            // column 5 stays in place. The Z search starts at row 1, so the X row just placed is
            // left alone.
            if (Machine.isLathe)
            {
                int i;
                string Change_Axis;
                for (i = 0; i < TotalShowAxis; i++)
                {
                    if (AxisInfo[i, 1] == "X")
                    {
                        if (i != 0)
                        {
                            for (int k = 0; k < 5; k++)
                            {
                                Change_Axis = AxisInfo[0, k];
                                AxisInfo[0, k] = AxisInfo[i, k];
                                AxisInfo[i, k] = Change_Axis;
                            }
                        }
                        break;
                    }
                }
                for (i = 1; i < TotalShowAxis; i++)
                {
                    if (AxisInfo[i, 1] == "Z")
                    {
                        if (i != 1)
                        {
                            for (int k = 0; k < 5; k++)
                            {
                                Change_Axis = AxisInfo[1, k];
                                AxisInfo[1, k] = AxisInfo[i, k];
                                AxisInfo[i, k] = Change_Axis;
                            }
                        }
                        break;
                    }
                }
            }
		}   
		
		/// <summary>
		/// COORDTYPE 0 to 3 adds 100, 140, 180 or 220 to the axis number; for example, axis "3"
		/// with type "1" gives "K143". Other types leave column 4 as it was. Types above 10 name
		/// the value component "Def_…" instead of "Dsp_…".
		/// </summary>
		private void DetermineComponentName()
		{
			for (int i = 0; i < TotalShowAxis; i++)
			{
				switch (CoordBoxInfo[11])
				{
					case "0":
						AxisInfo[i, 4] = "K" + (Utility.FastIntParse(AxisInfo[i, 0])+100).ToString();
						break;
					case "1":
						AxisInfo[i, 4] = "K" + (Utility.FastIntParse(AxisInfo[i, 0])+140).ToString();
						break;
					case "2":
						AxisInfo[i, 4] = "K" + (Utility.FastIntParse(AxisInfo[i, 0])+180).ToString();
						break;
					case "3":
						AxisInfo[i, 4] = "K" + (Utility.FastIntParse(AxisInfo[i, 0])+220).ToString();
						break;
				}				    
				
				AxisInfo[i, 2] = "Lab_" + AxisInfo[i, 0] + "Axis_Cord" + No;
				AxisInfo[i, 3] = "Dsp_" + AxisInfo[i, 0] + "Axis_Cord" + No;
				if (Utility.FastIntParse(CoordBoxInfo[11]) > 10 )
				{
					AxisInfo[i, 3] = "Def_" + AxisInfo[i, 0] + "Axis_Cord" + No;
				}
			}
		}


		/// <summary>
		/// Builds the XML text from the stored geometry each time it is called; the paging fields
		/// are not changed.
		/// </summary>
		public string RetXmlData()
		{ 		
			
			// Both tables are indexed by the one-based axis number from AxisInfo column 0. A value
			// of 255 at the CBit or SBit index they give picks the value color below.
			int[] AxisState = new int[] {0, 
				NUMBER_Supported_Axis, 
				17, 18, 215, 216, 19, 217, 218, 219, 220, 221, 222, 223, 224, 225, 226};

			int[] AxisStateSBit = new int[] {0, 
				NUMBER_Supported_Axis, 
				17, 18, 140, 141, 19, 142, 143, 144, 145, 146, 147, 148, 149, 150, 151};
			// Cleared first, so each call returns only this call's XML.
			XMLDataOut = "";

			XMLDataOut += AddPanel("CoordBoxpanel", CoordBoxInfo_1, CoordBoxInfo_2, CoordBoxInfo_4, CoordBoxInfo_3,  CoordBoxInfo[5], CoordBoxInfo[8], CoordBoxInfo[26]) + "\r\n";
		
			if (TitleString.Length!=0)
			{
				titleComponentName="CoordTitle" + No.ToString();
				XMLDataOut += AddLabel(titleComponentName, TitleString, Title_Left, Title_Top, Title_Width, Title_Height, "0", CoordBoxInfo[22], CoordBoxInfo[6], CoordBoxInfo[7], CoordBoxInfo[8], true, CoordBoxInfo[26]) + "\r\n";
            }
			int CurrentPageAxis = 0;
			for (int i = 0; i < TotalShowAxis; i++)
			{
                // A row is emitted and counted only when the group mask is 0 or its group shares a
                // bit with the mask.
                if (CoordBoxInfo_25 <= 0 || isShowAxisGroup(System.Convert.ToInt32(AxisInfo[i, 5]), CoordBoxInfo_25))
                {
                    // Only the first page-size rows are marked visible; later rows are emitted
                    // hidden.
                    bool panelvisible = false;
                    if (CurrentPageAxis < CoordBoxInfo_10) panelvisible = true;

                    if (CurrentPageAxis < CoordBoxInfo_10)
                    {
                        // Example: title bottom 55, gap 6, label height 13 and interval 0 place
                        // rows 0, 1 and 2 at 61, 80 and 99.
                        Top = Title_Botton + Gap_Heigh + (CurrentPageAxis * (Lab_Height + Gap_Heigh + CoordBoxInfo_23));
                    }
                    else
                    {
                        // Rows beyond the first page reuse the same slots: with a page size of 3,
                        // row 4 gives (4-3)%3 = 1, the second slot, so the pages differ only in
                        // visibility.
                        Top = Title_Botton + Gap_Heigh + (((CurrentPageAxis - CoordBoxInfo_10) % CoordBoxInfo_10) * (Lab_Height + Gap_Heigh + CoordBoxInfo_23));
                    }

                    XMLDataOut += AddLabel(AxisInfo[i, 2], 
                        AxisInfo[i, 1], Lab_Left, Top, Lab_Width, Lab_Height, CoordBoxInfo[15],"0",CoordBoxInfo[14], CoordBoxInfo[12], CoordBoxInfo[13], panelvisible, CoordBoxInfo[26]) + "\r\n";

                    // COORDTYPE above 10 emits an empty-caption Label in place of a Display.
                    if (Utility.FastIntParse(CoordBoxInfo[11]) > 10)
                    {
                        XMLDataOut += AddDefineCoord(AxisInfo[i, 3],
                             AxisInfo[i, 4], "Coordinate", Disp_Left, Top,
                             Disp_Width, Disp_Height, CoordBoxInfo[19], "1", CoordBoxInfo[18],
                            CoordBoxInfo[21], CoordBoxInfo[17], CoordBoxInfo[26]) + "\r\n";
                    }
                    else if (!Machine.Axis.isSpindleAxis(Utility.FastIntParse(AxisInfo[i, 0])))
                    {
                        // A CBit of 255 selects AXISSELECTEDCOLOR. Otherwise an SBit of 255
                        // selects VFORECOLOR at index 16, and if neither is 255, AXISNOTHOMECOLOR
                        // is used.
                        if (OpenCNC.Cnc.PLC.CBit[AxisState[Utility.FastIntParse(AxisInfo[i, 0])]] == 255)
                        {
                            XMLDataOut += AddDisplay(AxisInfo[i, 3],
                                AxisInfo[i, 4], "Coordinate", Disp_Left, Top,
                                Disp_Width, Disp_Height, CoordBoxInfo[19], "1", CoordBoxInfo[18],
                               CoordBoxInfo[21], CoordBoxInfo[17], panelvisible, CoordBoxInfo[26]) + "\r\n";
                        }
                        else if (OpenCNC.Cnc.PLC.SBit[AxisStateSBit[Utility.FastIntParse(AxisInfo[i, 0])]] == 255)
                        {
                            XMLDataOut += AddDisplay(AxisInfo[i, 3],
                                AxisInfo[i, 4], "Coordinate", Disp_Left, Top,
                                Disp_Width, Disp_Height, CoordBoxInfo[19], "1", CoordBoxInfo[18],
                               CoordBoxInfo[NUMBER_Supported_Axis], CoordBoxInfo[17], panelvisible, CoordBoxInfo[26]) + "\r\n";
                        }
                        else
                        {
                            XMLDataOut += AddDisplay(AxisInfo[i, 3],
                                AxisInfo[i, 4], "Coordinate", Disp_Left, Top,
                                Disp_Width, Disp_Height, CoordBoxInfo[19], "1", CoordBoxInfo[18],
                               CoordBoxInfo[20], CoordBoxInfo[17], panelvisible, CoordBoxInfo[26]) + "\r\n";
                        }
                    }
                    else
                    {
                        // The number of decimals comes from Cnc.State[260 + axis number]; for
                        // example, 3 gives "0.000", which is written as the initial caption.
                        string strFormat = "0.";
                        for (int j = 0; j < OpenCNC.Cnc.State[260 + Utility.FastIntParse(AxisInfo[i, 0])] ; j++)
                        {
                            strFormat += "0";
                        }
                        m_bUpdateAxisValueOnTimer = true;
                        XMLDataOut += AddLabel(AxisInfo[i, 3],
                             0.ToString(strFormat), Disp_Left, Top,   //0 : 初始值
                             Disp_Width, Disp_Height, CoordBoxInfo[19], "1", CoordBoxInfo[18],
                            CoordBoxInfo[NUMBER_Supported_Axis], CoordBoxInfo[17], panelvisible, CoordBoxInfo[26]) + "\r\n";
                    }
                    CurrentPageAxis++;
                }
			}
	
			return XMLDataOut;
		}	


		/// <summary>
		/// Returns five ";"-terminated fields per axis on the current page: axis number, value
		/// component name, VFORECOLOR, not-home color and selected color.
		/// </summary>
		public string CurrentDisplayAxis()
		{
			string tmpCurrentDisplayAxis = "";
			for (int i = Start_Show_Index; i < End_Show_Index; i++)
			{
				tmpCurrentDisplayAxis += AxisInfo[i, 0] + ";" // axis code 
						+ AxisInfo[i ,3]  + ";"              // axis component
						+ CoordBoxInfo[NUMBER_Supported_Axis] + ";" // value fore color
						+ CoordBoxInfo[20] + ";"                   // axis not home color
						+ CoordBoxInfo[21] + ";"; // axis selected color
			}	
		   return tmpCurrentDisplayAxis;
		}


		/// <summary>
		/// Changes only the names and the title, not the layout. The result is
		/// "titleComponent:title:" followed by "valueComponent:source:" for each axis.
		/// titleComponentName is whatever the last RetXmlData call with a title set, and is null
		/// before such a call.
		/// </summary>
		public string CoordTypeChange(string type)
		{
			CoordBoxInfo[11] = type;
			DetermineComponentName();
            SetTitleString();
			string XMLCCoordTypeChange = titleComponentName + ":" + TitleString + ":";
			for (int i = 0; i < TotalShowAxis; i++)
			{
				XMLCCoordTypeChange += AxisInfo[i, 3] + ":" + AxisInfo[i, 4] + ":";
			}
			return XMLCCoordTypeChange ;
		}

		public string ThisCordBoxName()
		{
			return CoordBoxInfo[0];
		}
        public int PageSize()
        {
            return CoordBoxInfo_10;
        }
		public string ThisCordBoxType()
		{
			return CoordBoxInfo[11];
		}

		/// <summary>
		/// Row 0 holds axis numbers and row 1 holds value component names, with one column per axis
		/// on the current page.
		/// </summary>
		public string[,] GetCurrentPageDisplayInfo()
		{
			string[,] CurrentPageDisplayInfo = new string[2, End_Show_Index - Start_Show_Index];
			for (int i = Start_Show_Index ; i < End_Show_Index; i++)
			{
                CurrentPageDisplayInfo[0, i - Start_Show_Index] = AxisInfo[i, 0];
                CurrentPageDisplayInfo[1, i - Start_Show_Index] = AxisInfo[i, 3];
			}
			return CurrentPageDisplayInfo;
		}

		/// <summary>
		/// Page 1 wraps to the last page, or to 1 when there are no pages; for example, with 3
		/// pages, page 1 goes to 3.
		/// </summary>
		public int PageUp()
		{
			Pre_Page = Current_Page;
			Current_Page --;
			if (Current_Page < 1)
				Current_Page = (Total_Page > 0) ? Total_Page : 1;
			
			Start_Show_Index = (Current_Page - 1) * CoordBoxInfo_10;
			End_Show_Index = System.Math.Min(Current_Page * CoordBoxInfo_10, TotalShowAxis);

			return Current_Page;
		}
		/// <summary>
		/// Wraps past the last page with a modulo: with 3 pages, page 3 goes to 4 % 3 = 1. With 0
		/// pages it goes to 1.
		/// </summary>
		public int PageDown()
		{
			Pre_Page = Current_Page;
			Current_Page++;
			if (Current_Page > Total_Page) 
			{
				Current_Page = (Total_Page > 0) ? Current_Page % Total_Page : 1;
				if (Current_Page == 0)  Current_Page = Total_Page ;
			}
			Start_Show_Index = (Current_Page - 1) * CoordBoxInfo_10;
			End_Show_Index = System.Math.Min(Current_Page * CoordBoxInfo_10, TotalShowAxis);

			return Current_Page;
		}

        //20081028
        public bool Visible
        {
            // False only when the VISIBLE tag matches "FALSE" through Tools.Str.Equ; a missing tag
            // defaults to "TRUE".
            get
            {
                if (Tools.Str.Equ(CoordBoxInfo[24], "FALSE")) return false;
                else return true;
            }
        }

		/// <summary>
		/// Rebuilds AxisInfo columns 0, 1 and 5 from the 16 machine axes and counts the rows in
		/// TotalShowAxis. Columns 2 to 4 are left for DetermineComponentName.
		/// </summary>
		private void AxisName()
		{
			TotalShowAxis = 0;
			string[] AxisTypeName = new string[10] {"",  "X","Y","Z","A","B","C","U","V","W"};

			int i;
			int iAxisType;
			int iAxisIndex;
            int iAxesGroup;
			for ( i = 0; i < NUMBER_Supported_Axis; i++)
			{
				// NUMBER_Supported_Axis is equavlent to 16
				if (Machine.Axis.isEnable(i) && Machine.Axis.isVisible(i))
				{
					// The hundreds digit picks the letter and the remainder is a suffix: 102 gives
					// "X2" and 300 gives "Z".
					iAxisType = Machine.Param.AxisName[i] / 100;
					iAxisIndex = Machine.Param.AxisName[i] % 100;
					iAxesGroup = Machine.Param.AxesGroupOfAxis[i];
                    
                    if (CoordBoxInfo_25 <= 0 || isShowAxisGroup(iAxesGroup, CoordBoxInfo_25))
                    {
                        AxisInfo[TotalShowAxis, 0] = (i + 1).ToString();
                        if (iAxisIndex != 0)
                        {
                            AxisInfo[TotalShowAxis, 1] = AxisTypeName[iAxisType] + iAxisIndex.ToString();
                        }
                        else
                        {
                            AxisInfo[TotalShowAxis, 1] = AxisTypeName[iAxisType];
                        }
                        AxisInfo[TotalShowAxis, 5] = iAxesGroup.ToString();
                        TotalShowAxis++;
                    }
				}
			}
			return ;
		}

		/// <summary>
		/// The visible flag is written as bool.ToString(), that is "True" or "False".
		/// </summary>
		private string AddLabel (string Name, string Caption, int Left, int Top, int Width, int Height, string BorderStyle, string Alignment, string FontSize, string ForeColor ,string BackColor, bool visible, string InvisibleDevice)
		{  
			string XMLAdd  ="<Label>\r\n"
				          +"<Name>"  + Name    + "</Name>\r\n"
				          +"<Caption>" + Caption +"</Caption>\r\n" 
				          + GetCommonString(Left, Top, Width, Height, BorderStyle, Alignment, FontSize, ForeColor, BackColor, InvisibleDevice)
                          +"<visible>"+ visible.ToString() +"</visible>\r\n" 
				          +"</Label>\r\n";
			return XMLAdd;
		}

        /// <summary>
        /// Writes a Label with an empty caption, the common layout tags and no visible element.
        /// </summary>
        private string AddDefineCoord(string Name, string DisplaySource, string DisplayFormat, int Left, int Top, int Width, int Height, string BorderStyle, string Alignment, string FontSize, string ForeColor, string BackColor, string InvisibleDevice) 
		{  
			string XMLAdd  ="<Label>\r\n"
				          +"<Name>"  + Name    + "</Name>\r\n"
				          +"<Caption></Caption>\r\n" 
                          + GetCommonString(Left, Top, Width, Height, BorderStyle, Alignment, FontSize, ForeColor, BackColor, InvisibleDevice)
				          +"</Label>\r\n";
			return XMLAdd;
		}

        /// <summary>
        /// Adds DisplaySource, DisplayFormat and the visible flag after the common layout tags.
        /// </summary>
        private string AddDisplay(string Name, string DisplaySource, string DisplayFormat, int Left, int Top, int Width, int Height, string BorderStyle, string Alignment, string FontSize, string ForeColor, string BackColor, bool visible, string InvisibleDevice)
		{  
			string XMLAdd  ="<Display>\r\n"
				          +"<Name>"	   + Name    + "</Name>\r\n"
				                         + GetCommonString(Left, Top, Width, Height, BorderStyle, Alignment, FontSize, ForeColor, BackColor, InvisibleDevice)
				          + "<DisplaySource>" + DisplaySource + "</DisplaySource>\r\n"
				          + "<DisplayFormat>" + DisplayFormat + "</DisplayFormat>\r\n" 
				          + "<visible>"+ visible.ToString() +"</visible>\r\n" 
				          +"</Display>\r\n";
			return XMLAdd;
		}
        /// <summary>
        /// Uses a fixed alignment "1", font "12" and fore color "0,0,0", with only the back color
        /// taken from the box.
        /// </summary>
        private string AddPanel(string Name, int Left, int Top, int Width, int Height, string BorderStyle, string BackColor, string InvisibleDevice)
        {
            string XMLAdd = "<Panel>\r\n"
                          + "<Name>" + Name + "</Name>\r\n"
                          + GetCommonString(Left, Top, Width, Height, BorderStyle, "1", "12", "0,0,0", BackColor, InvisibleDevice)
                          + "</Panel>\r\n";
            return XMLAdd;
        }

        private string GetCommonString(int Left, int Top, int Width, int Height, string BorderStyle, string Alignment, string FontSize, string ForeColor, string BackColor, string InvisibleDevice)
		{

			string XMLGetCommonString   = "<Left>"        + Left.ToString()        + "</Left>\r\n"
				                        + "<Top>"         + Top.ToString()         + "</Top>\r\n"
				                        + "<Width>"       + Width.ToString()       + "</Width>\r\n"
				                        + "<Height>"      + Height.ToString()      + "</Height>\r\n"
				                        + "<BorderStyle>" + BorderStyle            + "</BorderStyle>\r\n"
				                        + "<Alignment>"   + Alignment              + "</Alignment>\r\n"
				                        + "<FontSize>"    + FontSize               + "</FontSize>\r\n"
				                        + "<ForeColor>"   + ForeColor              + "</ForeColor>\r\n"
				                        + "<BackColor>"   + BackColor              + "</BackColor>\r\n";
            // The InvisibleDevice tag appears only when the value is non-empty, and the
            // constructor's default is "".
            if (InvisibleDevice != "")
            {
                XMLGetCommonString += "<InvisibleDevice>" + InvisibleDevice + "</InvisibleDevice>\r\n";                
            }
                       
			return XMLGetCommonString;
		}
		
		/// <summary>
		/// With the title flag "1", COORDTYPE 0 to 3 looks up a resource text. Any other type keeps
		/// the previous TitleString, which starts as "".
		/// </summary>
		private void SetTitleString()
		{
			if (CoordBoxInfo[9]=="1")
			{
			
				
				if (CoordBoxInfo[11]=="0")  
					TitleString = Calleno.OpenCNC.ResMap.Lookup("MMI::Machine::MachCoord");
				if (CoordBoxInfo[11]=="1")  
					TitleString = Calleno.OpenCNC.ResMap.Lookup("MMI::Machine::RelCoord");
				if (CoordBoxInfo[11]=="2")  
					TitleString = Calleno.OpenCNC.ResMap.Lookup("MMI::Machine::AbsCoord");
				if (CoordBoxInfo[11]=="3")  
					TitleString = Calleno.OpenCNC.ResMap.Lookup("MMI::Machine::DistanceToGo");
			}
			else
				TitleString = "";
		}

        //20081028
        private bool isShowAxisGroup(int AxisGroupBelongsTo, int AxisGroupSource)
        {
            // 該軸群組屬性
            // 目前螢幕要顯示的軸群組屬性
            if ((AxisGroupBelongsTo & AxisGroupSource) <= 0) return false;
            // Reached only when the masks share a bit; for example, group 2 with source 3 gives 2
            // & 3 = 2.
            return true;
        }

        /// <summary>
        /// The loop builds 2^4 - 1 = 15. An all-digit value is masked to 4 bits, so "21" becomes 21
        /// &amp; 15 = 5. A value with a sign or letters gives 0, which means no group filter.
        /// </summary>
        private bool CheckAxisGroupSourceVal()
        {
            string tmp = CoordBoxInfo[25].Trim();
            int Supported_NumAxisGroup = 1;
            System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex("^[0-9]*$");
            for (int i = 0; i < NUMBER_Supported_Axis_Group; i++)
            {
                Supported_NumAxisGroup *= 2;
            }
            Supported_NumAxisGroup--;            
            if ( rx.IsMatch(tmp) )
            {                
                CoordBoxInfo_25 = Convert.ToInt32(tmp) & Supported_NumAxisGroup;                
                return true;
            }
            else
            {
                CoordBoxInfo_25 = 0;
                return false;
            }
        }
	}
}
