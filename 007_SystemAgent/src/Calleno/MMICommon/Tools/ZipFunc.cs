/*
 * Extracts a single named entry from a ZIP archive to a file on disk, and reads a UTF-8 comment
 * from the last 200 bytes of any file. UnzipOneFile checks the names, opens the archive and uses
 * FindEntry to find the entry's index. It then passes that entry's input stream to StreamToFile,
 * which writes the file and maps any failure to an EStatus value. GetComment works on its own and
 * shares only the MAXCOMMENT size.
 */
using System;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

namespace Calleno.MMICommon.Tools
{
    class ZipFunc
    {
        /// <summary>
        /// Results of UnzipOneFile; callers check these values instead of catching write errors.
        /// </summary>
        public enum EStatus
        {
            Success,   // Success
            NoName,    // Whether szZipFile == "" or szSrcFile == ""
            EOF,       // Can not find szSrcFile in the ZIP file
            WriteFail, // To create the szDstFile file fail
        }

        /// <summary>
        /// Number of trailing bytes GetComment reads and requires before it returns any text.
        /// </summary>
        private const int MAXCOMMENT = 200;

        public static EStatus UnzipOneFile(string szZipFile, string szSrcFile)
        {
            // With no destination, the entry's stored name, with its original separators, becomes
            // the output path relative to the current directory.
            return UnzipOneFile(szZipFile, szSrcFile, null);
        }

        public static EStatus UnzipOneFile(string szZipFile, string szSrcFile, string szDstFile)
        {
            ZipEntry entry;   // Returned ZIP file entry of up or down level.
            int nIndexOfEntry;
            bool bRes;
            ZipFile zip;

            // Null names throw here, because .Length is read before any check; empty names return
            // NoName without opening the archive.
            if (szZipFile.Length == 0 || szSrcFile.Length == 0)
            {
                return EStatus.NoName;
            }    

            nIndexOfEntry = 0;
            // The finally block closes the archive on every return path, including EOF and
            // WriteFail.
            zip = new ZipFile(File.OpenRead(szZipFile));
            try
            {
            // nIndexOfEntry is filled by FindEntry so that GetInputStream reads the same entry
            // that matched.
            entry = FindEntry(zip, szSrcFile, ref nIndexOfEntry);

            if (entry == null)
            {
                return EStatus.EOF;
            }

            bRes = false;
            if (szDstFile == null)
            {
                bRes = StreamToFile(zip.GetInputStream(nIndexOfEntry), entry, entry.Name);
            }
            else
            {
                bRes = StreamToFile(zip.GetInputStream(nIndexOfEntry), entry, szDstFile);
            }

            if (bRes == false)
            {
                return EStatus.WriteFail;
            }
            else
            {
                return EStatus.Success;
            }
            }
            finally
            {
                zip.Close();
            }
        } // UnzipOneFile

        private static ZipEntry FindEntry(ZipFile zip, string szSrcFile, ref int nIndexOfEntry)
        {
            ZipEntry entry;
            string szEntry;

            for (int i = 0; i < zip.Count; i++)
            {
                entry = zip[i];
                // Entry names use forward slashes, so "dir/a.txt" becomes "dir\a.txt" to match a
                // szSrcFile written with backslashes; the first match wins.
                szEntry = entry.Name.Replace("/", "\\");
                if (Str.Equ(szEntry, szSrcFile))
                {
                    nIndexOfEntry = i;
                    return entry;
                }
            } // for

            return null;
        } // FindEntry

        private static bool StreamToFile(Stream stream, ICSharpCode.SharpZipLib.Zip.ZipEntry entry, string szDstFile)
        {

            // The entry is copied in 64 KB chunks until Read returns zero.
            byte[] buf = new byte[0x10000];
            int len;

            try
            {
                string szPath;

                szPath = Disk.File.Path(szDstFile);
                // The parent directory is created first; FileMode.Create then overwrites any
                // existing file.
                Disk.Dir.CheckAndCreate(szPath);

                FileStream fsDst = new FileStream(szDstFile, FileMode.Create);

                while (true)
                {
                    len = stream.Read(buf, 0, buf.Length);
                    if (len <= 0)
                    {
                        break;
                    }
                    fsDst.Write(buf, 0, len);
                }

                FileInfo file = new FileInfo(szDstFile);
                // The entry's external attribute bits are applied as Windows file attributes
                // without conversion.
                file.Attributes = (FileAttributes)(entry.ExternalFileAttributes);
                fsDst.Close();
            }
            catch
            {
                // Any exception while creating, copying or setting attributes becomes false, which
                // the caller reports as WriteFail.
                return false;
            }

            return true;
        } // StreamToFile

        /// <summary>
        /// Get String of 200 bytes in the end of a file. Null character will be removed.
        /// </summary>
        public static string GetComment(string fullName)
        {
            string szComment = "";

            FileStream fs = new FileStream(fullName, FileMode.Open);
            byte[] buf = new byte[MAXCOMMENT];
            // A file shorter than MAXCOMMENT is read from its start, and has no comment.
            fs.Seek(Math.Max(0, fs.Length - MAXCOMMENT), SeekOrigin.Begin);
            int n = fs.Read(buf, 0, MAXCOMMENT);
            fs.Close();

            // A short read means the file is under 200 bytes, so the result stays empty.
            if (n == MAXCOMMENT)
            {
                int m = -1;
                for (int i = MAXCOMMENT - 1; i >= 0; i--)
                {
                    if (buf[i] == 0)
                    {
                        m = i;
                        break;
                    }
                }

                System.Text.UTF8Encoding objUTF8Encoding = new System.Text.UTF8Encoding();

                // Text starts after the last zero byte: if that is at index 150, then m=150 and
                // bytes 151 to 199 (49 bytes) are decoded; with no zero, m=-1 and all 200 bytes
                // are decoded.
                szComment = objUTF8Encoding.GetString(buf, m + 1, 200 - 1 - m);
            }
            else
            {
                szComment = "";
            }

            return szComment;
        } // Public static string GetComment(string fullName)
    }
}
