/*
 * Copies files through the native CopyFileEx call and merges large NC files through HugeFile,
 * reporting progress to a caller-supplied CopyFileCallback. Both paths create the destination
 * directory first and wrap the callback in a small private adapter that keeps the source and
 * destination and turns each progress report into the common callback form. Safe copy writes to a
 * .bak file and swaps it in, so the old destination is replaced only after the copy has succeeded.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class FileUtilities
    {
        /// <summary>
        /// Imported from coredll.dll; SetLastError keeps the Win32 error so CopyFile can read it
        /// after a false return.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Auto)]
        //原始檔檔名、目地檔名、指向副程式的指標(用來回應copyfile的進度)、傳遞給回叫函式的引數、boolean是否取消、檔案屬性
        private static extern bool CopyFileEx(string lpExistingFileName, string lpNewFileName, CopyProgressRoutine lpProgressRoutine, System.IntPtr lpData, ref bool pbCancel, int dwCopyFlags);

        /// <summary>
        /// Signature of the native progress routine; its return value goes back to CopyFileEx after
        /// each report.
        /// </summary>
        private delegate int CopyProgressRoutine(
            long totalFileSize,                     //檔案大小(位元組)
            long totalBytesTransferred,             //檔案總共複製進度(位元組)   
            long streamSize,                        //區段大小(位元組)   
            long streamBytesTransferred,            //當前區段複製進度(位元組)   
            int streamNumber,                       //區段編號(copyfile從1開始算區段)   
            int callbackReason,                     //進度原因(動作當前狀況)   
            System.IntPtr sourceFile,               //原始檔檔名   
            System.IntPtr destinationFile,          //目地檔名   
            System.IntPtr data);                    //遞給callback函式的參數

        //類別性成員 MMI的複製進度條
        public static CopyBox FileCopyBox;

        //建構函式
        static FileUtilities()
        {
            // One shared progress box, created when the class is first used, with the same key
            // capture as other MMI forms.
            FileCopyBox = new CopyBox();
            FileCopyBox.KeyPreview = true;
            FileCopyBox.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            FileCopyBox.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
        }

        /// <summary>
        /// Returns true whenever it does not throw; failures surface as IOException. A null
        /// callback passes a null routine, so no progress is reported.
        /// </summary>
        public static bool CopyFile(string szSrc, string szDst, CopyFileOptions options, CopyFileCallback callback, bool bRemoveSrc, bool bSafe)
        {
            FileInfo source = new FileInfo(szSrc);
            FileInfo destination = new FileInfo(szDst);

            CopyProgressRoutine cbh = null;
            if (callback != null)
            {
                cbh = new CopyProgressData(source, destination, callback).CallbackHandler;
            }

            // Ensures the target directory exists before either copy path writes into it.
            string szDstPath = Tools.Disk.File.Path(szDst);
            Tools.Disk.Dir.CheckAndCreate(szDstPath);

            if (bSafe)
            {
                // 複製檔案的流程 (為求安全)
                // 
                // 1. 先把新程式複製成 .BAK 副檔名的檔案
                // 2. 將舊有程式更動為 .BAK2 副檔名
                // 3. 將複製好的 .BAK 程式檔案更動為原本的檔名，再刪除 .BAK2 檔案

                Tools.Disk.File.CheckAndRemove(destination.FullName + ".bak");
                bool bMagic = false;
                // bMagic is the cancel flag handed to the native call; it starts false and nothing
                // here sets it.
                bool bRet = CopyFileEx(source.FullName, destination.FullName + ".bak", cbh, System.IntPtr.Zero, ref bMagic, (int)options);
                if (!bRet)
                {
                    // The code treats error 112 as a full disk with its own message; any other
                    // code is appended to the system message text.
                    if (Marshal.GetLastWin32Error() == 112)
                    {
                        throw new System.IO.IOException("Disk is Full");
                    }

                    throw new System.IO.IOException(new Win32Exception().Message + "Error Code :" + Marshal.GetLastWin32Error().ToString());
                }

                // The old destination is moved aside to .bak2 before the copy takes its name, and
                // .bak2 is removed only after the swap, so at each step the old or new content
                // exists under some name.
                Tools.Disk.File.CheckAndRemove(destination.FullName + ".bak2");
                Tools.Disk.File.CheckAndMove(destination.FullName, destination.FullName + ".bak2");
                Tools.Disk.File.CheckAndMove(destination.FullName + ".bak", destination.FullName);
                Tools.Disk.File.CheckAndRemove(destination.FullName + ".bak2");
            }
            else
            {
                bool bMagic = false;
                bool bRet = CopyFileEx(source.FullName, destination.FullName, cbh, System.IntPtr.Zero, ref bMagic, (int)options);
                if (!bRet)
                {
                    throw new System.IO.IOException(new Win32Exception().Message);
                }
            }

            // Every copy failure above throws first, so the source is removed only after a
            // successful copy.
            if (bRemoveSrc)
            {
                Tools.Disk.File.CheckAndRemove(source.FullName);
            }

            return true;
        }
        /// <summary>
        /// Returns false when the source is missing or when HugeFile.Export gives a non-zero
        /// result, which also shows a failure message naming the destination.
        /// </summary>
        public static bool MergeHugeNc(string szSrc, string szDst, CopyFileCallback callback)
        {
            bool bRes = true;
            if (!System.IO.File.Exists(szSrc)) return false;

            string szDstPath = Tools.Disk.File.Path(szDst);
            Tools.Disk.Dir.CheckAndCreate(szDstPath);

            HugeFile.ProgressFn cbh = null;
            if (callback != null)
            {
                cbh = new MergeProgressData(szSrc, szDst, callback).CallbackHandler;
            }
            // Subscribed only for the export; with no callback cbh is null and adding it changes
            // nothing.
            HugeFile.ProgressEvent += cbh;

            if (HugeFile.Export(szSrc, szDst) != 0)
            {
                bRes = false;
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyFail") + szDst);
            }
            // Unsubscribing keeps later exports from calling this adapter.
            HugeFile.ProgressEvent -= cbh;

            return bRes;
        }


        // 複製檔案進度紀錄
        private class MergeProgressData
        {
            private string _szSrc;
            private string _szDst;
            private CopyFileCallback _callback;

            // 建構子
            public MergeProgressData(string szSrc, string szDst, CopyFileCallback callback)
            {
                _szSrc = szSrc;
                _szDst = szDst;
                _callback = callback;
            }

            // 回叫函式
            public void CallbackHandler(long nFileSize, long nBytesTransferred)
            {
                // A new FileInfo pair is built on every progress report from the paths stored at
                // construction.
                _callback(new FileInfo(_szSrc), new FileInfo(_szDst),
                    nFileSize, nBytesTransferred);
            }

        }
        // 複製檔案進度紀錄
        private class CopyProgressData
        {
            private FileInfo _source;
            private FileInfo _destination;
            private CopyFileCallback _callback;

            // 建構子
            public CopyProgressData(FileInfo source, FileInfo destination, CopyFileCallback callback)
            {
                _source = source;
                _destination = destination;
                _callback = callback;
            }

            // 回叫函式
            public int CallbackHandler(
                long totalFileSize, long totalBytesTransferred,
                long streamSize, long streamBytesTransferred,
                int streamNumber, int callbackReason,
                IntPtr sourceFile, IntPtr destinationFile, IntPtr data)
            {
                // The callback's result is cast to int and returned to CopyFileEx, so what the
                // caller returns decides how the native copy continues.
                return (int)_callback(_source, _destination,
                    totalFileSize, totalBytesTransferred);
            }
        } //END Class    
    }// END FileUtilities
}
