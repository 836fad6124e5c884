/*
 * Keeps an external checker program current and runs it. Update swaps in the staged .new copy only
 * when its file version is higher, and otherwise deletes it. Execute starts the checker and blocks
 * until it exits; on a positive exit code it loads the text of CheckerMsg.txt into ErrorMessage.
 * Paths are relative, so they resolve against the process's current directory.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Install_Backup
{
    public class Checker
    {
        private const string m_szChecker = "DiskC\\Shared\\Dotnet\\Checker.exe";
        private const string m_szCheckerNew = "DiskC\\Shared\\Dotnet\\Checker.new";
        private const string m_szCheckerMsg = "CheckerMsg.txt";

        public string NewName { get { return m_szCheckerNew; } }
        public string ErrorMessage { get { return m_szErrMsg; } }
        private string m_szErrMsg = "";

        public enum Err
        {
            Success = 0,
            UnzipFail = 1,
            Unknow = 2
        };

        public Checker()
        {
        }

        public void Update()
        {
            Version vOld = Disk.File.GetVersion( m_szChecker );
            Version vNew = Disk.File.GetVersion( m_szCheckerNew );

            if ( vNew > vOld )
                Disk.File.SafeRename( m_szCheckerNew, m_szChecker );
            else
                Disk.File.CheckAndRemove( m_szCheckerNew );
        }

        public int Execute()
        {
            System.Diagnostics.Process process = Disk.File.CheckAndExecute( m_szChecker, null );
            process.WaitForExit();

            int nExitCode = process.ExitCode;

            // Zero and negative exit codes leave ErrorMessage as it was.
            if ( nExitCode > 0 )
                ReadErrorMsg();

            return nExitCode;
        }

        private void ReadErrorMsg()
        {
            // A missing message file leaves the previous ErrorMessage in place.
            if ( !System.IO.File.Exists( m_szCheckerMsg ) )
                return;

            StreamReader sr = new StreamReader( m_szCheckerMsg );
            m_szErrMsg = sr.ReadToEnd();
            sr.Close();
        }
    }
}
