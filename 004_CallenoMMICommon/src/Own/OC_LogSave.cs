using System;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>Appends each input change (time, input, old value, new value) to the user's input history.</summary>
    public static class OC_LogSave
    {
        public static string HistoryFile { get { return Paths.Dir.User + @"\InputHistory.log"; } }

        public static void WriteInputHistorytoFile(string FocusName, string OldValue, string NewValue)
        {
            try
            {
                Directory.CreateDirectory(Paths.Dir.User);
                File.AppendAllText(HistoryFile, string.Format("{0:yyyy/MM/dd HH:mm:ss}\t{1}\t{2}\t{3}\r\n", DateTime.Now, FocusName, OldValue, NewValue));
            }
            catch (IOException)
            {
            }
        }
    }
}
