/*
 * Boot splash form that shows a logo, a percent counter and a message box while startup work runs
 * on the UI thread during Load: an optional DiskA scan, registry-driven launches of explorer, and
 * an SA run configured from USB. A separate thread blocks on the "SB" message queue and marshals
 * each message to the UI through Invoke; the first message stops the waiting spinner, and "*"
 * hides the counter. Progress uses two values: messages and stages raise a target, and a 200 ms
 * timer moves the shown value toward it in steps of 2. The constructor order matters because fonts
 * need the screen scale and Invoke needs a window handle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.MessagingCE;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;


namespace ObmeTec
{
    public class frmSB : Form
    {
        /// <summary>
        /// Passed as the Receive timeout so the receive thread waits with no time limit.
        /// </summary>
        private const int INFINITE = -1;

        /// <summary>
        /// Checked by CheckSAKey and, if present, passed to SA as its only argument.
        /// </summary>
        private const string N_USB_SETTING_FILE = @"\USBDISK\Setting0.ini";

        /// <summary>
        /// Target that the shown percentage climbs toward. setProgressStageVal only ever raises it.
        /// </summary>
        int m_nProgressStageVal;
        int m_nProgressCurVal = 0;
        /// <summary>
        /// Current spinner glyph, cycled - \ | / by m_tmrWaitKernel_Tick.
        /// </summary>
        string strState = "/";
        /// <summary>
        /// Finished lines, newest first. OutputMsg trims it back once it passes 16 KB.
        /// </summary>
        StringBuilder m_sbBuffer = new StringBuilder(16 * 1024);

        Label m_lblPersentVal = new Label();
        Label m_lblPersent = new Label();
        TextBox m_txtMsg = new TextBox();
        PictureBox m_pbLogo = new PictureBox();
        System.MessagingCE.P2PMessageQueue m_SB_MsgQue = null;
        System.Windows.Forms.Timer m_tmrWaitKernel = null;
        /// <summary>
        /// Set by the receive thread on its first message other than "*", which also stops the
        /// spinner timer.
        /// </summary>
        bool isKernelStart = false;
        /// <summary>
        /// Latched at 100% so later scan progress events are ignored.
        /// </summary>
        bool m_isScanDone = false;
        int m_nLines = 0;
        /// <summary>
        /// Screen size relative to an 800x600 layout, set by InitScreenScale before any control is
        /// built.
        /// </summary>
        float m_HScale;
        float m_VScale;
        float m_FontScale;
        System.Windows.Forms.Timer m_tmrProgress = null;

        /// <summary>
        /// Matches OutputMsg(int, string) so the receive thread can pass the progress value and the
        /// text through Invoke.
        /// </summary>
        private delegate void OutputMsgEventHandler(int nProgressTargetVal, string strMsg);

        public frmSB()
        {
            // Must run before InitializeComponent, which sizes its fonts and auto-scaling from
            // these factors.
            InitScreenScale();
            InitializeComponent();
            // Hooked before Load, where Scandisk.Scan raises these events.
            VolumeScan.Scandisk.ScanProgressEvent += new VolumeScan.Scandisk.ScanProgressDelegate(ScanProgress);
            VolumeScan.Scandisk.ScanMessageEvent += new VolumeScan.Scandisk.ScanMessageDelegate(ScanMessage);
            CreateHandle();  // the receive thread invokes on the form, so its window comes first (as on CE)
            InitMsgQueue();
            // Without this folder no spinner timer is made, and m_tmrWaitKernel stays null, which
            // MsgReceiveThread checks for.
            if (Directory.Exists(@"\DiskC\OpenCNC") == false)
            {
                return;
            }
            m_tmrWaitKernel = new System.Windows.Forms.Timer();
            m_tmrWaitKernel.Interval = 200;
            m_tmrWaitKernel.Tick += new EventHandler(m_tmrWaitKernel_Tick);
            m_tmrWaitKernel.Enabled = true;
        }

        private void InitMsgQueue()
        {
            // The queue named "SB" that MsgReceiveThread reads from. Dispose closes it.
            m_SB_MsgQue = new P2PMessageQueue(true, "SB");
            Thread thrd = new Thread(new ThreadStart(MsgReceiveThread));
            thrd.Start();
        }

        /// <summary>
        /// Loops until Receive reports anything other than Success, and handles each message on the
        /// UI thread.
        /// </summary>
        private void MsgReceiveThread()
        {
            while (true)
            {
                System.MessagingCE.Message msgOut = new System.MessagingCE.Message();
                ReadWriteResult rwr = m_SB_MsgQue.Receive(msgOut, INFINITE);
                if (rwr == ReadWriteResult.InvalidHandle)
                {
                    return;
                }
                else if (rwr != ReadWriteResult.Success)
                {
                    return;
                }
                byte[] msg = msgOut.MsgContent;
                // The whole content array is decoded as ASCII text.
                string strMsg = Encoding.ASCII.GetString(msg, 0, msg.GetLength(0));
                // "*" only hides the counter. It is not shown and does not count as the kernel
                // start.
                if (strMsg == "*")
                {
                    this.Invoke(new EventHandler(HideProgressComponent));
                    continue;
                }
                if (isKernelStart == false)
                {
                    isKernelStart = true;
                    if (m_tmrWaitKernel != null)
                    {
                        m_tmrWaitKernel.Enabled = false;
                    }
                    // Only the first real message gets this prefix, so the ready line appears
                    // once, just before it.
                    strMsg = "Initial OCKrnl: Ready\r\n" + strMsg;
                }
                // The trailing CRLF makes OutputMsg store the text as a finished line instead of a
                // temporary tail.
                strMsg += "\r\n";
                OutputMsgEventHandler delOutputMsg = new OutputMsgEventHandler(OutputMsg);
                object[] obj = new object[2] { 
                    msgOut.ProgressVal,
                    strMsg
                };
                // Invoke blocks this thread until the UI thread has shown the message.
                // OutputMsg(int, string) ignores values outside 0 to 100.
                this.Invoke(delOutputMsg, obj);
            }
        }

        private void frmSB_Load(object sender, EventArgs e)
        {
            bool blnSuccessful = false;
            // The splash is shown and painted first, because the steps below block the UI thread.
            Show();
            Update();
            // Stage 20 lets the counter climb to 20. Scan progress maps onto the same 0 to 20
            // range.
            setProgressStageVal(20);
            if (NeedScanDisk())
            {
                blnSuccessful = VolumeScan.Scandisk.Scan("DiskA");
                if (!blnSuccessful)
                {
                    OutputMsg("Can NOT find DiskA!\r\n");
                }
                else
                {
                    ShowScanLog();
                    if (VolumeScan.Scandisk.ErrorFound)
                    {
                        DumpScanLog();
                    }
                }
            }
            // On the first boot CheckExplorerKey writes Launch50 and returns false, so explorer
            // starts here. On later boots the value is found and this start is skipped.
            if (is6773() && CheckExplorerKey() == false)
            {
                Process.Start("explorer.exe", null);
            }
            if (isAM335x())
            {
                // The UI thread is busy, so the timer cannot fire; the tick is called by hand
                // instead. Ten calls of +2 take the counter from 0 to the stage value of 20, over
                // about 4 s.
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(400);
                    m_tmrProgress_Tick(null, null);
                    Update();
                }
            }
            CheckSAKey();
            // Runs last, after the USB wait and any SA run have finished.
            Program.SB_SignalStarted();
        }

        private void CheckSAKey()
        {
            // A negative GetAsyncKeyState result means the key is held down right now. Left and
            // Right held together run SA with no argument.
            short keyA = Program.GetAsyncKeyState((int)Keys.Left);
            short keyD = Program.GetAsyncKeyState((int)Keys.Right);
            if (keyA < 0 && keyD < 0)
            {
                ExcuteSA(null);
            }
            OutputMsg("Wait USB device for configuration ");
            // Polls up to six times, sleeping 500 ms whenever \USBDISK is missing, so it waits at
            // most about 3 s. A present folder ends the loop, running SA only if the setting file
            // exists. Holding both keys does not skip this step.
            for (int nCnt = 1; nCnt <= 6; nCnt++)
            {
                OutputMsg(".");
                if (Directory.Exists(@"\USBDISK") == false)
                {
                    Thread.Sleep(500);
                    continue;
                }
                if (!File.Exists(N_USB_SETTING_FILE))
                {
                    break;
                }
                ExcuteSA(N_USB_SETTING_FILE);
                break;
            }
            OutputMsg("\r\n");
        }

        /// <summary>
        /// The \DiskC copy of SA is preferred over the one in \Windows.
        /// </summary>
        private void ExcuteSA(string parameters)
        {
            if (File.Exists(@"\DiskC\Shared\Dotnet\SA.exe"))
            {
                OutputMsg("SA starts.\r\n");
                StartSAProcess(@"\DiskC\Shared\Dotnet\SA.exe", parameters);
            }
            else if (File.Exists(@"\Windows\SA.exe"))
            {
                OutputMsg("SA starts.\r\n");
                StartSAProcess(@"\Windows\SA.exe", parameters);
            }
            else
            {
                OutputMsg("SA was not found.\r\n");
            }
        }

        private void StartSAProcess(string filePath, string parameters)
        {
            try
            {
                // The path is quoted so it arrives as one argument. WaitForExit keeps the splash
                // blocked until SA ends, and a failed start is shown in a message box while
                // booting continues.
                Process prc = Process.Start(filePath, parameters == null ? null : "\"" + parameters + "\"");
                prc.WaitForExit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The scan runs only on non-ARM hardware and only when CheckDependKey finds Depend57. A
        /// first call writes that value and returns false, so a later boot scans.
        /// </summary>
        private bool NeedScanDisk()
        {
            if (isARM())
            {
                return false;
            }
            if (CheckDependKey() == false)
            {
                return false;
            }
            return true;
        }

        public void ScanProgress(int dwPercent)
        {
            if (m_isScanDone)
            {
                return;
            }
            if (dwPercent == 100)
            {
                OutputMsg("Scan DiskA 100%\r\n");
                m_isScanDone = true;
            }
            else
            {
                // No CRLF is added, so each percentage replaces the previous one instead of
                // stacking up as lines.
                OutputMsg("Scan DiskA {0}%", dwPercent);
            }
            // Dividing by 5 maps 0 to 100 onto the first stage range; for example, 50% shows 10
            // and 100% shows 20. The label update repaints at once, because the UI thread is busy
            // scanning.
            m_nProgressCurVal = dwPercent / 5;
            m_lblPersentVal.Text = m_nProgressCurVal.ToString();
            m_lblPersentVal.Update();
        }

        /// <summary>
        /// Every scan prompt is answered with 1 without being shown.
        /// </summary>
        public int ScanMessage(string szMessage, string szCaption, bool fYesNo)
        {
            return 1;
        }

        private void ShowScanLog()
        {
            OutputMsg("Summary of scan:\r\n");
            if (VolumeScan.Scandisk.ErrorFound)
            {
                OutputMsg("\t{0} % Fragmentation.\r\n", VolumeScan.Scandisk.ScanResults.dwPercentFrag);
                OutputMsg("\t{0} Invalid Directories.\r\n", VolumeScan.Scandisk.ScanResults.dwInvalidDirs);
                OutputMsg("\t{0} Invalid Files.\r\n", VolumeScan.Scandisk.ScanResults.dwInvalidFiles);
                OutputMsg("\t{0} Invalid Clusters.\r\n", VolumeScan.Scandisk.ScanResults.dwInvalidClusters);
                OutputMsg("\t{0} Lost Chains.\r\n", VolumeScan.Scandisk.ScanResults.dwLostChains);
                OutputMsg("\t{0} Lost Clusters.\r\n", VolumeScan.Scandisk.ScanResults.dwLostClusters);
            }
            else
            {
                OutputMsg("\tDiskA is GOOD.\r\n");
            }
            OutputMsg("\r\n");
        }

        private void DumpScanLog()
        {
            // Appends one comma-separated line per scan with errors: date, time, then the six
            // counts in the same order as ShowScanLog. The file is created if it is missing.
            StreamWriter logfile = new StreamWriter(@"\DiskC\Shared\Dotnet\SB.log", true);
            logfile.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7}",
                DateTime.Now.ToShortDateString(),
                DateTime.Now.ToShortTimeString(),
                VolumeScan.Scandisk.ScanResults.dwPercentFrag,
                VolumeScan.Scandisk.ScanResults.dwInvalidDirs,
                VolumeScan.Scandisk.ScanResults.dwInvalidFiles,
                VolumeScan.Scandisk.ScanResults.dwInvalidClusters,
                VolumeScan.Scandisk.ScanResults.dwLostChains,
                VolumeScan.Scandisk.ScanResults.dwLostClusters
            );
            logfile.Close();
        }

        /// <summary>
        /// Reads HARDWARE\CPU. A missing value makes ToString throw, which is caught and leaves "",
        /// giving false.
        /// </summary>
        bool isAM335x()
        {
            OpenNETCF.Win32.RegistryKey rkp = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE", true);
            if (rkp == null)
            {
                return false;
            }

            object objGot = rkp.GetValue("CPU");
            rkp.Close();
            string strCPU = "";
            try
            {
                strCPU = objGot.ToString();
            }
            catch
            {
            }
            if (strCPU != "AM335x" && strCPU != "AM3354")
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// True when Launch150 exists under init, whatever its value.
        /// </summary>
        bool is6773()
        {
            OpenNETCF.Win32.RegistryKey rkp = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("init", true);
            if (rkp == null)
            {
                return false;
            }

            object objGot = rkp.GetValue("Launch150");
            rkp.Close();

            if (objGot != null)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// True only when HARDWARE\Platform reads exactly "ARM"; a missing key or value gives
        /// false.
        /// </summary>
        bool isARM()
        {
            OpenNETCF.Win32.RegistryKey rkp = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE", true);
            if (rkp == null)
            {
                return false;
            }

            object objGot = rkp.GetValue("Platform");
            rkp.Close();

            if (objGot != null)
            {
                string strBuff = "";
                try
                {
                    strBuff = objGot.ToString();
                }
                catch
                {
                }
                if (strBuff == "ARM")
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns true only when Depend57 already exists. Otherwise it writes Depend53 and
        /// Depend57 and returns false, so the result changes after the first call.
        /// </summary>
        bool CheckDependKey()
        {
            OpenNETCF.Win32.RegistryKey rkp = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("init", true);
            if (rkp == null)
            {
                return false;
            }

            object objGot = rkp.GetValue("Depend57");
            if (objGot != null)
            {
                rkp.Close();
                return true;
            }
            else
            {
                byte[] binDepend53 = {
                            20, 0,
                            30, 0
                        };

                byte[] binDepend57 = {
                            20, 0,
                            30, 0,
                            53, 0,
                        };

                rkp.SetValue("Depend53", binDepend53);
                rkp.SetValue("Depend57", binDepend57);
                rkp.Close();

                return false;
            }

        }
        /// <summary>
        /// True only when Launch50 already names explorer.exe by Str.Equ. In every other case the
        /// value is written and false is returned.
        /// </summary>
        bool CheckExplorerKey()
        {
            OpenNETCF.Win32.RegistryKey rkp = OpenNETCF.Win32.Registry.LocalMachine.OpenSubKey("init", true);
            if (rkp == null)
            {
                return false;
            }

            object objGot = rkp.GetValue("Launch50");
            if (objGot != null)
            {
                string strGot = (string)objGot;
                if (Str.Equ(strGot, "explorer.exe"))
                {
                    rkp.Close();
                    return true;
                }
            }
            rkp.SetValue("Launch50", "explorer.exe");
            rkp.Close();
            return false;
        }

        /// <summary>
        /// Only raises the target, and shows the old target at that moment; for example, raising 20
        /// to 60 displays 20 until the timer moves on.
        /// </summary>
        void setProgressStageVal(int val)
        {
            if (val > m_nProgressStageVal)
            {
                m_lblPersentVal.Text = m_nProgressStageVal.ToString();
                m_nProgressStageVal = val;
            }
        }

        /// <summary>
        /// Steps the shown value up by 2, capped at the target; for example, 17 with target 20
        /// becomes 19, then 20, then stays.
        /// </summary>
        private void m_tmrProgress_Tick(object sender, EventArgs e)
        {
            if (m_nProgressCurVal > m_nProgressStageVal)
                return;
            m_nProgressCurVal = Math.Min(m_nProgressCurVal + 2, m_nProgressStageVal);
            m_lblPersentVal.Text = m_nProgressCurVal.ToString();
        }

        /// <summary>
        /// Each tick replaces the spinner text in place, because no CRLF is added. A value outside
        /// the four glyphs would stay unchanged.
        /// </summary>
        private void m_tmrWaitKernel_Tick(object sender, EventArgs e)
        {
            switch (strState)
            {
                case "-":
                    strState = "\\";
                    break;
                case "\\":
                    strState = "|";
                    break;
                case "|":
                    strState = "/";
                    break;
                case "/":
                    strState = "-";
                    break;
                default:
                    break;
            }
            OutputMsg("Initial OCKernl : " + strState);
        }
        protected override void Dispose(bool disposing)
        {
            // The queue is closed before the form itself is disposed.
            if (m_SB_MsgQue != null)
            {
                m_SB_MsgQue.Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs on "*" from the queue. It stops the counter timer, hides both labels, and reapplies
        /// the scale set in InitializeComponent.
        /// </summary>
        private void HideProgressComponent(object sender, EventArgs e)
        {
            m_tmrProgress.Enabled = false;
            m_lblPersentVal.Hide();
            m_lblPersent.Hide();
            SuspendLayout();
            AutoScaleDimensions = new SizeF(96.0F / m_HScale, 96.0F / m_VScale);
            ResumeLayout(false);
        }        

        private void frmSB_GotFocus(object sender, EventArgs e)
        {
            // Keeps keyboard focus on the message box whenever the form is focused.
            m_txtMsg.Focus();
        }


        /// <summary>
        /// KeyPreview lets the form see every key first. Keys with Ctrl or Alt go to the direct
        /// shortcuts, and plain keys feed the RD key sequences.
        /// </summary>
        private void frmSB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control || e.Alt)
            {
                CheckKeyForRD(e);
            }
            else
            {
                RD.Key_StateMachine(e);
            }
        }

        /// <summary>
        /// The three checks are independent, so one key can match more than one; Ctrl+Alt+F4, for
        /// example, also matches the Alt-only check and exits.
        /// </summary>
        private void CheckKeyForRD(KeyEventArgs e)
        {
            if (e.Alt)
            {
                switch (e.KeyCode)
                {
                    case Keys.F4:
                        Dispose();
                        Application.Exit();
                        break;
                }
            }

            if (e.Control && e.Alt)
            {
                switch (e.KeyCode)
                {
                    case Keys.Back:
                        Platform.SoftReboot();
                        break;
                    case Keys.Escape:
                        Dispose();
                        Application.Exit();
                        break;
                    case Keys.E:
                        Process.Start("explorer.exe", null);
                        break;
                    case Keys.K:
                        Process.Start("cmd.exe", null);
                        break;
                    case Keys.C:
                        Disk.File.CheckAndExecute(@"\DiskC\Shared\Dotnet\Cncmonce.exe", null);
                        break;
                    case Keys.D:
                        Disk.File.CheckAndExecute(@"\DiskC\OCDown.exe", null);
                        break;
                    case Keys.R://Regedit
                        string[] execs =
                    {
						@"\DiskC\TascalRegedit.exe",
                        @"\DiskC\Regedit.exe",
                        @"\Windows\Regedit.exe",
						@"\USBDisk\TascalRegedit.exe",
                        @"\USBDisk\Regedit.exe",
					};
                        // Tries the paths in order and starts only the first one that exists.
                        foreach (string exe in execs)
                        {
                            if (File.Exists(exe))
                            {
                                Process.Start(exe, null);
                                break;
                            }
                        }
                        break;
                    case Keys.M:
                        WinApi.ShowCursor(true);
                        break;
                    default:
                        break;
                }
            }

            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.D1:
                        WinApi.ShowCursor(true);
                        Disk.File.CheckAndExecute(@"\USBDisk\CE_InitTool\CEHardwareInit.exe", null);
                        break;
                    case Keys.D2:
                        WinApi.ShowCursor(true);
                        Disk.File.CheckAndExecute(@"\USBDisk\CE_InitTool\CE_CNCSNInit.exe", null);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Text containing CRLF is stored at the front of the buffer, so the newest lines are shown
        /// first. Text without CRLF is only shown after the stored lines and is dropped on the next
        /// call, which lets progress and spinner text overwrite itself.
        /// </summary>
        private void OutputMsg(string strMsg)
        {
            if (m_sbBuffer.Length > 16 * 1024)
            {
                // Trimming removes the last 4 KB, which holds the oldest lines; for example,
                // 16,500 chars drop to 12,404.
                m_sbBuffer.Remove(m_sbBuffer.Length - 4 * 1024, 4 * 1024);
            }
            if (strMsg.IndexOf("\r\n") > -1)
            { 
                m_txtMsg.Text = m_sbBuffer.Insert(0, strMsg).ToString(); 
                m_nLines++;
            }
            else
            {
                m_txtMsg.Text = m_sbBuffer.ToString() + strMsg;                
            }
            // Keeps the view at the top, where the newest line is.
            m_txtMsg.SelectionStart = 0;
        }

        private void OutputMsg(int nPersent, string strMsg)
        {
            // A value outside 0 to 100, such as -1, only prints the text.
            if (nPersent >= 0 && nPersent <= 100)
            {
                setProgressStageVal(nPersent);
            }
            OutputMsg(strMsg);
        }

        private void OutputMsg(string strFormat, params object[] objs)
        {
            OutputMsg(String.Format(strFormat, objs));
        }

        void InitScreenScale()
        {
            int nWidth;
            int nHeight;
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            nWidth = bounds.Width;
            nHeight = Screen.PrimaryScreen.Bounds.Height;
            // Scale against 800x600; for example, 1024x768 gives 1.28 for both, and 640x480 gives
            // 0.8. Fonts use the smaller factor so text fits both ways.
            m_HScale = ((float)nWidth) / 800;
            m_VScale = ((float)nHeight) / 600;
            m_FontScale = m_HScale < m_VScale ? m_HScale : m_VScale;
        }

        /// <summary>
        /// Lays out every control in 800x600 coordinates and lets DPI auto-scaling with 96 divided
        /// by each factor stretch them to the real screen. The 200 ms progress timer starts here,
        /// before Load runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            Font fontMsg = new Font(@"Arial", m_FontScale * 12, FontStyle.Regular);
            Font fontLbl = new Font(@"Arial", m_FontScale * 32, FontStyle.Regular);

            // Resolution adjusting ------------------
            this.AutoScaleDimensions = new SizeF(96.0F / m_HScale, 96.0F / m_VScale);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            // Resolution adjusting ------------------
            this.ClientSize = new System.Drawing.Size(798, 575);
            this.BackColor = CusSetting.getColor(CusSetting.ClrType.Back);
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(frmSB_KeyDown);
            this.Load += new EventHandler(frmSB_Load);
            this.GotFocus += new EventHandler(frmSB_GotFocus);

            ControlBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.None;

            m_pbLogo.Location = new Point(0, 0);
            m_pbLogo.Size = new Size(800, 530);
            m_pbLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            m_pbLogo.BackColor = CusSetting.getColor(CusSetting.ClrType.Back);
            string strLogo = CusSetting.getLogoFileName();
            if (File.Exists(strLogo))
            {
                m_pbLogo.Image = new Bitmap(strLogo);
            }
            Controls.Add(m_pbLogo);

            m_lblPersentVal.Location = new Point(390, 540);
            m_lblPersentVal.Size = new Size(60, 45);
            m_lblPersentVal.Font = fontLbl;
            m_lblPersentVal.Text = "0";
            m_lblPersentVal.TextAlign = ContentAlignment.TopRight;
            m_lblPersentVal.ForeColor = CusSetting.getColor(CusSetting.ClrType.EnableLbl);
            m_lblPersentVal.BackColor = CusSetting.getColor(CusSetting.ClrType.Back);
            Controls.Add(m_lblPersentVal);

            m_lblPersent.Location = new Point(460, 540);
            m_lblPersent.Size = new Size(160, 45);
            m_lblPersent.Font = fontLbl;
            m_lblPersent.Text = "% ...";
            m_lblPersent.TextAlign = ContentAlignment.TopLeft;
            m_lblPersent.ForeColor = CusSetting.getColor(CusSetting.ClrType.EnableLbl);
            m_lblPersent.BackColor = CusSetting.getColor(CusSetting.ClrType.Back);
            Controls.Add(m_lblPersent);

            m_txtMsg.Font = fontMsg;
            m_txtMsg.BackColor = CusSetting.getColor(CusSetting.ClrType.Back);
            m_txtMsg.ForeColor = CusSetting.getColor(CusSetting.ClrType.EnableLbl);
            m_txtMsg.Location = new Point(0, 530);
            m_txtMsg.Size = new Size(800, 70);
            m_txtMsg.BorderStyle = BorderStyle.FixedSingle;
            m_txtMsg.Multiline = true;
            m_txtMsg.ScrollBars = ScrollBars.Vertical;
            m_txtMsg.TabStop = false;
            m_txtMsg.WordWrap = false;
            Controls.Add(m_txtMsg);
            m_tmrProgress = new System.Windows.Forms.Timer();
            m_tmrProgress.Interval = 200;
            m_tmrProgress.Enabled = true;
            m_tmrProgress.Tick += new EventHandler(m_tmrProgress_Tick);
            ResumeLayout(false);
        }
    }
}
