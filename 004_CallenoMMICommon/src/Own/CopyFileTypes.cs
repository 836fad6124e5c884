using System;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>Answer of a copy progress callback (the CopyFileEx progress codes).</summary>
    public enum CopyFileCallbackAction { Continue = 0, Cancel = 1, Stop = 2, Quiet = 3 }

    /// <summary>CopyFileEx copy flags.</summary>
    [Flags]
    public enum CopyFileOptions { None = 0, FailIfDestinationExists = 1, Restartable = 2, AllowDecryptedDestination = 8 }

    public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, long nFileSize, long nBytesTransferred);

    /// <summary>
    /// Writes a huge NC file out block by block, reporting each block through ProgressEvent
    /// (file size, bytes of that block).
    /// </summary>
    public static class HugeFile
    {
        public delegate void ProgressFn(long nFileSize, long nBytesTransferred);
        public static event ProgressFn ProgressEvent;

        /// <summary>Copies szSrc to szDst; 0 on success, -1 if it cannot be read or written.</summary>
        public static int Export(string szSrc, string szDst)
        {
            try
            {
                using (FileStream src = new FileStream(szSrc, FileMode.Open, FileAccess.Read))
                using (FileStream dst = new FileStream(szDst, FileMode.Create, FileAccess.Write))
                {
                    byte[] buff = new byte[65536];
                    int n;
                    while ((n = src.Read(buff, 0, buff.Length)) > 0)
                    {
                        dst.Write(buff, 0, n);
                        if (ProgressEvent != null)
                            ProgressEvent(src.Length, n);
                    }
                }
            }
            catch (IOException)
            {
                return -1;
            }
            catch (UnauthorizedAccessException)
            {
                return -1;
            }
            return 0;
        }
    }
}
