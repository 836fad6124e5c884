/*
 * Streams a chosen file to the CNC kernel as DNC blocks through a ring of ten string slots, in
 * which an empty string marks a free slot. A background thread fills slots at the write index
 * DNC_CurrentBuffCount from the file and hands slots at the read index DNC_CurrentDataCount to
 * Cnc.DNC.PutBlocks. ShowDNCProgFileMang picks the file and assigns the NETDNC program, and
 * CheckDNCMode starts the thread when a NETDNC run starts in auto mode. ResetDNCData stops the
 * thread and clears every index, slot and offset, while a breakpoint search stores a byte offset
 * that CheckDNCMode carries across that reset.
 */
using System;

namespace CncMon
{
    using System.Windows.Forms;
    using System.IO;
    using Calleno.OpenCNC;
    using Calleno.OpenCNC.Forms;
    using Calleno.MMICommon;
    using Tools = Calleno.MMICommon.Tools;
    using Install_Backup = Calleno.MMICommon.Install_Backup;
    using Paths = Calleno.MMICommon.Paths;
    using System.Threading;

    public partial class FrmBackgnd : Form
    {
        #region DNC Data

        /// <summary>
        /// The fill loop stops before the write index reaches a filled slot, so at most nine of the
        /// ten slots hold unsent text.
        /// </summary>
        private const int DNC_BuffNum = 10;
        private const long DNC_BuffSize = 1024;
        /// <summary>
        /// Starts as nulls; the constructor's ResetDNCData call sets every slot to "" before any
        /// Length check reads them.
        /// </summary>
        private string[] DNC_Buff = new string[DNC_BuffNum];
        private int DNC_CurrentBuffCount = 0;
        private int DNC_CurrentDataCount = 0;
        private StreamReader DNCFileReader = null;
        /// <summary>
        /// Byte offset of the next read, just past a newline except at the file end.
        /// </summary>
        private long DNC_FileReadPosition = 0;
        private bool DNC_FileReadToEnd = false;
        private int DNC_FileReadFailCount = 0;
        private bool isDncMode = false;
        private Thread DNC_Thread = null;
        private bool bDNC_BreakPointSearch = false;
        #endregion DNC Data

        #region DNC Private Function

        /// <summary>
        /// Ignored while the machine is busy. On OK the path is stored, NETDNC becomes the main
        /// program and the ring is cleared; on cancel the bar goes back one level.
        /// </summary>
        private void ShowDNCProgFileMang(object sender, EventArgs e)
        {
            if (Machine.Status.isBusy)
            {
                return;
            }

            if (FileDialogBox.ShowOpen("DNC", MMIApi.ExternalDevice(), "*.*", false, "", false) == DialogResult.OK)
            {
                DNCVar.DNC_FileName = Path.GetFullPath(FileDialogBox.SelectedDirPath)
                                    + "\\" + FileDialogBox.SelectedFileName;

                Cnc.AssignMainProgram("NETDNC", 0, 0);
                ResetDNCData(this, null);
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("ShowMenuRun"));                
            }
            else
            {
                Fbr_FunctionKey_DoAction(this, new ActionEventArgs("FENULINKTO_.."));
            }
        }

        /// <summary>
        /// Runs in cycles of six passes: five read and send at AboveNormal priority, and the sixth
        /// only drops to BelowNormal. It ends when isDncMode turns false.
        /// </summary>
        private void DNC_Work()
        {
            int SendTime = 0;
            int WaitTime = 5;
            while (isDncMode)
            {
                if (SendTime < WaitTime)
                {
                    SendTime++;
                    DNC_Thread.Priority = ThreadPriority.AboveNormal;
                    DNC_ReadFileIntoMemoryBuff();
                    DNC_SendBuffDataIntoKernal();
                }
                else
                {
                    SendTime = 0;
                    DNC_Thread.Priority = ThreadPriority.BelowNormal;
                }
            }
        }

        /// <summary>
        /// Only records the offset; CheckDNCMode restarts the stream from it.
        /// </summary>
        private void DNCVar_DoDNCBreakPointSearch(object sender, int SearchDataPos)
        {
            if (Calleno.MMICommon.DNCVar.DNC_FileName.Length == 0 || SearchDataPos == -1)
            {
                return;
            }
            bDNC_BreakPointSearch = true;
            DNC_FileReadPosition = SearchDataPos;
        }

        /// <summary>
        /// With no AutoProgramName, the kernel's current main program is adopted. A NETDNC program
        /// left assigned is dropped, and its kernel DNC buffer is reset.
        /// </summary>
        private void InitialMainProg()
        {
            if (Cnc.State.CncMode == Cnc.ECncMode.ECNC_MDI_MODE)
            {
                MMIApi.AssignMainProgram("MDIBlock");
            }
            else
            {
                if (Cnc.AutoProgramName.Length == 0)
                {
                    Cnc.AutoProgramName = Cnc.State.CurrentMainProgram;
                }
                else
                    MMIApi.AssignMainProgram(Cnc.AutoProgramName);

                if (Cnc.AutoProgramName == "NETDNC")
                {
                    Install_Backup.SB.WriteMsg("MMI: NETDNC;");
                    Cnc.DNC.Reset();
                    Cnc.AssignMainProgram("", 0, 0);
                }

                if (Machine.isEnableAxesGroup && File.Exists(Paths.CncDir.NC + "\\" + Cnc.State.CurrentMainProgram))
                {
                    Machine.AxesGroup.AutoProg2StartLineNo = Tools.NcFile.GetAxisGroupStartLineNo(Paths.CncDir.NC + "\\" + Cnc.State.CurrentMainProgram, "$2");
                }
            }
        }
        #endregion DNC Private Function

        #region DNC Core Function

        /// <summary>
        /// Full when the slot after the write index holds data; for example, write index 9 checks
        /// slot 0.
        /// </summary>
        private bool isDNCBuffFull()
        {
            if (DNC_Buff[(DNC_CurrentBuffCount + 1) % DNC_BuffNum].Length != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends while Cnc.DNC.GetBufferSize() exceeds DNC_BuffSize. When both the ring and the
        /// file are exhausted, isDncMode is cleared, which ends DNC_Work.
        /// </summary>
        private void DNC_SendBuffDataIntoKernal()
        {
            if (DNC_Buff[DNC_CurrentDataCount].Length == 0)
            {
                return;
            }
            while (Cnc.DNC.GetBufferSize() > DNC_BuffSize)
            {
                //確保有足夠時間寫入
                if (DNCBuffReady() == false)
                {
                    return;
                }
                if (DNC_Buff[DNC_CurrentDataCount].Length == 0 && DNC_FileReadToEnd)
                {
                    isDncMode = false;
                    return;
                }

                //送資料
                Cnc.DNC.PutBlocks(DNC_Buff[DNC_CurrentDataCount]);

                DNC_Buff[DNC_CurrentDataCount] = "";
                DNC_CurrentDataCount = (DNC_CurrentDataCount + 1) % DNC_BuffNum;
            }
        }

        /// <summary>
        /// Fills the free slots with whole lines of the DNC file, at most DNC_BuffSize bytes a
        /// slot, from DNC_FileReadPosition (a byte offset, as a breakpoint search gives it).
        /// </summary>
        private void DNC_ReadFileIntoMemoryBuff()
        {
            try
            {
                // Reopened after a reset or a read failure, both of which set it to null.
                if (DNCFileReader == null)
                {
                    DNCFileReader = new StreamReader(DNCVar.DNC_FileName, System.Text.Encoding.ASCII);
                }
                Stream file = DNCFileReader.BaseStream;
                byte[] data = new byte[DNC_BuffSize];
                while (!DNC_FileReadToEnd && DNC_Buff[DNC_CurrentBuffCount].Length == 0 && !isDNCBuffFull())
                {
                    file.Position = DNC_FileReadPosition;
                    int count = file.Read(data, 0, data.Length);
                    // Except at the file end, the chunk is cut after its last newline so that no
                    // line is split between slots. Example: a last '\n' at index 1000 gives count
                    // 1001, and the next read starts 1001 bytes later. A chunk without a newline
                    // is taken whole.
                    if (count > 0 && file.Position < file.Length && Array.LastIndexOf(data, (byte)'\n', count - 1) >= 0)
                    {
                        count = Array.LastIndexOf(data, (byte)'\n', count - 1) + 1;
                    }
                    DNC_FileReadPosition += count;
                    DNC_FileReadToEnd = DNC_FileReadPosition >= file.Length;
                    DNC_Buff[DNC_CurrentBuffCount] = System.Text.Encoding.ASCII.GetString(data, 0, count);
                    // A zero-byte read leaves the slot free and the write index in place.
                    if (count > 0)
                    {
                        DNC_CurrentBuffCount = (DNC_CurrentBuffCount + 1) % DNC_BuffNum;
                    }
                }
            }
            catch (IOException)
            {
                // A file that cannot be read three times in a row ends the streaming.
                DNCFileReader = null;
                isDncMode = ++DNC_FileReadFailCount < 3;
            }
        }

        /// <summary>
        /// Sending waits while the next slot is empty and the file is not yet read to its end,
        /// which keeps the sender one slot behind the reader.
        /// </summary>
        private bool DNCBuffReady()
        {
            int NextBuff = (DNC_CurrentDataCount + 1) % DNC_BuffNum;
            if (DNC_Buff[NextBuff].Length == 0 && !DNC_FileReadToEnd)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Acts only when auto mode runs NETDNC; it is called on the switch to eStart.
        /// </summary>
        private void CheckDNCMode()
        {
            if (Cnc.State.CncMode != Cnc.ECncMode.ECNC_AUTO_MODE)
            {
                return;
            }
            if (Cnc.State.CurrentMainProgram != "NETDNC")
            {
                return;
            }

            //Reset 會清掉所有阿資料,需記住Position
            long SavePosition = 0;
            // Without a pending breakpoint search, the stream restarts at byte 0.
            if (bDNC_BreakPointSearch)
            {
                SavePosition = DNC_FileReadPosition;
            }

            ResetDNCData(this, null);

            //Set Position
            DNC_FileReadPosition = SavePosition;
            DNC_FileReadPosition = SavePosition;

            isDncMode = true;


            // A background thread, so it does not keep the process alive on exit.
            DNC_Thread = new Thread(DNC_Work);
            DNC_Thread.Priority = ThreadPriority.BelowNormal;
            DNC_Thread.IsBackground = true;
            DNC_Thread.Start();
        }

        /// <summary>
        /// Also serves as the ResetDNCData action and runs on CNC reset. It stops the thread,
        /// resets the kernel DNC buffer and returns every index, offset, flag and slot to its start
        /// value.
        /// </summary>
        private void ResetDNCData(object sender, EventArgs e)
        {
            if (DNC_Thread != null)
            {
                try { DNC_Thread.Abort(); }
                catch { }
                DNC_Thread = null;
            }

            isDncMode = false;
            Cnc.DNC.Reset();
            DNC_CurrentBuffCount = 0;
            DNC_CurrentDataCount = 0;
            DNCFileReader = null;
            DNC_FileReadPosition = 0;
            DNC_FileReadToEnd = false;
            DNC_FileReadFailCount = 0;
            bDNC_BreakPointSearch = false;
            for (int i = 0; i < DNC_BuffNum; i++)
            {
                DNC_Buff[i] = "";
            }
        }
        #endregion DNC Core Function

    }
}
