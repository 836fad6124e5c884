/*
 * A desktop front end for a CNC motion controller, reached through OcApiTCP and over FTP at the
 * address typed into the IP boxes. One form shows six panels (system, monitor, simulation, editor,
 * file manager and debug values); each panel button makes its own panel visible and hides the
 * others. A successful connect starts Mon_timer, which polls alarms, axis positions, the running
 * program and debug values until the link drops; the library's retry event then pushes a
 * disconnect back onto the UI thread. Parameters sit in two DataTables bound to grids: edits are
 * range-checked into ParaModified flags, only flagged rows are written back, and a worker thread
 * keeps a progress dialog open until ProcessDone is set. The file features use FtpWebRequest for
 * listing, uploading, downloading, deleting and renaming NC files and for importing and exporting
 * the parameter file and the I/O plug-in, which passes through Rijndael decryption or encryption
 * on the way.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Resources;
using System.Threading;
using System.Globalization;
using System.Security.Cryptography;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using System.Security.Principal;

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Column the FTP list was last sorted by. FTP_list_sorting compares each click with it: a
        /// click on the same column flips sorting_inverse, and a click on another column resets it
        /// to ascending.
        /// </summary>
        private int pre_sorting_column = 0;
        private bool sorting_inverse = false;
        //setup FTP project location
        const string localMotionFilePath = @"c:\RALMERIO\30GM\Motion_Programs";
        private const string IP_address = "10.10.70.82";
        private const string ftpaddr = @"ftp://" + IP_address + @"/DiskC/OpenCnc/NcFiles/";
        private const string rootdir = @"\Motion_Programs";
        /// <summary>
        /// True from a successful do_connect until the next do_disconnect. connect_btn_Click uses
        /// it to choose between connecting and disconnecting, the timer blinks the status image
        /// only while it is set, and ImportFile disconnects when it is set.
        /// </summary>
        private bool online = false;
        /// <summary>
        /// Program number last read from R register 522, where 0 means no program is assigned. Any
        /// other number becomes the file name "O" plus four digits, so 12 gives O0012.
        /// Mon_timer_Tick compares each new read against this field to notice when the program
        /// changes.
        /// </summary>
        private int mainprogram_No;
        /// <summary>
        /// One-based line of the running program that is currently highlighted in the monitor text.
        /// It is reset to 0 whenever a new program is loaded, so the first reported line gets
        /// highlighted.
        /// </summary>
        private int pre_running_line_No = 0;
        /// <summary>
        /// Set when the disconnect comes from a lost link rather than from the button, so
        /// do_disconnect shows the red lost-connection text instead of the blue off-line text. Only
        /// a successful do_connect clears it.
        /// </summary>
        private bool CallFromHandler = false;
        /// <summary>
        /// Set by a successful connect so that the next Mon_btn click downloads the running
        /// program's text once, then cleared by that click.
        /// </summary>
        private bool CallFromConnBtn = false;
        /// <summary>
        /// At most one thread of each kind is started per connection: TCPRetrying starts a thread
        /// only while the field is null, and do_connect sets both fields back to null.
        /// </summary>
        private Thread retryThread = null;
        private Thread disconnectThread = null;
        /// <summary>
        /// Tick counter for Mon_timer_Tick. It is reset to 0 on every fifth tick, and its value
        /// decides which polling work each tick does.
        /// </summary>
        private int timerCnt = 0;
        /// <summary>
        /// Class and number of the first pending alarm. The class is used as an index into
        /// AlmModuleName to build the marquee text.
        /// </summary>
        private int AlarmMoId = 0;
        private int AlarmId = 0;
        /// <summary>
        /// User name and password sent as a NetworkCredential with every FTP request this form
        /// makes.
        /// </summary>
        private string FTPID = "<FTP_USER>";
        private string FTPPWD = "<FTP_PASSWORD>";
        /// <summary>
        /// Flips on every status pass of the timer so that the status picture alternates between
        /// its dark and light image, which makes it blink.
        /// </summary>
        private bool OnlineStaCh = false;
        /// <summary>
        /// Set when the alarm bit is seen and cleared by a pass that finds a program assigned and
        /// no alarm. It chooses between the alarm images and the run images for the blinking status
        /// picture.
        /// </summary>
        private bool AlarmFlag = false;

        /// <summary>
        /// Path of the file open in the editor. An empty string marks a new file, so Save falls
        /// through to Save As.
        /// </summary>
        private string editor_existing_file = "";

        //setup datagrid
        private const int TotalParaRows = 48; 
        /// <summary>
        /// Each flag stays true until the matching parameter tab has been read once.
        /// tabControl1_SelectedIndexChanged stops refreshing once both flags are false.
        /// </summary>
        private bool FirstTimeTab1Ref = true;
        private bool FirstTimeTab2Ref = true;

        /// <summary>
        /// Row count of the second parameter table: 600 parameters numbered from Para1StartIdx, so
        /// the rows run from Pr8001 to Pr8600.
        /// </summary>
        private const int sum_of_params1 = 600;
        private const int TotalParaRows1 = 150;
        private const int RemainingPara1 = 0;
        private int RemainingPara = 1; 
        /// <summary>
        /// Set by CellBeginEdit and cleared by CellValueChanged, so the CellValidating handlers
        /// check only cells the user started to edit. StartValidating1 does the same for the second
        /// grid.
        /// </summary>
        private bool StartValidating = false;
        private bool StartValidating1 = false;

        /// <summary>
        /// Result of the last validation of either IP box, shared by both boxes. It starts true,
        /// and connecting and FTP listing refuse to run while it is false.
        /// </summary>
        bool IPIsValid = true;

        /// <summary>
        /// Parameter number of the first row in the second table. Row r reads and writes parameter
        /// 8001 + r.
        /// </summary>
        private const int Para1StartIdx = 8001;
        /// <summary>
        /// The first table shows PARAM entries 0 to 192. Entry 193 (Table2StartIdx) and later
        /// entries get no row, and total_params sizes the PARAM array at 199.
        /// </summary>
        public const int sum_of_params = 193;
        public const int Table2StartIdx = 193;
        public const int total_params = 199;

        /// <summary>
        /// One flag per table row. Validation sets a flag when the user enters an in-range integer,
        /// and ParaUpdateBtn_Click writes those rows and clears their flags. Each array has one
        /// element more than its table has rows.
        /// </summary>
        private bool[] ParaModified = new bool[sum_of_params + 1];
        private bool[] ParaModified1 = new bool[sum_of_params1 + 1];
        /// <summary>
        /// Debug-variable grid: 100 rows of four number/value column pairs, covering variables 0 to
        /// 399.
        /// </summary>
        private DataTable DbgValTable = new DataTable();
        private DataTable ParaValTable = new DataTable();
        private DataTable ParaValTable1 = new DataTable();
        /// <summary>
        /// Range and parameter-number data for each row of the first table. construct_param fills
        /// it, and this must happen before ParaTableInitial reads M_param.
        /// </summary>
        private parameters[] PARAM;
        /// <summary>
        /// True while the progress thread has its dialog open. InProcessDiag refuses to open a
        /// second dialog while it is set.
        /// </summary>
        private bool isProcessRunning = false;
        /// <summary>
        /// Written by the code doing the work and read by the progress thread every 200 ms.
        /// </summary>
        public int ProgressPercent;
        /// <summary>
        /// InProcessDiag clears this flag. The caller must set it to true once its work is
        /// finished, or the progress thread keeps polling and the dialog stays open.
        /// </summary>
        public bool ProcessDone;
        private bool RefreshDone;
		/// <summary>
		/// Looks up every UI text by key. The lookups follow the thread's CurrentUICulture, which
		/// LanguageCbb changes.
		/// </summary>
		private ResourceManager rm = new ResourceManager(typeof(Form1));
        /// <summary>
        /// True when the last timer check read program number 0. A change to a nonzero program
        /// clears it again.
        /// </summary>
        private bool NoGcodeState = false;
        /// <summary>
        /// Zero-based line last highlighted in the simulation file box by Step_btn_Click. Play and
        /// loading a file reset it to 0.
        /// </summary>
        private int pre_line_No = 0;
        /// <summary>
        /// Alarm class names indexed by TAlarmInfo.ClassID. The array holds eight names, so indexes
        /// 0 to 7.
        /// </summary>
        private string[] AlmModuleName = {"PLC", "Coordinate", "Motor", "Spindle", "Compiler", "Operation", "PLC Hint", "MACRO"};

        /// <summary>
        /// Sets up the library, the parameter and debug tables, the file dialogs and the TCP event
        /// handlers. The form starts off line with the parameter tabs disabled.
        /// </summary>
        public Form1()
        {
			InitializeComponent();

			// A failed library initialisation is only reported in a message box; construction goes
			// on.
			try {
				OcApiTCP.InitOcFormLibrary();
			}
			catch(Exception ex) {
				MessageBox.Show(ex.ToString(), rm.GetString("exception"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			// PARAM must be filled before ParaTableInitial runs below, because that method builds
			// each first-table row name from PARAM[row].M_param.
			PARAM = new parameters[total_params];
            construct_param();
            // Both file dialogs start in the NC files folder under Program Files, the same folder
            // LoadFileBtn_Click requires. FilterIndex 2 preselects the "All files" filter.
            String ralmerio30gmpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            DirectoryInfo dirInfoInit = new DirectoryInfo(ralmerio30gmpath + @"\Ralmerio\30GM\OpenCNC\NcFiles");
            this.openFileDialog.InitialDirectory = dirInfoInit.FullName;
            this.openFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            this.openFileDialog.FilterIndex = 2;
            this.openFileDialog.RestoreDirectory = true;

            this.saveFileDialog.InitialDirectory = dirInfoInit.FullName;
            this.saveFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            this.saveFileDialog.FilterIndex = 2;
            
            // Static events of the library: TCPRetrying is raised when a call to the controller
            // fails, and TCPRetried when a retry succeeds.
            OcApiTCP.TCPRetrying += TCPRetrying;
            OcApiTCP.TCPRetried += TCPRetried;
            // The parameter tabs stay disabled until connect_btn_Click enables them after a
            // successful connect.
            tabControl1.Enabled = false;            
            ParaTableInitial();
            DbgTableInitial();

            MarqMsg.Text = "OFF LINE";
            // Starts in English, so rm returns English texts until the language box selects
            // another culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            LanguageCbb.SelectedIndex = 0;

            // Both IP boxes start with the same text. The two Validating handlers copy each box
            // into the other to keep it that way.
            FileManaIpAddrTBox.Text = IP_box.Text;
        }

        #region "Editor"
        /// <summary>
        /// Clears the text and the remembered path, so the next Save asks for a file name.
        /// </summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editor_box.Text = "";
            editor_existing_file = string.Empty;
            Editor_filename_label.Text = rm.GetString("new_file");
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A file that was opened or saved before is overwritten in place without a dialog.
            // Only a new file goes through Save As.
            if (editor_existing_file != string.Empty)
            {
                StreamWriter writer = new StreamWriter(editor_existing_file);
                writer.Write(editor_box.Text);
                writer.Close();
                return;
            }
            saveAsToolStripMenuItem_Click(sender, e);
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A cancelled dialog leaves the text and the remembered path unchanged.
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                StreamWriter writer = new StreamWriter(saveFileDialog.FileName);
                writer.Write(editor_box.Text);
                writer.Close();
                // The path is remembered only after the write succeeds. If the write throws, the
                // earlier path and label stay as they were.
                editor_existing_file = saveFileDialog.FileName;
                Editor_filename_label.Text = editor_existing_file;
            }
            catch (Exception ex)
            {
                MessageBox.Show(rm.GetString("cannot_save_file_to_disk") + " " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the whole chosen file into the editor. The path is remembered only after the read,
        /// so a failed read keeps the previous file as the Save target.
        /// </summary>
        private void OpenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;
            Stream stream = null;
            try
            {
                if ((stream = openFileDialog.OpenFile()) != null)
                {
                    using (stream)
                    {
                        StreamReader reader = new StreamReader(stream);
                        editor_box.Text = reader.ReadToEnd();
                        reader.Close();
                        editor_existing_file = openFileDialog.FileName;
                        Editor_filename_label.Text = editor_existing_file;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
            }
        }
        #endregion
       
        //Display the System Data table
        private void DbgTableInitial()
        {
            // Builds the debug grid from one dump of 400 values. Row k holds variables k, k+100,
            // k+200 and k+300 with their values, so row 5 shows 5, 105, 205 and 305. Any exception
            // from the dump or the grid setup is swallowed, and the columns and rows added so far
            // stay in place.
            Int32[] DbgVal = new Int32[500];
            DbgValPan.Visible = false;
            try
            {

                DbgValTable.Columns.Add("No. 0~99", typeof(int));
                DbgValTable.Columns.Add("Value", typeof(int));
                DbgValTable.Columns.Add("No. 100~199", typeof(int));
                DbgValTable.Columns.Add("Value1", typeof(int));
                DbgValTable.Columns.Add("No. 200~299", typeof(int));
                DbgValTable.Columns.Add("Value2", typeof(int));
                DbgValTable.Columns.Add("No. 300~399", typeof(int));
                DbgValTable.Columns.Add("Value3", typeof(int));
                DbgVal = Cnc.DebugVar.Dump(0, 400);
                for (int k = 0; k < 100; k++)
                {
                    DbgValTable.Rows.Add(k, DbgVal[k], k + 100, DbgVal[k + 100], k + 200, DbgVal[k + 200], k + 300, DbgVal[k + 300]);

                }
                
                DbgValGridView.DataSource = DbgValTable;
                DbgValGridView.ColumnHeadersVisible = false;
                DbgValGridView.DefaultCellStyle.Font = new Font("Calibri", 11, FontStyle.Regular);
                // All eight columns are centred. The even columns hold numbers and are narrow,
                // bisque and bold; the odd columns hold values and are wider and blue.
                for(int j=0;j<8; j++)
                {
                    DbgValGridView.Columns[j].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }
                for (int j = 0; j < 4; j++)
                {
                    DbgValGridView.Columns[j*2].Width = 63;
                    DbgValGridView.Columns[j*2].DefaultCellStyle.BackColor = Color.Bisque;
                    DbgValGridView.Columns[j*2].DefaultCellStyle.Font = new Font(DbgValGridView.Font,FontStyle.Bold);
                    DbgValGridView.Columns[j * 2+1].Width = 134;
                    DbgValGridView.Columns[j * 2+1].DefaultCellStyle.ForeColor = Color.Blue;
                }
            }
            catch(Exception e)
            {

            }
        }

        //Initilize the parameter table setting
        public void ParaTableInitial()
        {

            // Both tables get the same three columns. The description column starts empty and is
            // filled by UpdateParaTableLanguage when a language is chosen.
            ParaValTable.Columns.Add("ParaName1", typeof(string));
            ParaValTable.Columns.Add("Value", typeof(Int32));
            ParaValTable.Columns.Add("Description", typeof(string));

            ParaValTable1.Columns.Add("ParaName1", typeof(string));
            ParaValTable1.Columns.Add("Value", typeof(Int32));
            ParaValTable1.Columns.Add("Description", typeof(string));

            // First-table rows are named "Pr" plus the parameter number taken from PARAM. Every
            // value stays 0 until ParaRefresh reads the controller.
            for (int rowno = 0; rowno < sum_of_params; rowno++)//Initial all data with "0" value
            {
                ParaValTable.Rows.Add("Pr" + PARAM[rowno].M_param.ToString(), (Int32)0);
            }
            ParaGridView1.DataSource = ParaValTable;
            ParaGridView1.ColumnHeadersVisible = false;

            // Second-table rows are numbered in sequence from Para1StartIdx: row 0 is Pr8001 and
            // row 599 is Pr8600. UpdateParaTableLanguage depends on these names having exactly
            // four digits after "Pr".
            for (int rowno = 0; rowno < sum_of_params1; rowno++)//Initial all data with "0" value
            {
                ParaValTable1.Rows.Add("Pr" + Convert.ToString(Para1StartIdx + rowno), (Int32)0);
            }
            ParaGridView2.DataSource = ParaValTable1;
            ParaGridView2.ColumnHeadersVisible = false;

            for (int j = 0; j < 2; j++)
            {
                this.ParaGridView1.Columns[j].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                this.ParaGridView2.Columns[j].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
            // The name and description columns are read-only, so only the value column can be
            // edited; it is also the only column the validators check.
            this.ParaGridView1.Columns[0].ReadOnly = true;
            this.ParaGridView1.Columns[2].ReadOnly = true;
            this.ParaGridView2.Columns[0].ReadOnly = true;
            this.ParaGridView2.Columns[2].ReadOnly = true;
            
            const int column = 0;
            ParaGridView1.Columns[column].Width = 100;
            ParaGridView1.Columns[column].DefaultCellStyle.BackColor = Color.Bisque;
            ParaGridView1.Columns[column].DefaultCellStyle.Font = new Font(ParaGridView1.Font, FontStyle.Bold);
            ParaGridView1.Columns[column + 1].DefaultCellStyle.Font = new Font(ParaGridView1.Font, FontStyle.Regular);
            // The value column is 150 pixels wide (TotalParaRows1) and the description column 488.
            ParaGridView1.Columns[column + 1].Width = TotalParaRows1;
            ParaGridView1.Columns[column + 2].DefaultCellStyle.Font = new Font(ParaGridView1.Font, FontStyle.Regular);
            ParaGridView1.Columns[column + 2].Width = 488;

            ParaGridView2.Columns[column].Width = 100;
            ParaGridView2.Columns[column].DefaultCellStyle.BackColor = Color.Bisque;
            ParaGridView2.Columns[column].DefaultCellStyle.Font = new Font(ParaGridView1.Font, FontStyle.Bold);
            ParaGridView2.Columns[column + 1].DefaultCellStyle.Font = new Font(ParaGridView1.Font, FontStyle.Regular);
            ParaGridView2.Columns[column + 1].Width = TotalParaRows1;
            ParaGridView2.Columns[column + 2].DefaultCellStyle.Font = new Font(ParaGridView1.Font, FontStyle.Regular);
            ParaGridView2.Columns[column + 2].Width = 488;

            // No row starts out pending a write.
            for (int rowno = 0; rowno < sum_of_params; rowno++)
            {
                ParaModified[rowno] = false;
            }

            for (int rowno = 0; rowno < sum_of_params1; rowno++)
            {
                ParaModified1[rowno] = false;
            }
        }

        
        /// <summary>
        /// Lets showMessage send itself to the UI thread through Invoke.
        /// </summary>
        delegate void SetTextCallback(string text);

        
        //Show the machine current status on the Mon_Pan
        private void showMessage(string text)
        {

            // Can be called from worker threads such as RetryMsg. Invoke runs the same method
            // again on the UI thread, where InvokeRequired is false and the label is set directly.
            if (MarqMsg.InvokeRequired)
            {
                SetTextCallback d = new SetTextCallback(showMessage);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                MarqMsg.Text = text;
            }
        }
 
        /// <summary>
        /// Body of retryThread: shows the lost-connection text through showMessage's marshalling.
        /// </summary>
        public void RetryMsg()
        {
            showMessage(rm.GetString("lost_connection_wtih_30gm"));
        }
        /// <summary>
        /// Body of disconnectThread. Setting CallFromHandler first makes do_disconnect show the
        /// lost-connection text; do_disconnect itself moves the work onto the UI thread.
        /// </summary>
        public void DoDisconnect()
        {
            CallFromHandler = true;
            do_disconnect();
        }
        /// <summary>
        /// Handles a failed library call. It sets bCancel, stops the polling timer and shows the
        /// system panel. It then starts one message thread and one disconnect thread, but only if
        /// none has been started since the last do_connect.
        /// </summary>
        public void TCPRetrying(OcApiTCP.TErrorCode uErrorNO, string lpFunctionName, ref Boolean bCancel)
        {
            bCancel = true;
            Mon_timer.Enabled = false;
            if (retryThread == null)
            {
                retryThread = new Thread(new ThreadStart(this.RetryMsg));
                retryThread.Start();
            }

            SysButtonE();
            CallFromHandler = true;

            if(disconnectThread == null)
            {
                disconnectThread = new Thread(new ThreadStart(this.DoDisconnect));
                disconnectThread.Start();
            }
        }
        /// <summary>
        /// Runs after a successful retry: polling resumes and the marquee shows the retry-OK text.
        /// </summary>
        public void TCPRetried(string lpFunctionName)
        {
            Mon_timer.Enabled = true;
            showMessage(rm.GetString("30gm_retry_ok"));
        }
        //Switch to the Monitoring Panel
        private void Mon_btn_Click(object sender, EventArgs e)
        {
            // The first visit to the monitor after a connect loads the running program's text, if
            // a program number was read. Later visits skip this, because the timer reloads the
            // text when the program changes.
            if (CallFromConnBtn)
            {
                if (mainprogram_No != 0)
                {
                    get_running_content(ocMonView.MainProgram);
                }
                CallFromConnBtn = false;
            }
            // Each panel button shows its own panel and hides the other five, so exactly one panel
            // is visible.
            DbgValPan.Visible = false;
            System_Pan.Visible = false;
            Mon_pan.Visible = true;
            Sim_pan.Visible = false;
            Editor_pan.Visible = false;
            File_manager_pan.Visible = false;

        }

        //Switch to the Simulation Panel
        private void Sim_btn_Click(object sender, EventArgs e)
        {
            DbgValPan.Visible = false;
            System_Pan.Visible = false;
            Mon_pan.Visible = false;
            Sim_pan.Visible = true;
            Editor_pan.Visible = false;
            File_manager_pan.Visible = false;
        }

        //Switch to the Editor Panel
        private void Editor_btn_Click(object sender, EventArgs e)
        {
            DbgValPan.Visible = false;
            System_Pan.Visible = false;
            Mon_pan.Visible = false;
            Sim_pan.Visible = false;
            Editor_pan.Visible = true;
            File_manager_pan.Visible = false;
        }

        //Switch to the File Management Panel
        private void FileMang_btn_Click(object sender, EventArgs e)
        {
            // Besides switching panels, this copies the system IP into the file manager box and
            // rebuilds the local tree on every visit.
            DbgValPan.Visible = false;
            System_Pan.Visible = false;
            Mon_pan.Visible = false;
            Sim_pan.Visible = false;
            Editor_pan.Visible = false;
            File_manager_pan.Visible = true;
            FileManaIpAddrTBox.Text = IP_box.Text;
            this.PopulateTreeView();
        }

        private void Form1_Load(object sender, EventArgs e)
        {

        }

        //Switch to the System setting Panel
        private void Sys_btn_Click(object sender, EventArgs e)
        {
            SysButtonE();
        }
        /// <summary>
        /// Shared by Sys_btn_Click and TCPRetrying, so a lost connection also brings the system
        /// panel forward.
        /// </summary>
        public void SysButtonE()
        {
            DbgValPan.Visible = false;
            System_Pan.Visible = true;
            Mon_pan.Visible = false;
            Sim_pan.Visible = false;
            Editor_pan.Visible = false;
            File_manager_pan.Visible = false;
        }

        //Refresh Para Status
        private void ParaRefresh()
        {
            // Returns at once when not connected and leaves the table values as they were. Only
            // the selected tab's table is read: the first tab reads each row from Cnc.Param at
            // PARAM[row].M_param, the second from 8001 + row.
            if (!OcApiTCP.isConnected())
            {
                return;
            }
            RefreshDone = false;
            Int32 ParamVal;
            if (tabControl1.SelectedIndex == 0)
            {
                for (int rowno = 0; rowno < sum_of_params; rowno++)
                {
                    ParamVal = Cnc.Param[PARAM[rowno].M_param];
                    ParaValTable.Rows[rowno][1] = ParamVal;
                    // Progress is row * 100 / 193, so row 96 gives 9600 / 193 = 49. The last row
                    // gives 99; the dialog reaches 100 only when ProcessDone is set.
                    ProgressPercent = rowno * 100 / sum_of_params;
                }
            }
            else if(tabControl1.SelectedIndex ==1)
            {
                for (int rowno = 0; rowno < sum_of_params1; rowno++)
                {
                    ParamVal = Cnc.Param[Para1StartIdx + rowno];
                    ParaValTable1.Rows[rowno][1] = ParamVal;
                    ProgressPercent = rowno * 100 / sum_of_params1;
                }
            }
            int column = 0;
            // After a read, values show in blue and Update becomes available. The validators later
            // recolour single cells red or blue.
            ParaGridView1.Columns[column+1].DefaultCellStyle.ForeColor = Color.Blue;
            ParaGridView2.Columns[column+1].DefaultCellStyle.ForeColor = Color.Blue;
            ParaUpdateBtn.Enabled = true;
            
        }

        private void InProcessDiag()
        {
            // Opens a progress dialog that a worker thread polls. The caller does its work on the
            // UI thread and sets ProcessDone when finished.
            if (isProcessRunning) {
                MessageBox.Show(rm.GetString("process_is_running"));
                return;
            }
            ProgressPercent = 0;
            ProgressDialog progressDialog = new ProgressDialog();
            // Thread loop: push ProgressPercent to the dialog every 200 ms until ProcessDone, then
            // show 100, wait half a second and close the dialog.
            Thread thread = new Thread(delegate()
            {
                isProcessRunning = true;
                while (!ProcessDone)
                {
                    progressDialog.UpdateProgress(ProgressPercent);
                    Thread.Sleep(200);
                }
                progressDialog.UpdateProgress(100);
                Thread.Sleep(500);
                RefreshDone = true;
                // The dialog belongs to the UI thread, so the worker closes it through BeginInvoke
                // instead of calling Close directly.
                progressDialog.BeginInvoke(new System.Action(() => progressDialog.Close()));
                isProcessRunning = false;
            });
            // Cleared before the thread starts. A true value left over from an earlier job would
            // otherwise end the loop at once.
            ProcessDone = false;
            thread.Start();
            progressDialog.Show();
        }
		/* refresh
		 * 
		 * 
		 */
        private void ParaRefreshBtn_Click(object sender, EventArgs e)
        {
            // The timer is paused while the table is read, so its controller reads don't run
            // between the parameter reads. Setting ProcessDone afterwards closes the progress
            // dialog.
            Mon_timer.Enabled = false;
            InProcessDiag();
            
            ParaRefresh();
            
            ProcessDone = true;
            Mon_timer.Enabled = true;
        }

		/* Update button functioin
		 * 
		 */
        private void ParaUpdateBtn_Click(object sender, EventArgs e)
        {
			// Only connected sessions write. Otherwise a warning is shown and the flags stay set
			// for a later update.
			if (OcApiTCP.isConnected()) {
                InProcessDiag();
                if (tabControl1.SelectedIndex == 0)
                {
                    // Only rows flagged by validation are written, and each flag is cleared after
                    // its write so the next Update skips that row. If the user changed rows 3 and
                    // 10, exactly two parameters are sent.
                    for (int rowno = 0; rowno < sum_of_params; rowno++)
                    {
                        if (ParaModified[rowno])
                        {
                            int ParamVal = Convert.ToInt32(ParaValTable.Rows[rowno][1]);
                            Calleno.OpenCNC.Cnc.Param[PARAM[rowno].M_param] = ParamVal;
                            ParaModified[rowno] = false;
                        }
                    }
                }
                else if (tabControl1.SelectedIndex == 1)
                {
                    for (int rowno = 0; rowno < sum_of_params1; rowno++)
                    {
                        if (ParaModified1[rowno])
                        {
                            int ParamVal = Convert.ToInt32(ParaValTable1.Rows[rowno][1]);
                            Cnc.Param[Para1StartIdx + rowno] = ParamVal; ;
                            ParaModified1[rowno] = false;
                        }
                    }
                }
                // Reads the tab back after writing so the table shows the values the controller
                // now holds.
                ParaRefresh();
                ProcessDone = true;
				
			} else {
				MessageBox.Show(rm.GetString("lost_connection_wtih_30gm"), rm.GetString("warning"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			
            
        }

        /// <summary>
        /// Updates only value columns 1, 3, 5 and 7 of the existing rows, using the same layout as
        /// DbgTableInitial (row k holds k, k+100, k+200, k+300).
        /// </summary>
        private void RefreshDbgVal()
        {
            Int32[] DbgVal = new Int32[500];
            DbgVal = Cnc.DebugVar.Dump(0, 400);
            for (int k = 0; k < 100; k++)
            {
                DbgValTable.Rows[k][1] = DbgVal[k];
                DbgValTable.Rows[k][3] = DbgVal[k + 100];
                DbgValTable.Rows[k][5] = DbgVal[k + 200];
                DbgValTable.Rows[k][7] = DbgVal[k + 300];
            }
        }
        /// <summary>
        /// Shows the debug panel and reads it once. While the panel stays visible, the timer
        /// refreshes it on every second tick.
        /// </summary>
        private void DbgValBtn_Click(object sender, EventArgs e)
        {
            System_Pan.Visible = false;
            Mon_pan.Visible = false;
            Sim_pan.Visible = false;
            Editor_pan.Visible = false;
            File_manager_pan.Visible = false;
            DbgValPan.Visible = true;
            RefreshDbgVal();
        }
        /// <summary>
        /// Runs the simulation and shows its X, Y and Z position and line number. It clears any
        /// step highlight and resets pre_line_No, so stepping starts from the top again.
        /// </summary>
        private void Play_btn_Click(object sender, EventArgs e)
        {
            ocSimView.Play();
            sim_x_label.Text = ocSimView.Position[0].ToString();
            sim_Y_label.Text = ocSimView.Position[1].ToString();
            sim_Z_label.Text = ocSimView.Position[2].ToString();
            sim_lineNo.Text = ocSimView.LineNo.ToString();
            pre_line_No = 0;
            File_box.Select(0,File_box.Text.Length);
            File_box.SelectionColor = Color.Black;

        }

        /// <summary>
        /// Advances the simulation one step. The simulation's LineNo is used as a zero-based index:
        /// the label shows LineNo + 1, and the file box highlights line LineNo directly.
        /// </summary>
        private void Step_btn_Click(object sender, EventArgs e)
        {
            ocSimView.Step();
            sim_x_label.Text = ocSimView.Position[0].ToString();
            sim_Y_label.Text = ocSimView.Position[1].ToString();
            sim_Z_label.Text = ocSimView.Position[2].ToString();
            sim_lineNo.Text = (ocSimView.LineNo+1).ToString();
            int startindex;
            // Once the last highlight reached the end of the text, further steps only update the
            // labels.
            if (pre_line_No >= File_box.Lines.Length)
                return;
            File_box.Select(0, File_box.Text.Length);
            File_box.SelectionColor = Color.Black;
            // A step past the last text line leaves the whole text black with nothing highlighted.
            if (ocSimView.LineNo < File_box.Lines.Length)
            {
                startindex = File_box.GetFirstCharIndexFromLine(ocSimView.LineNo);
                File_box.Select(startindex, File_box.Lines[ocSimView.LineNo].Length);
                File_box.SelectionColor = Color.Blue;
                File_box.ScrollToCaret();
                pre_line_No = ocSimView.LineNo;
            }
            else
                return;
        }

        private void stop_btn_Click(object sender, EventArgs e)
        {
            Cnc.ResetCNC();
        }

        /// <summary>
        /// Both writes use the single value read first: bit 0 is set, then cleared, and every other
        /// bit keeps its read value. With a read value of 6, the writes are 7 and then 6.
        /// </summary>
        private void run_btn_Click(object sender, EventArgs e)
        {
            int tmp;
            tmp = Cnc.PLC.RRegister[520];
            Cnc.PLC.RRegister[520] = tmp | 1;
            Cnc.PLC.RRegister[520] = tmp & ~1;
        }

        private void FeedHoldBtn_Click(object sender, EventArgs e)
        {
            Cnc.Feedhold();
        }
        private void LoadFileBtn_Click(object sender, EventArgs e)
        {
            openFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;
            // The chosen path must contain the NC files folder under Program Files. Both sides are
            // compared in lower case, with forward slashes turned into backslashes. On a mismatch
            // the user is warned and the method calls itself to reopen the dialog, until a valid
            // file is picked or the dialog is cancelled.
            String install_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles).ToLower();
            if (!openFileDialog.FileName.ToLower().Replace('/', '\\').Contains(install_path + @"\ralmerio\30gm\opencnc\ncfiles"))
            {
                MessageBox.Show(rm.GetString("select_wrong_folder"), rm.GetString("warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                openFileDialog.FileName = "";
                LoadFileBtn_Click(sender, e);
                return;
            }

            StreamReader reader = new StreamReader(openFileDialog.FileName);            
            if(reader == null)
            {
                MessageBox.Show(rm.GetString("cannot_open_file"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Before each load, parameters 5 and 9 are set to 9 and parameters 20 to 29 are set to
            // the fixed values below.
            Cnc.Param[5] = 9;
            Cnc.Param[9] = 9;
            Cnc.Param[20] = 0;
            Cnc.Param[21] = 1;
            Cnc.Param[22] = 2;
            Cnc.Param[23] = 3;
            Cnc.Param[24] = 0;
            Cnc.Param[25] = 0;
            Cnc.Param[26] = 6;
            Cnc.Param[27] = 0;
            Cnc.Param[28] = 0;
            Cnc.Param[29] = 0;

            string mainProgram =Path.GetFileName(openFileDialog.FileName);
            // The running simulation is aborted before its main program is replaced. The same file
            // is also read into File_box so Step can highlight its lines.
            ocSimView.Abort();
            ocSimView.MainProgram = openFileDialog.FileName;
            LoadNCFileTBox.Text = mainProgram;
            NCFileNameLbl.Text = mainProgram;
            sim_lineNo.Text = (ocSimView.LineNo).ToString();
            ocSimView.Play();
            
            String line = reader.ReadToEnd();
            
            File_box.Text = line;
            pre_line_No = 0;
        }

        private void Form1_Leave(object sender, EventArgs e)
        {
            // Disconnects when focus leaves the form while connected.
            if (OcApiTCP.isConnected())
            {
                this.do_disconnect();
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refreshes only until each tab has been read once. Connecting reads tab 0 and clears
            // its flag, so the first switch to tab 1 reads that tab and clears the second flag;
            // after that, switching tabs no longer reads the controller.
            if (!FirstTimeTab1Ref && !FirstTimeTab2Ref)
                return;
            ParaRefresh();
            if (tabControl1.SelectedIndex == 0)
            {
                FirstTimeTab1Ref = false;

            }
            else if (tabControl1.SelectedIndex == 1)
            {
                FirstTimeTab2Ref = false;

            }
        }

        //Check Cell legibility
        private void ParaGridView1_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Arms the validator for this edit only. CellValueChanged disarms it again once the
            // value is committed.
            StartValidating = true;

        }

        private void ParaGridView1_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {

            // The new-row placeholder is skipped.
            if (ParaGridView1.Rows[e.RowIndex].IsNewRow)
                return;

            // Only the value column is checked, and only while an edit is armed, so leaving cells
            // that were not edited passes freely.
            if (!StartValidating || e.ColumnIndex!= 1)
                return;
           
            String newPriceString = e.FormattedValue.ToString();
            int value;
            // Text that is not an integer cancels validation, which keeps the cell in edit mode
            // until it parses or the edit is undone.
            if (!int.TryParse(newPriceString, out value))
            {
                e.Cancel = true;
            }
            else
            {
                int index = e.RowIndex;
                // Row i is checked against PARAM[i]. A positive result from isillegal turns the
                // cell red and unflags the row. The value stays in the table, but Update won't
                // send it.
                if(PARAM[index].isillegal(value) > 0)
                {
                    ParaGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Style = new DataGridViewCellStyle { ForeColor = Color.Red};
                    ParaModified[index] = false;
                    return;
                }
                // An in-range value is shown blue and flagged for the next Update.
                ParaGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Style = new DataGridViewCellStyle { ForeColor = Color.Blue };
                ParaModified[index] = true;
            }

        }

        private void ParaGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Disarms the validator once the edit is committed.
            StartValidating = false;
        }

        //Check Cell Legibility
        private void ParaGridView2_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            StartValidating1 = true;
        }
        private void ParaGridView2_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            StartValidating1 = false;
        }
        /// <summary>
        /// Same flow as the first grid, except that every row is checked against the single PARAM
        /// entry at index 193 instead of an entry of its own.
        /// </summary>
        private void ParaGridView2_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (ParaGridView2.Rows[e.RowIndex].IsNewRow)
                return;
            if (!StartValidating1 || e.ColumnIndex != 1)
                return;
            String Value1_string = e.FormattedValue.ToString();
            int value;
            if (!int.TryParse(Value1_string, out value))
            {
                e.Cancel = true;
            }
            else
            {
                int index = e.RowIndex;
                if (PARAM[sum_of_params].isillegal(value) > 0)
                {
                    ParaGridView2.Rows[e.RowIndex].Cells[e.ColumnIndex].Style = new DataGridViewCellStyle { ForeColor = Color.Red };
                    ParaModified1[index] = false;
                    return;
                }
                ParaGridView2.Rows[e.RowIndex].Cells[e.ColumnIndex].Style = new DataGridViewCellStyle { ForeColor = Color.Blue };
                ParaModified1[index] = true;
            }
        }

        //Connect to or disconnect from the controller
        private void connect_btn_Click(object sender, EventArgs e)
        {
            // The same button connects and disconnects, depending on online.
            if (online)
            {
                do_disconnect();
                return;
            }

            
            // Relies on the result of the last IP box validation, not on a fresh parse.
            if (!IPIsValid)
            {
                MessageBox.Show(rm.GetString("invalid_ip_address"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // After do_connect, only a live connection continues. The first tab is read under the
            // progress dialog and marked as read, and the controller features are enabled. The
            // file manager and simulation buttons are disabled while online, the reverse of what
            // do_disconnect does.
            do_connect();
            if (OcApiTCP.isConnected())
            {
                InProcessDiag();
                ParaRefresh();
                ProcessDone = true;
                FirstTimeTab1Ref = false;
                tabControl1.Enabled = true;
                CallFromConnBtn = true;
                Mon_btn.Enabled = true;
                File_manager_btn.Enabled = false;
                Sim_btn.Enabled = false;
                ParaRefreshBtn.Enabled = true;
                ParaUpdateBtn.Enabled = true;
                ParaImportBtn.Enabled = true;
                ParaExportBtn.Enabled = true;
                KerImportBtn.Enabled = true;
                KerExportBtn.Enabled = true;
                DbgValBtn.Enabled = true;
            }
        }

        private void get_running_content(string filename)
        {
            // Skips an empty name and "N/A", the text shown when no program is assigned.
            if (filename.Equals(string.Empty) || filename == "N/A")
                return;
            // Downloads the program file by FTP from the file manager address into the monitor
            // text box. IO and web errors are swallowed and the previous text stays.
            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(get_ftpaddr() + filename);
                reqFTP.Credentials = new NetworkCredential(FTPID, FTPPWD);
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                reqFTP.UseBinary = true;

                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    Mon_file_context_box.Text = reader.ReadToEnd();
                }
            }
            catch (IOException e)
            {
                
            }
            catch(WebException e)
            {
            }
        }
        //Connect to the controller
        private void do_connect()
        {
            // Connect errors are swallowed; success is judged only by isConnected afterwards.
            try
            {
                OcApiTCP.Connect(this.get_IP(), 1000);
            }
            catch
            {
            }

            // Clears both thread fields so that the next TCPRetrying on this connection can start
            // new threads.
            retryThread = null;
            disconnectThread = null;
            if(OcApiTCP.isConnected()){
                CallFromHandler = false;
            }
            else
            {
                MessageBox.Show(rm.GetString("connection_failed"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The program number comes from R register 522. The kernel version joins four version
            // parts with dots, and the I/O version joins R registers 64 and 65 with a dot.
            mainprogram_No = Cnc.PLC.RRegister[522];
            TVersionInfo ker_version = Cnc.Version[0];
            Ker_textbox.Text = ker_version.nFileMajorPart.ToString()+"."+ker_version.nFileMinorPart.ToString()+"."+ker_version.nFilePrivatePart.ToString()+"."+ker_version.nFileBuildPart.ToString();
            IOVer_Tbox.Text = Cnc.PLC.RRegister[64] + "." + Cnc.PLC.RRegister[65];
            // Program number 0 means nothing to monitor: a warning is shown, the program label
            // reads N/A and the program text is cleared.
            if (mainprogram_No == 0)
            {
                MessageBox.Show(rm.GetString("no_gcode_assigned_to_motion_controller"), rm.GetString("warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.run_btn.Enabled = false;
                this.pro_label.Text = "N/A";
                this.Mon_file_context_box.ResetText();
            }
            else
            {
                MessageBox.Show(rm.GetString("connection_ok"), rm.GetString("information"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                ocMonView.Abort();
                
                // The monitor view plays the program named "O" plus the four-digit number, for
                // example O0007 for 7. A failing Play is swallowed so the connect still completes.
                ocMonView.MainProgram = "O"+mainprogram_No.ToString("0000");
                ocMonView.OpMode = OCSimuView.EOpMode.Monitor;
                ocMonView.AutoMargin = true;
                try
                {
                    ocMonView.Play();
                }
                catch
                {
                }
                
                pro_label.Text = ocMonView.MainProgram;
                
            }
            this.run_btn.Enabled = true;
            online = true;
            this.connect_btn.Text = rm.GetString("disconnect");
            this.OnlineStatus_Label.Text = rm.GetString("on_line");
            this.MarqMsg.ForeColor = Color.Blue;
            this.MarqMsg.Text = rm.GetString("on_line");
            // From here the timer polls the controller until disconnect.
            Mon_timer.Enabled = true;
        }

        

        /// <summary>
        /// When called from a worker thread, the method calls itself through Invoke and returns, so
        /// the rest of the work runs exactly once, on the UI thread.
        /// </summary>
        public void do_disconnect()
        {
            Mon_timer.Enabled = false;
            if (this.InvokeRequired)
            {
                SetCallback d = new SetCallback(do_disconnect);
                this.Invoke(d);
                return;
            }
            else
            {

                OcApiTCP.DisconnectEx();
                this.connect_btn.Text = rm.GetString("connect");
                this.OnlineStatus_Label.Text = rm.GetString("off_line");
                
                // CallFromHandler chooses the red lost-connection text or the blue off-line text.
                if (CallFromHandler)
                {
                    this.MarqMsg.ForeColor = Color.Red;
                    this.MarqMsg.Text = rm.GetString("lost_connection_wtih_30gm");
                }
                else
                {
                    MarqMsg.Text = rm.GetString("off_line");
                    MarqMsg.ForeColor = Color.Blue;
                }
            }
            // Control states are restored as the mirror of connect_btn_Click: controller features
            // off, file manager and simulation on, version fields cleared.
            online = false;


            StatusShowPicBox.Image = Properties.Resources.Off;
            Mon_btn.Enabled = false;
            File_manager_btn.Enabled = true;
            Sim_btn.Enabled = true;
            ParaRefreshBtn.Enabled = false;
            ParaUpdateBtn.Enabled = false;
            ParaImportBtn.Enabled = false;
            ParaExportBtn.Enabled = false;
            KerImportBtn.Enabled = false;
            KerExportBtn.Enabled = false;
            DbgValBtn.Enabled = false;
            Ker_textbox.Text = " ";
            IOVer_Tbox.Text = "";
        }

        

        /// <summary>
        /// Each radio button sets its viewpoint when checked and then replays the view.
        /// CheckedChanged fires for both the button being unchecked and the one being checked, so
        /// Play runs on both events.
        /// </summary>
        private void Mon_XYZ_CheckedChanged(object sender, EventArgs e)
        {
            if (Mon_XYZ.Checked)
            {
                ocMonView.ViewpointMode = OCSimuView.EViewpointMode.XYZ;
            }
            ocMonView.Play();
        }

        private void Mon_XY_CheckedChanged(object sender, EventArgs e)
        {
            if (Mon_XY.Checked == true)
            {
                ocMonView.ViewpointMode = OCSimuView.EViewpointMode.XY;
            }
            ocMonView.Play();
        }

        private void Mon_YZ_CheckedChanged(object sender, EventArgs e)
        {
            if (Mon_YZ.Checked == true)
            {
                ocMonView.ViewpointMode = OCSimuView.EViewpointMode.YZ;
            }
            ocMonView.Play();
        }

        private void Mon_XZ_CheckedChanged(object sender, EventArgs e)
        {
            if (Mon_XZ.Checked == true)
            {
                ocMonView.ViewpointMode = OCSimuView.EViewpointMode.XZ;
            }
            ocMonView.Play();
        }

        private void Mon_YX_CheckedChanged(object sender, EventArgs e)
        {
            if (Mon_YX.Checked)
            {
                ocMonView.ViewpointMode = OCSimuView.EViewpointMode.YX;
            }
            
            ocMonView.Play();
        }

        private void Mon_ZX_CheckedChanged(object sender, EventArgs e)
        {
            if (Mon_ZX.Checked)
            {
                ocMonView.ViewpointMode = OCSimuView.EViewpointMode.ZX;
            }
            ocMonView.Play();
        }

        private void Mon_ZY_CheckedChanged(object sender, EventArgs e)
        {
            if (Mon_ZY.Checked)
            {
                ocMonView.ViewpointMode = OCSimuView.EViewpointMode.ZY;
            }
            ocMonView.Play();
        }

        /// <summary>
        /// Same pattern as the monitor viewpoint handlers, applied to the simulation view.
        /// </summary>
        private void radioButton7_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton7.Checked)
            {
                ocSimView.ViewpointMode = OCSimuView.EViewpointMode.XYZ;
            }
            ocSimView.Play();
        }

        private void radioButton6_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton6.Checked)
            {
                ocSimView.ViewpointMode = OCSimuView.EViewpointMode.XY;
            }
            ocSimView.Play();
        }

        private void radioButton5_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton5.Checked)
            {
                ocSimView.ViewpointMode = OCSimuView.EViewpointMode.YZ;
            }
            ocSimView.Play();
        }

        private void radioButton4_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton4.Checked)
            {
                ocSimView.ViewpointMode = OCSimuView.EViewpointMode.XZ;
            }
            ocSimView.Play();
        }

        private void radioButton3_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton3.Checked)
            {
                ocSimView.ViewpointMode = OCSimuView.EViewpointMode.YX;
            }
            ocSimView.Play();
        }

        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton2.Checked)
            {
                ocSimView.ViewpointMode = OCSimuView.EViewpointMode.ZX;
            }
            ocSimView.Play();
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton1.Checked)
            {
                ocSimView.ViewpointMode = OCSimuView.EViewpointMode.ZY;
            }
            ocSimView.Play();
        }

        

        #region "Form1_LoadFor PARAMODFIED"
        /// <summary>
        /// Index order is significant. Entries 0 to 192 back the first-table rows in order, row i
        /// using PARAM[i]. Entries 193 to 198 get no row, and entry 193 supplies the range check
        /// used for every second-table row.
        /// </summary>
        public void construct_param()
        {
            PARAM[0] = new parameters(1, 15, 3, 0, 3, "IO 板數位濾波程度");
            PARAM[1] = new parameters(2, 17, 2, 1, 3, "控制精度");
            PARAM[2] = new parameters(3, 41, 0, 0, 1, "X 軸運動方向");
            PARAM[3] = new parameters(4, 42, 0, 0, 1, "Y 軸運動方向");
            PARAM[4] = new parameters(5, 43, 0, 0, 1, "Z 軸運動方向");
            PARAM[5] = new parameters(6, 61, 1000, 10, 2500000, "X 軸位置感測器解析度");
            PARAM[6] = new parameters(7, 62, 1000, 10, 2500000, "Y 軸位置感測器解析度");
            PARAM[7] = new parameters(8, 63, 1000, 10, 2500000, "Z 軸位置感測器解析度");
            PARAM[8] = new parameters(9, 81, 4, 1, 4, "X 軸回授倍頻");
            PARAM[9] = new parameters(10, 82, 4, 1, 4, "Y 軸回授倍頻");
            PARAM[10] = new parameters(11, 83, 4, 1, 4, "Z 軸回授倍頻");
            PARAM[11] = new parameters(12, 121, 1, 1, 999999999, "X 軸螺桿側齒數");
            PARAM[12] = new parameters(13, 122, 1, 1, 999999999, "X 軸馬達側齒數");
            PARAM[13] = new parameters(14, 123, 1, 1, 999999999, "Y 軸螺桿側齒數");
            PARAM[14] = new parameters(15, 124, 1, 1, 999999999, "Y 軸馬達側齒數");
            PARAM[15] = new parameters(16, 125, 1, 1, 999999999, "Z 軸螺桿側齒數");
            PARAM[16] = new parameters(17, 126, 1, 1, 999999999, "Z 軸馬達側齒數");
            PARAM[17] = new parameters(18, 161, 5000, 1, 1000000, "X 軸螺桿寬度(Pitch)");
            PARAM[18] = new parameters(19, 162, 5000, 1, 1000000, "Y 軸螺桿寬度(Pitch)");
            PARAM[19] = new parameters(20, 163, 5000, 1, 1000000, "Z 軸螺桿寬度(Pitch)");
            PARAM[20] = new parameters(21, 181, 30, 1, 1000000, "X 軸伺服系統的迴路增益(1/sec)");
            PARAM[21] = new parameters(22, 182, 30, 1, 1000000, "Y 軸伺服系統的迴路增益(1/sec)");
            PARAM[22] = new parameters(23, 183, 30, 1, 1000000, "Z 軸伺服系統的迴路增益(1/sec)");
            PARAM[23] = new parameters(24, 201, 2, 0, 2, "X 軸感測器型態");
            PARAM[24] = new parameters(25, 202, 2, 0, 2, "Y 軸感測器型態");
            PARAM[25] = new parameters(26, 203, 2, 0, 2, "Z 軸感測器型態");
            PARAM[26] = new parameters(27, 221, 0, 0, 5, "X 軸的軸型態");
            PARAM[27] = new parameters(28, 222, 0, 0, 5, "Y 軸的軸型態");
            PARAM[28] = new parameters(29, 223, 0, 0, 5, "Z 軸的軸型態");
            PARAM[29] = new parameters(30, 241, 0, 0, 3, "X 軸位置雙回授對應的軸卡端口號碼");
            PARAM[30] = new parameters(31, 242, 0, 0, 3, "Y 軸位置雙回授對應的軸卡端口號碼");
            PARAM[31] = new parameters(32, 243, 0, 0, 3, "Z 軸位置雙回授對應的軸卡端口號碼");
            PARAM[32] = new parameters(33, 261, 250, 10, 2500000, "X 軸雙回授解析度");
            PARAM[33] = new parameters(34, 262, 250, 10, 2500000, "Y 軸雙回授解析度");
            PARAM[34] = new parameters(35, 263, 250, 10, 2500000, "Z 軸雙回授解析度");
            PARAM[35] = new parameters(36, 301, 4, 1, 4, "X 軸雙回授回授倍頻");
            PARAM[36] = new parameters(37, 302, 4, 1, 4, "Y 軸雙回授回授倍頻");
            PARAM[37] = new parameters(38, 303, 4, 1, 4, "Z 軸雙回授回授倍頻");
            PARAM[38] = new parameters(39, 381, 0, 0, 4, "X 軸向控制模式");
            PARAM[39] = new parameters(40, 382, 0, 0, 4, "Y 軸向控制模式");
            PARAM[40] = new parameters(41, 383, 0, 0, 4, "Z 軸向控制模式");
            PARAM[41] = new parameters(42, 401, 300, 0, 60000, "切削的加減速時間");
            PARAM[42] = new parameters(43, 402, 150, 1, 60000, "加速到加速度 1G 所需的時間");
            PARAM[43] = new parameters(44, 404, 20, 0, 60000, "後加減速切削鐘型加減速時間");
            PARAM[44] = new parameters(45, 405, 5000, 6, 3600000, "切削時的最高進給速度");
            PARAM[45] = new parameters(46, 406, 500, 6, 3600000, "轉角參考速度");
            PARAM[46] = new parameters(47, 408, 500, 0, 3600000, "半徑 5mm 圓弧切削參考速度");
            PARAM[47] = new parameters(48, 410, 200, 10, 60000, "手輪加減速時間");
            PARAM[48] = new parameters(49, 411, 0, 0, 1, "G00 運動方式");
            PARAM[49] = new parameters(50, 413, 0, 0, 2, "G92(G92.1)座標保留模式設定");
            PARAM[50] = new parameters(51, 414, 0, 0, 2, "工作座標系統保留模式");
            PARAM[51] = new parameters(52, 421, 30, 0, 300000, "G09 停止位置 X 軸檢查");
            PARAM[52] = new parameters(53, 422, 30, 0, 300000, "G09 停止位置 Y 軸檢查");
            PARAM[53] = new parameters(54, 423, 30, 0, 300000, "G09 停止位置 Z 軸檢查");
            PARAM[54] = new parameters(55, 441, 200, 0, 60000, "X 軸移動的加減速時間");
            PARAM[55] = new parameters(56, 442, 200, 0, 60000, "Y 軸移動的加減速時間");
            PARAM[56] = new parameters(57, 443, 200, 0, 60000, "Z 軸移動的加減速時間");
            PARAM[57] = new parameters(58, 461, 10000, 6, 360000, "X 軸快速移動的最高推給速度");
            PARAM[58] = new parameters(59, 462, 10000, 6, 360000, "Y 軸快速移動的最高推給速度");
            PARAM[59] = new parameters(60, 463, 10000, 6, 360000, "Z 軸快速移動的最高推給速度");
            PARAM[60] = new parameters(61, 481, 30, 0, 300000, "G09 快速停止位置 X 軸檢查");
            PARAM[61] = new parameters(62, 482, 30, 0, 300000, "G09 快速停止位置 Y 軸檢查");
            PARAM[62] = new parameters(63, 483, 30, 0, 300000, "G09 快速停止位置 Z 軸檢查");
            PARAM[63] = new parameters(64, 501, 0, 0, 15000, "X 軸快速移動(G00)最低速度值");
            PARAM[64] = new parameters(65, 502, 0, 0, 15000, "Y 軸快速移動(G00)最低速度值");
            PARAM[65] = new parameters(66, 503, 0, 0, 15000, "Z 軸快速移動(G00)最低速度值");
            PARAM[66] = new parameters(67, 521, 6000, 6, 3600000, "X 軸 JOG 速度");
            PARAM[67] = new parameters(68, 522, 6000, 6, 3600000, "Y 軸 JOG 速度");
            PARAM[68] = new parameters(69, 523, 6000, 6, 3600000, "Z 軸 JOG 速度");
            PARAM[69] = new parameters(70, 541, 50, 0, 60000, "X 軸直線補間(G01)的加減速時間");
            PARAM[70] = new parameters(71, 542, 50, 0, 60000, "Y 軸直線補間(G01)的加減速時間");
            PARAM[71] = new parameters(72, 543, 50, 0, 60000, "Z 軸直線補間(G01)的加減速時間");
            PARAM[72] = new parameters(73, 561, 100, 50, 300000, "X 軸位置遺失位置檢查誤差值");
            PARAM[73] = new parameters(74, 562, 100, 50, 300000, "Y 軸位置遺失位置檢查誤差值");
            PARAM[74] = new parameters(75, 563, 100, 50, 300000, "Z 軸位置遺失位置檢查誤差值");
            PARAM[75] = new parameters(76, 581, 0, -10000, 1000, "X 軸速度前饋補償百分比");
            PARAM[76] = new parameters(77, 582, 0, -10000, 1000, "Y 軸速度前饋補償百分比");
            PARAM[77] = new parameters(78, 583, 0, -10000, 1000, "Z 軸速度前饋補償百分比");
            PARAM[78] = new parameters(79, 601, 500, 6, 3600000, "X 軸轉角參考速度(mm/min)");
            PARAM[79] = new parameters(80, 602, 500, 6, 3600000, "Y 軸轉角參考速度(mm/min)");
            PARAM[80] = new parameters(81, 603, 500, 6, 3600000, "Z 軸轉角參考速度(mm/min)");
            PARAM[81] = new parameters(82, 621, 5000, 6, 3600000, "X 軸直線補間(G01)的最高進給速度");
            PARAM[82] = new parameters(83, 622, 5000, 6, 3600000, "Y 軸直線補間(G01)的最高進給速度");
            PARAM[83] = new parameters(84, 623, 5000, 6, 3600000, "Z 軸直線補間(G01)的最高進給速度");
            PARAM[84] = new parameters(85, 641, 10, 1, 60000, "X 軸加加速度加減速時間");
            PARAM[85] = new parameters(86, 642, 10, 1, 60000, "Y 軸加加速度加減速時間");
            PARAM[86] = new parameters(87, 643, 10, 1, 60000, "Z 軸加加速度加減速時間");
            PARAM[87] = new parameters(88, 661, 6000, 0, 3600000, "X 軸手輪的最高速度");
            PARAM[88] = new parameters(89, 662, 6000, 0, 3600000, "Y 軸手輪的最高速度");
            PARAM[89] = new parameters(90, 663, 6000, 0, 3600000, "Z 軸手輪的最高速度");
            PARAM[90] = new parameters(91, 821, 10000, 0, 240000, "X 軸第一段尋原點速度");
            PARAM[91] = new parameters(92, 822, 10000, 0, 240000, "Y 軸第一段尋原點速度");
            PARAM[92] = new parameters(93, 823, 10000, 0, 240000, "Z 軸第一段尋原點速度");
            PARAM[93] = new parameters(94, 841, 2000, 0, 240000, "X 軸第二段尋原點速度");
            PARAM[94] = new parameters(95, 842, 2000, 0, 240000, "Y 軸第二段尋原點速度");
            PARAM[95] = new parameters(96, 843, 2000, 0, 240000, "Z 軸第二段尋原點速度");
            PARAM[96] = new parameters(97, 861, 0, 0, 1, "X 軸尋原點方向");
            PARAM[97] = new parameters(98, 862, 0, 0, 1, "Y 軸尋原點方向");
            PARAM[98] = new parameters(99, 863, 0, 0, 1, "Z 軸尋原點方向");
            PARAM[99] = new parameters(100, 881, 0, -99999999, 99999999, "X 軸原點的偏移量");
            PARAM[100] = new parameters(101, 882, 0, -99999999, 99999999, "Y 軸原點的偏移量");
            PARAM[101] = new parameters(102, 883, 0, -99999999, 99999999, "Z 軸原點的偏移量");
            PARAM[102] = new parameters(103, 901, 3, 3, 10000, "X 軸零速檢查視窗");
            PARAM[103] = new parameters(104, 902, 3, 3, 10000, "Y 軸零速檢查視窗");
            PARAM[104] = new parameters(105, 903, 3, 3, 10000, "Z 軸零速檢查視窗");
            PARAM[105] = new parameters(106, 921, 0, 0, 1, "X 軸 Home Dog 極性(0:正;1:負)");
            PARAM[106] = new parameters(107, 922, 0, 0, 1, "Y 軸 Home Dog 極性(0:正;1:負)");
            PARAM[107] = new parameters(108, 923, 0, 0, 1, "Z 軸 Home Dog 極性(0:正;1:負)");
            PARAM[108] = new parameters(109, 941, 0, 0, 1, "啟動 X 軸尋原點柵格功能(0:關閉;1:啟動)");
            PARAM[109] = new parameters(110, 942, 0, 0, 1, "啟動 Y 軸尋原點柵格功能(0:關閉;1:啟動)");
            PARAM[110] = new parameters(111, 943, 0, 0, 1, "啟動 Z 軸尋原點柵格功能(0:關閉;1:啟動)");
            PARAM[111] = new parameters(112, 961, 0, 0, 3, "X 軸尋原點方法");
            PARAM[112] = new parameters(113, 962, 0, 0, 3, "Y 軸尋原點方法");
            PARAM[113] = new parameters(114, 963, 0, 0, 3, "Z 軸尋原點方法");
            PARAM[114] = new parameters(115, 981, 5, 1, 999999, "X 軸尋原點第二段保護圈數(編碼器型態)");
            PARAM[115] = new parameters(116, 982, 5, 1, 999999, "Y 軸尋原點第二段保護圈數(編碼器型態)");
            PARAM[116] = new parameters(117, 983, 5, 1, 999999, "Z 軸尋原點第二段保護圈數(編碼器型態)");
            PARAM[117] = new parameters(118, 1001, 0, 0, 1, "X 軸快速原點復歸功能");
            PARAM[118] = new parameters(119, 1002, 0, 0, 1, "Y 軸快速原點復歸功能");
            PARAM[119] = new parameters(120, 1003, 0, 0, 1, "Z 軸快速原點復歸功能");
            PARAM[120] = new parameters(121, 1221, 0, 0, 2, "X 軸啟動背隙補償");
            PARAM[121] = new parameters(122, 1222, 0, 0, 2, "Y 軸啟動背隙補償");
            PARAM[122] = new parameters(123, 1223, 0, 0, 2, "Z 軸啟動背隙補償");
            PARAM[123] = new parameters(124, 1241, 0, -999999, 999999, "X 軸 G00 背隙量(BLU)");
            PARAM[124] = new parameters(125, 1242, 0, -999999, 999999, "Y 軸 G00 背隙量(BLU)");
            PARAM[125] = new parameters(126, 1243, 0, -999999, 999999, "Z 軸 G00 背隙量(BLU)");
            PARAM[126] = new parameters(127, 1261, 0, -999999, 999999, "X 軸 G01 背隙量(BLU)");
            PARAM[127] = new parameters(128, 1262, 0, -999999, 999999, "Y 軸 G01 背隙量(BLU)");
            PARAM[128] = new parameters(129, 1263, 0, -999999, 999999, "Z 軸 G01 背隙量(BLU)");
            PARAM[129] = new parameters(130, 1281, 800, 0, 3000, "X 軸的背隙臨界速度(mm/min)");
            PARAM[130] = new parameters(131, 1282, 800, 0, 3000, "Y 軸的背隙臨界速度(mm/min)");
            PARAM[131] = new parameters(132, 1283, 800, 0, 3000, "Z 軸的背隙臨界速度(mm/min)");
            PARAM[132] = new parameters(133, 1301, 0, 0, 2, "啟動 X 軸齒節誤差補償");
            PARAM[133] = new parameters(134, 1302, 0, 0, 2, "啟動 Y 軸齒節誤差補償");
            PARAM[134] = new parameters(135, 1303, 0, 0, 2, "啟動 Z 軸齒節誤差補償");
            PARAM[135] = new parameters(136, 1321, 50000, 1000, 99999999, "X 軸齒節誤差補償距長度(BLU)");
            PARAM[136] = new parameters(137, 1322, 50000, 1000, 99999999, "Y 軸齒節誤差補償距長度(BLU)");
            PARAM[137] = new parameters(138, 1323, 50000, 1000, 99999999, "Z 軸齒節誤差補償距長度(BLU)");
            PARAM[138] = new parameters(139, 1341, 50, 1, 100, "X 軸原點在補償表的位置編號");
            PARAM[139] = new parameters(140, 1342, 50, 1, 100, "Y 軸原點在補償表的位置編號");
            PARAM[140] = new parameters(141, 1343, 50, 1, 100, "Z 軸原點在補償表的位置編號");
            PARAM[141] = new parameters(142, 1401, 0, 0, 60000, "X 軸機構補償時間常數(ms)");
            PARAM[142] = new parameters(143, 1402, 0, 0, 60000, "Y 軸機構補償時間常數(ms)");
            PARAM[143] = new parameters(144, 1403, 0, 0, 60000, "Z 軸機構補償時間常數(ms)");
            PARAM[144] = new parameters(145, 1421, 1000, 0, 100000, "X 軸靜態最大雙迴授誤差(BLU)");
            PARAM[145] = new parameters(146, 1422, 1000, 0, 100000, "Y 軸靜態最大雙迴授誤差(BLU)");
            PARAM[146] = new parameters(147, 1423, 1000, 0, 100000, "Z 軸靜態最大雙迴授誤差(BLU)");
            PARAM[147] = new parameters(148, 2001, 100, 10, 1000, "手輪第四段倍率設定");
            PARAM[148] = new parameters(149, 2041, 100, 100, 2500000, "手輪解析度(Pulse/轉)");
            PARAM[149] = new parameters(150, 2051, 4, 1, 4, "手輪回授倍頻");
            PARAM[150] = new parameters(151, 2061, 1, 1, 999999999, "手輪螺桿側齒數");
            PARAM[151] = new parameters(152, 2062, 1, 1, 999999999, "手輪馬達側齒數");
            PARAM[152] = new parameters(153, 2401, 999999999, -999999999, 999999999, "X 軸軟體第一行程保護(+)方向的範圍");
            PARAM[153] = new parameters(154, 2402, -999999999, -999999999, 999999999, "X 軸軟體第一行程保護(-)方向的範圍");
            PARAM[154] = new parameters(155, 2403, 999999999, -999999999, 999999999, "Y 軸軟體第一行程保護(+)方向的範圍");
            PARAM[155] = new parameters(156, 2404, -999999999, -999999999, 999999999, "Y 軸軟體第一行程保護(-)方向的範圍");
            PARAM[156] = new parameters(157, 2405, 999999999, -999999999, 999999999, "Z 軸軟體第一行程保護(+)方向的範圍");
            PARAM[157] = new parameters(158, 2406, -999999999, -999999999, 999999999, "Z 軸軟體第一行程保護(-)方向的範圍");
            PARAM[158] = new parameters(159, 2441, 999999999, -999999999, 999999999, "X 軸軟體第二行程保護(+)方向的範圍");
            PARAM[159] = new parameters(160, 2442, -999999999, -999999999, 999999999, "X 軸軟體第二行程保護(-)方向的範圍");
            PARAM[160] = new parameters(161, 2443, 999999999, -999999999, 999999999, "Y 軸軟體第二行程保護(+)方向的範圍");
            PARAM[161] = new parameters(162, 2444, -999999999, -999999999, 999999999, "Y 軸軟體第二行程保護(-)方向的範圍");
            PARAM[162] = new parameters(163, 2445, 999999999, -999999999, 999999999, "Z 軸軟體第二行程保護(+)方向的範圍");
            PARAM[163] = new parameters(164, 2446, -999999999, -999999999, 999999999, "Z 軸軟體第二行程保護(-)方向的範圍");
            PARAM[164] = new parameters(165, 2481, 0, 0, 2, "第二軟體行程極限保留模式設定");
            PARAM[165] = new parameters(166, 2801, 0, -999999999, 999999999, "X 軸第二參考點機械座標位置");
            PARAM[166] = new parameters(167, 2802, 0, -999999999, 999999999, "Y 軸第二參考點機械座標位置");
            PARAM[167] = new parameters(168, 2803, 0, -999999999, 999999999, "Z 軸第二參考點機械座標位置");
            PARAM[168] = new parameters(169, 2821, 0, -999999999, 999999999, "X 軸第三參考點機械座標位置");
            PARAM[169] = new parameters(170, 2822, 0, -999999999, 999999999, "Y 軸第三參考點機械座標位置");
            PARAM[170] = new parameters(171, 2823, 0, -999999999, 999999999, "Z 軸第三參考點機械座標位置");
            PARAM[171] = new parameters(172, 2841, 0, -999999999, 999999999, "X 軸第四參考點機械座標位置");
            PARAM[172] = new parameters(173, 2842, 0, -999999999, 999999999, "Y 軸第四參考點機械座標位置");
            PARAM[173] = new parameters(174, 2843, 0, -999999999, 999999999, "Z 軸第四參考點機械座標位置");
            PARAM[174] = new parameters(175, 3202, 5000, 100, 5000, "I/O 掃瞄時間");
            PARAM[175] = new parameters(176, 3203, 5000, 500, 2000000, "補間時間");
            PARAM[176] = new parameters(177, 3207, 2, 1, 2, "Override 段數選擇模式");
            PARAM[177] = new parameters(178, 3221, 0, 0, 1, "除錯模式");
            PARAM[178] = new parameters(179, 3235, 1, 1, 1, "FBs-30GM 站號設定");
            PARAM[179] = new parameters(180, 3241, 0, 0, 1, "程式小數點型態");
            PARAM[180] = new parameters(181, 3805, 1000, 0, 60000, "靜態雙回授誤差檢查延遲時間");
            PARAM[181] = new parameters(182, 3807, 5, 0, 1000, "圓弧終點不在圓弧上檢查視窗(BLU)");
            PARAM[182] = new parameters(183, 3811, 0, 0, 400, "公用變數永久保留區起始位置");
            PARAM[183] = new parameters(184, 3817, 10000, 0, 100000, "雙回授嚴重容許誤差值");
            PARAM[184] = new parameters(185, 3818, 0, 0, 50, "雙迴授自我檢測容許誤差量(pulse)");
            PARAM[185] = new parameters(186, 3821, 0, 0, 3, "軸耦合主動軸軸號");
            PARAM[186] = new parameters(187, 3822, 0, 0, 3, "軸耦合從動軸軸號");
            PARAM[187] = new parameters(188, 3823, 1, 1, 999999, "軸耦合主動軸分量");
            PARAM[188] = new parameters(189, 3824, 0, -999999999, 999999999, "軸耦合從動軸分量");
            PARAM[189] = new parameters(190, 3825, 0, 0, 5, "軸耦合型態");
            PARAM[190] = new parameters(191, 3826, 0, 0, 60000, "軸耦合耦合時間");
            PARAM[191] = new parameters(192, 3827, 0, 0, 60000, "軸耦合分離時間");
            PARAM[192] = new parameters(193, 3837, 0, 0, 2, "初始命令模式選擇");
            PARAM[193] = new parameters(194, 8001, 0, -999999, 999999, "X 軸齒節誤差絕對補償正向表編號");
            PARAM[194] = new parameters(195, 8101, 0, -999999, 999999, "X 軸齒節誤差絕對補償負向表編號");
            PARAM[195] = new parameters(196, 8201, 0, -999999, 999999, "Y 軸齒節誤差絕對補償正向表編號");
            PARAM[196] = new parameters(197, 8301, 0, -999999, 999999, "Y 軸齒節誤差絕對補償負向表編號");
            PARAM[197] = new parameters(198, 8401, 0, -999999, 999999, "Z 軸齒節誤差絕對補償正向表編號");
            PARAM[198] = new parameters(199, 8501, 0, -999999, 999999, "Z 軸齒節誤差絕對補償負向表編號");
        }
        #endregion
        #region "original but refined Timer"
        /// <summary>
        /// A tick disconnects if the link is gone, then works on a five-tick cycle. Ticks 1 and 3
        /// refresh the monitor panel, ticks 2 and 4 refresh the debug panel when it is visible, and
        /// tick 5 checks status, blinks the picture and resets timerCnt to 0, so that tick skips
        /// the monitor refresh.
        /// </summary>
        private void Mon_timer_Tick(object sender, EventArgs e)
        {
            if (!OcApiTCP.isConnected())
            {
                do_disconnect();
                return;
            }
            timerCnt++;
            if (timerCnt % 5 == 0)
            {
                // A value of 255 in S bit 31 is treated as an alarm. The marquee turns red and
                // shows the first pending alarm: class ID 2 with alarm ID 15 reads "Motor Alarm:
                // No.15".
                if (Cnc.PLC.SBit[31] == 255)
                {
                    MarqMsg.ForeColor = Color.Red;
                    AlarmFlag = true;
                    TAlarmInfo[] tmpAlarm = new TAlarmInfo[20];
                    tmpAlarm = Cnc.Alarm.GetPending();
                    AlarmMoId = (int)tmpAlarm[0].ClassID;
                    AlarmId = tmpAlarm[0].AlarmID;
                    MarqMsg.Text = AlmModuleName[AlarmMoId] + " Alarm: No." + AlarmId.ToString();
                }
                else
                {
                    // This local read shadows the field. It only decides which text to show and
                    // leaves change detection to the monitor refresh below.
                    Int32 mainprogram_No = Cnc.PLC.RRegister[522];
                    if (mainprogram_No == 0)
                        NoGcodeState = true;
                    else
                        NoGcodeState = false;
                        
                    if (NoGcodeState)
                    {
                        MarqMsg.ForeColor = Color.Red;
                        MarqMsg.Text = rm.GetString("no_g_code_progarm_assigned_to_motion_controller");
                    }
                    else
                    {
                        // No alarm and a program assigned: AlarmFlag is cleared and the marquee
                        // goes back to blue on-line.
                        MarqMsg.ForeColor = Color.Blue;
                        AlarmFlag = false;
                        MarqMsg.Text = rm.GetString("on_line");
                    }
                }
                
                timerCnt = 0;
                #region "OnlineStaCh"
                // While online, each status pass alternates between the dark and the light image,
                // picking the alarm or run image by AlarmFlag.
                if (online)
                {
                    if (OnlineStaCh)
                    {
                        if (AlarmFlag)
                        {
                            StatusShowPicBox.Image = Properties.Resources.AlarmDark;
                            
                        }
                        else
                        {
                            StatusShowPicBox.Image = Properties.Resources.RunDark;
                        }
                        OnlineStaCh = false;
                    }
                    else
                    {
                        if (AlarmFlag)
                        {
                            StatusShowPicBox.Image = Properties.Resources.AlarmLight;
                            
                        }
                        else
                        {
                            StatusShowPicBox.Image = Properties.Resources.RunLight;
                        }
                        OnlineStaCh = true;
                    }
                }
                #endregion
            }
            else if(timerCnt %2 ==0 && this.DbgValPan.Visible == true)
            {
                RefreshDbgVal();
            }
            
            // The monitor refresh runs only while its panel is visible.
            if (this.Mon_pan.Visible && (timerCnt + 1) % 2 == 0 )
            {
                // Each raw axis value is divided by 10 to the power of that axis's State value
                // (261, 262 or 263), which is also applied to the feedrates. A raw value of 12345
                // with an exponent of 3 shows as 12.345.
                machine_X_axis.Text = (Cnc.State[101] / Math.Pow(10, Cnc.State[261])).ToString();
                machine_Y_axis.Text = (Cnc.State[102] / Math.Pow(10, Cnc.State[262])).ToString();
                machine_Z_axis.Text = (Cnc.State[103] / Math.Pow(10, Cnc.State[263])).ToString();
                program_X_axis.Text = (Cnc.State[181] / Math.Pow(10, Cnc.State[261])).ToString();
                program_Y_axis.Text = (Cnc.State[182] / Math.Pow(10, Cnc.State[262])).ToString();
                program_Z_axis.Text = (Cnc.State[183] / Math.Pow(10, Cnc.State[263])).ToString();
                FeedrateX.Text = (Cnc.PLC.RRegister[701] / Math.Pow(10, Cnc.State[261])).ToString();
                FeedrateY.Text = (Cnc.PLC.RRegister[702] / Math.Pow(10, Cnc.State[262])).ToString();
                FeedrateZ.Text = (Cnc.PLC.RRegister[703] / Math.Pow(10, Cnc.State[263])).ToString();
                #region "running progam"
                // A program number different from the field means the controller switched
                // programs. Number 0 clears the view; any other number reloads the view and the
                // text and resets the highlight.
                Int32 mainprogram_No = Cnc.PLC.RRegister[522];
                if (this.mainprogram_No != mainprogram_No)
                {
                    this.mainprogram_No = mainprogram_No;
                    if (this.mainprogram_No == 0)
                    {
                        ocMonView.Abort();
                        pro_label.Text = "N/A";
                        this.Mon_file_context_box.ResetText();
                    }
                    else
                    {
                        NoGcodeState = false;
                        string filename = "O" + this.mainprogram_No.ToString("0000");
                        ocMonView.MainProgram = filename;
                        ocMonView.Play();
                        get_running_content(filename);
                        pre_running_line_No = 0;
                        pro_label.Text = ocMonView.MainProgram;
                    }

                }
                // Here LineNo is treated as one-based: line n highlights text line n - 1. The
                // highlight is redrawn only when the line changes, is nonzero and a program is
                // assigned.
                int runningLine = ocMonView.LineNo;
                if (pre_running_line_No != ocMonView.LineNo && ocMonView.LineNo != 0 && (Cnc.PLC.RRegister[522] != 0))
                {
                    int startindex;
                    // The early returns end the whole tick, so the running-line label keeps its
                    // old value on those ticks.
                    if (runningLine == 0)
                        return;
                    if (pre_running_line_No >= this.Mon_file_context_box.Lines.Length)
                        return;

                    // The previous highlight is cleared by colouring the whole text black before
                    // the new line is marked.
                    Mon_file_context_box.Select(0, Mon_file_context_box.Text.Length);
                    Mon_file_context_box.SelectionColor = Color.Black;

                    if (runningLine > this.Mon_file_context_box.Lines.Length) // Because of M0, runningLine > Lines.length
                        return;
                    startindex = this.Mon_file_context_box.GetFirstCharIndexFromLine(runningLine - 1);
                    Mon_file_context_box.Select(startindex, this.Mon_file_context_box.Lines[runningLine - 1].Length);
                    Mon_file_context_box.SelectionColor = Color.Blue;
                    Mon_file_context_box.ScrollToCaret();
                    pre_running_line_No = runningLine;

                }

                // Shows the line the view reports on every monitor tick, even when no highlight
                // was drawn.
                running_program_line.Text = runningLine.ToString();
                #endregion
            }
            if (timerCnt > 10)
            {
                timerCnt = 0;
            }
        }
        #endregion

        


        #region "FileManagement"
        private void PopulateTreeView()
        {
            // Rebuilds the tree from scratch. The root is shown in brackets in bold blue, and the
            // path text is set even when the folder is missing and no root node is added.
            Local_treeView.Nodes.Clear();
            TreeNode rootNode;
            DirectoryInfo info = new DirectoryInfo(localMotionFilePath);
            if (info.Exists)
            {
                rootNode = new TreeNode(info.Name);
                rootNode.Tag = info;
                rootNode.ImageKey = "folder";
                rootNode.Text = "[" + info.Name + "]       ";
                rootNode.ForeColor = Color.Blue;
                rootNode.NodeFont = new Font(this.Font.FontFamily, 10, FontStyle.Bold);
                GetFileSystem(info.GetFileSystemInfos(), rootNode);
                Local_treeView.Nodes.Add(rootNode);
                Local_treeView.ExpandAll();
            }
            LocalDir_TextBox.Text = info.FullName + @"\";
        }

        /// <summary>
        /// Adds one node per entry and recurses into each non-empty subfolder. Folders are
        /// bracketed, blue and bold and share one font object. Each node's Tag keeps its
        /// FileSystemInfo, which the drag handler reads for the full path.
        /// </summary>
        private void GetFileSystem(FileSystemInfo[] subSys, TreeNode nodeToAddTo)
        {
            TreeNode aNode;
            FileSystemInfo[] subSubSys;
            Font folderFont = new Font(this.Font.FontFamily, 10, FontStyle.Bold);
            foreach (FileSystemInfo subInfo in subSys)
            {
                aNode = new TreeNode(subInfo.Name, 0, 0);
                aNode.Tag = subInfo;
                if ((subInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    aNode.ImageKey = "folder";
                    aNode.Text = "[" + aNode.Text + "]";
                    aNode.ForeColor = Color.Blue;
                    aNode.NodeFont = folderFont;
                    subSubSys = ((DirectoryInfo)subInfo).GetFileSystemInfos();
                    if (subSubSys.Length != 0)
                    {
                        GetFileSystem(subSubSys, aNode);
                    }
                }
                else
                {
                    aNode.ImageKey = "file";
                }
                nodeToAddTo.Nodes.Add(aNode);
            }
        }

        //Read the motion file list from the 30gm FTP server
        private void LoadFtpListview()
        {
            // Lists the controller's NC folder into the FTP list view. DoEvents lets the status
            // message and the cleared list paint before the FTP calls block the UI.
            if (!IPIsValid)
            {
                MessageBox.Show(rm.GetString("invalid_ip_address"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Append_FTP_MSG(rm.GetString("reading_motion_files"));
            FTP_listView.Items.Clear();
            System.Windows.Forms.Application.DoEvents();
            FtpWebResponse response = null;
            StreamReader reader = null;
            try
            {
                // ConnectFTP swallows its own errors, so it only probes the server; the listing
                // request below does the real work.
                ConnectFTP();
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(get_ftpaddr());
                reqFTP.Credentials = new NetworkCredential(FTPID, FTPPWD);
                if (reqFTP == null)
                {
                    MessageBox.Show(rm.GetString("cannot_connect_to_30gm"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                reqFTP.UseBinary = true;
                response = (FtpWebResponse)reqFTP.GetResponse();
                if (response == null)
                {
                    MessageBox.Show(rm.GetString("cannot_connect_to_30gm"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                reader = new StreamReader(response.GetResponseStream());
                if (reader == null)
                {
                    MessageBox.Show(rm.GetString("cannot_connect_to_30gm"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // Each listing line is split on spaces. Field 3 becomes the name, field 2 the
                    // size, and fields 0 and 1 are joined as the time stamp that the comparator
                    // parses for column 2.
                    string[] fields = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    ListViewItem item = new ListViewItem(fields[3], 1);
                    ListViewItem.ListViewSubItem[] subItems = new ListViewItem.ListViewSubItem[] {
                        new ListViewItem.ListViewSubItem(item, fields[2]),
                        new ListViewItem.ListViewSubItem(item, fields[0] + "   " + fields[1]) };
                    item.SubItems.AddRange(subItems);
                    FTP_listView.Items.Add(item);
                }
                Append_FTP_MSG(rm.GetString("reading_complete"));
            }
            catch (Exception e)
            {
                Append_FTP_MSG(rm.GetString("cannot_connect_to_30gm"));
            }
            finally
            {
                if (reader != null) reader.Close();
                if (response != null) response.Close();
            }
        }

        private void FileManaConnBtn_Click(object sender, EventArgs e)
        {
            LoadFtpListview();
        }

        #region "begin to support the right-click mouse function and construct the GM file tree structure"
        private void FTP_listView_MouseClick(object sender, MouseEventArgs e)
        {
            //if right click
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // The menu opens at the screen cursor position, which is what Show(Point) expects.
                Point ClickPoint = Control.MousePosition;//get the mouse position
                contextMenuStrip1.Show(ClickPoint);

            }
        }
        /// <summary>
        /// Orders list items by the clicked column: column 0 by string comparison, column 1 as
        /// integer size by subtraction, column 2 by parsed time stamp, and any other column left
        /// unsorted. inverse negates the result for descending order.
        /// </summary>
        private class ListViewItemComparer : IComparer
        {
            private int col;
            bool inverse;
            public ListViewItemComparer()
            {
                col = 0;
                inverse = false;
            }
            public ListViewItemComparer(int column,bool inv)
            {
                col = column;
                inverse = inv;
            }
            public int Compare(object x, object y)
            {
                string xx =((ListViewItem)x).SubItems[col].Text;
                string yy = ((ListViewItem)y).SubItems[col].Text;
                int result;
                if (col == 0)
                {
                    result = String.Compare(xx, yy);
                }
                else if (col == 1)
                {
                    result = (Convert.ToInt32(xx) - Convert.ToInt32(yy));
                }
                else if (col == 2)
                {
                    // The text is split on spaces, dashes and colons, and the first three pieces
                    // are read as month, day and year, then hour and minute. Seconds are always 0.
                    string[] xtime = xx.Split(new [] {' ','-',':'},StringSplitOptions.RemoveEmptyEntries);
                    DateTime x_time = new DateTime(Convert.ToInt32(xtime[2]),
                                                   Convert.ToInt32(xtime[0]),
                                                   Convert.ToInt32(xtime[1]),
                                                   Convert.ToInt32(xtime[3]),
                                                   Convert.ToInt32(xtime[4]),
                                                   0);
                    string[] ytime = yy.Split(new [] {' ','-',':'},StringSplitOptions.RemoveEmptyEntries);
                    DateTime y_time = new DateTime(Convert.ToInt32(ytime[2]),
                                                   Convert.ToInt32(ytime[0]),
                                                   Convert.ToInt32(ytime[1]),
                                                   Convert.ToInt32(ytime[3]),
                                                   Convert.ToInt32(ytime[4]),
                                                   0);
                    result = DateTime.Compare(x_time, y_time);
                }
                else
                {
                    return 0;//not sorting
                }
                return inverse?result*-1:result;
            }
        }

        /// <summary>
        /// Files dropped from outside arrive as FileDrop: each one is uploaded, then the list is
        /// reloaded once. Otherwise the drop is expected to be text that the local tree started
        /// with the "fromtree" prefix, followed by the file's full path.
        /// </summary>
        private void FTP_listView_DragDrop(object sender, DragEventArgs e)
        {
            foreach (String format in e.Data.GetFormats())
            {
                if (format.Equals(DataFormats.FileDrop))
                {
                    String[] files = (String[])e.Data.GetData(DataFormats.FileDrop, false);
                    for (int i = 0; i < files.Length; i++)
                        file_upload(files[i]);

                    if (files.Length > 0)
                    {
                        LoadFtpListview();
                        return;
                    }
                }
            }

            String filename = (String)e.Data.GetData(DataFormats.StringFormat);
            if (filename.Substring(0, 8).Equals("fromtree"))
            {
                file_upload(filename.Substring(8));//from treeview
                LoadFtpListview();
            }
        }
        /// <summary>
        /// Uploads one local file under its own name. The name is taken from after the last slash
        /// or backslash, so a path ending in \O0001.txt uploads as O0001.txt.
        /// </summary>
        private void file_upload(String upload_file_addr)
        {
            FileStream fs = null;
            Stream stream = null;
            
            Append_FTP_MSG(rm.GetString("uploading_file") + " " + upload_file_addr + " ...");

            try
            {
                fs = File.Open(upload_file_addr, System.IO.FileMode.Open);
                
                if (fs == null)
                {
                    MessageBox.Show(rm.GetString("cannot_open_file"));
                    return;
                }
                int pos = upload_file_addr.LastIndexOfAny(new char[] { '\\', '/' });
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(get_ftpaddr() + upload_file_addr.Substring(pos + 1));
                reqFTP.Credentials = new NetworkCredential(FTPID, FTPPWD);
                if (reqFTP == null)
                {
                    MessageBox.Show(rm.GetString("cannot_connect_to_30gm"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
                reqFTP.Proxy = null;
                stream = reqFTP.GetRequestStream();
                if (stream == null)
                {
                    MessageBox.Show(rm.GetString("cannot_connect_to_30gm"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The whole file is read into one buffer. The buffer has one spare byte, and
                // exactly fs.Length bytes are sent.
                byte[] buffer = new byte[fs.Length + 1];
                fs.Read(buffer, 0, (int)fs.Length);
                stream.Write(buffer, 0, (int)fs.Length);
                Append_FTP_MSG(rm.GetString("uploading_finished"));
            }
            catch (UnauthorizedAccessException e)
            {
                Append_FTP_MSG(rm.GetString("cannot_upload_folder"));
                MessageBox.Show(rm.GetString("cannot_upload_folder"), rm.GetString("exception"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                Append_FTP_MSG(rm.GetString("cannot_connect_to_30gm"));
                MessageBox.Show(e.Message, rm.GetString("exception"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (fs != null) fs.Close();
                if (stream != null) stream.Close();
            }
        }
        private void FTP_listView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            String str;
            // The "fromftp" prefix lets the local tree's drop handler recognise a drag that came
            // from the FTP list.
            str = "fromftp" + ((ListViewItem)e.Item).Text;
            FTP_listView.DoDragDrop(str, DragDropEffects.Copy);
        }
        private void FTP_listView_DragEnter(object sender, DragEventArgs e)
        {
            
            // Accepts whatever effect the source allows; DragDrop decides what to do with the
            // data.
            e.Effect = e.AllowedEffect; 
        }

        //Local treeview extension
        private void Local_treeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Folders can't be dragged. A file drag carries "fromtree" followed by the full path
            // from the node's FileSystemInfo tag.
            TreeNode node = (TreeNode)e.Item;
            if (node.ImageKey == "folder")
            {
                return;
            }
            String str;
            str ="fromtree"+ ((FileSystemInfo)(((TreeNode)e.Item)).Tag).FullName;
            Local_treeView.DoDragDrop(str, DragDropEffects.Copy);
        }

        private void Local_treeView_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.AllowedEffect; 
        }
        #endregion
        #region "FTP list context menu"
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Deletes every selected entry one after another, then reloads the list once.
            for (int i = 0; i < FTP_listView.Items.Count; i++)
            {
                if (FTP_listView.Items[i].Selected)
                {
                    FTP_delete(FTP_listView.Items[i].Text);
                }
            }
            LoadFtpListview();
        }

        /// <summary>
        /// Deletes one file in the controller's NC folder. Failures only show the cannot-connect
        /// message.
        /// </summary>
        private void FTP_delete(string filename)
        {
            Append_FTP_MSG(rm.GetString("deleting_motion_files") + " " + filename + "....");
            System.Windows.Forms.Application.DoEvents();
            try
            {
                ConnectFTP();

                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(get_ftpaddr() + filename);
                reqFTP.Credentials = new NetworkCredential(FTPID, FTPPWD);
                reqFTP.Method = WebRequestMethods.Ftp.DeleteFile;
                
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                response.Close();
                Append_FTP_MSG(rm.GetString("deleting_complete") + "..........");
            }
            catch (Exception e)
            {
                Append_FTP_MSG(rm.GetString("cannot_connect_to_30gm"));
            }
        }

        /// <summary>
        /// Renames only the first selected entry, using the new name typed into the input box.
        /// Cancelling the box does nothing.
        /// </summary>
        private void renameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string filename = null;
            int i;
            for (i = 0; i < FTP_listView.Items.Count; i++)
            {
                if (FTP_listView.Items[i].Selected)
                {
                    filename = FTP_listView.Items[i].Text;
                    break;
                }
            }
            if (filename == null)
                return;

            InputBox rename_box = new InputBox();
            rename_box.setsubject(rm.GetString("rename_to"));
            rename_box.Text = rm.GetString("rename");
            rename_box.setTextBox(filename);
            DialogResult result = rename_box.ShowDialog();
            if (result != DialogResult.OK)
                return;
            try
            {
                ConnectFTP();

                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(get_ftpaddr() + filename);
                reqFTP.Credentials = new NetworkCredential(FTPID, FTPPWD);
                reqFTP.Method = WebRequestMethods.Ftp.Rename;
                reqFTP.RenameTo = rename_box.MSG;
                
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                LoadFtpListview();
                Append_FTP_MSG(rm.GetString("file_rename_completed"));
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (WebException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //Try to connect to 30gm FTP server
        private void ConnectFTP()
        {
                // Sends a plain directory listing and discards it. Any exception is swallowed, so
                // callers always go on to their own request.
                FtpWebRequest reqFTP;
                FtpWebResponse responseFileList = null;
                try
                {
                    reqFTP = (FtpWebRequest)FtpWebRequest.Create(get_ftpaddr());
                    reqFTP.Credentials = new NetworkCredential(FTPID, FTPPWD);
                    reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;

                    responseFileList = (FtpWebResponse)reqFTP.GetResponse();

                    if (responseFileList != null)
                    {
                        responseFileList.Close();
                    }
                    
                }
                catch (Exception e)
                {
                }
        }
        #endregion


        //Local file
        private void Local_treeView_DragOver(object sender, DragEventArgs e)
        {
            // While dragging over the tree, the node under the cursor becomes selected. The drop
            // itself doesn't use that node.
            TreeNode node;
            System.Drawing.Point p;
            p = ((TreeView)Local_treeView).PointToClient(new Point(e.X, e.Y));
            node = ((TreeView)Local_treeView).GetNodeAt(p);
            if (node != null)
                ((TreeView)Local_treeView).SelectedNode = node;

        }

        private void Local_treeView_DragDrop(object sender, DragEventArgs e)
        {
            ((TreeView)(sender)).ExpandAll();
            String filename = (String)e.Data.GetData(DataFormats.StringFormat);
            // Only drags that started in the FTP list are accepted. Even then, the downloads come
            // from every selected list item, not from the name the drag carried.
            if (filename == null || filename.Substring(0, 7) != "fromftp")
                {
                    MessageBox.Show("filename.Substring(0, 7) != ");
                    return;
                }
                filename = filename.Substring(7);
                // Appending a backslash and cutting at the last backslash gives back
                // localMotionFilePath itself, the download folder.
                string dir = localMotionFilePath + @"\";
                int pos = dir.LastIndexOf('\\');
                dir = dir.Substring(0, pos);
                for (int i = 0; i < FTP_listView.Items.Count; i++)
                {
                    if (FTP_listView.Items[i].Selected)
                    {
                        FTP_download(dir, FTP_listView.Items[i].Text);
                    }
                }
                PopulateTreeView();
        }
        /// <summary>
        /// Downloads one file from the controller's NC folder into dir, copying it in 1024-byte
        /// chunks until Read returns 0.
        /// </summary>
        private void FTP_download(string dir, string filename)
        {
            Stream stream = null;
            FileStream fs = null;
            Append_FTP_MSG(rm.GetString("downloading_file") + " " + filename + " ....");
            try
            {
                FtpWebRequest reqFTP;
                ConnectFTP();

                reqFTP = (FtpWebRequest)FtpWebRequest.Create(get_ftpaddr() + filename);
                reqFTP.Credentials = new NetworkCredential(FTPID, FTPPWD);
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                reqFTP.UseBinary = true;

                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                stream = response.GetResponseStream();


                // The local target is built from dir and the server-side name and must stay inside
                // dir. A name such as ..\x would resolve outside it and is refused with a message.
                string target = Path.GetFullPath(Path.Combine(dir, filename));
                if (!IsInsideFolder(dir, target))
                {
                    Append_FTP_MSG(rm.GetString("cannot_save_file_to_disk") + " " + filename);
                    return;
                }
                fs = File.Create(target);

                byte[] buffer = new byte[1024];
                while (true)
                {
                    int bytesread = stream.Read(buffer, 0, buffer.Length);
                    if (bytesread == 0)
                        break;
                    fs.Write(buffer, 0, bytesread);
                }
                Append_FTP_MSG(rm.GetString("downloading_finished") + "....");
                
            }
            catch (IOException e)
            {
                MessageBox.Show(e.Message);
            }
            catch (WebException e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (stream != null) stream.Close();
                if (fs != null) fs.Close();
            }
        }
        /// <summary>
        /// A separator is appended to the base before the prefix test, so base C:\a accepts C:\a\x
        /// but rejects C:\ab\x. The test ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string fullPath)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Downloads every selected entry into the folder the user picks, then rebuilds the local
        /// tree.
        /// </summary>
        private void downloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dirsel = new FolderBrowserDialog();
            dirsel.Description = rm.GetString("select_folder_to_download");
            dirsel.ShowNewFolderButton = false;
            dirsel.RootFolder = Environment.SpecialFolder.MyComputer;
            DialogResult dr;
            dr = dirsel.ShowDialog();
            if(dr != DialogResult.OK)
                return;
            for (int i = 0; i < FTP_listView.Items.Count; i++)
            {
                if (FTP_listView.Items[i].Selected)
                {
                    FTP_download(dirsel.SelectedPath, FTP_listView.Items[i].Text);
                }
            }
            PopulateTreeView();
        }

        //FTP server status
        private void Append_FTP_MSG(String msg)
        {
            // Setting SelectionColor before AppendText colours the appended text, so each entry is
            // a brown time stamp line followed by a black message line.
            FTP_MSG_box.SelectionColor = Color.Brown;
            FTP_MSG_box.AppendText(System.DateTime.Now.ToString() + "\n");
            FTP_MSG_box.SelectionColor = Color.Black;
            FTP_MSG_box.AppendText(msg + "\n");
            FTP_MSG_box.ScrollToCaret();
        }

        //Sort the FTP file list by the clicked column
        private void FTP_listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
           FTP_list_sorting(e.Column); 
        }

        //Sorting the FTP server folder 
        private void FTP_list_sorting(int col)
        {
            // A repeated click on the same column flips the order, and a new column starts
            // ascending.
            if (pre_sorting_column == col)
                sorting_inverse = !sorting_inverse;
            else
                sorting_inverse = false;

            pre_sorting_column = col;

            FTP_listView.Sorting = System.Windows.Forms.SortOrder.None;
            FTP_listView.View = System.Windows.Forms.View.Details;
            // Assigning a new comparer to ListViewItemSorter re-sorts the list.
            FTP_listView.ListViewItemSorter = new ListViewItemComparer(col,sorting_inverse);
        }

        private void Local_treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
        }

        //IP address
        private string get_IP()
        {
            return this.IP_box.Text;
        }

        /// <summary>
        /// Nc file addresses use the file manager IP box, while the parameter and kernel addresses
        /// below use IP_box; the Validating handlers keep the two boxes equal.
        /// </summary>
        private string get_ftpaddr()
        {
            return "ftp://" + this.FileManaIpAddrTBox.Text + @"/DiskC/OpenCnc/NcFiles/";
        }

        private string get_ftp_para_addr()
        {
            return "ftp://" + this.get_IP() + @"/DiskC/OpenCnc/Data/PARAM.DAT";
        }
        private string get_kernel_addr()
        {
            return "ftp://" + this.get_IP() + @"/DiskC/OpenCnc/Ladder/cnc.lad";
        }
        #endregion

        #region "copy from parameter loading calculation"
        /// <summary>
        /// Lets do_disconnect marshal itself onto the UI thread through Invoke.
        /// </summary>
        delegate void SetCallback();
        #endregion

        private void IP_box_Validating(object sender, CancelEventArgs e)
        {
            // The text is copied to the other box before it is checked. Only a parseable IPv4
            // address sets IPIsValid; e.Cancel is never set, so focus may leave an invalid box.
            FileManaIpAddrTBox.Text = IP_box.Text;
            String host = FileManaIpAddrTBox.Text;
            IPAddress ipObj;
            bool isValid = IPAddress.TryParse(host, out ipObj);
            if (!isValid)
            {
                IPIsValid = false;
                return;
            }

            if (ipObj.AddressFamily != AddressFamily.InterNetwork)
            {
                IPIsValid = false;
                return;
            }
            else
                IPIsValid = true;
        }

        private void FileManaIpAddrTBox_Validating(object sender, CancelEventArgs e)
        {
            // Mirror of IP_box_Validating for the file manager box.
            IP_box.Text = FileManaIpAddrTBox.Text;
            String host = FileManaIpAddrTBox.Text;
            IPAddress ipObj;
            bool isValid = IPAddress.TryParse(host, out ipObj);
            if (!isValid)
            {
                IPIsValid = false;
                return;
            }

            if (ipObj.AddressFamily != AddressFamily.InterNetwork)
            {
                IPIsValid = false;
                return;
            }
            else
                IPIsValid = true;
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Disconnects if connected and calls DisconnectEx once more either way. It then kills
            // every running process with the name looked up below and reports any error in a
            // message box.
            if (OcApiTCP.isConnected())
            {
                this.do_disconnect();
            }
            
            OcApiTCP.DisconnectEx();
            try
            {
                Process[] proz;
                proz = Process.GetProcessesByName("OCHost");
                foreach(Process pro in proz)
                {
                    pro.Kill();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        #region "Import / Export"
        private void ParaImportBtn_Click(object sender, EventArgs e)
        {
            // Parameters are uploaded as they are; the I/O plug-in import below decrypts first.
            ImportFile("dat 文件 (*.dat)|*.dat", get_ftp_para_addr(), false);
        }

        private void ParaExportBtn_Click(object sender, EventArgs e)
        {
            ExportFile("30GM_SYS_CONF.DAT", get_ftp_para_addr(), false, "dat 文件 (*.dat)|*.dat");
        }

        private void KerImportBtn_Click(object sender, EventArgs e)
        {
            ImportFile("plu 文件 (*.plu)|*.plu", get_kernel_addr(), true);
        }

        private void KerExportBtn_Click(object sender, EventArgs e)
        {
            ExportFile("io.plu", get_kernel_addr(), true, "plu 文件 (*.plu)|*.plu");
        }

        //Upload a local file to the given FTP address of the 30gm
        private void ImportFile(string filter, string ftp_file_addr, bool decrypt)
        {
            // Uploads a chosen local file to a fixed FTP path. The file is opened before the user
            // confirms, so finally closes it even when the import is cancelled.
            DialogResult result;
            FtpWebRequest reqFTP;
            FileStream fs = null;
            Stream stream = null;
            try
            {
                openFileDialog.Filter = filter;
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                    return;
                fs = File.Open(openFileDialog.FileName, FileMode.Open);
                if (fs == null)
                {
                    MessageBox.Show(rm.GetString("cannot_open_file"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                result = MessageBox.Show(this, rm.GetString("confirm_to_import_the_file"), rm.GetString("confirmation"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (result != DialogResult.OK)
                    return;
                reqFTP = (FtpWebRequest)WebRequest.Create(ftp_file_addr);
                reqFTP.Credentials = new NetworkCredential(FTPID, FTPPWD);
                if (reqFTP == null)
                {
                    MessageBox.Show(rm.GetString("cannot_connect_to_30gm"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
                reqFTP.Proxy = null;
                stream = reqFTP.GetRequestStream();
                if (stream == null)
                {
                    MessageBox.Show(rm.GetString("cannot_connect_to_30gm"), rm.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The buffer has one byte more than the file. For decryption it receives the
                // plaintext, which is shorter than the ciphertext, and DecryptFile trims it.
                byte[] buffer = new byte[fs.Length + 1];
                if (decrypt)
                {
                    buffer = DecryptFile(fs, buffer);
                }
                else
                {
                    fs.Read(buffer, 0, (int)fs.Length);
                }
                // A decrypted buffer is sent in full at its trimmed length; plain data is sent at
                // the file's length.
                stream.Write(buffer, 0, decrypt ? buffer.Length : (int)fs.Length);
                // After an import the user is told to restart the controller, and an online
                // session is ended.
                MessageBox.Show(rm.GetString("please_restart_30gm_and_connect_again"), rm.GetString("information"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (online)
                {
                    do_disconnect();
                }
            }
            catch (UnauthorizedAccessException e)
            {
                MessageBox.Show(rm.GetString("cannot_upload_folder"), rm.GetString("exception"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, rm.GetString("exception"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (fs != null) fs.Close();
                if (stream != null) stream.Close();
            }
        }

        //Download the given FTP address of the 30gm to a local file
        private void ExportFile(string file_name, string ftp_file_addr, bool encrypt, string filter)
        {
            // Downloads a fixed FTP file to a path the user picks. When encrypt is set, the stream
            // goes through EncryptFile; otherwise it is copied raw in 1024-byte chunks.
            Stream stream = null;
            FileStream fs = null;
            saveFileDialog.FileName = file_name;
            try
            {
                saveFileDialog.Filter = filter;
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                    return;
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(ftp_file_addr);
                reqFTP.Credentials = new NetworkCredential(FTPID, FTPPWD);
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                reqFTP.UseBinary = true;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                stream = response.GetResponseStream();
                if (encrypt)
                {
                    EncryptFile(stream, saveFileDialog.FileName);
                }
                else
                {
                    fs = File.Create(saveFileDialog.FileName);
                    byte[] buffer = new byte[1024];
                    while (true)
                    {
                        int bytesread = stream.Read(buffer, 0, buffer.Length);
                        if (bytesread == 0)
                            break;
                        fs.Write(buffer, 0, bytesread);
                    }
                }
                ProcessDone = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(rm.GetString("cannot_save_file_to_disk") + " " + e.Message, rm.GetString("exception"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (stream != null) stream.Close();
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Writes the downloaded stream to file_name, encrypted with Rijndael and PKCS7 padding.
        /// The key is the UTF-16 bytes of the password, two bytes per character, and the same bytes
        /// serve as both key and IV; DecryptFile must derive them the same way. Errors are shown in
        /// a message box.
        /// </summary>
        private void EncryptFile(Stream file_stream, string file_name)
        {
            try
            {
                string password = "<SECRET>";
                UnicodeEncoding encoding = new UnicodeEncoding();
                byte[] key = encoding.GetBytes(password);
                FileStream fsCrypt = new FileStream(file_name, FileMode.Create);
                RijndaelManaged rijndael = new RijndaelManaged();
                rijndael.Padding = PaddingMode.PKCS7;
                CryptoStream cs = new CryptoStream(fsCrypt, rijndael.CreateEncryptor(key, key), CryptoStreamMode.Write);
                byte[] buffer = new byte[1024];
                while (true)
                {
                    int bytesread = file_stream.Read(buffer, 0, buffer.Length);
                    if (bytesread == 0)
                        break;
                    cs.Write(buffer, 0, bytesread);
                }
                // Closing the CryptoStream flushes the final padded block before the file stream
                // is closed.
                file_stream.Close();
                cs.Close();
                fsCrypt.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, rm.GetString("exception"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Decrypts input_stream byte by byte into buffer, then resizes it to the byte count
        /// actually read. PKCS7 padding adds 1 to 16 bytes, so 32 ciphertext bytes yield at most 31
        /// plaintext bytes and fit the file-length-plus-one buffer.
        /// </summary>
        private byte[] DecryptFile(FileStream input_stream, byte[] buffer)
        {
            string password = "<SECRET>";
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] key = encoding.GetBytes(password);
            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.Padding = PaddingMode.PKCS7;
            CryptoStream cs = new CryptoStream(input_stream, rijndael.CreateDecryptor(key, key), CryptoStreamMode.Read);
            int data;
            int index = 0;
            while ((data = cs.ReadByte()) != -1)
            {
                buffer[index] = (byte)data;
                index++;
            }
            Array.Resize(ref buffer, index);
            return buffer;
        }
        #endregion

        #region "Language"
        private void LanguageCbb_SelectedIndexChange(object sender, EventArgs e)
        {
            // The old culture is kept so that texts set at run time can be looked up back to their
            // resource keys before switching.
            CultureInfo lastLanguage = Thread.CurrentThread.CurrentUICulture;
            // Index 0 selects English, 1 Traditional Chinese and 2 Simplified Chinese. Every later
            // rm lookup follows this culture.
            switch (LanguageCbb.SelectedIndex)
            {
                case 0:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    break;
                case 1:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-Hant");
                    break;
                case 2:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-Hans");
                    break;
            }
            UpdateUIControlLanguage(lastLanguage);
            UpdateParaTableLanguage();
        }

        private void UpdateUIControlLanguage(CultureInfo lastLanguage)
        {
            Sys_btn.Text = rm.GetString("system");
            Mon_btn.Text = rm.GetString("monitor");
            Sim_btn.Text = rm.GetString("simulate");
            File_manager_btn.Text = rm.GetString("files");
            DbgValBtn.Text = rm.GetString("debug");
            Editor_btn.Text = rm.GetString("g_code");
            ConnStatus_gbox.Text = rm.GetString("30gm_connection_status");
            SysInfo_gbox.Text = rm.GetString("system_information");
            Para_gpbox.Text = rm.GetString("parameters");
            ConnStatus_Label.Text = rm.GetString("status") + ":";
            IP_Label.Text = rm.GetString("ip_address") + ":";
            // Status, connect button and marquee texts depend on state, so each current text is
            // mapped back to its key in the old language and then looked up in the new one.
            OnlineStatus_Label.Text = rm.GetString(GetResxNameByValue(lastLanguage, OnlineStatus_Label.Text));
            connect_btn.Text = rm.GetString(GetResxNameByValue(lastLanguage, connect_btn.Text));
            KerVer_Label.Text = rm.GetString("kernel_version") + ":";
            GMMon_Ver_Label.Text = rm.GetString("gm_mon_version") + ":";
            ParaRefreshBtn.Text = rm.GetString("refresh");
            ParaUpdateBtn.Text = rm.GetString("update");
            ParaImportBtn.Text = rm.GetString("import_parameter");
            ParaExportBtn.Text = rm.GetString("export_parameter");
            KerImportBtn.Text = rm.GetString("import_io_plugin");
            KerExportBtn.Text = rm.GetString("export_io_plugin");
            MarqMsg.Text = rm.GetString(GetResxNameByValue(lastLanguage, MarqMsg.Text));
            IOVer_Label.Text = rm.GetString("io_plugin_version");
            groupBox2.Text = rm.GetString("coordinate_position");
            groupBox3.Text = rm.GetString("machine");
            groupBox4.Text = rm.GetString("program");
            groupBox6.Text = rm.GetString("speed");
            groupBox5.Text = rm.GetString("program");
            label9.Text = rm.GetString("line");
            label1.Text = rm.GetString("name");
            Mon_viewpoint.Text = rm.GetString("viewpoint");
            groupBox8.Text = rm.GetString("nc_file");
            label12.Text = rm.GetString("file") + ":";
            groupBox9.Text = rm.GetString("coordinate_position");
            groupBox10.Text = rm.GetString("program");
            label8.Text = rm.GetString("line");
            label21.Text = rm.GetString("name");
            groupBox1.Text = rm.GetString("viewpoint");
            groupBox11.Text = rm.GetString("nc_files_management");
            label25.Text = rm.GetString("30_gm_ip_address") + ":";
            FileManaConnBtn.Text = rm.GetString("connect");
            label22.Text = rm.GetString("local") + ":";
            columnHeader1.Text = rm.GetString("name");
            columnHeader2.Text = rm.GetString("size");
            columnHeader3.Text = rm.GetString("last_modified");
            downloadToolStripMenuItem.Text = rm.GetString("download");
            deleteToolStripMenuItem.Text = rm.GetString("delete");
            renameToolStripMenuItem.Text = rm.GetString("rename");
            label10.Text = rm.GetString("system_data");
            fileToolStripMenuItem.Text = rm.GetString("file");
            newToolStripMenuItem.Text = rm.GetString("new");
            saveToolStripMenuItem.Text = rm.GetString("save");
            saveAsToolStripMenuItem.Text = rm.GetString("save_as");
            OpenToolStripMenuItem.Text = rm.GetString("open");
        }

        private void UpdateParaTableLanguage()
        {
            string paraName;
            // First-table descriptions are looked up by the row's name, such as Pr401.
            for (int rowno = 0; rowno < sum_of_params; rowno++)
            {
                paraName = Convert.ToString(ParaValTable.Rows[rowno][0]);
                ParaValTable.Rows[rowno][2] = rm.GetString(paraName);
            }
            for (int rowno = 0; rowno < sum_of_params1; rowno++)
            {
                paraName = Convert.ToString(ParaValTable1.Rows[rowno][0]);
                // Second-table rows share a description per block of 100. The name's four digits
                // are mapped to the block start and a position is appended: Pr8151 gives 151 - 1 =
                // 150, 150 / 100 * 100 = 100, 8001 + 100 = 8101, so the text is the Pr8101
                // resource followed by 51 (150 % 100 + 1).
                paraName = paraName.Substring(2, 4);
                int paraNo = Convert.ToInt32(paraName);
                paraNo = Para1StartIdx + (paraNo % 8000 - 1) / 100 * 100;
                paraName = rm.GetString("Pr" + Convert.ToString(paraNo));
                ParaValTable1.Rows[rowno][2] = paraName + " " + Convert.ToString(rowno % 100 + 1);
            }
        }

        //Find the resource key whose text in the given language equals the value
        private string GetResxNameByValue(CultureInfo lastLanguage, string value)
        {
            // Scans the resource set of the given culture for the first entry whose text equals
            // value and returns its key. It returns an empty string when no entry matches.
            ResourceSet resourceSet = rm.GetResourceSet(lastLanguage, true, true);
            foreach (DictionaryEntry entry in resourceSet)
            {
                if (Convert.ToString(entry.Value) == value)
                    return Convert.ToString(entry.Key);
            }
            return "";
        }
        #endregion
    }
}
