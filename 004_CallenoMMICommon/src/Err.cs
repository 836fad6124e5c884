/*
 * Builds a bilingual error report and shows it. Show maps a Status and a Code to four parts: a
 * title, a code string, a summary and a fixed suggestion, using the three private lookups. It
 * formats them into four lines and passes the text to ShowMessageBox.Show under a fixed caption.
 */
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms.MMITool;

namespace Calleno.MMICommon
{
    public class Err
    {
        public enum Status
        {
            //User-defined
            UnKnown = 0,
            InitializingCNC = 1
        }

        /// <summary>
        /// Every value except RDUse is printed as the error code itself, so ImageWatchDog appears
        /// as 9901 and UnKnown as 9990.
        /// </summary>
        public enum Code
        {
            //User-defined
            RDUse = 0,
            ImageWatchDog = 9901,

            UnKnown = 9990
        }

        public static void Show(Status ErrStatus, Code ErrCode, string DebugCode)
        {
            string tmpMsg;
            // RDUse puts the caller's DebugCode text in the code line. Every other code is printed
            // zero-padded to four digits with D4, so a Code value of 5 would read 0005.
            tmpMsg = string.Format("錯誤(Error) : {0}\r\n"
                + "錯誤碼(ErrorCode) : {1}\r\n"
                + "錯誤碼說明(Description) : {2}\r\n"
                + "錯誤建議(Suggestion) : {3}",
                GetTitleFromErrorStatus(ErrStatus),
                (ErrCode == Code.RDUse) ? DebugCode : ((int)ErrCode).ToString("D4"),
                GetErrorSummaryFromErrorCode(ErrCode),
                GetSuggestion());

            ShowMessageBox.Show(tmpMsg, "錯誤回報(ErrorReport)");
        }

        private static string GetTitleFromErrorStatus(Status status)
        {
            switch (status)
            {
                //User-defined
                case Status.UnKnown:
                    return "未知的錯誤(Unknown error)";
                case Status.InitializingCNC:
                    return "CNC初始化錯誤(An error occurred while initializing CNC)";
                // A Status outside the enum, which a cast can produce, yields an empty title line
                // rather than an error.
                default:
                    return "";
            }
        }

        private static string GetErrorSummaryFromErrorCode(Code code)
        {
            switch (code)
            {
                //User-defined
                case Code.RDUse:
                    return "提供研發人員協助排除問題的錯誤碼(Error code for R&D engineer)";
                case Code.ImageWatchDog:
                    return "Windows 登錄檔遺失(Windows registry lost)";
                case Code.UnKnown:
                    return "未知的錯誤(Unknown error)";
                // An uncovered Code value gives an empty description line.
                default:
                    return "";

            }
        }

        private static string GetSuggestion()
        {
            string suggestion = "請連絡供應商處理, 並提供錯誤碼(Please contact the vendor, and provide the error code)";
            return suggestion;
        }
    }
}
