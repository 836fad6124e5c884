/*
 * Replaces and runs an external checker program kept under DiskC\Shared\Dotnet. Call Update first:
 * it moves a staged Checker.new over Checker.exe when the staged file reports a higher version,
 * and deletes it otherwise. Execute then starts Checker.exe and waits for it to exit. On a
 * positive exit code it loads the checker's message file into ErrorMessage.
 */
using System;
using File = Calleno.MMICommon.Tools.Disk.File;
using System.Diagnostics;
using System.IO;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon.Install_Backup
{
    public class Checker
    {
        public enum Err
        {
            Success,
            UnzipFail,
            Unknow,
        }

        const string m_szChecker = @"DiskC\Shared\Dotnet\Checker.exe";
        const string m_szCheckerNew = @"DiskC\Shared\Dotnet\Checker.new";
        const string m_szCheckerMsg = @"CheckerMsg.txt";

        public string NewName
        {
            get { return m_szCheckerNew; }
        }

        string m_szErrMsg = "";
        public string ErrorMessage
        {
            get { return m_szErrMsg; }
        }

        public Checker()
        {
        }


        public void Update()
        {
            Version verNow = File.GetVersion(m_szChecker);
            Version verNew = File.GetVersion(m_szCheckerNew);

            // Only a strictly newer staged copy wins. An equal version counts as stale, and the
            // staged file is removed.
            if (verNew > verNow)
            {
                File.SafeRename(m_szCheckerNew, m_szChecker);
            }
            else
            {
                File.CheckAndRemove(m_szCheckerNew);
            }
        }

        public int Execute()
        {
            Process process = File.CheckAndExecute(m_szChecker, null);
            process.WaitForExit();

            int nExitCode = process.ExitCode;

            // A zero or negative exit code leaves ErrorMessage untouched, so it can still hold
            // text from an earlier failed run.
            if (nExitCode > 0)
            {
                ReadErrorMsg();
            }

            return nExitCode;
        }


        void ReadErrorMsg()
        {
            // If the message file is absent, ErrorMessage keeps whatever it held before, which is
            // an empty string on a fresh instance.
            if (!System.IO.File.Exists(m_szCheckerMsg))
                return;

            StreamReader sr = new StreamReader(m_szCheckerMsg);
            m_szErrMsg = sr.ReadToEnd();
            sr.Close();
        }

    }
}
