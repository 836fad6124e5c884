/*
 * Static helpers for NC program files. A file of at least 1,000,000 bytes counts as huge, and it
 * may have a companion .HMF file whose first line must equal a signature built from the NC file's
 * write time and size. Other helpers check a file's name length, its existence and whether it is
 * binary, then check its $ group marks against the machine's group count. isFitAxesGpNumber uses a
 * five-line fast check for huge files and a full scan of $ marks for the rest. The load-based
 * methods share one static OCText, so each call replaces whatever the previous call loaded, and
 * Initial puts that control into text mode.
 */
using System;
using Calleno.OpenCNC;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon.Tools
{
    public class NcFile
    {
        /// <summary>
        /// Threshold in bytes, compared against FileInfo.Length.
        /// </summary>
        const int SIZE_HugeFile = 1000000;
        public static bool isHugeFile(string filename)
        {         
            // A missing file is reported as not huge.
            if (!System.IO.File.Exists(filename))
            {
                return false;
            }
            System.IO.FileInfo fFile = new System.IO.FileInfo(filename);
            return isHugeFile( fFile );

        }
        public static bool isHugeFile(System.IO.FileInfo fFile)
        {
            // Exists is checked again because a FileInfo can refer to a file that is not there.
            if (fFile.Exists && fFile.Length >= SIZE_HugeFile)
            {
                    return true;
            }

            return false;
        }
        public static string GetCorrespondingHMF(string HugeFilePath)
        {
            //將檔案副檔名改成HMF檔來比較，若不正確會誤判檔案內容
            string HMFFilePath = System.IO.Path.ChangeExtension(HugeFilePath, "HMF");
           // Returns null when either file is missing or the HMF's first line does not match; for
           // example "prog.nc" is paired with "prog.HMF".
           if (IsHugeFileConnected(HMFFilePath, HugeFilePath))
            {
                return HMFFilePath;
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// 刪除某個ncfile 的hmf檔
        /// </summary>
        /// <param name="szNcFile"></param>
        /// <returns></returns>
        public static bool DeleteHMF(string szNcFile)
        {
            string szHmfFile = GetCorrespondingHMF(szNcFile);
            // An HMF whose signature no longer matches is also treated as absent, so it is not
            // deleted here.
            if (szHmfFile == null)
            {
                return false;
            }

            Disk.File.CheckAndRemove(szHmfFile);
            return true;
        }
        /// <summary>
        /// 取得某NC檔的最後修改時間。若該ncfile有hmf檔，則該hmf檔有比較新為優先；否則算ncfile的修改時間
        /// </summary>
        /// <param name="szNcFile"></param>
        /// <returns></returns>
        public static DateTime LastWriteTime(string szNcFile)
        {
            if (!System.IO.File.Exists(szNcFile))
            {
                // A missing file yields default(DateTime), i.e. DateTime.MinValue.
                return new DateTime();
            }
            System.IO.FileInfo fFile = new System.IO.FileInfo(szNcFile);

            // Only huge files consult the HMF; when a matching one exists, its write time is
            // returned without being compared with the NC file's time.
            if (isHugeFile(fFile))
            {
                string hmfFile = NcFile.GetCorrespondingHMF(szNcFile);
                if (hmfFile != null)
                {
                    fFile = new System.IO.FileInfo(hmfFile);
                }
            }

            return fFile.LastWriteTime;
        }
        /// <summary>
        /// 做介面程式裡已被使用的比較機制，如filename, 建立查詢當下時間等
        /// </summary>
        /// <param name="HMFFilePath"></param>
        /// <param name="HugeFilePath"></param>
        /// <returns></returns>
        static bool IsHugeFileConnected(string HMFFilePath, string HugeFilePath)
        {
            if( !System.IO.File.Exists(HMFFilePath) ) return false;
            if (!System.IO.File.Exists(HugeFilePath)) return false;

            using (System.IO.StreamReader sRead = System.IO.File.OpenText(HMFFilePath))
            {
                // Only the first line of the HMF holds the signature; the rest is not read here.
                string signature = sRead.ReadLine();
                sRead.Close();

                if (Str.Equ(signature, GetFileSignature(HugeFilePath)))
                {
                    return true;
                }
               
            }
            return  false;
        }

        static string GetFileSignature(string FilePath)
        {
            WinApi.WIN32_FIND_DATA FindFileData = new WinApi.WIN32_FIND_DATA();

            string FileSignature;
            IntPtr FindHandle = System.IntPtr.Zero;
            FindHandle = WinApi.FindFirstFile(FilePath, ref FindFileData);
            
            // FindFirstFile returns INVALID_HANDLE_VALUE (-1) when the file cannot be found.
            if (FindHandle != (IntPtr)(-1))
            {
                //此為讀取檔案完整度的checksum。會用此方式檢查HMF裡檔名是否配合檔案已被修改
                FileSignature = string.Format("{0:x}{1:x}{2:x}{3:x}",
                    FindFileData.ftLastWriteTime.dwHighDateTime,
                    FindFileData.ftLastWriteTime.dwLowDateTime,
                    FindFileData.nFileSizeHigh,
                    FindFileData.nFileSizeLow);
                WinApi.FindClose(FindHandle);
            }
            else
            {
                // When the lookup fails, a fixed one-character string is returned instead of a
                // signature.
                FileSignature = "\0";
            }
            return FileSignature;
        }
        /////////////////////////////////////////////////////////////
        #region 檢查檔案是否存在，是不是二元檔
        private static Panel NcFilePanel = new Panel();
        private static OCText NcFileOCText = new OCText();

        public enum EFileStatus { Normal = 0, NotFound = 1, NameLengthExceed = 2, IsBinary = 3 };
        
        /// <summary>
        /// Must run before the first LoadFile call so the shared control is hosted and in text
        /// mode.
        /// </summary>
        public static void Initial()
        {
            NcFilePanel.Controls.Add(NcFileOCText);
            NcFileOCText.OpMode = OCText.EOpMode.Text;                
        }

        public static EFileStatus CheckNCFileValid(string Filename)
        { 
            // The trimmed name is the one checked and joined to the NC directory.
            Filename = Filename.Trim();
            int Count = 0;
            char[] tmpCharArr = Filename.ToCharArray();
            // Characters above 256 count twice, and the total must not exceed 31; for example 10
            // ASCII plus 11 wide characters give 21 + 11 = 32, which is rejected.
            for (int i = 0; i < tmpCharArr.Length; i++)
                if (tmpCharArr[i] > 256) Count++;
            if ((tmpCharArr.Length + Count) > 31)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::NCNameLimit"));
                return EFileStatus.NameLengthExceed;
            }
            // Checks run in order (length, existence, binary content); the first failure shows its
            // message and returns.
            if (!System.IO.File.Exists(Paths.CncDir.NC + @"\" + Filename))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"));
                return EFileStatus.NotFound;
            }
            if (isBinaryFile(Paths.CncDir.NC + @"\" + Filename))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::IsBinaryFile"));
                return EFileStatus.IsBinary;
            }
            return EFileStatus.Normal;
        }
        /// <summary>
        /// 檢查所選定檔名的檔案是不是二進位檔
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        private static bool isBinaryFile(String Filename)
        {
            // Only the first 1024 decoded characters are examined, and any NUL character marks the
            // file as binary; an empty file counts as text.
            char[] buff = new char[1024];            
            System.IO.StreamReader r = new System.IO.StreamReader(Filename);

            int nbytes = r.Read(buff, 0, 1024);
            for (int i = 0; i < nbytes; i++)
            {
                if( buff[i] == 0x0)
                {
                    r.Close();
                    return true;
                }
            }            
            r.Close();
            return false;
        }
        #endregion


           //檢查檔案群數有無超過機台限制。
        public static bool isFitAxesGpNumber(string szFilePath)
        {
            if (isHugeFile(szFilePath))
            {
                return isFitAxesGpNumberByFastCheck(szFilePath);
            }
            else
            {
                return isFitAxesGpNumberByCompleteCheck(szFilePath);
            }
        }

        public static int GetAxisGroupStartLineNo(string szFilePath , string szAxisGroupMark)
        {
            // Loads from the given mark to EOF and returns the start line the control reports for
            // that range.
            NcFileOCText.LoadFile(szFilePath, szAxisGroupMark, "EOF");
            int nAxisGroupLineNo = NcFileOCText.StartLine;

            return nAxisGroupLineNo;
        }

        /// <summary>
        /// 快速檢查這個高速檔的群數有沒有問題。
        ///        原理：檢查頭5行內有沒有$1，如果沒有的話取第一個出現的group
        ///            認定這個檔案和此檔的群數吻合。
        ///        如果出現$2的話，回傳false
        /// 使用時機：在跳出檔案載入Dialog用到，用來快速顯示頭幾行給User看
        /// </summary>
        /// <param name="szFilePath"></param>
        /// <returns></returns>

        private static bool isFitAxesGpNumberByFastCheck(string szFilePath)
        {

            NcFileOCText.LoadFile(szFilePath, "BOF", "EOF");

            string firstGp = "";
            
            int nNonEmptyNonCommentLineCount = 0;
            const int MAX_LINE = 5;
            // Skips blank lines and // comments, and stops after five other lines or at the first
            // line that starts with $.
            for (int i = 0; i < NcFileOCText.LineCount; i++)
            {


                if (nNonEmptyNonCommentLineCount >= MAX_LINE)
                {
                    break;
                }

                string s = NcFileOCText.LineText[i].Trim();
                if (s.StartsWith("//") || s.Length == 0)
                {
                    continue;
                }
                if (s.StartsWith("$")){
                    firstGp = s; break;
                }
                nNonEmptyNonCommentLineCount++;
            }

            
            // With one group, any early $ mark fails the file. Otherwise the first mark must be
            // $1, so a file with no $ in its first five counted lines also fails.
            if (Cnc.OptionProtect.getModeGroupCoordNumber() == 1)
            {
                if (firstGp.Length > 0) return false;
            }
            else
            {
                if (!firstGp.StartsWith("$1")) return false;
            }
            return true;
        }

        /// <summary>
        /// 完整搜尋這個檔案內的$ mark，檢查是否有超出群數限制的錯誤檔案
        /// </summary>
        /// <param name="szFilePath"></param>
        /// <returns></returns>
        private static bool isFitAxesGpNumberByCompleteCheck(string szFilePath)
        {
            NcFileOCText.LoadFile(szFilePath, "BOF", "EOF");
            int nGpNumber = Cnc.OptionProtect.getModeGroupCoordNumber();

            int nOccur;
            int lineIndex = 0;
            // Find's result is treated as line * 256 plus an offset: dividing by 256 gives the
            // line index, and each next search starts at the following line's first position, so a
            // line is visited at most once.
            nOccur = NcFileOCText.Find("$", lineIndex, Int32.MaxValue);

            //檢查這個檔案裡面是不是有超過此機種能力的的群號
            const int LINE_PER_PAGE = 256;

            string s;
            if (nGpNumber == 1)
            {
                // Only lines that begin with $ after trimming count; a $ inside a line is skipped.
                while (nOccur >= 0)
                {
                    lineIndex = nOccur / LINE_PER_PAGE;
                    s = NcFileOCText.LineText[lineIndex].Trim();
                    if (s.StartsWith("$"))
                    {
                        return false;
                    }
                    nOccur = NcFileOCText.Find("$", ((lineIndex + 1) * LINE_PER_PAGE), Int32.MaxValue);
                }

            }
            else
            {
                // Marks must appear in order $1, $2, and so on, and their count must equal the
                // machine's group count. With 2 groups, $1 then $2 passes, $1 then $3 fails at $3,
                // and $1 alone fails because 1 is not 2.
                int nCurGpNo = 0;
                string targStr = string.Format("${0}", nCurGpNo + 1);
                while (nOccur >= 0)
                {
                    lineIndex = nOccur / LINE_PER_PAGE;
                    s = NcFileOCText.LineText[lineIndex].Trim();
                    if (s.StartsWith("$"))
                    {
                        //開機時的$1也算
                        if(!s.StartsWith( targStr))
                        {
                            return false;
                        }
                        nCurGpNo++;
                        if( nCurGpNo > nGpNumber)
                        {
                            return false;
                        }
                        targStr = string.Format("${0}", nCurGpNo + 1);
                    }
                    nOccur = NcFileOCText.Find("$", ((lineIndex + 1) * LINE_PER_PAGE), Int32.MaxValue);
                }
                if (nCurGpNo != nGpNumber)
                {
                    return false;
                }
            }
            return true;


        }




    }
}
