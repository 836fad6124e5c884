/*
 * Implements a CNC oscilloscope screen with time analysis, position analysis, two roundness
 * measurements (ball-bar and absolute counter), a raw capture streamed to text files and a
 * launcher for the G0300 compensation macro. Soft-key actions in ocFenuBar1_DoAction check the
 * settings, configure an OCAcquisition object and enable a timer. That timer's tick polls PLC
 * register R900 and the progress, then copies the samples into m_SampleData. Sampledata_Compute
 * and painttime_position turn the samples into curves. For roundness, the ticks cut one clockwise
 * and one counter-clockwise revolution into channel5–channel8, BallBar or OLS compute radial
 * errors, and the paint methods plot them. Mode flags, m_DataLength, m_SampleData and the channel
 * tables are shared by all these paths.
 */
namespace Oscillograph {
	using Calleno.MMICommon;
	using Calleno.OpenCNC;
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Resources;
	using System.Threading;
	using System.Windows.Forms;
	using System.Xml;
	using Res = Calleno.MMICommon.Paths.Res;
	using System.Collections.Generic;

	/// <summary>
	/// One form holds every screen as overlapping panels placed at (0, 31) with size 800×470. A
	/// screen is shown by BringToFront rather than by hiding the others, so z-order decides what
	/// the operator sees.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form {
		private System.ComponentModel.IContainer components;

		#region 控制項
		/// <summary>
		/// Hosts the time/position plot. frmMain_Load sizes it to 605×455 to match bitmap and
		/// curBitmap, and the pixel arithmetic in OnPaint and painttime_position is built on those
		/// dimensions.
		/// </summary>
		private System.Windows.Forms.PictureBox Pic_TimePosition;
		private System.Windows.Forms.PictureBox Pic_BallBar;
		private System.Windows.Forms.PictureBox Pic_AbsoluterCounter;
		/// <summary>
		/// Soft-key bar whose button layout comes from an XML file chosen in frmMain_Load. Its
		/// DoAction event carries the action strings that ocFenuBar1_DoAction dispatches.
		/// </summary>
		private Calleno.OpenCNC.Forms.OCFenuBar ocFenuBar1;
		/// <summary>
		/// Time/position channel page with the axis lists, data type lists and Inp_DataLength. Its
		/// list values are indexes into Array_AxisName and Array_DataType, not names.
		/// </summary>
		private Calleno.OpenCNC.Forms.OCBrowser Ocb_Setting;
		private Calleno.OpenCNC.Forms.OCBrowser Ocb_Compensation;
		private Calleno.OpenCNC.Forms.OCBrowser AbsoluterCounter_Setting;
		private Calleno.OpenCNC.Forms.OCBrowser Ocb_FormUp;
		private Calleno.OpenCNC.Forms.OCBrowser Ocb_FormDown;
		private Calleno.OpenCNC.Forms.OCBrowser Ocb_Resolution;
		/// <summary>
		/// Ball-bar settings page: centre, radius, feedrate, plane and data source. The centre
		/// values go into the G-code as they are, and are multiplied by 1000 wherever they are
		/// compared with samples.
		/// </summary>
		private Calleno.OpenCNC.Forms.OCBrowser Ocb_BallBar;
		/// <summary>
		/// Shows the ball-bar results and takes the display resolution and the CW/CCW option.
		/// Ocb_AbsoluterCounterAdjust plays the same role for the absolute-counter mode.
		/// </summary>
		private Calleno.OpenCNC.Forms.OCBrowser Ocb_BallBarAdjust;
		private Calleno.OpenCNC.Forms.OCBrowser Ocb_AbsoluterCounterAdjust;
		private System.Windows.Forms.Label Lab_CaptureDataTP;
		private System.Windows.Forms.Label Lab_CaptureDataBallBar;
		private System.Windows.Forms.Label Lab_CaptureDataAbsoluterCounter;
		private System.Windows.Forms.ProgressBar progressBar_TP;
		private System.Windows.Forms.Label Lab_PercentTP;
		private System.Windows.Forms.ProgressBar progressBar_BallBar;
		private System.Windows.Forms.ProgressBar progressBar_AbsoluterCounter;
		private System.Windows.Forms.Label Percent_BallBar;
		private System.Windows.Forms.Label Percent_AbsoluterCounter;
		/// <summary>
		/// Circletime, OLS_Time and time1_TP poll the ball-bar, absolute-counter and time/position
		/// captures. The capture methods set each of them to 100 ms, and each one disables itself
		/// once its capture is harvested.
		/// </summary>
		private System.Windows.Forms.Timer Circletime;
		private System.Windows.Forms.Timer OLS_Time;
		/// <summary>
		/// Repeats the F-key panning every 100 ms while an adjust action is active.
		/// </summary>
		private System.Windows.Forms.Timer Changetimer;
		private System.Windows.Forms.Timer time1_TP;
		/// <summary>
		/// Both run at 800 ms for the raw capture. timeacq pulls data into m_GetDataQueue, and
		/// SaveData drains that queue into text files.
		/// </summary>
		private System.Windows.Forms.Timer timeacq;
		private System.Windows.Forms.Timer SaveData;
		/// <summary>
		/// Refreshes the header date, time and program title once a second.
		/// </summary>
		private System.Windows.Forms.Timer timerDisplay;
		/// <summary>
		/// panel_Compensation, panel1, panel5 and panel3 host settings pages. panel2, panel4 and
		/// panel6 host the three plot screens.
		/// </summary>
		private System.Windows.Forms.Panel panel_Compensation;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Panel panel6;
		#endregion

		#region 顏色和數據定義
		/// <summary>
		/// Grid background for the time/position plot, drawn once by OnPaint. painttime_position
		/// copies it into curBitmap before drawing curves, so the grid itself is never drawn over.
		/// </summary>
		System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(605, 455);

		System.Drawing.Bitmap curBitmap = new System.Drawing.Bitmap(605, 455);
		//是繪圖時中間量

		System.Drawing.Bitmap BallBarbitmap = new System.Drawing.Bitmap(460, 460);

		/// <summary>
		/// BallBarbitmap holds the polar grid from OnpaintBallBar and is the background of both
		/// roundness plots. BallBarcurBitmap and OLScurBitmap receive a fresh copy of it plus the
		/// error curves on every paint.
		/// </summary>
		System.Drawing.Bitmap BallBarcurBitmap = new System.Drawing.Bitmap(460, 460);
		//是繪圖時中間量

		System.Drawing.Bitmap OLScurBitmap = new System.Drawing.Bitmap(460, 460);
		//是繪圖時中間量

		private int AcqDataLength = 2000;
		/// <summary>
		/// Acquisition object used only by the raw multi-source capture (the DoDataAcq actions,
		/// timeacq and SaveData). The measurement modes use m_DataAcquisition, so the two captures
		/// keep separate settings.
		/// </summary>
		private OCAcquisition DataAcquistion = new OCAcquisition();
		/// <summary>
		/// Axis captions in list order. Index 0 is "None", and later entries follow the axes
		/// accepted by TimePositionSetting, so a list value from Ocb_Setting indexes straight into
		/// this list.
		/// </summary>
		public ArrayList Array_AxisName = new ArrayList();
		/// <summary>
		/// Data type captions indexed by the Channel*DataType list value. ChannelDataTypeTest turns
		/// the same value into an acquisition function number.
		/// </summary>
		public ArrayList Array_DataType = new ArrayList();
		/// <summary>
		/// Parameter screen for the raw capture. It is loaded once at the end of frmMain_Load and
		/// shown by the DoDataAcqSet action.
		/// </summary>
		private Scr_DataAcq Scr_DataAcq;
		/// <summary>
		/// Progress box for the raw capture. timeacq_Tick reports values up to 99, and
		/// SaveData_Tick writes 100 once the last queued block is on disk.
		/// </summary>
		private Calleno.MMICommon.Scr_AcqProgress m_DataAcqProgress;
		/// <summary>
		/// Clockwise errors come first and counter-clockwise errors follow, so BallBarPaint reads
		/// the CCW part at index i + channel5.Count.
		/// </summary>
		private ArrayList Rerr = new ArrayList();//真圓度誤差
		/// <summary>
		/// Same layout as Rerr; OLS fills it and OLSPaint reads it.
		/// </summary>
		private ArrayList OLS_Rerr = new ArrayList();//誤差
		/// <summary>
		/// All nine tables are keyed by the sample index as an int. channel0 holds the
		/// position-mode X value divided by 1000, and channel1–channel4 hold the curve values, all
		/// stored as strings. channel5/channel7 hold the X and Y doubles of the clockwise
		/// revolution, and channel6/channel8 those of the counter-clockwise one.
		/// </summary>
		private Hashtable channel0 = new Hashtable();//XY波形Y軸
		private Hashtable channel1 = new Hashtable();//Y軸通道1數據
		private Hashtable channel2 = new Hashtable();//Y軸通道2數據
		private Hashtable channel3 = new Hashtable();//Y軸通道3數據
		private Hashtable channel4 = new Hashtable();//Y軸通道4數據
		private Hashtable channel5 = new Hashtable();//XY1波形Y軸
		private Hashtable channel6 = new Hashtable();//CCWXY1波形Y軸
		private Hashtable channel7 = new Hashtable();//XY2波形Y軸
		private Hashtable channel8 = new Hashtable();//CCWXY2波形Y軸
		/// <summary>
		/// Acquisition object shared by the time/position, ball-bar and absolute-counter captures.
		/// Each capture calls Init with its own function IDs, arguments and length before starting
		/// it.
		/// </summary>
		private OCAcquisition m_DataAcquisition = new OCAcquisition();
		/// <summary>
		/// Helper for settings files, data files and list-value conversions. It also receives the
		/// axis and type lists, the sample time and the data length, so its save routines see the
		/// current capture.
		/// </summary>
		private CLoadandSave m_AcquisitionLoadandSave = new CLoadandSave();
		/// <summary>
		/// The time/position path sets the first four entries (five in position mode) and the
		/// roundness captures set the first two. Clear resets only entries 0–3.
		/// </summary>
		private int[] m_FuncID = new int[8];				//取樣種類
		private int[] m_nArgument = new int[8];			//坐標軸號碼	
		/// <summary>
		/// Busy value seen on the previous timeacq tick. A change from true to false marks the end
		/// of the raw capture.
		/// </summary>
		private bool PreAcqBusy = false;
		/// <summary>
		/// Sample time for the raw capture. It is set on DoDataAcqSetOk and clamped to a multiple
		/// of DataAcquistion.Timebase before DataAcquistionInitial passes it on.
		/// </summary>
		private int AcqSampleTime = 0;
		/// <summary>
		/// Number appended to the raw-capture file names. SaveData_Tick picks it once per run,
		/// while OpenFile is false.
		/// </summary>
		private int TxtNumber = 1;
		/// <summary>
		/// Set once timeacq_Tick has started DataAcquistion, so later ticks that still see R900 at
		/// 1 do not start it again.
		/// </summary>
		private bool TriggerDataAcq = false;
		/// <summary>
		/// False until SaveData_Tick has chosen TxtNumber for the current run; reset when the run
		/// ends.
		/// </summary>
		private bool OpenFile = false;
		/// <summary>
		/// Sample blocks passed from timeacq_Tick to SaveData_Tick. Both run on the UI thread
		/// through WinForms timers, so the queue is used without locking.
		/// </summary>
		private Queue<double[]> m_GetDataQueue = new Queue<double[]>();
		#endregion

		/// <summary>
		/// Sample time of the measurement captures. ComputeV divides sample differences by it, and
		/// the roundness captures may raise it above Timebase to keep the length near 5000 samples.
		/// </summary>
		private int m_AcqSampleTime;

		/// <summary>
		/// Parameter screen currently shown, or null. The DoDataAcqSet actions set and clear it.
		/// </summary>
		private Calleno.MMICommon.ScreenBase ActivePanel = null;

		/// <summary>
		/// Runs every 1000 ms once frmMain_Load enables it.
		/// </summary>
		private void timerDisplay_Tick(object sender, System.EventArgs e) {

			#region 日期時間顯示
			DateTime time = System.DateTime.Now;

			// Month and day are written without zero padding, while hour, minute and second always
			// use two digits.
			Ocb_FormUp.ComponentProperty["Lab_Date.Caption"] = (time.Year) + "/" + (time.Month) + "/" + (time.Day);
			Ocb_FormUp.ComponentProperty["Lab_Time.Caption"] = time.Hour.ToString("00") + ":" + time.Minute.ToString("00") + ":" + time.Second.ToString("00");
			// If building the program title throws, the catch blanks the title and the timer keeps
			// running.
			try {
				Ocb_FormUp.ComponentProperty["Lab_ProgTitle.Caption"] = Cnc.State.CurrentProgram.ToUpper() + " N" + (Cnc.State[11]).ToString() + " L" + (Cnc.State[10]).ToString();
			} catch {
				Ocb_FormUp.ComponentProperty["Lab_ProgTitle.Caption"] = "";
			}
			#endregion
		}


		private bool m_busy;						//數據取樣狀態變數
		/// <summary>
		/// Holds a sample count, not a duration. DataAcquisitionInit computes it as Inp_DataLength
		/// × 1,000,000 / Timebase, and the roundness captures compute it from the path length.
		/// m_SampleData holds this many values per channel.
		/// </summary>
		private int m_DataLength;				//數據取樣長度(ms)
		/// <summary>
		/// Stored channel after channel, each block m_DataLength long, so channel k starts at index
		/// k × m_DataLength.
		/// </summary>
		private double[] m_SampleData;	//數據陣列
		private int m_ProgressPercentage;			//顯示數據取樣狀況
		/// <summary>
		/// Counts only the channels the user selected. In position mode the extra position channel
		/// comes after them, at offset m_NumberOfChannel × m_DataLength.
		/// </summary>
		private int m_NumberOfChannel;		//一共幾組數據
		/// <summary>
		/// True from DoDataAcqStart or StartWait until timeacq_Tick sees the capture end or
		/// DoDataAcqAbort runs. SaveData_Tick keeps running while it is true, even with an empty
		/// queue.
		/// </summary>
		private bool m_InGetDataSerice = false;
		#region 關於XY波形取樣的私有變數

		/// <summary>
		/// Range of channel0. painttime_position uses it to centre position plots, and
		/// Sampledata_Compute uses it to choose the X resolution.
		/// </summary>
		private int XMax;			//Channel0 的最大值
		private int XMin;			//Channel0 的最小值
		/// <summary>
		/// The four mode actions set exactly one of time_analysis, position_analysis,
		/// ElectroicBallBar and AbsoluterCounterBallBar and clear the other three. These flags
		/// choose the file paths and the branch that Fileload and painttime_position take.
		/// </summary>
		private bool time_analysis;	   //時間分析<->標志位
		private bool position_analysis;	//位置分析<-->標志位
		private bool ElectroicBallBar;	   //電測Ball_Bar標志位
		private bool AbsoluterCounterBallBar;	//絕對值光柵Ball_Bar標志位
		/// <summary>
		/// Each trigger is set when its tick handler starts acquisition and cleared when the data
		/// are harvested, so repeated ticks with R900 at 1 do not restart a running capture. The
		/// abort actions also clear the two roundness triggers.
		/// </summary>
		private bool DataOLSTrigger;		//數據取樣是否被觸發OLS
		private bool DataAqcTrigger;		//數據取樣是否被觸發圓度
		private bool DataTPTrigger;			//數據取樣是否被觸發時間位置
		//////////////圓度與直線度的值
		private String m_Work_Plane = "";						//顯示當前平面XY,YZ,ZX
		private String m_Data_Source = "";			//顯示當前數據的來源
		/// <summary>
		/// Plane caption for the absolute-counter mode, set by OLScapture and Fileload. OLS uses it
		/// for the axis labels.
		/// </summary>
		private String m_OLS_Work_Plane = "";
		/// <summary>
		/// Acquisition arguments for the X and Y feedback sources in absolute-counter mode.
		/// OLScapture reads them from the settings page, and the save action writes them into data
		/// files.
		/// </summary>
		private int m_OLS_XSource = 0;
		private int m_OLS_YSource = 0;
		/// <summary>
		/// The Com_ fields take their values from Ocb_Compensation in Compensation_Compute and
		/// become the letter words of the G0300 block.
		/// </summary>
		private int Com_Direction = 0;
		private int Com_OLS_Source = 0;
		/// <summary>
		/// Y offsets are in pixels and are added after scaling. Each F1/F2 step in Changetimer_Tick
		/// moves a curve 20 px.
		/// </summary>
		private int Y1Deflection = 0;				//Y1偏移值
		private int Y2Deflection = 0;				//Y2偏移值
		private int Y3Deflection = 0;				//Y3偏移值
		private int Y4Deflection = 0;				//Y4偏移值
		/// <summary>
		/// X offsets are in X-axis units and are scaled by 40 / XResolutionValue when drawn.
		/// XDeflection shifts every curve, while XDeflectionY1–Y4 each shift one curve.
		/// </summary>
		private float XDeflection = 0;				//X偏移值
		private float XDeflectionY1 = 0;			//Y1軸 X偏移值
		private float XDeflectionY2 = 0;			//Y2軸 X偏移值
		private float XDeflectionY3 = 0;			//Y3軸 X偏移值
		private float XDeflectionY4 = 0;			//Y4軸 X偏移值
		/// <summary>
		/// Pixel shifts recomputed by painttime_position on every redraw, so that the record or the
		/// X range sits centred in the picture.
		/// </summary>
		private int TimeCenterpoint = 0;		//時間中心值
		private int PositionCenterpoint = 0;	//位置中心值
		//以下為縮放初始值
		private float XResolutionValueBest = 10;		//X普適分辨率
		private int Y1ResolutionValueBest = 500;		//Y1普適分辨率
		private int Y2ResolutionValueBest = 500;		//Y2普適分辨率
		private int Y3ResolutionValueBest = 500;		//Y3普適分辨率
		private int Y4ResolutionValueBest = 500;		//Y4普適分辨率
		#endregion

		#region 關於其他的私有變數
		/// <summary>
		/// X-axis units per 40-pixel grid division. In time mode sample i lies at i × Timebase /
		/// 1000 units, and in position mode at its channel0 value.
		/// </summary>
		float XResolutionValue = 10;		//X普適分辨率
		/// <summary>
		/// Y units per 40-pixel grid division for each channel. The resolution page changes them,
		/// and TimePositionFull resets them from the Best values.
		/// </summary>
		int Y1ResolutionValue = 500;		//Y1普適分辨率
		int Y2ResolutionValue = 500;		//Y2普適分辨率
		int Y3ResolutionValue = 500;		//Y3普適分辨率
		int Y4ResolutionValue = 500;		//Y4普適分辨率

		/// <summary>
		/// Parallel arrays filled by TimePositionSetting. Entry n holds the name and slot number
		/// (1–16) of the n-th accepted axis, and unused entries stay null and 0. Lookups elsewhere
		/// compare names against these.
		/// </summary>
		private string[] m_AxisName = new string[20];		//坐標軸名稱
		private int[] m_AxisNumber = new int[20];			//坐標軸號碼	

		/// <summary>
		/// Plot origin; OnPaint places it 6 px from the left edge at mid-height.
		/// </summary>
		private Point PointHome = new Point(0, 0);		//原點位置

		/// <summary>
		/// Parent directory of NcFiles, with its trailing separator, set in frmMain_Load. Every
		/// settings, data and macro path is built by appending to it.
		/// </summary>
		private String FileUser = "";		//設定檔路徑
		private string X = "";		//圓度圖橫軸標示
		private string Y = "";		//圓度圖縱軸標示
		/// <summary>
		/// Compensation_Compute multiplies these three by 1000 before writing them into the G0300
		/// block.
		/// </summary>
		private double Com_Positivelimit = 10;		//補償功能正方向超內容
		private double Com_Negativelimit = 10;		//補償功能負方向超內容
		private int Com_MeasureFeedrate = 10;		//測量進給速度
		private int Com_AxisName = 1;		//測量軸名稱
		private double Com_Length = 10;		//補償線長
		///////////////圓度直線度的值///////////////////////
		private float m_ResolutionBallBar = 1;    //電子球桿分辨率
		private float m_ResolutionBallBarBest = 0;    //電子球桿分辨率

		/// <summary>
		/// Same role as the ball-bar pair, for the absolute-counter plot.
		/// </summary>
		private float m_ResolutionOLS = 1;        //絕對值光柵分辨率
		private float m_ResolutionOLSBest = 0;    //絕對值光柵分辨率
		/// <summary>
		/// Set from Inp_Option on the adjust pages. Fileload and the tick handlers paint both
		/// directions whatever these hold.
		/// </summary>
		private bool Flag_CWBallbar = true;		//是否繪製Ballbar順時針數據
		private bool Flag_CCWBallbar = true;      //是否繪製Ballbar逆時針數據
		private bool Flag_CWOLS = true;        //是否繪製OLS順時針數據
		private bool Flag_CCWOLS = true;        //是否繪製OLS逆時針數據


		/// <summary>
		/// Select which channels F1/F2/F7/F8 act on. The channel actions set them and the matching
		/// Escape actions clear them, and more than one may be set at once.
		/// </summary>
		private bool keychannel1 = false;
		private bool keychannel2 = false;
		private bool keychannel3 = false;
		private bool keychannel4 = false;
		/// <summary>
		/// Set on key down and cleared on key up, so holding a key repeats the shift on every
		/// Changetimer tick.
		/// </summary>
		private bool KeyPressF7 = false;		//判斷當前鍵F7按鍵是否有效，有效時執行。
		private bool KeyPressF8 = false;		//判斷當前鍵F8按鍵是否有效，有效時執行。
		private bool KeyPressF1 = false;		//判斷當前鍵F1按鍵是否有效，有效時執行。
		private bool KeyPressF2 = false;		//判斷當前鍵F2按鍵是否有效，有效時執行。
		/// <summary>
		/// Centre suggestions for the ball-bar and absolute-counter pages: R741–R743 values divided
		/// by 1000, read at load and on each plane change. The Setcoordinate actions copy them into
		/// the pages.
		/// </summary>
		double xCoordinate = 0;
		double yCoordinate = 0;
		double OLS_xCoordinate = 0;
		double OLS_yCoordinate = 0;
		#endregion

		public frmMain() {
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region 事件圖像變動函數
		/// <summary>
		/// Pans the time/position curves while an F-key flag is set. With no channel selected,
		/// F7/F8 move every curve sideways through XDeflection and F1/F2 do nothing. With channels
		/// selected, F1/F2 move those channels vertically and F7/F8 move them sideways. The
		/// sideways step is 20 × XResolutionValue / 40 units, which painttime_position scales by 40
		/// / XResolutionValue, so every step is 20 px. At resolution 10, for example, the offset
		/// grows by 5 units and is drawn as 20 px.
		/// </summary>
		private void Changetimer_Tick(object sender, System.EventArgs e) {
			#region 圖像縮放
			if (KeyPressF7 && !keychannel1 && !keychannel2 && !keychannel3 && !keychannel4) {
				XDeflection += (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF8 && !keychannel1 && !keychannel2 && !keychannel3 && !keychannel4) {
				XDeflection -= (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF1 && keychannel1) {
				Y1Deflection += 20;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF2 && keychannel1) {
				Y1Deflection -= 20;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF7 && keychannel1) {
				XDeflectionY1 += (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF8 && keychannel1) {
				XDeflectionY1 -= (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF1 && keychannel2) {
				Y2Deflection += 20;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF2 && keychannel2) {
				Y2Deflection -= 20;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF7 && keychannel2) {
				XDeflectionY2 += (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF8 && keychannel2) {
				XDeflectionY2 -= (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF1 && keychannel3) {
				Y3Deflection += 20;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF2 && keychannel3) {
				Y3Deflection -= 20;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF7 && keychannel3) {
				XDeflectionY3 += (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF8 && keychannel3) {
				XDeflectionY3 -= (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF1 && keychannel4) {
				Y4Deflection += 20;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF2 && keychannel4) {
				Y4Deflection -= 20;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF7 && keychannel4) {
				XDeflectionY4 += (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			if (KeyPressF8 && keychannel4) {
				XDeflectionY4 -= (float)(20 * XResolutionValue) / 40;
				Pic_TimePositionRefresh();
			}
			#endregion
		}

		//----PLC圖形量測
		private void time1_TP_Tick(object sender, System.EventArgs e) {
			// Polls a time/position capture every 100 ms. While R900 reads 1, it starts
			// m_DataAcquisition once (guarded by DataTPTrigger) and tracks progress. At 100 % it
			// clears R900, copies the samples, stops itself, builds the curves and redraws. While
			// R900 is 0 it only shows the waiting text, which is how the wait-capture actions hold
			// until the register is raised.
			if (m_DataAcquisition != null) {
				if (Cnc.PLC.RRegister[900] == 1) {/////判斷是否是手搖取樣
					Lab_PercentTP.Text = DataAcquisitionpercentage() + "%";
					if (!m_DataAcquisition.Busy && !DataTPTrigger) {
						DataTPTrigger = true;
						m_DataAcquisition.Start();
					}
					progressBar_TP.Value = (int)m_DataAcquisition.Percentage;//取樣取數據百分比
					if (DataAcquisitionpercentage() == 100) {
						// R900 goes back to 0 before harvesting, so the next capture starts only
						// after it is raised again.
						Cnc.PLC.RRegister[900] = 0;

						// The copy must come before Sampledata_Compute, because that method and
						// ComputeV read m_SampleData and m_DataLength, not the acquisition object.
						m_SampleData = m_DataAcquisition.GetDataDouble(); //把數據放到內存

						time1_TP.Enabled = false;
						DataTPTrigger = false;
						Sampledata_Compute();
						Lab_PercentTP.Text = DataAcquisitionpercentage() + "%";
						Pic_TimePositionRefresh();
						Ocb_Resolution.SetFocusFirst();
						return;
					}
				} else {
					Lab_PercentTP.Text = ResMap.Lookup("Waiting");
				}

			}
		}

		//----OLS圖形量測
		private void OLS_Time_Tick(object sender, System.EventArgs e) {
			// Polls an absolute-counter capture every 100 ms. The body runs while the CNC is
			// machining, or while it is idle after a capture has begun, so the tick after the
			// program ends can still harvest. Acquisition starts once R900 reads 1, and ends at
			// 100 % or when the CNC returns to idle.
			if (Cnc.State.CncStatus == Cnc.ECncStatus.Machining || (DataOLSTrigger && Cnc.State.CncStatus == Cnc.ECncStatus.Idle)) {
				if (Cnc.PLC.RRegister[900] == 1 && !m_DataAcquisition.Busy && !DataOLSTrigger) {
					DataOLSTrigger = true;
					m_DataAcquisition.Start();

				}
				progressBar_AbsoluterCounter.Value = (int)m_DataAcquisition.Percentage;
				Percent_AbsoluterCounter.Text = DataAcquisitionpercentage() + "%";
				// Ending on Idle as well as on 100 % means a program that finishes before the
				// buffer fills still reaches the harvesting step.
				if (DataAcquisitionpercentage() == 100 || Cnc.State.CncStatus == Cnc.ECncStatus.Idle) {
					Cnc.PLC.RRegister[900] = 0;
					DataOLSTrigger = false;
					OLS_Time.Enabled = false;
					m_SampleData = m_DataAcquisition.GetDataDouble(); //把數據放到內存

					#region OLS 判定果柵半徑是否正確
					ArrayList Array_point = new ArrayList();
					Array_point.Clear();
					// If the acquisition returned no samples, nothing is drawn and no message
					// appears.
					if (m_SampleData.Length != 0) {

						#region 計算X、Y軸半徑與實際是否相符
						// Centre from the settings page, multiplied by 1000 to the scale at which
						// the samples are compared here.
						double x0 = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_x_coordinate.Value"]) * 1000;
						double y0 = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_y_coordinate.Value"]) * 1000;

						// Finds crossings of the positive first-axis half-line: the first-axis
						// offset is positive and the second-axis offset changes sign or touches
						// zero between samples i and i+1. The program runs two clockwise circles
						// and then two counter-clockwise ones, so a clean capture yields four
						// crossings. j1..j2 is then one full clockwise revolution and j3..j4 one
						// full counter-clockwise revolution.
						for (int i = 0; i < m_DataLength - 1; i++) {
							double a = (m_SampleData[i] - x0);
							// Block 0 of m_SampleData holds the first axis and block 1 the second,
							// each m_DataLength long.
							double b = m_SampleData[m_DataLength + i] - y0;
							double c = m_SampleData[m_DataLength + i + 1] - y0;
							if (a > 0 && b * c <= 0) {
								Array_point.Add(i);
							}
						}

						// The tables are cleared before the count check, so a rejected capture
						// leaves all four empty instead of holding the previous run.
						channel5.Clear();
						channel6.Clear();
						channel7.Clear();
						channel8.Clear();
						// Example: crossings at 120, 640, 1210 and 1730 give 521 clockwise points
						// (offsets 0..520 from 120) and 521 counter-clockwise points. Any other
						// count shows the count and a warning instead of computing.
						if (Array_point.Count == 4) {
							int j1 = Convert.ToInt32(Array_point[0]);
							int j2 = Convert.ToInt32(Array_point[1]);
							int j3 = Convert.ToInt32(Array_point[2]);
							int j4 = Convert.ToInt32(Array_point[3]);
							for (int i = 0; i <= j2 - j1; i++) {
								double j = Convert.ToDouble(m_SampleData[i + j1]);
								channel5.Add(i, j);
								j = Convert.ToDouble(m_SampleData[i + j1 + m_DataLength]);
								channel7.Add(i, j);
							}
							for (int i = 0; i <= j4 - j3; i++) {
								double j = Convert.ToDouble(m_SampleData[i + j3]);
								channel6.Add(i, j);
								j = Convert.ToDouble(m_SampleData[i + j3 + m_DataLength]);
								channel8.Add(i, j);
							}
							Percent_AbsoluterCounter.Text = DataAcquisitionpercentage() + "%";
							// OLS must run before OLSPaint, because the paint reads the OLS_Rerr
							// list that OLS fills.
							OLS();
							OLSPaint(true, true);
							Pic_AbsoluterCounter.Image = OLScurBitmap;
						} else {
							System.Windows.Forms.MessageBox.Show("Array_point.Count = " + Array_point.Count);
							System.Windows.Forms.MessageBox.Show(ResMap.Lookup("Operation isn't right!"));
						}
						#endregion
					}
					#endregion
				}
			}
			// These status texts are set after the harvesting branch, so on the same tick they
			// replace the percentage shown above.
			if (Cnc.State.CncStatus == Cnc.ECncStatus.Idle) {
				Percent_AbsoluterCounter.Text = "Ready";
			}
			if (Cnc.State.CncStatus == Cnc.ECncStatus.SingleBlock) {
				Percent_AbsoluterCounter.Text = "B-Stop";
			}

			if (Cnc.State.CncStatus == Cnc.ECncStatus.FeedHold) {
				Percent_AbsoluterCounter.Text = "FeedHold";
			}
			if (Cnc.State.CncStatus == Cnc.ECncStatus.Emergency) {
				Percent_AbsoluterCounter.Text = "Not Ready";
			}
		}

		//----電子球桿圖形量測
		private void Circletime_Tick(object sender, System.EventArgs e) {
			// Same sequence as OLS_Time_Tick, for the ball-bar capture. The centre comes from
			// Ocb_BallBar, and the results go to Rerr, BallBarcurBitmap and Pic_BallBar.
			if (Cnc.State.CncStatus == Cnc.ECncStatus.Machining || (DataAqcTrigger && Cnc.State.CncStatus == Cnc.ECncStatus.Idle)) {
				if (Cnc.PLC.RRegister[900] == 1 && !m_DataAcquisition.Busy && !DataAqcTrigger) {
					DataAqcTrigger = true;
					m_DataAcquisition.Start();

				}
				progressBar_BallBar.Value = (int)m_DataAcquisition.Percentage;
				Percent_BallBar.Text = DataAcquisitionpercentage() + "%";
				if (DataAcquisitionpercentage() == 100 || Cnc.State.CncStatus == Cnc.ECncStatus.Idle) {
					Cnc.PLC.RRegister[900] = 0;
					DataAqcTrigger = false;
					Circletime.Enabled = false;
					m_SampleData = m_DataAcquisition.GetDataDouble(); //把數據放到內存

					#region BallBar 判定球桿半徑是否正確
					ArrayList Array_point = new ArrayList();
					Array_point.Clear();
					if (m_SampleData.Length != 0) {

						#region 計算X、Y軸半徑與實際是否相符
						double x0 = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_x_coordinate.Value"]) * 1000;
						double y0 = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_y_coordinate.Value"]) * 1000;

						for (int i = 0; i < m_DataLength - 1; i++) {
							double a = (m_SampleData[i] - x0);
							double b = m_SampleData[m_DataLength + i] - y0;
							double c = m_SampleData[m_DataLength + i + 1] - y0;
							if (a > 0 && b * c <= 0) {
								Array_point.Add(i);
							}
						}

						channel5.Clear();
						channel6.Clear();
						channel7.Clear();
						channel8.Clear();
						// Four crossings give one clockwise revolution (j1..j2) and one
						// counter-clockwise revolution (j3..j4). Any other count stops the
						// computation and reports the count.
						if (Array_point.Count == 4) {
							int j1 = Convert.ToInt32(Array_point[0]);
							int j2 = Convert.ToInt32(Array_point[1]);
							int j3 = Convert.ToInt32(Array_point[2]);
							int j4 = Convert.ToInt32(Array_point[3]);
							for (int i = 0; i <= j2 - j1; i++) {
								double j = Convert.ToDouble(m_SampleData[i + j1]);
								channel5.Add(i, j);
								j = Convert.ToDouble(m_SampleData[i + j1 + m_DataLength]);
								channel7.Add(i, j);
							}
							for (int i = 0; i <= j4 - j3; i++) {
								double j = Convert.ToDouble(m_SampleData[i + j3]);
								channel6.Add(i, j);
								j = Convert.ToDouble(m_SampleData[i + j3 + m_DataLength]);
								channel8.Add(i, j);
							}
							Percent_BallBar.Text = DataAcquisitionpercentage() + "%";
							// BallBar fills Rerr, which BallBarPaint then reads.
							BallBar();
							BallBarPaint(true, true);
							Pic_BallBar.Image = BallBarcurBitmap;
						} else {
							System.Windows.Forms.MessageBox.Show("Array_point.Count = " + Array_point.Count);
							System.Windows.Forms.MessageBox.Show(ResMap.Lookup("Operation isn't right!"));
						}
						#endregion
					}
					#endregion
				}
			}
			if (Cnc.State.CncStatus == Cnc.ECncStatus.Idle) {
				Percent_BallBar.Text = "Ready";
			}
			if (Cnc.State.CncStatus == Cnc.ECncStatus.SingleBlock) {
				Percent_BallBar.Text = "B-Stop";
			}

			if (Cnc.State.CncStatus == Cnc.ECncStatus.FeedHold) {
				Percent_BallBar.Text = "FeedHold";
			}
			if (Cnc.State.CncStatus == Cnc.ECncStatus.Emergency) {
				Percent_BallBar.Text = "Not Ready";
			}
		}

		/// <summary>
		/// Writes the four channel selections and Inp_DataLength to the settings file of the
		/// current mode (time or position) in an XML layout. Axis and data type are stored as
		/// caption text, not list index, and LoadSetting converts them back through Array_AxisName
		/// and Array_DataType. The capture actions call it before each capture.
		/// </summary>
		private void SaveSetting() {
			string writeSaveFile = "";
			if (time_analysis) {
				writeSaveFile = FileUser + "User\\Oscillograph\\TimeSaveSetting.txt";
			}
			if (position_analysis) {
				writeSaveFile = FileUser + "User\\Oscillograph\\PositonSaveSetting.txt";
			}
			StreamWriter Setting_data = new StreamWriter(writeSaveFile);
			Setting_data.WriteLine("<Content>");
			Setting_data.WriteLine("\t<Title>This is title,to save content in the setting.</Title>");
			Setting_data.WriteLine("\t<TotalTime>" + Ocb_Setting.ComponentProperty["Inp_DataLength.Value"] + "</TotalTime>");
			Setting_data.WriteLine("\t<Channel1>");
			Setting_data.WriteLine("\t\t<AxisName1>" + Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel1AxisName.Value"])].ToString() + "</AxisName1>");
			Setting_data.WriteLine("\t\t<DataType1>" + Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel1DataType.Value"])].ToString() + "</DataType1>");
			Setting_data.WriteLine("\t</Channel1>");
			Setting_data.WriteLine("\t<Channel2>");
			Setting_data.WriteLine("\t\t<AxisName2>" + Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel2AxisName.Value"])].ToString() + "</AxisName2>");
			Setting_data.WriteLine("\t\t<DataType2>" + Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel2DataType.Value"])].ToString() + "</DataType2>");
			Setting_data.WriteLine("\t</Channel2>");
			Setting_data.WriteLine("\t<Channel3>");
			Setting_data.WriteLine("\t\t<AxisName3>" + Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel3AxisName.Value"])].ToString() + "</AxisName3>");
			Setting_data.WriteLine("\t\t<DataType3>" + Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel3DataType.Value"])].ToString() + "</DataType3>");
			Setting_data.WriteLine("\t</Channel3>");
			Setting_data.WriteLine("\t<Channel4>");
			Setting_data.WriteLine("\t\t<AxisName4>" + Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel4AxisName.Value"])].ToString() + "</AxisName4>");
			Setting_data.WriteLine("\t\t<DataType4>" + Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel4DataType.Value"])].ToString() + "</DataType4>");
			Setting_data.WriteLine("\t</Channel4>");
			Setting_data.WriteLine("</Content>");
			Setting_data.Close();
		}

		//載入上次重新打開軟件保存設定的值
		private void LoadSetting() {
			// Reads the current mode's settings file with XmlTextReader and writes each recognised
			// element back into Ocb_Setting. XmlResolver is null, so no external resources are
			// resolved. Axis and type names pass through CLoadandSave to become list values, and
			// unknown elements are ignored. Callers check File.Exists before calling.
			string readSettingFile = "";
			if (time_analysis) {
				readSettingFile = FileUser + "User\\Oscillograph\\TimeSaveSetting.txt";
			}
			if (position_analysis) {
				readSettingFile = FileUser + "User\\Oscillograph\\PositonSaveSetting.txt";
			}
			string s;
			XmlTextReader xmldata = new XmlTextReader(readSettingFile);
			xmldata.XmlResolver = null;
			while (xmldata.Read()) {
				if (xmldata.NodeType == XmlNodeType.Element) {
					if (xmldata.Name == "TotalTime") {
						s = (string)xmldata.ReadString();
						Ocb_Setting.ComponentProperty["Inp_DataLength.Value"] = s;
					}
					if (xmldata.Name == "AxisName1") {
						s = (string)xmldata.ReadString();
						Ocb_Setting.ComponentProperty["Channel1AxisName.Value"] = m_AcquisitionLoadandSave.AxisNameChangeToValue(s, Array_AxisName);
					}
					if (xmldata.Name == "DataType1") {
						s = (string)xmldata.ReadString();
						Ocb_Setting.ComponentProperty["Channel1DataType.Value"] = m_AcquisitionLoadandSave.DataTypeChangeToValue(s, Array_DataType);
					}
					if (xmldata.Name == "AxisName2") {
						s = (string)xmldata.ReadString();
						Ocb_Setting.ComponentProperty["Channel2AxisName.Value"] = m_AcquisitionLoadandSave.AxisNameChangeToValue(s, Array_AxisName);
					}
					if (xmldata.Name == "DataType2") {
						s = (string)xmldata.ReadString();
						Ocb_Setting.ComponentProperty["Channel2DataType.Value"] = m_AcquisitionLoadandSave.DataTypeChangeToValue(s, Array_DataType);
					}
					if (xmldata.Name == "AxisName3") {
						s = (string)xmldata.ReadString();
						Ocb_Setting.ComponentProperty["Channel3AxisName.Value"] = m_AcquisitionLoadandSave.AxisNameChangeToValue(s, Array_AxisName);
					}
					if (xmldata.Name == "DataType3") {
						s = (string)xmldata.ReadString();
						Ocb_Setting.ComponentProperty["Channel3DataType.Value"] = m_AcquisitionLoadandSave.DataTypeChangeToValue(s, Array_DataType);
					}
					if (xmldata.Name == "AxisName4") {
						s = (string)xmldata.ReadString();
						Ocb_Setting.ComponentProperty["Channel4AxisName.Value"] = m_AcquisitionLoadandSave.AxisNameChangeToValue(s, Array_AxisName);
					}
					if (xmldata.Name == "DataType4") {
						s = (string)xmldata.ReadString();
						Ocb_Setting.ComponentProperty["Channel4DataType.Value"] = m_AcquisitionLoadandSave.DataTypeChangeToValue(s, Array_DataType);
					}
				}
			}
			xmldata.Close();
		}

		//BallBar設定值存檔
		private void BallBarSaveSetting() {
			// The ball-bar, absolute-counter and compensation pages each keep a separate settings
			// file under User\Oscillograph. This method and the five after it only build the path
			// from FileUser and delegate the reading or writing to CLoadandSave.
			string writeSaveFileBallBar = FileUser + "User\\Oscillograph\\BallBarSaveSetting.txt";
			m_AcquisitionLoadandSave.BallBarSaveXmlSetting(writeSaveFileBallBar, Ocb_BallBar);
		}

		//OLS設定值存檔
		private void OLSSaveSetting() {
			string writeSaveFileOLS = FileUser + "User\\Oscillograph\\OLSSaveSetting.txt";
			m_AcquisitionLoadandSave.OLSSaveXmlSetting(writeSaveFileOLS, AbsoluterCounter_Setting);
		}

		//OLS補償設定值存檔
		private void CompensationSaveSetting() {
			string writeSaveFileCompensation = FileUser + "User\\Oscillograph\\CompensationSaveSetting.txt";
			m_AcquisitionLoadandSave.CompensationSaveXmlSetting(writeSaveFileCompensation, Ocb_Compensation);
		}

		//BallBar設定值讀取
		private void BallBarLoadSetting() {
			string LoadSaveFileBallBar = FileUser + "User\\Oscillograph\\BallBarSaveSetting.txt";
			m_AcquisitionLoadandSave.BallBarLoadXmlSetting(LoadSaveFileBallBar, Ocb_BallBar);
		}
		//OLS設定值讀取
		private void OLSLoadSetting() {
			string LoadSaveFileOLS = FileUser + "User\\Oscillograph\\OLSSaveSetting.txt";
			m_AcquisitionLoadandSave.OLSLoadXmlSetting(LoadSaveFileOLS, AbsoluterCounter_Setting);
		}
		//OLS補償設定值讀取
		private void CompensationLoadSetting() {
			string LoadSaveFileCompensation = FileUser + "User\\Oscillograph\\CompensationSaveSetting.txt";
			m_AcquisitionLoadandSave.CompensationLoadXmlSetting(LoadSaveFileCompensation, Ocb_Compensation);
		}

		#endregion

		#region Ball_Bar,OLS
		#region OLS和Ballbar计算和红绿蓝线显示
		/// <summary>
		/// Draws the absolute-counter errors as a polar plot on OLScurBitmap, over a fresh copy of
		/// the shared grid. Each sample sits at its angle around the set centre, 150 px out plus 13
		/// px per resolution unit of radial error. The 150-px reference circle therefore means zero
		/// error, and each grid tick step means one unit. Example: error 2.6 at resolution 1 gives
		/// (int)(13 × 2.6) = 33, so the point lies 183 px from the centre. The parameters shadow
		/// the fields of the same name.
		/// </summary>
		private void OLSPaint(bool Flag_CWOLS, bool Flag_CCWOLS) {
			double counterX = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_x_coordinate.Value"]) * 1000;
			double counterY = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_y_coordinate.Value"]) * 1000;
			#region 繪圖
			Graphics g = Graphics.FromImage(OLScurBitmap);
			g.DrawImage(BallBarbitmap, 0, 0);

			#region 畫真圓度誤差圖形

			// Half the picture size, which is 230 for the 460-px picture set in frmMain_Load: the
			// same centre OnpaintBallBar uses.
			int PictureZhongi = Pic_AbsoluterCounter.Size.Width / 2;
			int PictureZhongj = Pic_AbsoluterCounter.Size.Height / 2;
			int radius = 150;
			int rate = 13;
			if (Flag_CWOLS) {
				if (channel5.Count != 0) {
					Pen p = new Pen(Color.DodgerBlue);
					Point[] data = new Point[channel5.Count];
					for (int i = 0; i < channel5.Count; i++) {
						double con1 = (double)channel5[i] - counterX;
						double con2 = (double)channel7[i] - counterY;
						// OLS_Rerr lists the clockwise errors in the same order as channel5, so
						// index i lines up with channel5[i].
						double Rerr_con = (double)OLS_Rerr[i];
						double Zong = JudgeAngle(con1, con2);
						int con = (int)(rate * Rerr_con / m_ResolutionOLS);
						int c = radius + con;
						data[i].X = Convert.ToInt32(c * Math.Cos(Zong)) + PictureZhongi;
						// Subtracting from the height turns the upward mathematical Y into screen
						// coordinates, where Y grows downward.
						data[i].Y = Pic_AbsoluterCounter.Size.Height - (Convert.ToInt32(c * Math.Sin(Zong)) + PictureZhongj);
					}
					g.DrawLines(p, data);
				}
			}
			if (Flag_CCWOLS) {
				if (channel6.Count != 0) {
					Pen p = new Pen(Color.Yellow);
					Point[] data = new Point[channel6.Count];
					for (int i = 0; i < channel6.Count; i++) {
						double con1 = (double)channel6[i] - counterX;
						double con2 = (double)channel8[i] - counterY;
						// The counter-clockwise errors follow the clockwise ones in OLS_Rerr, so
						// they start at index channel5.Count.
						double Rerr_con = (double)OLS_Rerr[i + channel5.Count];
						double Zong = JudgeAngle(con1, con2);
						int con = (int)(rate * Rerr_con / m_ResolutionOLS);
						int c = radius + con;
						data[i].X = Convert.ToInt32(c * Math.Cos(Zong)) + PictureZhongi;
						data[i].Y = Pic_AbsoluterCounter.Size.Height - (Convert.ToInt32(c * Math.Sin(Zong)) + PictureZhongj);
					}
					g.DrawLines(p, data);
				}
			}
			#endregion
			//畫Y+方向
			g.DrawString(Y, new System.Drawing.Font("Time New Roman", 12, System.Drawing.FontStyle.Regular), new SolidBrush(Color.White), 234, 6);
			//畫X+方向
			g.DrawString(X, new System.Drawing.Font("Time New Roman", 12, System.Drawing.FontStyle.Regular), new SolidBrush(Color.White), 438, 234);
			#endregion
		}

		/// <summary>
		/// Same polar plot as OLSPaint, for the ball-bar data. It reads Rerr and
		/// m_ResolutionBallBar and draws onto BallBarcurBitmap.
		/// </summary>
		private void BallBarPaint(bool Flag_CWBallbar, bool Flag_CCWBallbar) {
			double counterX = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_x_coordinate.Value"]) * 1000;
			double counterY = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_y_coordinate.Value"]) * 1000;
			#region 繪圖
			Graphics g = Graphics.FromImage(BallBarcurBitmap);
			g.DrawImage(BallBarbitmap, 0, 0);

			#region 畫真圓度誤差圖形

			int PictureZhongi = Pic_BallBar.Size.Width / 2;
			int PictureZhongj = Pic_BallBar.Size.Height / 2;
			int radius = 150;
			int rate = 13;
			if (Flag_CWBallbar) {
				if (channel5.Count != 0) {
					Pen p = new Pen(Color.DodgerBlue);
					Point[] data = new Point[channel5.Count];
					for (int i = 0; i < channel5.Count; i++) {
						double con1 = (double)channel5[i] - counterX;
						double con2 = (double)channel7[i] - counterY;
						double Rerr_con = (double)Rerr[i];
						double Zong = JudgeAngle(con1, con2);
						int con = (int)(rate * Rerr_con / m_ResolutionBallBar);
						int c = radius + con;
						data[i].X = Convert.ToInt32(c * Math.Cos(Zong)) + PictureZhongi;
						data[i].Y = Pic_BallBar.Size.Height - (Convert.ToInt32(c * Math.Sin(Zong)) + PictureZhongj);
					}
					g.DrawLines(p, data);
				}
			}
			if (Flag_CCWBallbar) {
				if (channel6.Count != 0) {
					Pen p = new Pen(Color.Yellow);
					Point[] data = new Point[channel6.Count];
					for (int i = 0; i < channel6.Count; i++) {
						double con1 = (double)channel6[i] - counterX;
						double con2 = (double)channel8[i] - counterY;
						double Rerr_con = (double)Rerr[i + channel5.Count];
						double Zong = JudgeAngle(con1, con2);
						int con = (int)(rate * Rerr_con / m_ResolutionBallBar);
						int c = radius + con;
						data[i].X = Convert.ToInt32(c * Math.Cos(Zong)) + PictureZhongi;
						data[i].Y = Pic_BallBar.Size.Height - (Convert.ToInt32(c * Math.Sin(Zong)) + PictureZhongj);
					}
					g.DrawLines(p, data);
				}
			}
			#endregion
			//畫Y+方向
			g.DrawString(Y, new System.Drawing.Font("Time New Roman", 12, System.Drawing.FontStyle.Regular), new SolidBrush(Color.White), 234, 6);
			//畫X+方向
			g.DrawString(X, new System.Drawing.Font("Time New Roman", 12, System.Drawing.FontStyle.Regular), new SolidBrush(Color.White), 438, 234);
			#endregion
		}
		#endregion

		#region 繪製坐標圖
		/// <summary>
		/// Draws the static polar grid into BallBarbitmap: a border, both axes reaching 215 px each
		/// side of the centre, the 150-px reference circle, and short ticks on the eight 45-degree
		/// directions. Tick j lies 85 + 13 j px out for j = 0..10, so the ticks run from 85 to 215
		/// px in 13-px steps and tick 5 falls on the 150-px circle. This matches the 13 px per unit
		/// of the paint methods, giving ±5 resolution units of error.
		/// </summary>
		private void OnpaintBallBar() {
			Graphics g = Graphics.FromImage(BallBarbitmap);
			Pen border = new Pen(Color.White);
			g.DrawRectangle(border, 3, 3, 454, 454);
			//畫坐標軸
			Point m_Axis_LXY = new Point((Pic_BallBar.Size.Width) / 2, (Pic_BallBar.Size.Height) / 2);
			Point m_Axis_RXY = new Point(m_Axis_LXY.X + 215, m_Axis_LXY.Y);			//橫向x坐標軸右邊
			Point m_Axis_LeftXY = new Point(m_Axis_LXY.X - 215, m_Axis_LXY.Y);			//橫向x坐標軸左邊
			g.DrawLine(border, m_Axis_RXY.X, m_Axis_RXY.Y, m_Axis_LeftXY.X, m_Axis_LeftXY.Y);
			Point m_Axis_XYU = new Point(m_Axis_LXY.X, m_Axis_LXY.Y + 215);			//縱向y坐標軸下邊
			Point m_Axis_XYD = new Point(m_Axis_LXY.X, m_Axis_LXY.Y - 215);			//縱向y坐標軸上邊
			g.DrawLine(border, m_Axis_XYU.X, m_Axis_XYU.Y, m_Axis_XYD.X, m_Axis_XYD.Y);
			g.DrawEllipse(border, m_Axis_LXY.X - 150, m_Axis_LXY.Y - 150, 300, 300);//半径150
			/////////////畫45度刻度及連線//////////////////
			for (int j = 0; j <= 10; j++) {
				// A 10-px tick across the radius, centred at distance d = 85 + 13 j, has its ends
				// at distance √(d² + 25) and at ±asin(5 / r) from the ray. For j = 0 that is r ≈
				// 85.15 and about 3.37 degrees.
				double r = Math.Sqrt((double)(85 + 13 * j) * (85 + 13 * j) + 25);
				double jiao = Math.Asin(5 / r);
				for (int i = 0; i < 8; i++) {
					Point m_LXY = new Point(m_Axis_LXY.X + Convert.ToInt32(r * Math.Cos(i * 45 * Math.PI / 180 + jiao)), m_Axis_LXY.Y + Convert.ToInt32(r * Math.Sin(i * 45 * Math.PI / 180 + jiao)));
					Point m_RXY = new Point(m_Axis_LXY.X + Convert.ToInt32(r * Math.Cos(i * 45 * Math.PI / 180 - jiao)), m_Axis_LXY.Y + Convert.ToInt32(r * Math.Sin(i * 45 * Math.PI / 180 - jiao)));
					g.DrawLine(border, m_LXY.X, m_LXY.Y, m_RXY.X, m_RXY.Y);
				}
			}
		}

		/// <summary>
		/// Draws the static time/position grid into bitmap: axes with arrowheads from PointHome,
		/// dashed lines every 40 px, four minor ticks per division (8 px apart, 4 px long), and an
		/// 80×80 square around the picture centre. With the 605×455 picture, PointHome is (6, 227).
		/// That gives c1 = 227 / 40 + 1 = 6 dashed lines above and below, and c3 = 599 / 40 + 1 =
		/// 15 vertical lines. It must run after frmMain_Load sets the picture size, since every
		/// coordinate is derived from that size.
		/// </summary>
		private void OnPaint() {
			Graphics g = Graphics.FromImage(bitmap);
			PointHome.X = 6;
			PointHome.Y = Pic_TimePosition.Size.Height / 2;
			Point m_XY = new Point(Pic_TimePosition.Size.Width, (Pic_TimePosition.Size.Height / 2));
			Point m_XU = new Point(6, 0);
			Point m_XD = new Point(6, Pic_TimePosition.Size.Height);
			/////////////畫座標線條及箭頭//////////////////
			Pen p = new Pen(Color.White, 2);
			g.DrawLine(p, PointHome.X, PointHome.Y, m_XY.X, m_XY.Y);
			g.DrawLine(p, m_XY.X, m_XY.Y, m_XY.X - 5, m_XY.Y + 5);
			g.DrawLine(p, m_XY.X, m_XY.Y, m_XY.X - 5, m_XY.Y - 5);
			g.DrawLine(p, m_XU.X, m_XU.Y, m_XD.X, m_XD.Y);
			g.DrawLine(p, m_XU.X, m_XU.Y, m_XU.X - 5, m_XU.Y + 5);
			g.DrawLine(p, m_XU.X, m_XU.Y, m_XU.X + 5, m_XU.Y + 5);
			//////////////設定格子線條///////////////////////////////
			Pen p1 = new Pen(Color.White, 0.8f);
			p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			int c1 = 0;//數量
			int c2 = 0;//數量
			int c3 = 0;//數量
			int vv = 40;//間格大小
			Point XU = new Point(0, 0);
			Point XD = new Point(0, 0);
			// With c1 = 6, the sixth line above the axis falls at y = 227 − 240 = −13, outside the
			// bitmap, and draws nothing visible.
			c1 = Convert.ToInt32((PointHome.Y - m_XU.Y) / vv) + 1;
			XU.Y = PointHome.Y - vv;
			XD.Y = PointHome.Y - vv;
			Point x1 = new Point(0, 0);
			Point x2 = new Point(0, 0);
			for (int i = 1; i <= c1; i++) {
				XU.X = PointHome.X;
				XD.X = m_XY.X;
				g.DrawLine(p1, XU.X, XU.Y, XD.X, XD.Y);
				x1.X = PointHome.X;
				x1.Y = XU.Y + vv / 5;
				x2.X = PointHome.X + vv / 10;
				x2.Y = XU.Y + vv / 5;
				//分割細線
				for (int x4 = 0; x4 < 4; x4++) {
					g.DrawLine(p, x1.X, x1.Y, x2.X, x2.Y);
					x1.Y = x1.Y + vv / 5;
					x2.Y = x2.Y + vv / 5;
				}
				XU.Y = XU.Y - vv;
				XD.Y = XD.Y - vv;
			}
			c2 = c1;
			XU.Y = PointHome.Y + vv;
			XD.Y = PointHome.Y + vv;
			for (int i = 1; i <= c2; i++) {
				XU.X = PointHome.X;
				XD.X = m_XY.X;
				g.DrawLine(p1, XU.X, XU.Y, XD.X, XD.Y);
				x1.X = PointHome.X;
				x1.Y = XU.Y - vv / 5;
				x2.X = PointHome.X + vv / 10;
				x2.Y = XU.Y - vv / 5;
				//分割細線
				for (int x4 = 0; x4 < 4; x4++) {
					g.DrawLine(p, x1.X, x1.Y, x2.X, x2.Y);
					x1.Y = x1.Y - vv / 5;
					x2.Y = x2.Y - vv / 5;
				}
				XU.Y = XU.Y + vv;
				XD.Y = XD.Y + vv;
			}
			c3 = Convert.ToInt32((m_XY.X - PointHome.X) / vv) + 1;
			XU.X = PointHome.X + vv;
			XD.X = PointHome.X + vv;
			//////////////左右格子線條///////////////////////////////
			for (int i = 1; i <= c3; i++) {
				XU.Y = m_XU.Y;
				XD.Y = m_XD.Y;
				g.DrawLine(p1, XU.X, XU.Y, XD.X, XD.Y);
				x1.X = XU.X - vv / 5;
				x1.Y = PointHome.Y;
				x2.X = XU.X - vv / 5;
				x2.Y = PointHome.Y - vv / 10;
				//分割細線
				for (int x4 = 0; x4 < 4; x4++) {
					g.DrawLine(p, x1.X, x1.Y, x2.X, x2.Y);
					x1.X = x1.X - vv / 5;
					x2.X = x2.X - vv / 5;
				}
				XU.X = XU.X + vv;
				XD.X = XD.X + vv;
			}
			XU.X = Pic_TimePosition.Width / 2;
			XU.Y = Pic_TimePosition.Height / 2;
			g.DrawLine(p, XU.X - 40, XU.Y - 40, XU.X + 40, XU.Y - 40);
			g.DrawLine(p, XU.X - 40, XU.Y - 40, XU.X - 40, XU.Y + 40);
			g.DrawLine(p, XU.X - 40, XU.Y + 40, XU.X + 40, XU.Y + 40);
			g.DrawLine(p, XU.X + 40, XU.Y - 40, XU.X + 40, XU.Y + 40);
		}
		#endregion
		#endregion

		#region Windows 窗體設計器產生的程式碼
		/// <summary>
		/// Creates and wires the controls. Many of the sizes and positions set here are replaced in
		/// frmMain_Load, which holds the final layout. timeacq and SaveData get 800 ms here, while
		/// the other timers get their intervals at run time.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel_Compensation = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.Ocb_Setting = new Calleno.OpenCNC.Forms.OCBrowser();
			this.Ocb_Compensation = new Calleno.OpenCNC.Forms.OCBrowser();
			this.AbsoluterCounter_Setting = new Calleno.OpenCNC.Forms.OCBrowser();
			this.Ocb_FormUp = new Calleno.OpenCNC.Forms.OCBrowser();
			this.Ocb_FormDown = new Calleno.OpenCNC.Forms.OCBrowser();
			this.ocFenuBar1 = new Calleno.OpenCNC.Forms.OCFenuBar();
			this.panel2 = new System.Windows.Forms.Panel();
			this.Lab_CaptureDataTP = new System.Windows.Forms.Label();
			this.Lab_CaptureDataBallBar = new System.Windows.Forms.Label();
			this.Lab_CaptureDataAbsoluterCounter = new System.Windows.Forms.Label();
			this.Lab_PercentTP = new System.Windows.Forms.Label();
			this.progressBar_TP = new System.Windows.Forms.ProgressBar();
			this.Pic_TimePosition = new System.Windows.Forms.PictureBox();
			this.Ocb_Resolution = new Calleno.OpenCNC.Forms.OCBrowser();
			this.time1_TP = new System.Windows.Forms.Timer();
			this.timeacq = new System.Windows.Forms.Timer();
			this.SaveData = new System.Windows.Forms.Timer();
			this.timerDisplay = new System.Windows.Forms.Timer();
			this.panel3 = new System.Windows.Forms.Panel();
			this.Ocb_BallBar = new Calleno.OpenCNC.Forms.OCBrowser();
			this.panel4 = new System.Windows.Forms.Panel();
			this.panel6 = new System.Windows.Forms.Panel();
			this.Pic_BallBar = new System.Windows.Forms.PictureBox();
			this.Pic_AbsoluterCounter = new System.Windows.Forms.PictureBox();
			this.Percent_BallBar = new System.Windows.Forms.Label();
			this.Percent_AbsoluterCounter = new System.Windows.Forms.Label();
			this.progressBar_BallBar = new System.Windows.Forms.ProgressBar();
			this.progressBar_AbsoluterCounter = new System.Windows.Forms.ProgressBar();
			this.Ocb_BallBarAdjust = new Calleno.OpenCNC.Forms.OCBrowser();
			this.Ocb_AbsoluterCounterAdjust = new Calleno.OpenCNC.Forms.OCBrowser();
			this.Circletime = new System.Windows.Forms.Timer();
			this.OLS_Time = new System.Windows.Forms.Timer();
			this.Changetimer = new System.Windows.Forms.Timer();
			this.Scr_DataAcq = new Scr_DataAcq();
			this.m_DataAcqProgress = new Calleno.MMICommon.Scr_AcqProgress();
			// 
			// m_DataAcqProgress
			// 
			this.m_DataAcqProgress.Location = new System.Drawing.Point(200, 150);
			this.m_DataAcqProgress.Size = new System.Drawing.Size(400, 120);
			this.m_DataAcqProgress.BackColor = System.Drawing.Color.WhiteSmoke;
			this.m_DataAcqProgress.Visible = false;
			this.Controls.Add(this.m_DataAcqProgress);
			// 
			// Scr_DataAcq
			// 
			this.Scr_DataAcq.Location = new System.Drawing.Point(75, 0);
			this.Scr_DataAcq.Size = new System.Drawing.Size(650, 470);
			this.Scr_DataAcq.Text = "m_Install";
			this.Controls.Add(this.Scr_DataAcq);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Honeydew;
			this.panel1.Controls.Add(this.Ocb_Setting);
			this.panel1.Location = new System.Drawing.Point(56, 8);
			this.panel1.Size = new System.Drawing.Size(200, 40);
			// 
			// panel_Compensation
			// 
			this.panel_Compensation.BackColor = System.Drawing.Color.Honeydew;
			this.panel_Compensation.Controls.Add(this.Ocb_Compensation);
			this.panel_Compensation.Location = new System.Drawing.Point(56, 8);
			this.panel_Compensation.Size = new System.Drawing.Size(200, 40);
			// 
			// panel5
			// 
			this.panel5.BackColor = System.Drawing.Color.Honeydew;
			this.panel5.Controls.Add(this.AbsoluterCounter_Setting);
			this.panel5.Location = new System.Drawing.Point(56, 8);
			this.panel5.Size = new System.Drawing.Size(200, 40);
			// 
			// Changetimer
			// 
			this.Changetimer.Tick += new System.EventHandler(this.Changetimer_Tick);
			// 
			// Ocb_Setting
			// 
			this.Ocb_Setting.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
			this.Ocb_Setting.Size = new System.Drawing.Size(680, 435);
			this.Ocb_Setting.Location = new System.Drawing.Point(60, 15);
			// 
			// Ocb_Compensation
			// 
			this.Ocb_Compensation.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
			this.Ocb_Compensation.Size = new System.Drawing.Size(680, 435);
			this.Ocb_Compensation.Location = new System.Drawing.Point(60, 15);
			// 
			// AbsoluterCounter_Setting
			// 
			this.AbsoluterCounter_Setting.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
			this.AbsoluterCounter_Setting.Size = new System.Drawing.Size(680, 435);
			this.AbsoluterCounter_Setting.Location = new System.Drawing.Point(60, 15);
			this.AbsoluterCounter_Setting.OnValueChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.AbsoluterCounter_Setting_OnValueChanged);
			// 
			// Ocb_FormUp
			// 
			this.Ocb_FormUp.Size = new System.Drawing.Size(800, 30);
			this.Ocb_FormUp.Location = new System.Drawing.Point(0, 0);
			// 
			// Ocb_FormDown
			// 
			this.Ocb_FormDown.Size = new System.Drawing.Size(800, 50);
			this.Ocb_FormDown.Location = new System.Drawing.Point(0, 501);
			this.Ocb_FormDown.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			// 
			// ocFenuBar1
			// 
			this.ocFenuBar1.Location = new System.Drawing.Point(0, 550);
			this.ocFenuBar1.Size = new System.Drawing.Size(800, 45);
			this.ocFenuBar1.Text = "ocFenuBar1";
			this.ocFenuBar1.DoAction += new Calleno.OpenCNC.Forms.OCFenuBar.DoActionEventHandler(this.ocFenuBar1_DoAction);
			this.ocFenuBar1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ocFenuBar1_KeyDown);
			this.ocFenuBar1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ocFenuBar1_KeyUp);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.White;
			this.panel2.Controls.Add(this.Lab_PercentTP);
			this.panel2.Controls.Add(this.progressBar_TP);
			this.panel2.Controls.Add(this.Pic_TimePosition);
			this.panel2.Controls.Add(this.Ocb_Resolution);
			this.panel2.Controls.Add(this.Lab_CaptureDataTP);
			this.panel2.Location = new System.Drawing.Point(32, 80);
			this.panel2.Size = new System.Drawing.Size(224, 104);
			// 
			// Lab_PercentTP
			// 
			this.Lab_PercentTP.BackColor = System.Drawing.Color.White;
			this.Lab_PercentTP.Location = new System.Drawing.Point(120, 48);
			this.Lab_PercentTP.Size = new System.Drawing.Size(56, 23);
			// 
			// Lab_CaptureDataTP
			// 
			this.Lab_CaptureDataTP.Location = new System.Drawing.Point(32, 70);
			// 
			// Lab_CaptureDataBallBar
			// 
			this.Lab_CaptureDataBallBar.Location = new System.Drawing.Point(32, 70);
			this.Lab_CaptureDataBallBar.Font = new System.Drawing.Font("Times New Roman", 10f, System.Drawing.FontStyle.Regular);
			// 
			// Lab_CaptureDataAbsoluterCounter
			// 
			this.Lab_CaptureDataAbsoluterCounter.Location = new System.Drawing.Point(32, 70);
			this.Lab_CaptureDataAbsoluterCounter.Font = new System.Drawing.Font("Times New Roman", 12f, System.Drawing.FontStyle.Regular);
			// 
			// progressBar_TP
			// 
			this.progressBar_TP.Location = new System.Drawing.Point(32, 72);
			// 
			// Pic_TimePosition
			// 
			this.Pic_TimePosition.BackColor = System.Drawing.Color.Black;
			this.Pic_TimePosition.Location = new System.Drawing.Point(8, 8);
			// 
			// Ocb_Resolution
			// 
			this.Ocb_Resolution.Location = new System.Drawing.Point(616, 6);
			this.Ocb_Resolution.Size = new System.Drawing.Size(176, 390);
			this.Ocb_Resolution.Text = "ocBrowser1";
			this.Ocb_Resolution.OnValueChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.Ocb_Resolution_OnValueChanged);
			// 
			// time1_TP
			// 
			this.time1_TP.Tick += new System.EventHandler(this.time1_TP_Tick);
			// 
			// timeacq
			// 
			this.timeacq.Tick += new System.EventHandler(this.timeacq_Tick);
			this.timeacq.Interval = 800;
			// 
			// SaveData
			// 
			this.SaveData.Tick += new System.EventHandler(this.SaveData_Tick);
			this.SaveData.Interval = 800;
			// 
			// timerDisplay
			// 
			this.timerDisplay.Tick += new System.EventHandler(this.timerDisplay_Tick);
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.Color.Honeydew;
			this.panel3.Controls.Add(this.Ocb_BallBar);
			this.panel3.Location = new System.Drawing.Point(352, 8);
			// 
			// Ocb_BallBar
			// 
			this.Ocb_BallBar.Size = new System.Drawing.Size(680, 435);
			this.Ocb_BallBar.Location = new System.Drawing.Point(60, 15);
			this.Ocb_BallBar.OnValueChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.Ocb_BallBar_OnValueChanged);
			this.Ocb_BallBar.Text = "ocBrowser1";
			// 
			// panel4
			// 
			this.panel4.BackColor = System.Drawing.Color.White;
			this.panel4.Controls.Add(this.Pic_BallBar);
			this.panel4.Controls.Add(this.Percent_BallBar);
			this.panel4.Controls.Add(this.progressBar_BallBar);
			this.panel4.Controls.Add(this.Ocb_BallBarAdjust);
			this.panel4.Controls.Add(this.Lab_CaptureDataBallBar);
			this.panel4.Location = new System.Drawing.Point(360, 128);
			this.panel4.Size = new System.Drawing.Size(176, 72);
			// 
			// panel6
			// 
			this.panel6.BackColor = System.Drawing.Color.White;
			this.panel6.Controls.Add(this.Pic_AbsoluterCounter);
			this.panel6.Controls.Add(this.Percent_AbsoluterCounter);
			this.panel6.Controls.Add(this.progressBar_AbsoluterCounter);
			this.panel6.Controls.Add(this.Ocb_AbsoluterCounterAdjust);
			this.panel6.Controls.Add(this.Lab_CaptureDataAbsoluterCounter);
			this.panel6.Location = new System.Drawing.Point(360, 128);
			this.panel6.Size = new System.Drawing.Size(176, 72);
			// 
			// Pic_BallBar
			// 
			this.Pic_BallBar.BackColor = System.Drawing.Color.Black;
			this.Pic_BallBar.Location = new System.Drawing.Point(8, 8);
			this.Pic_BallBar.Size = new System.Drawing.Size(56, 40);
			// 
			// Pic_AbsoluterCounter
			// 
			this.Pic_AbsoluterCounter.BackColor = System.Drawing.Color.Black;
			this.Pic_AbsoluterCounter.Location = new System.Drawing.Point(8, 8);
			this.Pic_AbsoluterCounter.Size = new System.Drawing.Size(56, 40);
			// 
			// Percent_BallBar
			// 
			this.Percent_BallBar.Location = new System.Drawing.Point(128, 48);
			this.Percent_BallBar.Size = new System.Drawing.Size(32, 16);
			// 
			// Percent_AbsoluterCounter
			// 
			this.Percent_AbsoluterCounter.Location = new System.Drawing.Point(128, 48);
			this.Percent_AbsoluterCounter.Size = new System.Drawing.Size(32, 16);
			// 
			// progressBar_BallBar
			// 
			this.progressBar_BallBar.Location = new System.Drawing.Point(80, 32);
			this.progressBar_BallBar.Size = new System.Drawing.Size(64, 16);
			// 
			// progressBar_AbsoluterCounter
			// 
			this.progressBar_AbsoluterCounter.Location = new System.Drawing.Point(80, 32);
			this.progressBar_AbsoluterCounter.Size = new System.Drawing.Size(64, 16);
			// 
			// Ocb_BallBarAdjust
			// 
			this.Ocb_BallBarAdjust.Location = new System.Drawing.Point(490, 5);
			this.Ocb_BallBarAdjust.Size = new System.Drawing.Size(305, 390);
			this.Ocb_BallBarAdjust.OnValueChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.Ocb_BallBarAdjust_OnValueChanged);
			// 
			// Ocb_AbsoluterCounterAdjust
			// 
			this.Ocb_AbsoluterCounterAdjust.Location = new System.Drawing.Point(490, 5);
			this.Ocb_AbsoluterCounterAdjust.Size = new System.Drawing.Size(305, 390);
			this.Ocb_AbsoluterCounterAdjust.OnValueChanged += new Calleno.OpenCNC.Forms.OCBrowser.BrowserEventHandler(this.Ocb_AbsoluterCounterAdjust_OnValueChanged);
			// 
			// Circletime
			// 
			this.Circletime.Tick += new System.EventHandler(this.Circletime_Tick);
			// 
			// OLS_Time
			// 
			this.OLS_Time.Tick += new System.EventHandler(this.OLS_Time_Tick);
			// 
			// frmMain
			// 
			this.ClientSize = new System.Drawing.Size(664, 350);
			this.Controls.Add(this.panel4);
			this.Controls.Add(this.panel6);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.ocFenuBar1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel_Compensation);
			this.Controls.Add(this.panel5);
			this.Controls.Add(this.Ocb_FormUp);
			this.Controls.Add(this.Ocb_FormDown);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.Name = "Oscillograph";
			this.Text = "Oscillograph";
		}

		#region ocFenuBar1_DoAction
		/// <summary>
		/// Dispatches the soft-key action strings defined in the fenu XML. The four mode actions
		/// set the mode flags and bring a panel forward. Capture actions validate settings,
		/// configure m_DataAcquisition and enable a tick handler, and storage and load actions go
		/// through CLoadandSave. The DoDataAcq actions drive the separate raw capture. Strings with
		/// no matching case are ignored.
		/// </summary>
		private void ocFenuBar1_DoAction(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e) {
			switch (e.Action) {
				#region 退出
				case "OscillographExit"://退出
					Application.Exit();
					break;
				#endregion
				#region [Time_1]
				// Selecting a mode loads that mode's saved channel selections when the file
				// exists, before the user opens the settings page.
				case "time_analysis": //時間分析
					time_analysis = true;
					position_analysis = false;
					ElectroicBallBar = false;
					AbsoluterCounterBallBar = false;
					panel2.Visible = true;
					panel2.BringToFront();
					Ocb_Resolution.SetFocusFirst();
					Ocb_Setting.ComponentProperty["Lab_Analysis.Caption"] = ResMap.Lookup("Time Analysis");
					Ocb_Resolution.ComponentProperty["Lab_ResolutionTitle.Caption"] = ResMap.Lookup("Time Analysis");
					Ocb_Resolution.ComponentProperty["Lab_Xmm.Caption"] = "ms";
					string readSettingFile2 = FileUser + "User\\Oscillograph\\TimeSaveSetting.txt";
					if (File.Exists(readSettingFile2) == true) {
						LoadSetting();
					}
					break;
				#endregion
				#region [Time_2]
				case "timesetting":
					panel1.Visible = true;
					panel1.BringToFront();
					Ocb_Setting.SetFocusFirst();
					break;
				#endregion
				#region [Time_3]
				case "timecapture":
					// The order matters. judgement checks the selections, Clear resets the arrays
					// and offsets, and DataAcquisitionInit computes m_DataLength and
					// m_NumberOfChannel, which the size check below needs.
					if (judgement() == true) {
						Clear();
						DataAcquisitionInit();
						// Channels × samples must stay below 262144. For example, 4 channels ×
						// 2000 samples = 8000 passes, while 4 × 70000 = 280000 is rejected.
						if (m_NumberOfChannel * m_DataLength < 262144) {
							SaveSetting();
							SetAxisNameDataTypeCaption();
							panel2.BringToFront();
							// Init receives the arrays packed by DataAcquisitionInit and the
							// computed sample count.
							m_DataAcquisition.Init(m_FuncID, m_nArgument, m_DataLength);
							// If the acquisition is still busy from an earlier run, the action
							// returns without enabling the timer or raising R900.
							if (m_DataAcquisition.Busy) {
								return;
							}
							time1_TP.Interval = 100;
							time1_TP.Enabled = true;
							// Raising R900 here makes the first time1_TP tick start sampling at
							// once; the wait variant below leaves it untouched.
							Cnc.PLC.RRegister[900] = 1;
						} else {
							// The reported limit is 4194304 / (16 × channels), which equals 262144
							// / channels, e.g. 65536 for four channels.
							int DataLength = 4194304 / (16 * m_NumberOfChannel);
							MessageBox.Show(ResMap.Lookup("DataLenth must") + "<=" + DataLength.ToString());
						}
					} else {
						MessageBox.Show(ResMap.Lookup("Please set it first!"));
					}
					break;
				#endregion
				#region [Time_4]  等待完成後才顯示
				// Same as timecapture except that R900 is not raised, so time1_TP_Tick shows the
				// waiting text until the register reads 1.
				case "timewaitcapture":
					if (judgement() == true) {
						Clear();
						DataAcquisitionInit();
						if (m_NumberOfChannel * m_DataLength < 262144) {
							SaveSetting();
							SetAxisNameDataTypeCaption();
							panel2.BringToFront();
							m_DataAcquisition.Init(m_FuncID, m_nArgument, m_DataLength);
							if (m_DataAcquisition.Busy) {
								return;
							}
							time1_TP.Interval = 100;
							time1_TP.Enabled = true;
						} else {
							int DataLength = 4194304 / (16 * m_NumberOfChannel);
							MessageBox.Show(ResMap.Lookup("DataLenth must") + "<=" + DataLength.ToString());
						}
					} else {
						MessageBox.Show(ResMap.Lookup("Please set it first!"));
					}
					break;
				#endregion
				#region [Time_5]
				case "timestorage":
					// ".txt" is appended to the chosen name. The data is written with the current
					// channel captions, the Inp_DataLength text, m_DataLength and m_SampleData,
					// and position_analysis is passed along with them.
					SaveFileDialog sfd0 = new SaveFileDialog();
					sfd0.Filter = "txt files(*.txt)|*.txt";
					sfd0.InitialDirectory = FileUser + "User\\Oscillograph\\TimeTXT";
					if (sfd0.ShowDialog() == DialogResult.OK) {
						String fileName0 = sfd0.FileName;
						m_AcquisitionLoadandSave.DataAcquisitionSaveTxtFile(fileName0 + ".txt",
							Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel1AxisName.Value"])].ToString(),
							Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel1DataType.Value"])].ToString(),
							Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel2AxisName.Value"])].ToString(),
							Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel2DataType.Value"])].ToString(),
							Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel3AxisName.Value"])].ToString(),
							Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel3DataType.Value"])].ToString(),
							Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel4AxisName.Value"])].ToString(),
							Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel4DataType.Value"])].ToString(),
							Ocb_Setting.ComponentProperty["Inp_DataLength.Value"],
							m_DataLength,
							m_SampleData,
							position_analysis);
						MessageBox.Show(ResMap.Lookup("Preserved path") + fileName0 + ".txt", ResMap.Lookup("Preserved success"));
					}
					break;
				#endregion
				#region [Time_6]
				case "timefull":
					// Restores the automatic resolutions and zero offsets, then redraws.
					TimePositionFull();
					break;
				#endregion
				#region [Time_7]
				case "timeload":
					OpenDialog();
					break;
				#endregion
				#region [Time_8]
				case "timeabort":
					// Stops sampling and the polling timer without harvesting, so m_SampleData
					// keeps the data of the previous capture.
					m_DataAcquisition.Abort();
					time1_TP.Enabled = false;
					break;
				#endregion
				#region [Time_1_1]
				case "nexttimesettingEscape":
					panel2.BringToFront();
					break;
				#endregion
				#region [Time_2_1]
				case "timeadjust":
					// Adjust mode turns on Changetimer and key preview so that held F-keys pan the
					// curves. The matching Escape action turns both off.
					Ocb_Resolution.SetFocusFirst();
					Changetimer.Enabled = true;
					ocFenuBar1.KeyPreview = true;
					break;
				case "nexttimeadjustEscape":
					ocFenuBar1.KeyPreview = false;
					Changetimer.Enabled = false;
					break;
				#endregion
				#region [Time_2_2]
				case "timechannel1":
					// The channel actions only flag which curves the F-keys move.
					// painttime_position enables these buttons only for channels that have data.
					keychannel1 = true;
					break;
				#endregion
				#region [Time_2_3]
				case "timechannel2":
					keychannel2 = true;
					break;
				#endregion
				#region [Time_2_4]
				case "timechannel3":
					keychannel3 = true;
					break;
				#endregion
				#region [Time_2_5]
				case "timechannel4":
					keychannel4 = true;
					break;
				#endregion
				#region [Time_2_6]
				case "nexttimechannel1Escape":
					keychannel1 = false;
					break;
				#endregion
				#region [Time_2_7]
				case "nexttimechannel2Escape":
					keychannel2 = false;
					break;
				#endregion
				#region [Time_2_8]
				case "nexttimechannel3Escape":
					keychannel3 = false;
					break;
				#endregion
				#region [Time_2_9]
				case "nexttimechannel4Escape":
					keychannel4 = false;
					break;
				#endregion
				#region [Possition_1]
				// Same as time_analysis, but with millimetre X labels and the position settings
				// file.
				case "position_analysis": //位置分析
					time_analysis = false;
					position_analysis = true;
					ElectroicBallBar = false;
					AbsoluterCounterBallBar = false;
					panel2.Visible = true;
					panel2.BringToFront();
					Ocb_Resolution.SetFocusFirst();
					Ocb_Setting.ComponentProperty["Lab_Analysis.Caption"] = ResMap.Lookup("Position Analysis");
					Ocb_Resolution.ComponentProperty["Lab_ResolutionTitle.Caption"] = ResMap.Lookup("Position Analysis");
					Ocb_Resolution.ComponentProperty["Lab_Xmm.Caption"] = "mm";
					string readSettingFile = FileUser + "User\\Oscillograph\\PositonSaveSetting.txt";
					if (File.Exists(readSettingFile) == true) {
						LoadSetting();
					}
					break;
				#endregion
				#region [Possition_2]
				case "positionsetting":
					panel1.Visible = true;
					panel1.BringToFront();
					Ocb_Setting.SetFocusFirst();
					break;
				#endregion
				#region [Possition_3]
				case "positioncapture":
					if (judgement() == true) {
						Clear();
						DataAcquisitionInit();
						// Position analysis records one extra channel, the position of the
						// selected axis, so the budget counts channels + 1. For example, 3
						// selected channels × 50000 samples count as 4 × 50000 = 200000, which is
						// allowed.
						if ((m_NumberOfChannel + 1) * m_DataLength < 262144) {
							SaveSetting();
							SetAxisNameDataTypeCaption();
							panel2.BringToFront();
							m_DataAcquisition.Init(m_FuncID, m_nArgument, m_DataLength);
							if (m_DataAcquisition.Busy) {
								return;
							}
							time1_TP.Interval = 100;
							time1_TP.Enabled = true;
							Cnc.PLC.RRegister[900] = 1;
						} else {
							int Datalength = 4194304 / (16 * (m_NumberOfChannel + 1));
							MessageBox.Show(ResMap.Lookup("DataLenth must") + "<=" + Datalength.ToString());
						}
					} else {
						MessageBox.Show(ResMap.Lookup("Please set it first!"));
					}
					break;
				#endregion
				#region [Possition_3_1]
				case "positionwaitcapture":
					if (judgement() == true) {
						Clear();
						DataAcquisitionInit();
						if ((m_NumberOfChannel + 1) * m_DataLength < 262144) {
							SaveSetting();
							SetAxisNameDataTypeCaption();
							panel2.BringToFront();
							m_DataAcquisition.Init(m_FuncID, m_nArgument, m_DataLength);
							if (m_DataAcquisition.Busy) {
								return;
							}
							time1_TP.Interval = 100;
							time1_TP.Enabled = true;
						} else {
							int Datalength = 4194304 / (16 * (m_NumberOfChannel + 1));
							MessageBox.Show(ResMap.Lookup("DataLenth must") + "<=" + Datalength.ToString());
						}
					} else {
						MessageBox.Show(ResMap.Lookup("Please set it first!"));
					}
					break;
				#endregion
				#region [Possition_4]
				case "positionabort":
					m_DataAcquisition.Abort();
					time1_TP.Enabled = false;
					break;
				#endregion
				#region [Possition_5]
				case "positionfull":
					TimePositionFull();
					break;
				#endregion
				#region [Possition_6]
				case "positionadjust":
					Ocb_Resolution.SetFocusFirst();
					Changetimer.Enabled = true;
					ocFenuBar1.KeyPreview = true;
					break;
				case "nextpositionadjustEscape":
					ocFenuBar1.KeyPreview = false;
					Changetimer.Enabled = false;
					break;
				#endregion
				#region [Possition_7]
				case "positionstorage":
					SaveFileDialog sfd = new SaveFileDialog();
					sfd.Filter = "txt files(*.txt)|*.txt";
					sfd.InitialDirectory = FileUser + "User\\Oscillograph\\PositionTXT";
					if (sfd.ShowDialog() == DialogResult.OK) {
						String fileName = sfd.FileName;
						m_AcquisitionLoadandSave.DataAcquisitionSaveTxtFile(fileName + ".txt",
							Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel1AxisName.Value"])].ToString(),
							Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel1DataType.Value"])].ToString(),
							Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel2AxisName.Value"])].ToString(),
							Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel2DataType.Value"])].ToString(),
							Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel3AxisName.Value"])].ToString(),
							Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel3DataType.Value"])].ToString(),
							Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel4AxisName.Value"])].ToString(),
							Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel4DataType.Value"])].ToString(),
							Ocb_Setting.ComponentProperty["Inp_DataLength.Value"],
							m_DataLength,
							m_SampleData,
							position_analysis);
						MessageBox.Show(ResMap.Lookup("Preserved path") + fileName + ".txt", ResMap.Lookup("Preserved success"));
					}
					break;
				#endregion
				#region [Possition_8]
				case "positionload":
					OpenDialog();
					break;
				#endregion
				#region [Possition_1_1]
				case "nextpositionsettingEscape":
					panel2.BringToFront();
					break;
				#endregion
				#region [Possition_2_1]
				case "positionchannel1":
					keychannel1 = true;
					break;
				#endregion
				#region [Possition_2_2]
				case "positionchannel2":
					keychannel2 = true;
					break;
				#endregion
				#region [Possition_2_3]
				case "positionchannel3":
					keychannel3 = true;
					break;
				#endregion
				#region [Possition_2_4]
				case "positionchannel4":
					keychannel4 = true;
					break;
				#endregion
				#region [Possition_2_5]
				case "nextpositionchannel1Escape":
					keychannel1 = false;
					break;
				#endregion
				#region [Possition_2_6]
				case "nextpositionchannel2Escape":
					keychannel2 = false;
					break;
				#endregion
				#region [Possition_2_7]
				case "nextpositionchannel3Escape":
					keychannel3 = false;
					break;
				#endregion
				#region [Possition_2_8]
				case "nextpositionchannel4Escape":
					keychannel4 = false;
					break;
				#endregion
				#region [BallBar_1]  電子球桿量測
				// Ball-bar mode shows the result panel first; the settings page opens through its
				// own action.
				case "true_roundness_measuring": //真圓度
					time_analysis = false;
					position_analysis = false;
					ElectroicBallBar = true;
					AbsoluterCounterBallBar = false;
					panel4.Visible = true;
					panel4.BringToFront();
					Ocb_BallBarAdjust.SetFocusTo("Inp_Resolution");
					break;
				#endregion
				#region [BallBar_2]
				case "true_roundness_measuringsetting":
					panel3.Visible = true;
					panel3.BringToFront();
					Ocb_BallBar.SetFocusFirst();
					break;
				#endregion
				#region [BallBar_3]
				case "true_roundness_measuringcapture":
					// A roundness capture runs its own G-code program, so it is refused unless the
					// CNC is idle.
					if (Cnc.State.CncStatus == Cnc.ECncStatus.Idle) {
						if ((Ocb_BallBar.ComponentProperty["Inp_Feedrate.Value"] != "") && (Ocb_BallBar.ComponentProperty["Inp_Radius.Value"] != "") &&
							(Ocb_BallBar.ComponentProperty["Inp_x_coordinate.Value"] != "") && (Ocb_BallBar.ComponentProperty["Inp_y_coordinate.Value"] != "")) {
							int Inp_Feedrate = Convert.ToInt32(Ocb_BallBar.ComponentProperty["Inp_Feedrate.Value"]);
							int Inp_Radius = Convert.ToInt32(Ocb_BallBar.ComponentProperty["Inp_Radius.Value"]);
							// Upper feedrate limit √(radius × Param[408]² / 5). Example: radius 50
							// and Param[408] = 100 give √100000 ≈ 316.2, so feedrate 300 is
							// accepted and 400 is refused with the rounded limit 316.
							double feedrate_formula = Math.Sqrt(Inp_Radius * Cnc.Param[408] * Cnc.Param[408] / 5);
							if (Inp_Feedrate <= feedrate_formula) {
								// Showing the bare grid first clears the previous result while the
								// new run is measured.
								Pic_BallBar.Image = BallBarbitmap;
								BallBarSaveSetting();
								SetBallBarCaption();
								panel4.BringToFront();
								// Cleared before the program starts, so Circletime_Tick waits
								// until the register reads 1 again. The generated program contains
								// G10 L1000 P900 R1 after its approach move.
								Cnc.PLC.RRegister[900] = 0;
								BallBarcapture();
							} else {
								MessageBox.Show(ResMap.Lookup("The right FeedRate must") + " <= " + Convert.ToInt32(feedrate_formula).ToString(), "Warning:");
							}
						} else {
							MessageBox.Show(ResMap.Lookup("Please set it first!"));
						}
					} else {
						MessageBox.Show(ResMap.Lookup("Please turn off the machining first!"));
					}
					break;
				#endregion
				#region [BallBar_2_1]  電子球桿設定
				case "nexttrue_roundness_measuringsettingEscape":
					panel4.BringToFront();
					Ocb_BallBarAdjust.SetFocusTo("Inp_Resolution");
					break;
				#endregion
				#region [BallBar_4]  電子球桿取消
				case "true_roundness_measuringabort":
					// The abort also resets the CNC and clears DataAqcTrigger, so the next capture
					// can start.
					m_DataAcquisition.Abort();
					Cnc.ResetCNC();
					DataAqcTrigger = false;
					Circletime.Enabled = false;
					break;
				#endregion
				#region [BallBar_5]  電子球桿調整
				case "true_roundness_measuringfull":
					// Restores the resolution that BallBar chose for the last data and shows it on
					// the adjust page.
					m_ResolutionBallBar = m_ResolutionBallBarBest;
					Ocb_BallBarAdjust.ComponentProperty["Inp_Resolution.Value"] = m_AcquisitionLoadandSave.ChangeToBallBarResolutionValue(m_ResolutionBallBar.ToString());
					Ocb_BallBarAdjust.SetFocusFirst();
					break;
				#endregion
				#region [BallBar_6]  電子球桿保存
				case "true_roundness_measuringstorage":
					// The saved centre is the page value itself, not the ×1000 value used when
					// comparing with samples.
					double counterX_store = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_x_coordinate.Value"]);
					double counterY_store = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_y_coordinate.Value"]);
					float Inp_Radius_store = Convert.ToSingle(Ocb_BallBar.ComponentProperty["Inp_Radius.Value"]);
					float Inp_Feedrate_store = Convert.ToSingle(Ocb_BallBar.ComponentProperty["Inp_Feedrate.Value"]);
					SaveFileDialog sfdd = new SaveFileDialog();
					sfdd.Filter = "txt files(*.txt)|*.txt";
					sfdd.InitialDirectory = FileUser + "User\\Oscillograph\\BallBarTXT";
					if (sfdd.ShowDialog() == DialogResult.OK) {
						String fileName = sfdd.FileName + ".txt";
						m_AcquisitionLoadandSave.DataAcquisitionBallBarSaveFile(fileName, Inp_Radius_store, Inp_Feedrate_store, m_Work_Plane, m_Data_Source, channel5, channel6, channel7, channel8, counterX_store, counterY_store);
						MessageBox.Show(ResMap.Lookup("Preserved path") + fileName, ResMap.Lookup("Preserved success"));
					}
					break;
				#endregion
				#region [BallBar_7]  電子球桿載入
				case "true_roundness_measuringload":
					OpenDialog();
					break;
				#endregion
				#region [BallBar_8]  電子球桿設定中心點
				case "BallBarSetcoordinate":
					// Copies the position read from R741–R743 at load or on the last plane change
					// into the centre fields.
					Ocb_BallBar.ComponentProperty["Inp_x_coordinate.Value"] = xCoordinate.ToString();
					Ocb_BallBar.ComponentProperty["Inp_y_coordinate.Value"] = yCoordinate.ToString();
					break;
				#endregion
				#region [OLS_1]  絕對值光柵量測
				// Absolute-counter mode shows its result panel first, like the ball-bar mode.
				case "AbsoluterCounter": //真圓度
					time_analysis = false;
					position_analysis = false;
					ElectroicBallBar = false;
					AbsoluterCounterBallBar = true;
					panel6.Visible = true;
					panel6.BringToFront();
					Ocb_AbsoluterCounterAdjust.SetFocusTo("Inp_Resolution");
					break;
				#endregion
				#region [OLS_2]  絕對值光柵量測
				case "nextAbsoluterCountercapture":
					if (Cnc.State.CncStatus == Cnc.ECncStatus.Idle) {
						// Besides the fields the ball-bar capture needs, this capture needs both
						// feedback source numbers, which OLScapture turns into the acquisition
						// arguments.
						if ((AbsoluterCounter_Setting.ComponentProperty["Inp_Radius.Value"] != "") && (AbsoluterCounter_Setting.ComponentProperty["Inp_Feedrate.Value"] != "") &&
							(AbsoluterCounter_Setting.ComponentProperty["Inp_x_coordinate.Value"] != "") && (AbsoluterCounter_Setting.ComponentProperty["Inp_y_coordinate.Value"] != "") &&
							(AbsoluterCounter_Setting.ComponentProperty["Inp_X_coordinateSource.Value"] != "") && (AbsoluterCounter_Setting.ComponentProperty["Inp_Y_coordinateSource.Value"] != "")) {
							int Inp_Feedrate = Convert.ToInt32(AbsoluterCounter_Setting.ComponentProperty["Inp_Feedrate.Value"]);
							int Inp_Radius = Convert.ToInt32(AbsoluterCounter_Setting.ComponentProperty["Inp_Radius.Value"]);
							double feedrate_formula = Math.Sqrt(Inp_Radius * Cnc.Param[408] * Cnc.Param[408] / 5);
							if (Inp_Feedrate <= feedrate_formula) {
								Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_Sampletime.Caption"] = Convert.ToString(m_DataAcquisition.Timebase);
								Ocb_AbsoluterCounterAdjust.ComponentProperty["Inp_Option.Value"] = "0";
								Pic_AbsoluterCounter.Image = BallBarbitmap;
								OLSSaveSetting();
								SetOLSCaption();
								panel6.BringToFront();
								// Cleared as in the ball-bar capture, so OLS_Time_Tick waits for
								// the program to bring R900 back to 1.
								Cnc.PLC.RRegister[900] = 0;
								OLScapture();
							} else {
								MessageBox.Show(ResMap.Lookup("The right FeedRate must") + " <= " + Convert.ToInt32(feedrate_formula).ToString(), "Warning:");
							}
						} else {
							MessageBox.Show(ResMap.Lookup("Please set it first!"));
						}
					} else {
						MessageBox.Show(ResMap.Lookup("Please turn off the machining first!"));
					}
					break;
				#endregion
				#region [OLS_3]  絕對值光柵取消
				case "nextAbsoluterCounterabort":
					// Same abort sequence as for the ball-bar capture.
					m_DataAcquisition.Abort();
					Cnc.ResetCNC();
					DataOLSTrigger = false;
					OLS_Time.Enabled = false;
					break;
				#endregion
				#region [OLS_4]  絕對值光柵調整
				case "nextAbsoluterCounterfull":
					m_ResolutionOLS = m_ResolutionOLSBest;
					Ocb_AbsoluterCounterAdjust.ComponentProperty["Inp_Resolution.Value"] = m_AcquisitionLoadandSave.ChangeToBallBarResolutionValue(m_ResolutionOLS.ToString());
					Ocb_AbsoluterCounterAdjust.SetFocusFirst();
					break;
				#endregion
				#region [OLS_5]  絕對值光柵設定
				case "nextAbsoluterCountersetting":
					panel5.Visible = true;
					panel5.BringToFront();
					AbsoluterCounter_Setting.SetFocusFirst();
					break;
				#endregion
				#region [OLS_6]  絕對值光柵保存
				case "nextAbsoluterCounterstorage":
					// Same save as the ball-bar case, but it also records the two source numbers
					// and the absolute-counter plane caption.
					double OLScounterX_store = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_x_coordinate.Value"]);
					double OLScounterY_store = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_y_coordinate.Value"]);
					float OLSInp_Radius_store = Convert.ToSingle(AbsoluterCounter_Setting.ComponentProperty["Inp_Radius.Value"]);
					float OLSInp_Feedrate_store = Convert.ToSingle(AbsoluterCounter_Setting.ComponentProperty["Inp_Feedrate.Value"]);
					SaveFileDialog sfddd = new SaveFileDialog();
					sfddd.Filter = "txt files(*.txt)|*.txt";
					sfddd.InitialDirectory = FileUser + "User\\Oscillograph\\OLScaleTXT";
					if (sfddd.ShowDialog() == DialogResult.OK) {
						String fileName = sfddd.FileName + ".txt";
						m_AcquisitionLoadandSave.DataAcquisitionOLSSaveFile(fileName, OLSInp_Radius_store, OLSInp_Feedrate_store, m_OLS_Work_Plane, m_OLS_XSource, m_OLS_YSource, channel5, channel6, channel7, channel8, OLScounterX_store, OLScounterY_store);
						MessageBox.Show(ResMap.Lookup("Preserved path") + fileName, ResMap.Lookup("Preserved success"));
					}
					break;
				#endregion
				#region [OLS_7]  絕對值光柵載入
				case "nextAbsoluterCounterload":
					OpenDialog();
					break;
				#endregion
				#region [OLS_5_1]  絕對值光柵設定
				case "nextAbsoluterCountersettingEscape":
					panel6.BringToFront();
					Ocb_AbsoluterCounterAdjust.SetFocusTo("Inp_Resolution");
					break;
				#endregion
				#region [OLS_8]  絕對值光柵設定中心點
				case "OLSSetcoordinate":
					AbsoluterCounter_Setting.ComponentProperty["Inp_x_coordinate.Value"] = OLS_xCoordinate.ToString();
					AbsoluterCounter_Setting.ComponentProperty["Inp_y_coordinate.Value"] = OLS_yCoordinate.ToString();
					break;
				#endregion
				#region [OLSCompensation_1][真圓度補償]
				case "Compensation":
					panel_Compensation.Visible = true;
					panel_Compensation.BringToFront();
					Ocb_Compensation.SetFocusFirst();
					break;
				#endregion
				#region [OLSCompensation_2][真圓度補償取消]
				case "nextCompensationAbort":
					// Only resets the CNC; no timer or acquisition belongs to the compensation
					// macro.
					Cnc.ResetCNC();
					break;
				#endregion
				#region [OLSCompensation_3][真圓度補償保存]
				case "Ensure":
					// Compensation_Compute checks the CNC state and the fields, saves them and
					// runs the macro block.
					Compensation_Compute();
					break;
				#endregion

				#region [DataAcq_Start]
				// Raises R900 at once, so timeacq_Tick starts on its first tick. The Wait variant
				// clears R900 instead. Both set m_InGetDataSerice, so SaveData keeps running until
				// the capture ends.
				case "DoDataAcqStart":
					Cnc.PLC.RRegister[900] = 1;
					m_InGetDataSerice = true;
					DataAcquistionInitial();
					// The title shows DataAcquistion.SampleTime, which DataAcquistionInitial has
					// just copied from AcqSampleTime.
					m_DataAcqProgress.UpdateProgressTitle(DataAcquistion.SampleTime);
					m_DataAcqProgress.Visible = true;
					m_DataAcqProgress.BringToFront();
					m_DataAcqProgress.UpdateProgress(0);
					// timeacq starts the capture on its first tick that sees R900 at 1, and
					// enables SaveData at that point.
					timeacq.Enabled = true;
					break;
				#endregion

				#region [DataAcq_StartWait]
				case "DoDataAcqStartWait":
					Cnc.PLC.RRegister[900] = 0;
					DataAcquistionInitial();
					m_DataAcqProgress.UpdateProgressTitle(DataAcquistion.SampleTime);
					m_DataAcqProgress.Visible = true;
					m_DataAcqProgress.BringToFront();
					m_DataAcqProgress.UpdateProgress(0);
					m_InGetDataSerice = true;
					timeacq.Enabled = true;
					break;
				#endregion

				#region [DataAcq_Abort]
				case "DoDataAcqAbort":
					// SaveData is not stopped here. With m_InGetDataSerice false, it writes
					// whatever is still queued and then disables itself.
					DataAcquistion.Abort();
					timeacq.Enabled = false;
					TriggerDataAcq = false;
					m_InGetDataSerice = false;
					m_DataAcqProgress.Visible = false;
					m_DataAcqProgress.SendToBack();
					Cnc.PLC.RRegister[900] = 0;
					break;
				#endregion

				#region [DataAcq_Param_Cancel]
				case "DoDataAcqSetCancel":
					Scr_DataAcq.Visible = false;
					Scr_DataAcq.SendToBack();
					ActivePanel = null;
					break;
				#endregion

				#region [DataAcq_Param_Ok]
				case "DoDataAcqSet":
					Scr_DataAcq.Visible = true;
					Scr_DataAcq.BringToFront();
					Scr_DataAcq.On_Show(this, null);

					ActivePanel = Scr_DataAcq;
					break;
				#endregion

				#region [DataAcq_Param_Ok] 多個CASE共用
				case "ExitDataAcqSet":
				case "DoDataAcqSetOk":
					Scr_DataAcq.Visible = false;
					Scr_DataAcq.SendToBack();
					ActivePanel = null;
					// Sample time is clamped to at least Timebase and rounded down to a multiple
					// of it. With Timebase 500, for example, 1700 becomes 1500 and 200 becomes
					// 500.
					AcqSampleTime = Cnc.RegistryVar[4821];
					if (AcqSampleTime < DataAcquistion.Timebase)
						AcqSampleTime = DataAcquistion.Timebase;
					if (AcqSampleTime % DataAcquistion.Timebase != 0)
						AcqSampleTime = (((int)(AcqSampleTime / DataAcquistion.Timebase)) * DataAcquistion.Timebase);

					AcqDataLength = Cnc.RegistryVar[4822];
					// A length above 90000 only triggers a warning; the value is kept as entered.
					if (AcqDataLength > 90000) {
						MessageBox.Show("Data Length must less then 90000!", "Data Acquistion");
					}
					break;
				#endregion

				#region [DataAcq_Param_Cancel]
				case "DoExitDataAcq":
					m_DataAcqProgress.Visible = false;
					m_DataAcqProgress.SendToBack();
					break;
					#endregion
			}
		}
		#endregion
		/// <summary>
		/// Builds the source and index tables for the raw capture from registry values. Each slot
		/// in RegistryVar 4826–4829 whose source is 1–5 adds a group of three entries with that
		/// source and the indexes from 4823–4825. Source 6 adds a group with source 1 and the
		/// indexes from 4830–4832, and any other value adds nothing. Groups are packed: slot
		/// sources 2, 0, 6, 0 give group 0 as source 2 and group 1 as source 1. Unused entries of
		/// the 12-entry tables stay 0.
		/// </summary>
		private void DataAcquistionInitial() {
			int[] Source = new int[12];
			int[] Index = new int[12];

			int i, src;
			int Count = 0;
			for (i = 0; i < 4; i++) {
				src = Cnc.RegistryVar[4826 + i];
				if (src >= 1 && src <= 5) {
					Source[Count * 3] = src; Index[Count * 3] = Cnc.RegistryVar[4823];
					Source[Count * 3 + 1] = src; Index[Count * 3 + 1] = Cnc.RegistryVar[4824];
					Source[Count * 3 + 2] = src; Index[Count * 3 + 2] = Cnc.RegistryVar[4825];
					Count++;
				} else if (src == 6) {
					Source[Count * 3] = 1; Index[Count * 3] = Cnc.RegistryVar[4830];
					Source[Count * 3 + 1] = 1; Index[Count * 3 + 1] = Cnc.RegistryVar[4831];
					Source[Count * 3 + 2] = 1; Index[Count * 3 + 2] = Cnc.RegistryVar[4832];
					Count++;
				}
			}

			DataAcquistion.SampleTime = AcqSampleTime;
			DataAcquistion.Init(Source, Index, AcqDataLength, 45000);
		}

		/// <summary>
		/// Moves data from DataAcquistion into m_GetDataQueue every 800 ms. The first tick that
		/// sees R900 at 1 starts the capture and SaveData, and while Busy each tick enqueues a
		/// GetDataDouble array and updates the progress. The tick where Busy turns false after
		/// being true enqueues one last array and ends the run: the timer stops, R900 goes back to
		/// 0 and the flags are cleared. Progress stops at 99 here.
		/// </summary>
		public void timeacq_Tick(object sender, System.EventArgs e) {
			try {
				if (Cnc.PLC.RRegister[900] == 1 && TriggerDataAcq == false) {
					TriggerDataAcq = true;
					DataAcquistion.Start();
					SaveData.Enabled = true;
				}

				// Both checks need R900 still at 1; once it reads 0, the tick does nothing more
				// for this run.
				if (TriggerDataAcq == true && Cnc.PLC.RRegister[900] == 1) {
					if (DataAcquistion.Busy) {
						m_DataAcqProgress.UpdateProgress(DataAcquistion.Percentage);
						double[] SampleData = DataAcquistion.GetDataDouble();
						m_GetDataQueue.Enqueue(SampleData);
						SampleData = null;
						// Forces a collection after each enqueue; the queued array itself stays
						// referenced by m_GetDataQueue.
						System.GC.Collect();
					}
					if (PreAcqBusy == true && DataAcquistion.Busy == false) {
						double[] SampleData = DataAcquistion.GetDataDouble();
						m_GetDataQueue.Enqueue(SampleData);
						SampleData = null;
						m_DataAcqProgress.UpdateProgress(99);
						timeacq.Enabled = false;
						Cnc.PLC.RRegister[900] = 0;
						TriggerDataAcq = false;
						m_InGetDataSerice = false;
					}
					// Recording Busy after both checks lets the next tick detect the change from
					// true to false.
					PreAcqBusy = DataAcquistion.Busy;
				}
			} catch (Exception ex) {
				MMI_Message.Show(ex.Message);
			}
		}
		/// <summary>
		/// Returns the divisor for a raw sample of group DataIndex (registry slot 0–3) and
		/// sub-channel IndexNo (1–3). The index comes from the same registry entries
		/// DataAcquistionInitial used, and stays 1 for a source outside 1–6. The divisor is 10 to
		/// the power State[12] when Param[220 + index] is 0, and State[14] otherwise; a power of 3,
		/// for example, divides by 1000.
		/// </summary>
		double GetAxisBLURation(int DataIndex, int IndexNo) {
			int index = 1;
			double power = 3;
			int source = Cnc.RegistryVar[4826 + DataIndex];

			if (source >= 1 && source <= 5) {
				index = Cnc.RegistryVar[4823 + (IndexNo - 1)];

			} else if (source == 6) {

				index = Cnc.RegistryVar[4830 + (IndexNo - 1)];
			}

			if (Cnc.Param[220 + index] == 0)
				power = Cnc.State[12];
			else
				power = Cnc.State[14];

			return Math.Pow(10, power);

		}
		/// <summary>
		/// Writes one queued block per 800-ms tick to text files in NcFiles. At the start of a run
		/// it picks the lowest number 1–200 for which none of the six possible file names exists;
		/// if all are taken it stays 1. Each configured source 1–6 writes to its own MotorCounter,
		/// ServoCommand, MachPosition, FollowingError, DualAbsCounter or LinearCounter file. Files
		/// are opened in append mode, so later blocks of the run add rows.
		/// </summary>
		public void SaveData_Tick(object sender, System.EventArgs e) {


			double Value = 0;
			double Value1 = 0;
			double Value2 = 0;
			double[] SampleData = null;
			if (OpenFile == false) {
				TxtNumber = 1;
				for (int i = 1; i <= 200; i++) {
					if (File.Exists(Cnc.LookupDirs("NcFiles") + "\\MotorCounter" + i.ToString() + ".txt") == false
						&& File.Exists(Cnc.LookupDirs("NcFiles") + "\\ServoCommand" + i.ToString() + ".txt") == false
						&& File.Exists(Cnc.LookupDirs("NcFiles") + "\\MachPosition" + i.ToString() + ".txt") == false
						&& File.Exists(Cnc.LookupDirs("NcFiles") + "\\FollowingError" + i.ToString() + ".txt") == false
						&& File.Exists(Cnc.LookupDirs("NcFiles") + "\\DualAbsCounter" + i.ToString() + ".txt") == false
						&& File.Exists(Cnc.LookupDirs("NcFiles") + "\\LinearCounter" + i.ToString() + ".txt") == false) {
						TxtNumber = i;
						break;
					}
				}
				OpenFile = true;
			}
			if (m_GetDataQueue.Count > 0) {
				SampleData = m_GetDataQueue.Dequeue();
				if (SampleData != null) {
					int i;
					int Count = 0;
					for (i = 0; i < 4; i++) {


						int src = Cnc.RegistryVar[4826 + i];
						if (src >= 1 && src <= 6) {

							string TXTFileData = "";
							switch (src) {
								case 1:
									TXTFileData = Cnc.LookupDirs("NcFiles") + "\\MotorCounter" + TxtNumber.ToString() + ".txt";
									break;
								case 2:
									TXTFileData = Cnc.LookupDirs("NcFiles") + "\\ServoCommand" + TxtNumber.ToString() + ".txt";
									break;
								case 3:
									TXTFileData = Cnc.LookupDirs("NcFiles") + "\\MachPosition" + TxtNumber.ToString() + ".txt";
									break;
								case 4:
									TXTFileData = Cnc.LookupDirs("NcFiles") + "\\FollowingError" + TxtNumber.ToString() + ".txt";
									break;
								case 5:
									TXTFileData = Cnc.LookupDirs("NcFiles") + "\\DualAbsCounter" + TxtNumber.ToString() + ".txt";
									break;
								case 6:
									TXTFileData = Cnc.LookupDirs("NcFiles") + "\\LinearCounter" + TxtNumber.ToString() + ".txt";
									break;

							}
							if (TXTFileData != "") {
								StreamWriter fSampleData = new StreamWriter(TXTFileData, true);


								// The block is split into 12 equal parts of Length / 12 samples,
								// three per group, and group Count uses parts 3 × Count to 3 ×
								// Count + 2. For example, 24000 values give parts of 2000, so
								// group 1 reads indexes 6000+j, 8000+j and 10000+j. Each row holds
								// the three scaled values separated by spaces.
								for (int j = 0; j < SampleData.Length / 12; j++) {
									Value = (double)SampleData[(SampleData.Length / 12) * 3 * Count + j] / GetAxisBLURation(i, 1);
									Value1 = (double)SampleData[(SampleData.Length / 12) * 3 * Count + SampleData.Length / 12 + j] / GetAxisBLURation(i, 2);
									Value2 = (double)SampleData[(SampleData.Length / 12) * 3 * Count + SampleData.Length / 12 * 2 + j] / GetAxisBLURation(i, 3);
									string Data;
									Data = Value.ToString() + " " + Value1.ToString() + " " + Value2.ToString();
									fSampleData.WriteLine(Data);


								}
								fSampleData.Close();
								// Count advances only for sources 1–6, matching the packed groups
								// of DataAcquistionInitial, while GetAxisBLURation is given the
								// registry slot i.
								Count++;
							}


						}

					}

				}
			}
			// Finished when the queue is empty and no capture is active. OpenFile is
			// reset, so the next run picks a new file number.
			if (m_GetDataQueue.Count == 0 && m_InGetDataSerice == false) {
				SaveData.Enabled = false;
				// R900 is cleared again when writing finishes, whichever path ended the capture.
				Cnc.PLC.RRegister[900] = 0;
				m_DataAcqProgress.UpdateProgress(100);
				OpenFile = false;
			}

		}
		#endregion

		#region 畫面初始化
		/// <summary>
		/// Builds the screen at start-up. The locale and fenu XML come first, then page loads,
		/// default list values and layout. TimePositionSetting follows and fills Array_AxisName
		/// before SetAxisNameDataTypeCaption indexes it. Then come the two grids, timers and centre
		/// suggestions, and finally FileUser, the User\Oscillograph folders and the saved settings
		/// that depend on FileUser. Param[3205] equal to 1 selects the eight-button fenu file; any
		/// other value selects the five-button one.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e) {
			KeyPreview = true;
			// With KeyPreview on, the form passes keys to the same handlers as the fenu bar, so
			// the F-keys and Escape work whichever control has focus.
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(ocFenuBar1_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(ocFenuBar1_KeyUp);
			ResMap.Locale = Cnc.Param[3209];
			this.Location = new Point(0, 0);
			this.Size = new Size(800, 600);
			if (Cnc.Param[3205] == 1) {
				ocFenuBar1.NumOfButton = 8;
				ocFenuBar1.FenuXML = Res.RePath("\\Common\\BallbarFenu.xml");
			} else {
				ocFenuBar1.NumOfButton = 5;
				ocFenuBar1.FenuXML = Res.RePath("\\Common\\BallbarFenu5.xml");
			}
			panel1.Location = new Point(0, 31);
			panel1.Size = new Size(800, 470);
			panel_Compensation.Location = new Point(0, 31);
			panel_Compensation.Size = new Size(800, 470);
			panel5.Location = new Point(0, 31);
			panel5.Size = new Size(800, 470);
			Ocb_Setting.LoadPage(Res.RePath("\\Common\\AppData\\TimeSetting.xml"), true);
			Ocb_Compensation.LoadPage(Res.RePath("\\Common\\AppData\\Compensation.xml"), true);
			Ocb_Compensation.ComponentProperty["Inp_FirstMDirection.Value"] = "0";
			Ocb_Compensation.ComponentProperty["Inp_AxisName.Value"] = "0";
			AbsoluterCounter_Setting.LoadPage(Res.RePath("\\Common\\AppData\\SingleFeedbackSet.xml"), true);
			Ocb_FormUp.LoadPage(Res.RePath("\\Common\\AppData\\MainTitle.xml"), true);
			Ocb_FormDown.LoadPage(Res.RePath("\\Common\\AppData\\MainStatus.xml"), true);
			Ocb_Setting.ComponentProperty["Channel1AxisName.Value"] = "0";
			Ocb_Setting.ComponentProperty["Channel2AxisName.Value"] = "0";
			Ocb_Setting.ComponentProperty["Channel3AxisName.Value"] = "0";
			Ocb_Setting.ComponentProperty["Channel4AxisName.Value"] = "0";
			Ocb_Setting.ComponentProperty["Channel1DataType.Value"] = "0";
			Ocb_Setting.ComponentProperty["Channel2DataType.Value"] = "0";
			Ocb_Setting.ComponentProperty["Channel3DataType.Value"] = "0";
			Ocb_Setting.ComponentProperty["Channel4DataType.Value"] = "0";
			panel2.Size = new Size(800, 470);
			panel2.Location = new Point(0, 31);
			Ocb_Resolution.LoadPage(Res.RePath("\\Common\\AppData\\Resolution.xml"), true);
			Ocb_Resolution.ComponentProperty["Y1Resolution.Value"] = "0";
			Ocb_Resolution.ComponentProperty["Y2Resolution.Value"] = "0";
			Ocb_Resolution.ComponentProperty["Y3Resolution.Value"] = "0";
			Ocb_Resolution.ComponentProperty["Y4Resolution.Value"] = "0";
			Ocb_Resolution.ComponentProperty["XResolution.Value"] = "0";
			Pic_TimePosition.Location = new Point(6, 6);
			Pic_TimePosition.Size = new Size(605, 455);
			progressBar_TP.Location = new Point(616, 430);
			progressBar_TP.Size = new Size(135, 23);
			Lab_PercentTP.Location = new Point(758, 430);
			Lab_PercentTP.Size = new Size(38, 23);
			Lab_CaptureDataTP.Location = new Point(616, 400);
			Lab_CaptureDataTP.Text = ResMap.Lookup("Capture Progress");
			panel3.Size = new Size(800, 470);
			panel3.Location = new Point(0, 31);
			Ocb_BallBar.LoadPage(Res.RePath("\\Common\\AppData\\BallBarSetting.xml"), true);
			panel4.Size = new Size(800, 470);
			panel4.Location = new Point(0, 31);
			panel6.Size = new Size(800, 470);
			panel6.Location = new Point(0, 31);
			Ocb_BallBarAdjust.LoadPage(Res.RePath("\\Common\\AppData\\BallBarDisplay.xml"), true);
			Ocb_AbsoluterCounterAdjust.LoadPage(Res.RePath("\\Common\\AppData\\SingleFeedbackDisplay.xml"), true);
			Ocb_BallBarAdjust.ComponentProperty["Inp_Option.Value"] = "0";
			Ocb_BallBarAdjust.ComponentProperty["Inp_Resolution.Value"] = "2";
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Inp_Option.Value"] = "0";
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Inp_Resolution.Value"] = "2";
			progressBar_BallBar.Location = new Point(528, 420);
			progressBar_BallBar.Size = new Size(240, 23);
			progressBar_AbsoluterCounter.Location = new Point(528, 420);
			progressBar_AbsoluterCounter.Size = new Size(240, 23);
			Percent_BallBar.Location = new Point(616, 445);
			Percent_BallBar.Size = new Size(60, 23);
			Percent_AbsoluterCounter.Location = new Point(616, 445);
			Percent_AbsoluterCounter.Size = new Size(60, 23);
			Lab_CaptureDataBallBar.Text = ResMap.Lookup("Capture Progress");
			Lab_CaptureDataBallBar.Location = new Point(528, 400);
			Lab_CaptureDataAbsoluterCounter.Text = ResMap.Lookup("Capture Progress");
			Lab_CaptureDataAbsoluterCounter.Location = new Point(528, 400);
			Pic_BallBar.Location = new Point(20, 5);
			Pic_BallBar.Size = new Size(460, 460);
			Pic_AbsoluterCounter.Location = new Point(20, 5);
			Pic_AbsoluterCounter.Size = new Size(460, 460);
			Ocb_BallBar.ComponentProperty["Inp_Work_Plane.Value"] = "0";
			AbsoluterCounter_Setting.ComponentProperty["Inp_Work_Plane.Value"] = "0";
			Ocb_BallBar.ComponentProperty["Inp_Data_Source.Value"] = "0";
			TimePositionSetting();
			panel2.Visible = true;
			panel2.BringToFront();
			// Both grids are drawn into their background bitmaps once here; later redraws copy
			// them.
			OnPaint();
			Pic_TimePosition.Image = bitmap;
			OnpaintBallBar();
			Pic_BallBar.Image = BallBarbitmap;
			Pic_AbsoluterCounter.Image = BallBarbitmap;
			SetAxisNameDataTypeCaption();
			Ocb_FormUp.ComponentProperty["Lab_ScreenTitle.Caption"] = ResMap.Lookup("Oscillograph");
			Changetimer.Interval = 100;
			SetBallBarCaption();
			SetOLSCaption();
			timerDisplay.Interval = 1000;
			timerDisplay.Enabled = true;
			// R741 and R742 are read for the default plane value "0"; plane changes reread the
			// registers in the page handlers.
			xCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[741].ToString()) / 1000;
			yCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[742].ToString()) / 1000;
			OLS_xCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[741].ToString()) / 1000;
			OLS_yCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[742].ToString()) / 1000;
			//設定檔路徑: NcFiles 的上層目錄
			int ncFilesLength = Cnc.LookupDirs("NcFiles").Length;
			// Dropping the last seven characters removes the trailing "NcFiles" name, so
			// "...\NcFiles" becomes "...\", which the appended "User\..." paths rely on.
			FileUser = Cnc.LookupDirs("NcFiles").Substring(0, ncFilesLength - 7);
			if (!Directory.Exists(FileUser + "User\\Oscillograph")) {
				Directory.CreateDirectory(FileUser + "User\\Oscillograph");
			}
			if (!Directory.Exists(FileUser + "User\\Oscillograph\\TimeTXT")) {
				Directory.CreateDirectory(FileUser + "User\\Oscillograph\\TimeTXT");
			}
			if (!Directory.Exists(FileUser + "User\\Oscillograph\\PositionTXT")) {
				Directory.CreateDirectory(FileUser + "User\\Oscillograph\\PositionTXT");
			}
			if (!Directory.Exists(FileUser + "User\\Oscillograph\\BallBarTXT")) {
				Directory.CreateDirectory(FileUser + "User\\Oscillograph\\BallBarTXT");
			}
			if (!Directory.Exists(FileUser + "User\\Oscillograph\\OLScaleTXT")) {
				Directory.CreateDirectory(FileUser + "User\\Oscillograph\\OLScaleTXT");
			}
			if (File.Exists(FileUser + "User\\Oscillograph\\BallBarSaveSetting.txt")) {
				BallBarLoadSetting();
			}
			if (File.Exists(FileUser + "User\\Oscillograph\\OLSSaveSetting.txt")) {
				OLSLoadSetting();
			}
			if (File.Exists(FileUser + "User\\Oscillograph\\CompensationSaveSetting.txt")) {
				CompensationLoadSetting();
			}
			Scr_DataAcq.On_Load(this, null);
			Scr_DataAcq.Visible = false;
		}

		/// <summary>
		/// Copies the selected axis and data type captions to the resolution page. List values
		/// index Array_AxisName and Array_DataType directly, so both lists must already be built.
		/// SetUnit then reads the captions set here.
		/// </summary>
		private void SetAxisNameDataTypeCaption() {
			Ocb_Resolution.ComponentProperty["Lab_Y1AxisName.Caption"] = Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel1AxisName.Value"])].ToString();
			Ocb_Resolution.ComponentProperty["Lab_Y2AxisName.Caption"] = Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel2AxisName.Value"])].ToString();
			Ocb_Resolution.ComponentProperty["Lab_Y3AxisName.Caption"] = Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel3AxisName.Value"])].ToString();
			Ocb_Resolution.ComponentProperty["Lab_Y4AxisName.Caption"] = Array_AxisName[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel4AxisName.Value"])].ToString();
			Ocb_Resolution.ComponentProperty["Lab_Y1DataType.Caption"] = Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel1DataType.Value"])].ToString();
			Ocb_Resolution.ComponentProperty["Lab_Y2DataType.Caption"] = Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel2DataType.Value"])].ToString();
			Ocb_Resolution.ComponentProperty["Lab_Y3DataType.Caption"] = Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel3DataType.Value"])].ToString();
			Ocb_Resolution.ComponentProperty["Lab_Y4DataType.Caption"] = Array_DataType[Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel4DataType.Value"])].ToString();
			SetUnit();
		}

		//依數據種類與軸型態設定單位
		private void SetUnit() {
			// For each channel, following-error data types get "um". Otherwise "None" (value 0)
			// gets "mm/min", and an axis gets "RPM" when Param[220 + n] is non-zero for the slot n
			// whose Param[20 + n] equals the list value, else "mm/min". The search has no upper
			// bound, so it relies on such a slot existing.
			string dataType1 = Ocb_Resolution.ComponentProperty["Lab_Y1DataType.Caption"];
			if (dataType1 == "Following Error" || dataType1 == "Dual Following Error") {
				Ocb_Resolution.ComponentProperty["Lab_Y1mm.Caption"] = "um";
			} else {
				int axisValue1 = Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel1AxisName.Value"]);
				if (axisValue1 == 0) {
					Ocb_Resolution.ComponentProperty["Lab_Y1mm.Caption"] = "mm/min";
				} else {
					int axis1 = 1;
					while (Cnc.Param[20 + axis1] != axisValue1) {
						axis1++;
					}
					if (Cnc.Param[220 + axis1] != 0) {
						Ocb_Resolution.ComponentProperty["Lab_Y1mm.Caption"] = "RPM";
					} else {
						Ocb_Resolution.ComponentProperty["Lab_Y1mm.Caption"] = "mm/min";
					}
				}
			}
			string dataType2 = Ocb_Resolution.ComponentProperty["Lab_Y2DataType.Caption"];
			if (dataType2 == "Following Error" || dataType2 == "Dual Following Error") {
				Ocb_Resolution.ComponentProperty["Lab_Y2mm.Caption"] = "um";
			} else {
				int axisValue2 = Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel2AxisName.Value"]);
				if (axisValue2 == 0) {
					Ocb_Resolution.ComponentProperty["Lab_Y2mm.Caption"] = "mm/min";
				} else {
					int axis2 = 1;
					while (Cnc.Param[20 + axis2] != axisValue2) {
						axis2++;
					}
					if (Cnc.Param[220 + axis2] != 0) {
						Ocb_Resolution.ComponentProperty["Lab_Y2mm.Caption"] = "RPM";
					} else {
						Ocb_Resolution.ComponentProperty["Lab_Y2mm.Caption"] = "mm/min";
					}
				}
			}
			string dataType3 = Ocb_Resolution.ComponentProperty["Lab_Y3DataType.Caption"];
			if (dataType3 == "Following Error" || dataType3 == "Dual Following Error") {
				Ocb_Resolution.ComponentProperty["Lab_Y3mm.Caption"] = "um";
			} else {
				int axisValue3 = Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel3AxisName.Value"]);
				if (axisValue3 == 0) {
					Ocb_Resolution.ComponentProperty["Lab_Y3mm.Caption"] = "mm/min";
				} else {
					int axis3 = 1;
					while (Cnc.Param[20 + axis3] != axisValue3) {
						axis3++;
					}
					if (Cnc.Param[220 + axis3] != 0) {
						Ocb_Resolution.ComponentProperty["Lab_Y3mm.Caption"] = "RPM";
					} else {
						Ocb_Resolution.ComponentProperty["Lab_Y3mm.Caption"] = "mm/min";
					}
				}
			}
			string dataType4 = Ocb_Resolution.ComponentProperty["Lab_Y4DataType.Caption"];
			if (dataType4 == "Following Error" || dataType4 == "Dual Following Error") {
				Ocb_Resolution.ComponentProperty["Lab_Y4mm.Caption"] = "um";
			} else {
				int axisValue4 = Convert.ToInt32(Ocb_Setting.ComponentProperty["Channel4AxisName.Value"]);
				if (axisValue4 == 0) {
					Ocb_Resolution.ComponentProperty["Lab_Y4mm.Caption"] = "mm/min";
				} else {
					int axis4 = 1;
					while (Cnc.Param[20 + axis4] != axisValue4) {
						axis4++;
					}
					if (Cnc.Param[220 + axis4] != 0) {
						Ocb_Resolution.ComponentProperty["Lab_Y4mm.Caption"] = "RPM";
					} else {
						Ocb_Resolution.ComponentProperty["Lab_Y4mm.Caption"] = "mm/min";
					}
				}
			}
		}

		/// <summary>
		/// Fills the ball-bar result page from the settings page: timebase, the both-directions
		/// option, radius, feedrate, and the plane and source captions.
		/// </summary>
		private void SetBallBarCaption() {
			Ocb_BallBarAdjust.ComponentProperty["Lab_Sampletime.Caption"] = m_DataAcquisition.Timebase.ToString();
			Ocb_BallBarAdjust.ComponentProperty["Inp_Option.Value"] = "0";
			Ocb_BallBarAdjust.ComponentProperty["Lab_RadiusText.Caption"] = Ocb_BallBar.ComponentProperty["Inp_Radius.Value"];
			Ocb_BallBarAdjust.ComponentProperty["Lab_FeedrateText.Caption"] = Ocb_BallBar.ComponentProperty["Inp_Feedrate.Value"];
			Ocb_BallBarAdjust.ComponentProperty["Lab_WorkPlaneText.Caption"] = m_AcquisitionLoadandSave.Work_PlaneChangeToCaption(Ocb_BallBar.ComponentProperty["Inp_Work_Plane.Value"]);
			Ocb_BallBarAdjust.ComponentProperty["Lab_DataSourceText.Caption"] = m_AcquisitionLoadandSave.Data_SourceChangeToCaption(Ocb_BallBar.ComponentProperty["Inp_Data_Source.Value"]);
		}

		/// <summary>
		/// Fills the absolute-counter result page from its settings page.
		/// </summary>
		private void SetOLSCaption() {
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_RadiusText.Caption"] = AbsoluterCounter_Setting.ComponentProperty["Inp_Radius.Value"];
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_FeedrateText.Caption"] = AbsoluterCounter_Setting.ComponentProperty["Inp_Feedrate.Value"];
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_WorkPlaneText.Caption"] = m_AcquisitionLoadandSave.Work_PlaneChangeToCaption(AbsoluterCounter_Setting.ComponentProperty["Inp_Work_Plane.Value"]);
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_DataSourceText.Caption"] = m_AcquisitionLoadandSave.Work_PlaneChangeToCaption(AbsoluterCounter_Setting.ComponentProperty["Inp_Work_Plane.Value"]);
		}

		//建立軸名稱清單與數據種類清單
		private void TimePositionSetting() {
			// Builds the axis list from machine parameters and shares it with CLoadandSave. For
			// each slot 1–16 with Param[20 + slot] above 0, the code in Param[320 + slot] (less
			// 10000 if it is in 10100–10999) must be 100–999. The hundreds digit picks a letter
			// from "XYZABCUVW" and a non-zero remainder is appended, so 102 gives "X2" and 10300
			// gives "Z". Accepted axes get list values 1, 2, … in slot order, and out-of-range
			// codes show a message and are skipped.
			string listItems;
			string axisLetters = "XYZABCUVW";
			string axisName = "";
			int count = 0;
			Array_AxisName.Clear();
			Array_DataType.Clear();
			listItems = "<ListItems><Item><ItemCaption>None";
			Array_AxisName.Add("None");
			listItems += "</ItemCaption><ItemValue>0</ItemValue></Item>";
			for (int axis = 1; axis <= 16; axis++) {
				if (Cnc.Param[21 + axis - 1] > 0) {
					int axisCode = Cnc.Param[321 + axis - 1];
					if (axisCode >= 10100 && axisCode <= 10999) {
						axisCode -= 10000;
					}
					if (axisCode >= 100 && axisCode <= 999) {
						int letter = axisCode / 100;
						if (letter != 0) {
							axisName = axisLetters.Substring(letter - 1, 1);
						}
						int number = axisCode % 100;
						if (number != 0) {
							axisName += number.ToString();
						}
						Array_AxisName.Add(axisName);
						m_AxisName[count] = axisName;
						m_AxisNumber[count] = axis;
						count++;
						listItems += "<Item><ItemCaption>" + axisName + "</ItemCaption><ItemValue>" + count.ToString() + "</ItemValue></Item>";
					} else {
						MessageBox.Show(ResMap.Lookup("Please write the right number in Param[321]‵Param[340]"));
					}
				}
			}
			listItems += "</ListItems>";
			Ocb_Setting.ComponentProperty["Channel1AxisName.ListItems"] = listItems;
			Ocb_Setting.ComponentProperty["Channel2AxisName.ListItems"] = listItems;
			Ocb_Setting.ComponentProperty["Channel3AxisName.ListItems"] = listItems;
			Ocb_Setting.ComponentProperty["Channel4AxisName.ListItems"] = listItems;
			Ocb_Setting.ComponentProperty["Lab_TimeBase.Caption"] = Convert.ToString(m_DataAcquisition.Timebase);
			Ocb_BallBar.ComponentProperty["Lab_TimeBase.Caption"] = Convert.ToString(m_DataAcquisition.Timebase);
			AbsoluterCounter_Setting.ComponentProperty["Lab_TimeBase.Caption"] = Convert.ToString(m_DataAcquisition.Timebase);
			Ocb_Resolution.ComponentProperty["Lab_TimeBase.Caption"] = Convert.ToString(m_DataAcquisition.Timebase);
			Ocb_BallBarAdjust.ComponentProperty["Lab_Sampletime.Caption"] = Convert.ToString(m_DataAcquisition.Timebase);
			m_AcquisitionLoadandSave.Array_AxisName = Array_AxisName;
			// The four data types are appended in the order that list values 0–3 follow in
			// ChannelDataTypeTest.
			Array_DataType.Add("Command Velocity");
			Array_DataType.Add("Feedback Velocity");
			Array_DataType.Add("Dual Feedback Velocity");
			Array_DataType.Add("Following Error");
			m_AcquisitionLoadandSave.Array_DataType = Array_DataType;
		}
		#endregion

		#region 真圓度補償
		/// <summary>
		/// Starts the G0300 compensation macro with the page values. The CNC must be idle and five
		/// fields filled; the values are saved first, and the limits and length are multiplied by
		/// 1000. The axis name is matched against m_AxisName to get its slot number, and the
		/// previous Com_AxisName stays if none matches. Example: limits 1 and 2, direction 0, feed
		/// 500, axis slot 1, length 100 and source 2 give "G0300 A1000B2000D0F500M1P100000Q2". The
		/// block runs only when FileUser\Macro\G0300 exists.
		/// </summary>
		private void Compensation_Compute() {
			if (Cnc.State.CncStatus == Cnc.ECncStatus.Idle) {
				if (Ocb_Compensation.ComponentProperty["Inp_Positivelimit.Value"] != "" && Ocb_Compensation.ComponentProperty["Inp_Negativelimit.Value"] != "" &&
					Ocb_Compensation.ComponentProperty["Inp_MeasureFeedrate.Value"] != "" && Ocb_Compensation.ComponentProperty["Inp_Length.Value"] != "" &&
					Ocb_Compensation.ComponentProperty["Inp_OLS.Value"] != "") {
					CompensationSaveSetting();
					Com_Positivelimit = Convert.ToDouble(Ocb_Compensation.ComponentProperty["Inp_Positivelimit.Value"]) * 1000;
					Com_Negativelimit = Convert.ToDouble(Ocb_Compensation.ComponentProperty["Inp_Negativelimit.Value"]) * 1000;
					Com_Direction = Convert.ToInt32(Ocb_Compensation.ComponentProperty["Inp_FirstMDirection.Value"]);
					Com_MeasureFeedrate = Convert.ToInt32(Ocb_Compensation.ComponentProperty["Inp_MeasureFeedrate.Value"]);
					for (int i = 0; i < 20; i++) {
						if (m_AcquisitionLoadandSave.AxisNameChangeToCaption(Ocb_Compensation.ComponentProperty["Inp_AxisName.Value"]) == m_AxisName[i]) {
							Com_AxisName = m_AxisNumber[i];
							break;
						}
					}
					Com_Length = Convert.ToDouble(Ocb_Compensation.ComponentProperty["Inp_Length.Value"]) * 1000;
					Com_OLS_Source = Convert.ToInt32(Ocb_Compensation.ComponentProperty["Inp_OLS.Value"]);
					string program = "G0300 A" + Com_Positivelimit.ToString() + "B" + Com_Negativelimit.ToString() + "D" + Com_Direction.ToString()
						+ "F" + Com_MeasureFeedrate.ToString() + "M" + Com_AxisName.ToString() + "P" + Com_Length.ToString() + "Q" + Com_OLS_Source.ToString();
					if (File.Exists(FileUser + "Macro\\G0300")) {
						Cnc.ExecuteBlocks(program);
					} else {
						MessageBox.Show(ResMap.Lookup("G0300 isn't exit"));
					}
				} else {
					MessageBox.Show(ResMap.Lookup("Please set it first!"));
				}
			} else {
				MessageBox.Show(ResMap.Lookup("Please turn off the machining first!"));
			}
		}
		#endregion

		#region 檔案載入
		/// <summary>
		/// Opens a file picker in the data folder of the current mode and hands the chosen file to
		/// Fileload. With no mode selected, the dialog keeps its default folder.
		/// </summary>
		private void OpenDialog() {
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "txt files(*.txt)|*.txt";
			if (time_analysis) {
				ofd.InitialDirectory = FileUser + "User\\Oscillograph\\TimeTXT";
			} else if (position_analysis) {
				ofd.InitialDirectory = FileUser + "User\\Oscillograph\\PositionTXT";
			} else if (ElectroicBallBar) {
				ofd.InitialDirectory = FileUser + "User\\Oscillograph\\BallBarTXT";
			} else if (AbsoluterCounterBallBar) {
				ofd.InitialDirectory = FileUser + "User\\Oscillograph\\OLScaleTXT";
			}
			if (ofd.ShowDialog() == DialogResult.OK) {
				string fileName = ofd.FileName;
				Fileload(fileName);
			}
		}

		/// <summary>
		/// Loads a data file into the current mode and redraws. For time and position, it clears,
		/// loads into m_SampleData (the loader also sets m_DataLength and position_analysis by
		/// reference), and DataAcquisitionInit recomputes the function IDs, channel count and
		/// m_DataLength from the page values before the curves are computed. For the roundness
		/// modes, the loader fills channel5–channel8 directly, and the plane caption is rebuilt so
		/// BallBar or OLS can label the axes before painting.
		/// </summary>
		private void Fileload(string fileName) {
			if (time_analysis || position_analysis) {
				Clear();
				m_SampleData = m_AcquisitionLoadandSave.DataAcquisitionLoadFile(fileName, Ocb_Setting, Ocb_Resolution, ref m_DataLength, ref position_analysis);
				DataAcquisitionInit();
				SetAxisNameDataTypeCaption();
				Sampledata_Compute();
				panel2.BringToFront();
				Ocb_Resolution.SetFocusFirst();
				Pic_TimePositionRefresh();
				return;
			}
			if (ElectroicBallBar) {
				m_AcquisitionLoadandSave.DataAcquisitionBallBarLoadFile(fileName, Ocb_BallBar, Ocb_BallBarAdjust, channel5, channel6, channel7, channel8, ref m_DataLength);
				m_AcquisitionLoadandSave.DataLength = m_DataLength;
				m_Work_Plane = m_AcquisitionLoadandSave.Work_PlaneChangeToCaption(Ocb_BallBar.ComponentProperty["Inp_Work_Plane.Value"]);
				m_Data_Source = m_AcquisitionLoadandSave.Data_SourceChangeToCaption(Ocb_BallBar.ComponentProperty["Inp_Data_Source.Value"]);
				float radius = Convert.ToSingle(Ocb_BallBar.ComponentProperty["Inp_Radius.Value"]);
				Ocb_BallBarAdjust.ComponentProperty["Lab_RadiusText.Value"] = radius.ToString();
				panel4.BringToFront();
				Ocb_BallBarAdjust.SetFocusFirst();
				BallBar();
				BallBarPaint(true, true);
				SetBallBarCaption();
				Pic_BallBar.Image = BallBarcurBitmap;
				return;
			}
			if (AbsoluterCounterBallBar) {
				m_AcquisitionLoadandSave.DataAcquisitionOLSLoadFile(fileName, AbsoluterCounter_Setting, Ocb_AbsoluterCounterAdjust, channel5, channel6, channel7, channel8, ref m_DataLength);
				m_AcquisitionLoadandSave.DataLength = m_DataLength;
				m_OLS_Work_Plane = m_AcquisitionLoadandSave.Work_PlaneChangeToCaption(AbsoluterCounter_Setting.ComponentProperty["Inp_Work_Plane.Value"]);
				float radius = Convert.ToSingle(AbsoluterCounter_Setting.ComponentProperty["Inp_Radius.Value"]);
				Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_RadiusText.Value"] = radius.ToString();
				panel6.BringToFront();
				Ocb_AbsoluterCounterAdjust.SetFocusFirst();
				OLS();
				OLSPaint(true, true);
				SetOLSCaption();
				Pic_AbsoluterCounter.Image = OLScurBitmap;
			}
		}
		#endregion

		#region 按鍵處理
		/// <summary>
		/// Ignores every key except Escape and F1–F12. The rest are forwarded to the fenu bar, and
		/// F1, F2, F7 and F8 also set the flags Changetimer_Tick reads.
		/// </summary>
		private void ocFenuBar1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode != Keys.Escape && (e.KeyCode < Keys.F1 || e.KeyCode > Keys.F12)) {
				return;
			}
			ocFenuBar1.SendKeyDown(e.KeyCode);
			if (e.KeyCode == Keys.F7) {
				KeyPressF7 = true;
			}
			if (e.KeyCode == Keys.F8) {
				KeyPressF8 = true;
			}
			if (e.KeyCode == Keys.F1) {
				KeyPressF1 = true;
			}
			if (e.KeyCode == Keys.F2) {
				KeyPressF2 = true;
			}
		}

		/// <summary>
		/// Mirror of the key-down handler: clearing the flags on release stops the repeated
		/// panning.
		/// </summary>
		private void ocFenuBar1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode != Keys.Escape && (e.KeyCode < Keys.F1 || e.KeyCode > Keys.F12)) {
				return;
			}
			ocFenuBar1.SendKeyUp(e.KeyCode);
			if (e.KeyCode == Keys.F7) {
				KeyPressF7 = false;
			}
			if (e.KeyCode == Keys.F8) {
				KeyPressF8 = false;
			}
			if (e.KeyCode == Keys.F1) {
				KeyPressF1 = false;
			}
			if (e.KeyCode == Keys.F2) {
				KeyPressF2 = false;
			}
		}
		#endregion

		#region 時間位置波形
		/// <summary>
		/// Restores the automatic X resolution and a zero X offset, and for each channel with data
		/// its automatic Y resolution and offsets. The page shows the restored values before the
		/// redraw.
		/// </summary>
		private void TimePositionFull() {
			XResolutionValue = XResolutionValueBest;
			XDeflection = 0;
			if (channel1.Count != 0) {
				XDeflectionY1 = 0;
				Y1ResolutionValue = Y1ResolutionValueBest;
				Y1Deflection = 0;
			}
			if (channel2.Count != 0) {
				XDeflectionY2 = 0;
				Y2ResolutionValue = Y2ResolutionValueBest;
				Y2Deflection = 0;
			}
			if (channel3.Count != 0) {
				XDeflectionY3 = 0;
				Y3ResolutionValue = Y3ResolutionValueBest;
				Y3Deflection = 0;
			}
			if (channel4.Count != 0) {
				XDeflectionY4 = 0;
				Y4ResolutionValue = Y4ResolutionValueBest;
				Y4Deflection = 0;
			}
			Ocb_Resolution.ComponentProperty["XResolution.Value"] = m_AcquisitionLoadandSave.XResolutionChangeToValue(XResolutionValue);
			Ocb_Resolution.ComponentProperty["Y1Resolution.Value"] = m_AcquisitionLoadandSave.ResolutionChangeToValue(Y1ResolutionValue);
			Ocb_Resolution.ComponentProperty["Y2Resolution.Value"] = m_AcquisitionLoadandSave.ResolutionChangeToValue(Y2ResolutionValue);
			Ocb_Resolution.ComponentProperty["Y3Resolution.Value"] = m_AcquisitionLoadandSave.ResolutionChangeToValue(Y3ResolutionValue);
			Ocb_Resolution.ComponentProperty["Y4Resolution.Value"] = m_AcquisitionLoadandSave.ResolutionChangeToValue(Y4ResolutionValue);
			Pic_TimePositionRefresh();
		}

		/// <summary>
		/// Every redraw rebuilds curBitmap completely and assigns it to the picture again.
		/// </summary>
		private void Pic_TimePositionRefresh() {
			painttime_position();
			Pic_TimePosition.Image = curBitmap;
		}
		#endregion

		#region 圓度量測
		//OLS量測程式與取樣設定
		private void OLScapture() {
			// Builds and starts the absolute-counter measurement. The program positions in machine
			// coordinates (G90 G53) at the centre, backs off one radius along the first axis,
			// contains G10 L1000 P900 R1, then runs two full clockwise and two counter-clockwise
			// circles in the chosen plane. Example for XY, centre (100, 50), radius 20, feed 500:
			// "%@MARCO\nG90 G53 X100.Y50.;G91 G01 X-20.Y0.;G10 L1000 P900 R1; G17 G02
			// I20.F500.;I20.F500.;G03 I20.F500.;I20.F500.;M30;".
			string planeCode = "";
			string arcAxis = "";
			string program = "";
			double centerX = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_x_coordinate.Value"]);
			double centerY = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_y_coordinate.Value"]);
			float radius = Convert.ToSingle(AbsoluterCounter_Setting.ComponentProperty["Inp_Radius.Value"]);
			float feedrate = Convert.ToSingle(AbsoluterCounter_Setting.ComponentProperty["Inp_Feedrate.Value"]);
			// The two source numbers are used directly as the acquisition arguments, with function
			// 1 for both channels.
			m_OLS_XSource = Convert.ToInt32(AbsoluterCounter_Setting.ComponentProperty["Inp_X_coordinateSource.Value"]);
			m_OLS_YSource = Convert.ToInt32(AbsoluterCounter_Setting.ComponentProperty["Inp_Y_coordinateSource.Value"]);
			m_OLS_Work_Plane = AbsoluterCounter_Setting.ComponentProperty["Inp_Work_Plane.Value"];
			m_OLS_Work_Plane = m_AcquisitionLoadandSave.Work_PlaneChangeToCaption(m_OLS_Work_Plane);
			switch (m_OLS_Work_Plane) {
				case "XY":
					planeCode = " G17 ";
					arcAxis = "I";
					break;
				case "YZ":
					planeCode = " G19 ";
					arcAxis = "J";
					break;
				case "ZX":
					planeCode = " G18 ";
					arcAxis = "K";
					break;
			}
			string firstAxis = m_OLS_Work_Plane.Substring(0, 1);
			string secondAxis = m_OLS_Work_Plane.Substring(1, 1);
			string feedText = feedrate.ToString();
			string radiusText = radius.ToString();
			program = "%@MARCO\nG90 G53 " + firstAxis + CoordText(centerX) + secondAxis + CoordText(centerY) + ";G91 G01 "
				+ firstAxis + "-" + radiusText + "." + secondAxis + "0.;G10 L1000 P900 R1;" + planeCode
				+ "G02 " + arcAxis + radiusText + ".F" + feedText + ".;" + arcAxis + radiusText + ".F" + feedText
				+ ".;G03 " + arcAxis + radiusText + ".F" + feedText + ".;" + arcAxis + radiusText + ".F" + feedText + ".;M30;";
			m_FuncID[0] = 1;
			m_nArgument[0] = m_OLS_XSource;
			m_FuncID[1] = 1;
			m_nArgument[1] = m_OLS_YSource;
			m_AcqSampleTime = m_DataAcquisition.Timebase;
			// Sample count for four revolutions: 4 × 2πr × 60 × 10^6 / (feed × sample time). When
			// that exceeds 5000, the sample time is raised to the next multiple of Timebase above
			// the exact value for 5000 samples, even when it is already a multiple. Example: r =
			// 20, feed 500 and Timebase 1000 give 60318 samples; the exact time 12063 becomes
			// 13000, giving 4639 samples.
			double circumference = 2f * radius * Math.PI;
			m_DataLength = (int)(4d * circumference * 60d * 1e6 / (feedrate * m_AcqSampleTime));
			if (m_DataLength > 5000) {
				m_DataLength = 5000;
				int sampleTime = (int)(4d * circumference * 60d * 1e6 / (feedrate * m_DataLength));
				m_AcqSampleTime = (sampleTime / m_DataAcquisition.Timebase + 1) * m_DataAcquisition.Timebase;
				m_DataLength = (int)(4d * circumference * 60d * 1e6 / (feedrate * m_AcqSampleTime));
			}
			m_AcquisitionLoadandSave.AcqSampleTime = m_AcqSampleTime;
			m_AcquisitionLoadandSave.DataLength = m_DataLength;
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_Sampletime.Caption"] = m_AcqSampleTime.ToString();
			m_DataAcquisition.SampleTime = m_AcqSampleTime;
			m_DataAcquisition.Init(m_FuncID, m_nArgument, m_DataLength);
			OLS_Time.Interval = 100;
			OLS_Time.Enabled = true;
			// The timer is already running when the program is sent, so the tick handler sees the
			// machining state from its start.
			Cnc.ExecuteBlocks(program);
		}

		//電子球桿量測程式與取樣設定
		private void BallBarcapture() {
			// Builds and starts the ball-bar measurement with the same program layout and
			// sample-count rule as OLScapture. The axes and function IDs come from
			// CircleDataAcquisition, and Init receives an extra argument of 1024.
			float radius = Convert.ToSingle(Ocb_BallBar.ComponentProperty["Inp_Radius.Value"]);
			float feedrate = Convert.ToSingle(Ocb_BallBar.ComponentProperty["Inp_Feedrate.Value"]);
			m_Data_Source = m_AcquisitionLoadandSave.Data_SourceChangeToCaption(Ocb_BallBar.ComponentProperty["Inp_Data_Source.Value"]);
			m_Work_Plane = Ocb_BallBar.ComponentProperty["Inp_Work_Plane.Value"];
			m_Work_Plane = m_AcquisitionLoadandSave.Work_PlaneChangeToCaption(m_Work_Plane);
			string planeCode = "";
			string arcAxis = "";
			string program = "";
			double centerX = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_x_coordinate.Value"]);
			double centerY = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_y_coordinate.Value"]);
			string feedText = feedrate.ToString().Trim();
			string radiusText = radius.ToString().Trim();
			switch (m_Work_Plane) {
				case "XY":
					planeCode = " G17 ";
					arcAxis = "I";
					break;
				case "YZ":
					planeCode = " G19 ";
					arcAxis = "J";
					break;
				case "ZX":
					planeCode = " G18 ";
					arcAxis = "K";
					break;
			}
			string firstAxis = m_Work_Plane.Substring(0, 1);
			string secondAxis = m_Work_Plane.Substring(1, 1);
			program = "%@MARCO\nG90 G53 " + firstAxis + CoordText(centerX) + secondAxis + CoordText(centerY) + ";G91 G01 "
				+ firstAxis + "-" + radiusText + "." + secondAxis + "0.;G10 L1000 P900 R1;" + planeCode
				+ "G02 " + arcAxis + radiusText + ".F" + feedText + ".;" + arcAxis + radiusText + ".F" + feedText
				+ ".;G03 " + arcAxis + radiusText + ".F" + feedText + ".;" + arcAxis + radiusText + ".F" + feedText + ".;M30;";
			// CircleDataAcquisition needs m_Work_Plane and m_Data_Source, which were set just
			// above.
			CircleDataAcquisition();
			m_AcqSampleTime = m_DataAcquisition.Timebase;
			m_DataAcquisition.SampleTime = m_AcqSampleTime;
			double circumference = 2f * radius * Math.PI;
			m_DataLength = (int)(4d * circumference * 60d * 1e6 / (feedrate * m_AcqSampleTime));
			if (m_DataLength > 5000) {
				m_DataLength = 5000;
				int sampleTime = (int)(4d * circumference * 60d * 1e6 / (feedrate * m_DataLength));
				m_AcqSampleTime = (sampleTime / m_DataAcquisition.Timebase + 1) * m_DataAcquisition.Timebase;
				m_DataLength = (int)(4d * circumference * 60d * 1e6 / (feedrate * m_AcqSampleTime));
			}
			Ocb_BallBarAdjust.ComponentProperty["Lab_Sampletime.Caption"] = m_AcqSampleTime.ToString();
			m_AcquisitionLoadandSave.AcqSampleTime = m_AcqSampleTime;
			m_AcquisitionLoadandSave.DataLength = m_DataLength;
			m_DataAcquisition.SampleTime = m_AcqSampleTime;
			m_DataAcquisition.Init(m_FuncID, m_nArgument, m_DataLength, 1024);
			Circletime.Interval = 100;
			Circletime.Enabled = true;
			Cnc.ExecuteBlocks(program);
		}

		//依工作平面設定取樣軸與取樣種類
		private void CircleDataAcquisition() {
			// Looks up the two plane letters in m_AxisName by exact name, so an axis captioned
			// "X2" does not match "X"; a letter with no match leaves the previous argument in
			// place. Function 1 is used when the source caption is "AbsoluterCounter", and 5
			// otherwise. An empty plane leaves both arrays unchanged.
			if (m_Work_Plane != "") {
				string firstAxis = m_Work_Plane.Substring(0, 1);
				string secondAxis = m_Work_Plane.Substring(1, 1);
				for (int i = 0; i < 20; i++) {
					if (m_AxisName[i] == firstAxis) {
						m_nArgument[0] = m_AxisNumber[i];
					} else if (m_AxisName[i] == secondAxis) {
						m_nArgument[1] = m_AxisNumber[i];
					}
				}
				if (m_Data_Source == "AbsoluterCounter") {
					m_FuncID[0] = 1;
					m_FuncID[1] = 1;
					return;
				}
				m_FuncID[0] = 5;
				m_FuncID[1] = 5;
			}
		}

		//OLS真圓度計算
		private void OLS() {
			// Computes absolute-counter roundness from channel5–channel8, with the centre and
			// radius multiplied by 1000 to match the samples. For each direction it averages the
			// distances from the centre and reports the maximum and minimum relative to that mean,
			// their difference as the roundness, and the mean minus the nominal radius. Each
			// distance minus its mean goes to OLS_Rerr, clockwise first. Both directions must hold
			// data, as the capture and load paths provide.
			double centerX = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_x_coordinate.Value"]) * 1000;
			double centerY = Convert.ToDouble(AbsoluterCounter_Setting.ComponentProperty["Inp_y_coordinate.Value"]) * 1000;
			float radius = Convert.ToSingle(AbsoluterCounter_Setting.ComponentProperty["Inp_Radius.Value"]) * 1000;
			double cwMax = 0;
			double cwMin;
			double ccwMax = 0;
			double ccwMin;
			// X and Y become the axis labels drawn by the paint method, e.g. "Z+" and "X+" for the
			// ZX plane.
			X = m_OLS_Work_Plane.Substring(0, 1) + "+";
			Y = m_OLS_Work_Plane.Substring(1, 1) + "+";
			ArrayList radii = new ArrayList();
			OLS_Rerr.Clear();
			double cwAverage = 0;
			double ccwAverage = 0;
			double cwStart = Convert.ToDouble(channel5[0]) - centerX;
			// The minimum is seeded from √2 × |first-axis offset| of the first sample, then
			// lowered by the loop.
			cwMin = Math.Sqrt(cwStart * cwStart + cwStart * cwStart);
			for (int i = 0; i < channel5.Count; i++) {
				double dx = Convert.ToDouble(channel5[i]) - centerX;
				double dy = Convert.ToDouble(channel7[i]) - centerY;
				double r = Math.Sqrt(dx * dx + dy * dy);
				cwMax = cwMax > r ? cwMax : r;
				cwMin = cwMin < r ? cwMin : r;
				cwAverage += r;
				radii.Add(r);
			}
			cwAverage /= channel5.Count;
			cwMax -= cwAverage;
			cwMin -= cwAverage;
			double cwRoundness = cwMax - cwMin;
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_CWMaximumText.Caption"] = cwMax.ToString("0.000");
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_CWMinimumText.Caption"] = cwMin.ToString("0.000");
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_CWNonRoundnessText.Caption"] = cwRoundness.ToString("0.000");
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_ClockText.Caption"] = (cwAverage - radius).ToString("0.000");
			for (int i = 0; i < radii.Count; i++) {
				OLS_Rerr.Add(Convert.ToDouble(radii[i]) - cwAverage);
			}
			radii.Clear();
			double ccwStart = Convert.ToDouble(channel6[0]) - centerX;
			ccwMin = Math.Sqrt(ccwStart * ccwStart + ccwStart * ccwStart);
			for (int i = 0; i < channel6.Count; i++) {
				double dx = Convert.ToDouble(channel6[i]) - centerX;
				double dy = Convert.ToDouble(channel8[i]) - centerY;
				double r = Math.Sqrt(dx * dx + dy * dy);
				ccwMax = ccwMax > r ? ccwMax : r;
				ccwMin = ccwMin < r ? ccwMin : r;
				ccwAverage += r;
				radii.Add(r);
			}
			ccwAverage /= channel6.Count;
			ccwMax -= ccwAverage;
			ccwMin -= ccwAverage;
			double ccwRoundness = ccwMax - ccwMin;
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_CCWMaximumText.Caption"] = ccwMax.ToString("0.000");
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_CCWMinimumText.Caption"] = ccwMin.ToString("0.000");
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_CCWNonRoundnessText.Caption"] = ccwRoundness.ToString("0.000");
			Ocb_AbsoluterCounterAdjust.ComponentProperty["Lab_CountClockText.Caption"] = (ccwAverage - radius).ToString("0.000");
			// Only the counter-clockwise errors feed maxError, which picks the display resolution.
			double maxError = -1e20;
			for (int i = 0; i < radii.Count; i++) {
				double error = Convert.ToDouble(radii[i]) - ccwAverage;
				OLS_Rerr.Add(error);
				maxError = error > maxError ? error : maxError;
			}
			// The first resolution with maxError / resolution below 5 is chosen, keeping the
			// largest error within the five outer tick rings. For example, maxError 7.3 fails 0.1,
			// 0.2 and 1 and gives 2. If none qualifies, the current resolution is kept.
			float[] resolutions = new float[] { 0.1f, 0.2f, 1f, 2f, 10f, 20f, 50f, 100f, 200f, 500f, 1000f };
			for (int i = 0; i < resolutions.Length; i++) {
				if (maxError / resolutions[i] < 5) {
					m_ResolutionOLS = resolutions[i];
					m_ResolutionOLSBest = m_ResolutionOLS;
					Ocb_AbsoluterCounterAdjust.ComponentProperty["Inp_Resolution.Value"] = m_AcquisitionLoadandSave.ChangeToBallBarResolutionValue(m_ResolutionOLS.ToString());
					return;
				}
			}
		}

		//電子球桿真圓度計算
		private void BallBar() {
			// Same computation as OLS, for the ball-bar page; it writes Rerr and
			// m_ResolutionBallBar.
			double centerX = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_x_coordinate.Value"]) * 1000;
			double centerY = Convert.ToDouble(Ocb_BallBar.ComponentProperty["Inp_y_coordinate.Value"]) * 1000;
			float radius = Convert.ToSingle(Ocb_BallBar.ComponentProperty["Inp_Radius.Value"]) * 1000;
			double cwMax = 0;
			double cwMin;
			double ccwMax = 0;
			double ccwMin;
			X = m_Work_Plane.Substring(0, 1) + "+";
			Y = m_Work_Plane.Substring(1, 1) + "+";
			ArrayList radii = new ArrayList();
			Rerr.Clear();
			double cwAverage = 0;
			double ccwAverage = 0;
			double cwStart = Convert.ToDouble(channel5[0]) - centerX;
			cwMin = Math.Sqrt(cwStart * cwStart + cwStart * cwStart);
			for (int i = 0; i < channel5.Count; i++) {
				double dx = Convert.ToDouble(channel5[i]) - centerX;
				double dy = Convert.ToDouble(channel7[i]) - centerY;
				double r = Math.Sqrt(dx * dx + dy * dy);
				cwMax = cwMax > r ? cwMax : r;
				cwMin = cwMin < r ? cwMin : r;
				cwAverage += r;
				radii.Add(r);
			}
			cwAverage /= channel5.Count;
			cwMax -= cwAverage;
			cwMin -= cwAverage;
			double cwRoundness = cwMax - cwMin;
			Ocb_BallBarAdjust.ComponentProperty["Lab_CWMaximumText.Caption"] = cwMax.ToString("0.000");
			Ocb_BallBarAdjust.ComponentProperty["Lab_CWMinimumText.Caption"] = cwMin.ToString("0.000");
			Ocb_BallBarAdjust.ComponentProperty["Lab_CWNonRoundnessText.Caption"] = cwRoundness.ToString("0.000");
			Ocb_BallBarAdjust.ComponentProperty["Lab_ClockText.Caption"] = (cwAverage - radius).ToString("0.000");
			for (int i = 0; i < radii.Count; i++) {
				Rerr.Add(Convert.ToDouble(radii[i]) - cwAverage);
			}
			radii.Clear();
			double ccwStart = Convert.ToDouble(channel6[0]) - centerX;
			ccwMin = Math.Sqrt(ccwStart * ccwStart + ccwStart * ccwStart);
			for (int i = 0; i < channel6.Count; i++) {
				double dx = Convert.ToDouble(channel6[i]) - centerX;
				double dy = Convert.ToDouble(channel8[i]) - centerY;
				double r = Math.Sqrt(dx * dx + dy * dy);
				ccwMax = ccwMax > r ? ccwMax : r;
				ccwMin = ccwMin < r ? ccwMin : r;
				ccwAverage += r;
				radii.Add(r);
			}
			ccwAverage /= channel6.Count;
			ccwMax -= ccwAverage;
			ccwMin -= ccwAverage;
			double ccwRoundness = ccwMax - ccwMin;
			Ocb_BallBarAdjust.ComponentProperty["Lab_CCWMaximumText.Caption"] = ccwMax.ToString("0.000");
			Ocb_BallBarAdjust.ComponentProperty["Lab_CCWMinimumText.Caption"] = ccwMin.ToString("0.000");
			Ocb_BallBarAdjust.ComponentProperty["Lab_CCWNonRoundnessText.Caption"] = ccwRoundness.ToString("0.000");
			Ocb_BallBarAdjust.ComponentProperty["Lab_CountClockText.Caption"] = (ccwAverage - radius).ToString("0.000");
			double maxError = -1e20;
			for (int i = 0; i < radii.Count; i++) {
				double error = Convert.ToDouble(radii[i]) - ccwAverage;
				Rerr.Add(error);
				maxError = error > maxError ? error : maxError;
			}
			float[] resolutions = new float[] { 0.1f, 0.2f, 1f, 2f, 10f, 20f, 50f, 100f, 200f, 500f, 1000f };
			for (int i = 0; i < resolutions.Length; i++) {
				if (maxError / resolutions[i] < 5) {
					m_ResolutionBallBar = resolutions[i];
					m_ResolutionBallBarBest = m_ResolutionBallBar;
					Ocb_BallBarAdjust.ComponentProperty["Inp_Resolution.Value"] = m_AcquisitionLoadandSave.ChangeToBallBarResolutionValue(m_ResolutionBallBar.ToString());
					return;
				}
			}
		}

		//座標值文字，必定含小數點
		private static string CoordText(double value) {
			// For example, 100 becomes "100." and 12.5 stays "12.5".
			string text = value.ToString().Trim();
			return text.IndexOf('.') >= 0 ? text : text + ".";
		}

		//計算點相對於中心的角度(弧度)
		private double JudgeAngle(double x, double y) {
			// The result lies in (−π/2, 3π/2]: atan for positive x, atan + π for negative x, and
			// fixed values on the axes. For example, (1, −1) gives −π/4, (−1, −1) gives 5π/4, and
			// the centre (0, 0) gives 0.
			double angle = 0;
			if (x == 0 && y > 0) {
				angle = Math.PI / 2;
			} else if (x == 0 && y < 0) {
				angle = 3 * Math.PI / 2;
			} else if (x < 0 && y == 0) {
				angle = Math.PI;
			} else if (x < 0 && y != 0) {
				angle = Math.Atan(y / x) + Math.PI;
			} else if (x > 0) {
				angle = Math.Atan(y / x);
			}
			return angle;
		}
		#endregion

		#region 取樣設定
		/// <summary>
		/// Returns true when every non-None channel has the same axis list value, comparing
		/// neighbours in turn. With zero or one channel selected it returns true.
		/// </summary>
		private bool judgeAxisName() {
			bool sameAxis = true;
			string[] axisValues = new string[4];
			axisValues[0] = Ocb_Setting.ComponentProperty["Channel1AxisName.Value"];
			axisValues[1] = Ocb_Setting.ComponentProperty["Channel2AxisName.Value"];
			axisValues[2] = Ocb_Setting.ComponentProperty["Channel3AxisName.Value"];
			axisValues[3] = Ocb_Setting.ComponentProperty["Channel4AxisName.Value"];
			ArrayList usedAxes = new ArrayList();
			for (int i = 0; i < 4; i++) {
				if (axisValues[i] != "0") {
					usedAxes.Add(axisValues[i].Trim());
				}
			}
			for (int i = 0; i < usedAxes.Count - 1; i++) {
				if (usedAxes[i].ToString() != usedAxes[i + 1].ToString()) {
					sameAxis = false;
					break;
				}
			}
			return sameAxis;
		}

		/// <summary>
		/// Converts the settings page into acquisition arguments. Axis numbers and function IDs of
		/// the selected channels are packed into m_nArgument and m_FuncID in channel order, and
		/// position mode appends the first axis again with function 3 as the extra position
		/// channel. The length is Inp_DataLength × 1,000,000 / Timebase, so 2 with Timebase 1000
		/// gives 2000 samples. m_NumberOfChannel excludes the extra channel. Callers run judgement
		/// first, because values[0] needs at least one channel.
		/// </summary>
		private void DataAcquisitionInit() {
			ArrayList values = new ArrayList();
			if (Ocb_Setting.ComponentProperty["Channel1AxisName.Value"] != "0") {
				values.Add(ChannelAxisNameTest(Ocb_Setting.ComponentProperty["Channel1AxisName.Value"]));
			}
			if (Ocb_Setting.ComponentProperty["Channel2AxisName.Value"] != "0") {
				values.Add(ChannelAxisNameTest(Ocb_Setting.ComponentProperty["Channel2AxisName.Value"]));
			}
			if (Ocb_Setting.ComponentProperty["Channel3AxisName.Value"] != "0") {
				values.Add(ChannelAxisNameTest(Ocb_Setting.ComponentProperty["Channel3AxisName.Value"]));
			}
			if (Ocb_Setting.ComponentProperty["Channel4AxisName.Value"] != "0") {
				values.Add(ChannelAxisNameTest(Ocb_Setting.ComponentProperty["Channel4AxisName.Value"]));
			}
			if (position_analysis) {
				values.Add(values[0]);
			}
			for (int i = 0; i < values.Count; i++) {
				m_nArgument[i] = Convert.ToInt32(values[i].ToString());
			}
			values.Clear();
			if (Ocb_Setting.ComponentProperty["Channel1AxisName.Value"] != "0") {
				values.Add(ChannelDataTypeTest(Ocb_Setting.ComponentProperty["Channel1DataType.Value"]));
			}
			if (Ocb_Setting.ComponentProperty["Channel2AxisName.Value"] != "0") {
				values.Add(ChannelDataTypeTest(Ocb_Setting.ComponentProperty["Channel2DataType.Value"]));
			}
			if (Ocb_Setting.ComponentProperty["Channel3AxisName.Value"] != "0") {
				values.Add(ChannelDataTypeTest(Ocb_Setting.ComponentProperty["Channel3DataType.Value"]));
			}
			if (Ocb_Setting.ComponentProperty["Channel4AxisName.Value"] != "0") {
				values.Add(ChannelDataTypeTest(Ocb_Setting.ComponentProperty["Channel4DataType.Value"]));
			}
			if (position_analysis) {
				values.Add(3);
			}
			for (int i = 0; i < values.Count; i++) {
				m_FuncID[i] = Convert.ToInt32(values[i].ToString());
			}
			m_AcqSampleTime = m_DataAcquisition.Timebase;
			m_DataAcquisition.SampleTime = m_AcqSampleTime;
			Ocb_Setting.ComponentProperty["Lab_TimeBase.Caption"] = Convert.ToString(m_DataAcquisition.Timebase);
			Ocb_Resolution.ComponentProperty["Lab_TimeBase.Caption"] = Convert.ToString(m_DataAcquisition.Timebase);
			m_DataLength = Convert.ToInt32(Ocb_Setting.ComponentProperty["Inp_DataLength.Value"]) * 1000 * 1000 / m_DataAcquisition.Timebase;
			m_busy = m_DataAcquisition.Busy;
			m_ProgressPercentage = m_DataAcquisition.Percentage;
			if (position_analysis) {
				m_NumberOfChannel = values.Count - 1;
			} else {
				m_NumberOfChannel = values.Count;
			}
			m_AcquisitionLoadandSave.AcqSampleTime = m_AcqSampleTime;
			m_AcquisitionLoadandSave.NumberOfChannel = m_NumberOfChannel;
			m_AcquisitionLoadandSave.DataLength = m_DataLength;
		}

		//由清單值取得軸號碼
		private int ChannelAxisNameTest(string value) {
			// Maps a list value to its caption in Array_AxisName, then to the slot number stored
			// for that name in m_AxisNumber. Returns 0 when the name is not found.
			int axisNumber = 0;
			for (int i = 0; i < 20; i++) {
				if (Array_AxisName[Convert.ToInt32(value)].ToString() == m_AxisName[i]) {
					axisNumber = m_AxisNumber[i];
					break;
				}
			}
			return axisNumber;
		}

		//由清單值取得取樣種類
		private int ChannelDataTypeTest(string value) {
			// Unknown values give 0. ComputeV treats function IDs 4 and 6 as direct error data
			// rather than positions to differentiate.
			int funcID = 0;
			switch (value) {
				case "0":
					funcID = 2;
					break;
				case "1":
					funcID = 1;
					break;
				case "2":
					funcID = 5;
					break;
				case "3":
					funcID = 4;
					break;
				case "4":
					funcID = 6;
					break;
			}
			return funcID;
		}

		/// <summary>
		/// Rejects a capture when no channel is selected. In position mode every selected channel
		/// must name the same axis, since only one extra position channel is recorded.
		/// </summary>
		private bool judgement() {
			bool valid = true;
			if (Ocb_Setting.ComponentProperty["Channel1AxisName.Value"] == "0" && Ocb_Setting.ComponentProperty["Channel2AxisName.Value"] == "0" &&
				Ocb_Setting.ComponentProperty["Channel3AxisName.Value"] == "0" && Ocb_Setting.ComponentProperty["Channel4AxisName.Value"] == "0") {
				valid = false;
			}
			if (position_analysis) {
				ArrayList usedAxes = new ArrayList();
				if (Ocb_Setting.ComponentProperty["Channel1AxisName.Value"] != "0") {
					usedAxes.Add(Ocb_Setting.ComponentProperty["Channel1AxisName.Value"]);
				}
				if (Ocb_Setting.ComponentProperty["Channel2AxisName.Value"] != "0") {
					usedAxes.Add(Ocb_Setting.ComponentProperty["Channel2AxisName.Value"]);
				}
				if (Ocb_Setting.ComponentProperty["Channel3AxisName.Value"] != "0") {
					usedAxes.Add(Ocb_Setting.ComponentProperty["Channel3AxisName.Value"]);
				}
				if (Ocb_Setting.ComponentProperty["Channel4AxisName.Value"] != "0") {
					usedAxes.Add(Ocb_Setting.ComponentProperty["Channel4AxisName.Value"]);
				}
				for (int i = 0; i < usedAxes.Count - 1; i++) {
					if (usedAxes[i].ToString() != usedAxes[i + 1].ToString()) {
						valid = false;
						break;
					}
				}
			}
			return valid;
		}

		/// <summary>
		/// Prepares for a new capture or load. It clears entries 0–3 of the function and argument
		/// arrays and disables all channel-select buttons, which painttime_position re-enables for
		/// channels with data. It also zeroes every offset, resets the resolution page captions and
		/// shows the bare grid.
		/// </summary>
		private void Clear() {
			for (int i = 0; i < 4; i++) {
				m_FuncID[i] = 0;
			}
			for (int i = 0; i < 4; i++) {
				m_nArgument[i] = 0;
			}
			ocFenuBar1.Button["timechannel1"].Enabled = false;
			ocFenuBar1.Button["timechannel2"].Enabled = false;
			ocFenuBar1.Button["timechannel3"].Enabled = false;
			ocFenuBar1.Button["timechannel4"].Enabled = false;
			ocFenuBar1.Button["positionchannel1"].Enabled = false;
			ocFenuBar1.Button["positionchannel2"].Enabled = false;
			ocFenuBar1.Button["positionchannel3"].Enabled = false;
			ocFenuBar1.Button["positionchannel4"].Enabled = false;
			XDeflection = 0;
			Y1Deflection = 0;
			Y2Deflection = 0;
			Y3Deflection = 0;
			Y4Deflection = 0;
			XDeflectionY1 = 0;
			XDeflectionY2 = 0;
			XDeflectionY3 = 0;
			XDeflectionY4 = 0;
			Ocb_Resolution.ComponentProperty["Lab_Y1AxisName.Caption"] = "None";
			Ocb_Resolution.ComponentProperty["Lab_Y2AxisName.Caption"] = "None";
			Ocb_Resolution.ComponentProperty["Lab_Y3AxisName.Caption"] = "None";
			Ocb_Resolution.ComponentProperty["Lab_Y4AxisName.Caption"] = "None";
			Ocb_Resolution.ComponentProperty["Lab_Y1DataType.Caption"] = "None";
			Ocb_Resolution.ComponentProperty["Lab_Y2DataType.Caption"] = "None";
			Ocb_Resolution.ComponentProperty["Lab_Y3DataType.Caption"] = "None";
			Ocb_Resolution.ComponentProperty["Lab_Y4DataType.Caption"] = "None";
			Pic_TimePosition.Image = bitmap;
		}
		#endregion

		#region 波形繪製與計算
		/// <summary>
		/// Redraws the time/position plot into curBitmap. In time mode sample i sits at i ×
		/// Timebase × 40 / (1000 × XResolutionValue) px plus offsets, shifted by TimeCenterpoint to
		/// centre the record; in position mode X comes from channel0 and PositionCenterpoint
		/// centres the X range. Y is −value × 40 / YResolution + mid-height + offset, so positive
		/// values go up. Example: 2000 samples, Timebase 1000 and resolution 200 span 400 px,
		/// giving TimeCenterpoint 302 − 200 = 102 and x from 108 to about 508.
		/// </summary>
		private void painttime_position() {
			Graphics g = Graphics.FromImage(curBitmap);
			g.Clear(Color.Transparent);
			g.DrawImage(bitmap, 0, 0);
			if (time_analysis) {
				TimeCenterpoint = Convert.ToInt32(Pic_TimePosition.Size.Width / 2 - m_DataLength * m_DataAcquisition.Timebase * 40 / (1000f * XResolutionValue * 2f));
			} else {
				PositionCenterpoint = Convert.ToInt32(Pic_TimePosition.Size.Width / 2 - (XMax + XMin) * 40 / (XResolutionValue * 2f));
			}
			if (channel1.Count != 0) {
				Point[] points1 = new Point[channel1.Count];
				Pen pen1 = new Pen(Color.DeepSkyBlue, 0.8f);
				for (int i = 0; i < channel1.Count; i++) {
					if (time_analysis) {
						points1[i].X = Convert.ToInt32(i * m_DataAcquisition.Timebase * 40 / (1000f * XResolutionValue) + PointHome.X + (XDeflection + XDeflectionY1) * 40f / XResolutionValue) + TimeCenterpoint;
					} else {
						points1[i].X = Convert.ToInt32(Convert.ToInt32(channel0[i]) * 40 / XResolutionValue + PointHome.X + (XDeflection + XDeflectionY1) * 40f / XResolutionValue) + PositionCenterpoint;
					}
					points1[i].Y = -Convert.ToInt32(channel1[i]) * 40 / Y1ResolutionValue + PointHome.Y + Y1Deflection;
				}
				g.DrawLines(pen1, points1);
				if (time_analysis) {
					ocFenuBar1.Button["timechannel1"].Enabled = true;
				} else {
					ocFenuBar1.Button["positionchannel1"].Enabled = true;
				}
			}
			if (channel2.Count != 0) {
				Point[] points2 = new Point[channel2.Count];
				Pen pen2 = new Pen(Color.Red, 0.8f);
				for (int i = 0; i < channel2.Count; i++) {
					if (time_analysis) {
						points2[i].X = Convert.ToInt32(i * m_DataAcquisition.Timebase * 40 / (1000f * XResolutionValue) + PointHome.X + (XDeflection + XDeflectionY2) * 40f / XResolutionValue) + TimeCenterpoint;
					} else {
						points2[i].X = Convert.ToInt32(Convert.ToInt32(channel0[i]) * 40 / XResolutionValue + PointHome.X + (XDeflection + XDeflectionY2) * 40f / XResolutionValue) + PositionCenterpoint;
					}
					points2[i].Y = -Convert.ToInt32(channel2[i]) * 40 / Y2ResolutionValue + PointHome.Y + Y2Deflection;
				}
				g.DrawLines(pen2, points2);
				if (time_analysis) {
					ocFenuBar1.Button["timechannel2"].Enabled = true;
				} else {
					ocFenuBar1.Button["positionchannel2"].Enabled = true;
				}
			}
			if (channel3.Count != 0) {
				Point[] points3 = new Point[channel3.Count];
				Pen pen3 = new Pen(Color.BlueViolet, 0.8f);
				for (int i = 0; i < channel3.Count; i++) {
					if (time_analysis) {
						points3[i].X = Convert.ToInt32(i * m_DataAcquisition.Timebase * 40 / (1000f * XResolutionValue) + PointHome.X + (XDeflection + XDeflectionY3) * 40f / XResolutionValue) + TimeCenterpoint;
					} else {
						points3[i].X = Convert.ToInt32(Convert.ToInt32(channel0[i]) * 40 / XResolutionValue + PointHome.X + (XDeflection + XDeflectionY3) * 40f / XResolutionValue) + PositionCenterpoint;
					}
					points3[i].Y = -Convert.ToInt32(channel3[i]) * 40 / Y3ResolutionValue + PointHome.Y + Y3Deflection;
				}
				g.DrawLines(pen3, points3);
				if (time_analysis) {
					ocFenuBar1.Button["timechannel3"].Enabled = true;
				} else {
					ocFenuBar1.Button["positionchannel3"].Enabled = true;
				}
			}
			if (channel4.Count != 0) {
				Point[] points4 = new Point[channel4.Count];
				Pen pen4 = new Pen(Color.DarkOrange, 0.8f);
				for (int i = 0; i < channel4.Count; i++) {
					if (time_analysis) {
						points4[i].X = Convert.ToInt32(i * m_DataAcquisition.Timebase * 40 / (1000f * XResolutionValue) + PointHome.X + (XDeflection + XDeflectionY4) * 40f / XResolutionValue) + TimeCenterpoint;
					} else {
						points4[i].X = Convert.ToInt32(Convert.ToInt32(channel0[i]) * 40 / XResolutionValue + PointHome.X + (XDeflection + XDeflectionY4) * 40f / XResolutionValue) + PositionCenterpoint;
					}
					points4[i].Y = -Convert.ToInt32(channel4[i]) * 40 / Y4ResolutionValue + PointHome.Y + Y4Deflection;
				}
				g.DrawLines(pen4, points4);
				if (time_analysis) {
					ocFenuBar1.Button["timechannel4"].Enabled = true;
				} else {
					ocFenuBar1.Button["positionchannel4"].Enabled = true;
				}
			}
		}

		//將取樣數據換算成各通道波形
		private void Sampledata_Compute() {
			// Turns m_SampleData into plot data and picks the automatic resolutions. The X
			// resolution is the first ladder step whose span fits the picture width: 2000 samples
			// at Timebase 1000 span 80000 / step px, so 100 gives 800 (too wide) and 200 gives
			// 400, list value 7. In position mode channel0 first receives the extra channel
			// divided by 1000, and its range sets the X step.
			ArrayList axisValues = new ArrayList();
			ArrayList velocities = new ArrayList();
			channel1.Clear();
			channel2.Clear();
			channel3.Clear();
			channel4.Clear();
			channel0.Clear();
			axisValues.Add(Ocb_Setting.ComponentProperty["Channel1AxisName.Value"]);
			axisValues.Add(Ocb_Setting.ComponentProperty["Channel2AxisName.Value"]);
			axisValues.Add(Ocb_Setting.ComponentProperty["Channel3AxisName.Value"]);
			axisValues.Add(Ocb_Setting.ComponentProperty["Channel4AxisName.Value"]);
			int[] resolutions = new int[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000 };
			if (time_analysis) {
				for (int i = 0; i < resolutions.Length; i++) {
					if (m_DataLength * m_DataAcquisition.Timebase * 40 / (1000 * resolutions[i]) < Pic_TimePosition.Size.Width) {
						XResolutionValueBest = resolutions[i];
						XResolutionValue = resolutions[i];
						Ocb_Resolution.ComponentProperty["XResolution.Value"] = i.ToString();
						break;
					}
				}
			} else {
				for (int i = 0; i < m_DataLength; i++) {
					// The extra position channel sits right after the selected channels, at offset
					// m_NumberOfChannel × m_DataLength, and is stored divided by 1000 as integer
					// text.
					channel0.Add(i, Convert.ToInt32(m_SampleData[i + m_NumberOfChannel * m_DataLength] / 1000).ToString());
				}
				XMax = Convert.ToInt32(channel0[0]);
				for (int i = 1; i < m_DataLength - 1; i++) {
					XMax = Convert.ToInt32(channel0[i]) > XMax ? Convert.ToInt32(channel0[i]) : XMax;
				}
				XMin = Convert.ToInt32(channel0[0]);
				for (int i = 1; i < m_DataLength - 1; i++) {
					XMin = Convert.ToInt32(channel0[i]) < XMin ? Convert.ToInt32(channel0[i]) : XMin;
				}
				for (int i = 0; i < resolutions.Length; i++) {
					if ((XMax - XMin) * 40 / resolutions[i] < Pic_TimePosition.Size.Width) {
						XResolutionValueBest = resolutions[i];
						XResolutionValue = resolutions[i];
						Ocb_Resolution.ComponentProperty["XResolution.Value"] = i.ToString();
						break;
					}
				}
			}
			// dataIndex counts only selected channels, so with channels 1 and 3 selected, channel
			// 3 reads block 1 of m_SampleData.
			int dataIndex = 0;
			for (int channel = 0; channel < 4; channel++) {
				if (axisValues[channel].ToString() != "0") {
					int axis = 1;
					// Finds the machine slot whose Param[20 + slot] equals the list value, the
					// same search as in SetUnit.
					while (Cnc.Param[20 + axis] != Convert.ToInt32(axisValues[channel].ToString())) {
						axis++;
					}
					velocities = ComputeV(dataIndex, axis);
					dataIndex++;
					if (channel == 0) {
						for (int i = 0; i < velocities.Count; i++) {
							channel1.Add(i, Convert.ToSingle(velocities[i]).ToString());
						}
						Y1ResolutionValueBest = SetResolutionValue(velocities);
						Y1ResolutionValue = Y1ResolutionValueBest;
						Ocb_Resolution.ComponentProperty["Y1Resolution.Value"] = m_AcquisitionLoadandSave.ResolutionChangeToValue(Y1ResolutionValue);
					}
					if (channel == 1) {
						for (int i = 0; i < velocities.Count; i++) {
							channel2.Add(i, velocities[i].ToString());
						}
						Y2ResolutionValueBest = SetResolutionValue(velocities);
						Y2ResolutionValue = Y2ResolutionValueBest;
						Ocb_Resolution.ComponentProperty["Y2Resolution.Value"] = m_AcquisitionLoadandSave.ResolutionChangeToValue(Y2ResolutionValue);
					}
					if (channel == 2) {
						for (int i = 0; i < velocities.Count; i++) {
							channel3.Add(i, Convert.ToInt32(velocities[i]).ToString());
						}
						Y3ResolutionValueBest = SetResolutionValue(velocities);
						Y3ResolutionValue = Y3ResolutionValueBest;
						Ocb_Resolution.ComponentProperty["Y3Resolution.Value"] = m_AcquisitionLoadandSave.ResolutionChangeToValue(Y3ResolutionValue);
					}
					if (channel == 3) {
						for (int i = 0; i < velocities.Count; i++) {
							channel4.Add(i, Convert.ToSingle(velocities[i]).ToString());
						}
						Y4ResolutionValueBest = SetResolutionValue(velocities);
						Y4ResolutionValue = Y4ResolutionValueBest;
						Ocb_Resolution.ComponentProperty["Y4Resolution.Value"] = m_AcquisitionLoadandSave.ResolutionChangeToValue(Y4ResolutionValue);
					}
				}
			}
		}

		//依數據最大絕對值選擇縱軸分辨率
		private int SetResolutionValue(ArrayList arraylist) {
			// Chooses the first ladder step at which the largest absolute value × 40 / step fits
			// in half the picture height, or 10 if none does. Example: with a largest value of
			// 3000 and height 455 the limit is 227 px, so 500 gives 240 and fails, and 1000 gives
			// 120 and is chosen. The list must hold at least one value.
			int minimum = Convert.ToInt32(arraylist[0]);
			for (int i = 0; i < arraylist.Count; i++) {
				minimum = Convert.ToInt32(arraylist[i]) < minimum ? Convert.ToInt32(arraylist[i]) : minimum;
			}
			int maximum = Convert.ToInt32(arraylist[0]);
			for (int i = 0; i < arraylist.Count; i++) {
				maximum = Convert.ToInt32(arraylist[i]) > maximum ? Convert.ToInt32(arraylist[i]) : maximum;
			}
			maximum = Math.Abs(minimum) > Math.Abs(maximum) ? Math.Abs(minimum) : Math.Abs(maximum);
			int resolution = 10;
			int[] resolutions = new int[] { 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 180000 };
			for (int i = 0; i < resolutions.Length; i++) {
				if (maximum * 40 / resolutions[i] < Pic_TimePosition.Size.Height / 2) {
					resolution = resolutions[i];
					break;
				}
			}
			return resolution;
		}

		//計算速度或取出誤差數據
		private ArrayList ComputeV(int dataIndex, int axis) {
			// For function IDs other than 4 and 6, each result is the difference of consecutive
			// samples divided by m_AcqSampleTime and multiplied by 60000, giving m_DataLength − 1
			// values. For example, a difference of 50 at sample time 1000 gives 3000. Axes with
			// non-zero Param[220 + axis] also divide by 360 and correct jumps across a 360000
			// wrap: from 359000 to 1000 the difference becomes 2000, giving 333.
			ArrayList result = new ArrayList();
			int offset = dataIndex * m_DataLength;
			if (m_FuncID[dataIndex] != 4 && m_FuncID[dataIndex] != 6) {
				if (Cnc.Param[220 + axis] == 0) {
					for (int i = 0; i < m_DataLength - 1; i++) {
						result.Add(Convert.ToInt32((m_SampleData[i + 1 + offset] - m_SampleData[i + offset]) / m_AcqSampleTime * 1000 * 60));
					}
				} else {
					for (int i = 0; i < m_DataLength - 1; i++) {
						double next = m_SampleData[i + 1 + offset];
						double current = m_SampleData[i + offset];
						// A drop of more than 180000 in magnitude between samples is read as
						// crossing the wrap point. 360000 is then added or subtracted depending on
						// the sign of the new value.
						if (Math.Abs(next) - Math.Abs(current) < -180000) {
							if (next > 0) {
								result.Add(Convert.ToInt32((next + 360000 - current) / m_AcqSampleTime * 1000 * 60 / 360));
							} else {
								result.Add(Convert.ToInt32((next - 360000 - current) / m_AcqSampleTime * 1000 * 60 / 360));
							}
						} else if (Math.Abs(next) - Math.Abs(current) > 180000) {
							if (next > 0) {
								result.Add(Convert.ToInt32((next - 360000 - current) / m_AcqSampleTime * 1000 * 60 / 360));
							} else {
								result.Add(Convert.ToInt32((next + 360000 - current) / m_AcqSampleTime * 1000 * 60 / 360));
							}
						} else {
							result.Add(Convert.ToInt32((next - current) / m_AcqSampleTime * 1000 * 60 / 360));
						}
					}
				}
			} else {
				// Error data keep all m_DataLength samples, one more than the differenced case,
				// each divided by 1000.
				for (int i = 0; i < m_DataLength; i++) {
					result.Add(Convert.ToInt32(m_SampleData[i + offset] / 1000));
				}
			}
			return result;
		}

		private int DataAcquisitionpercentage() {
			return m_DataAcquisition.Percentage;
		}
		#endregion

		#region 畫面數值變更事件
		/// <summary>
		/// Ignored while time1_TP is polling a capture. Otherwise the changed list value is turned
		/// into a resolution and the plot is redrawn; other component names only trigger the
		/// redraw.
		/// </summary>
		private void Ocb_Resolution_OnValueChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e) {
			if (!time1_TP.Enabled) {
				string name = e.ComponentName;
				switch (name) {
					case "Y1Resolution":
						Y1ResolutionValue = m_AcquisitionLoadandSave.ValueChangeToResolution(Ocb_Resolution.ComponentProperty[name + ".Value"]);
						Ocb_Resolution.SetFocusTo("Y1Resolution");
						break;
					case "Y2Resolution":
						Y2ResolutionValue = m_AcquisitionLoadandSave.ValueChangeToResolution(Ocb_Resolution.ComponentProperty[name + ".Value"]);
						Ocb_Resolution.SetFocusTo("Y2Resolution");
						break;
					case "Y3Resolution":
						Y3ResolutionValue = m_AcquisitionLoadandSave.ValueChangeToResolution(Ocb_Resolution.ComponentProperty[name + ".Value"]);
						Ocb_Resolution.SetFocusTo("Y3Resolution");
						break;
					case "Y4Resolution":
						Y4ResolutionValue = m_AcquisitionLoadandSave.ValueChangeToResolution(Ocb_Resolution.ComponentProperty[name + ".Value"]);
						Ocb_Resolution.SetFocusTo("Y4Resolution");
						break;
					case "XResolution":
						XResolutionValue = m_AcquisitionLoadandSave.XValueChangeToResolution(Ocb_Resolution.ComponentProperty[name + ".Value"]);
						Ocb_Resolution.SetFocusTo("XResolution");
						break;
				}
				Pic_TimePositionRefresh();
			}
		}

		/// <summary>
		/// Ignored while Circletime is polling. A resolution change rescales the error curve, and
		/// option 0 draws both directions, 1 only clockwise and 2 only counter-clockwise. Every
		/// accepted change repaints.
		/// </summary>
		private void Ocb_BallBarAdjust_OnValueChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e) {
			if (!Circletime.Enabled) {
				string name = e.ComponentName;
				switch (name) {
					case "Inp_Resolution":
						m_ResolutionBallBar = m_AcquisitionLoadandSave.ChangeToBallBarResolutionCaption(Ocb_BallBarAdjust.ComponentProperty[name + ".Value"]);
						break;
					case "Inp_Option":
						string option = Ocb_BallBarAdjust.ComponentProperty["Inp_Option.Value"];
						if (option == "0") {
							Flag_CCWBallbar = true;
							Flag_CWBallbar = true;
						}
						if (option == "1") {
							Flag_CCWBallbar = false;
							Flag_CWBallbar = true;
						}
						if (option == "2") {
							Flag_CWBallbar = false;
							Flag_CCWBallbar = true;
						}
						break;
				}
				BallBarPaint(Flag_CWBallbar, Flag_CCWBallbar);
				Pic_BallBar.Image = BallBarcurBitmap;
			}
		}

		/// <summary>
		/// Same handling as the ball-bar adjust page, for the absolute-counter plot, gated by
		/// OLS_Time.
		/// </summary>
		private void Ocb_AbsoluterCounterAdjust_OnValueChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e) {
			if (!OLS_Time.Enabled) {
				string name = e.ComponentName;
				switch (name) {
					case "Inp_Resolution":
						m_ResolutionOLS = m_AcquisitionLoadandSave.ChangeToBallBarResolutionCaption(Ocb_AbsoluterCounterAdjust.ComponentProperty[name + ".Value"]);
						break;
					case "Inp_Option":
						string option = Ocb_AbsoluterCounterAdjust.ComponentProperty["Inp_Option.Value"];
						if (option == "0") {
							Flag_CWOLS = true;
							Flag_CCWOLS = true;
						}
						if (option == "1") {
							Flag_CWOLS = true;
							Flag_CCWOLS = false;
						}
						if (option == "2") {
							Flag_CWOLS = false;
							Flag_CCWOLS = true;
						}
						break;
				}
				OLSPaint(Flag_CWOLS, Flag_CCWOLS);
				Pic_AbsoluterCounter.Image = OLScurBitmap;
			}
		}

		/// <summary>
		/// Reacts only to plane changes. It relabels the centre and source fields with the two
		/// plane letters and reads the matching pair of R741–R743 values, divided by 1000, as the
		/// centre suggestion for OLSSetcoordinate. m_Work_Plane receives the raw list value here,
		/// not the caption.
		/// </summary>
		private void AbsoluterCounter_Setting_OnValueChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e) {
			string name = e.ComponentName;
			if (name != "Inp_Work_Plane") {
				return;
			}
			string plane = m_AcquisitionLoadandSave.Work_PlaneChangeToCaption(AbsoluterCounter_Setting.ComponentProperty[name + ".Value"]);
			AbsoluterCounter_Setting.ComponentProperty["Lab_x_coordinate.Caption"] = plane.Substring(0, 1);
			AbsoluterCounter_Setting.ComponentProperty["Lab_y_coordinate.Caption"] = plane.Substring(1, 1);
			AbsoluterCounter_Setting.ComponentProperty["Lab_X_coordinateSource.Caption"] = plane.Substring(0, 1);
			AbsoluterCounter_Setting.ComponentProperty["Lab_Y_coordinateSource.Caption"] = plane.Substring(1, 1);
			m_Work_Plane = AbsoluterCounter_Setting.ComponentProperty["Inp_Work_Plane.Value"];
			switch (m_Work_Plane) {
				case "0":
					OLS_xCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[741].ToString()) / 1000;
					OLS_yCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[742].ToString()) / 1000;
					break;
				case "1":
					OLS_xCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[742].ToString()) / 1000;
					OLS_yCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[743].ToString()) / 1000;
					break;
				case "2":
					OLS_xCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[743].ToString()) / 1000;
					OLS_yCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[741].ToString()) / 1000;
					break;
			}
		}

		/// <summary>
		/// Same as the absolute-counter handler, for the ball-bar page; it updates xCoordinate and
		/// yCoordinate for BallBarSetcoordinate.
		/// </summary>
		private void Ocb_BallBar_OnValueChanged(object sender, Calleno.OpenCNC.Forms.OCBrowser.BrowserEventArgs e) {
			string name = e.ComponentName;
			if (name != "Inp_Work_Plane") {
				return;
			}
			string plane = m_AcquisitionLoadandSave.Work_PlaneChangeToCaption(Ocb_BallBar.ComponentProperty[name + ".Value"]);
			Ocb_BallBar.ComponentProperty["Lab_x_coordinate.Caption"] = plane.Substring(0, 1);
			Ocb_BallBar.ComponentProperty["Lab_y_coordinate.Caption"] = plane.Substring(1, 1);
			m_Work_Plane = Ocb_BallBar.ComponentProperty["Inp_Work_Plane.Value"];
			switch (m_Work_Plane) {
				case "0":
					xCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[741].ToString()) / 1000;
					yCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[742].ToString()) / 1000;
					break;
				case "1":
					xCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[742].ToString()) / 1000;
					yCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[743].ToString()) / 1000;
					break;
				case "2":
					xCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[743].ToString()) / 1000;
					yCoordinate = Convert.ToDouble(Cnc.PLC.RRegister[741].ToString()) / 1000;
					break;
			}
		}
		#endregion
	}
}
