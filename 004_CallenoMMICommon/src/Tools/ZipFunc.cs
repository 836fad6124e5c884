/*
 * Packs files into a zip archive and unpacks archives, using SharpZipLib streams and its
 * random-access zip reader. Unpacking either writes every entry into one folder or writes a single
 * named entry to a chosen path. Compress and Uncompress report failures through a message box
 * instead of throwing. UnzipOneFile returns an EStatus code, using FindEntry to locate the entry
 * and StreamToFile to write it out. GetComment reads trailing text from any file on its own.
 */
using System;
using System.Text;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Tools
{
	public class ZipFunc
	{
		private const int MAXCOMMENT = 200;

		/// <summary>
		/// Each path in files becomes an entry name as given, so the archive keeps whatever
		/// directory part the caller passes; level goes straight to SetLevel, which SharpZipLib
		/// takes as 0 (store) to 9 (best).
		/// </summary>
		public static void Compress(string[] files, string zipFileName, int level)
		{
			try
			{
				using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFileName)))
				{
					s.SetLevel(level);
					foreach (string filename in files)
					{
						ZipEntry entry = new ZipEntry(filename);
						// PutNextEntry must come before the entry's bytes; everything written
						// below belongs to this entry until the next PutNextEntry.
						s.PutNextEntry(entry);
						using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							byte[] buffer = new byte[4096];
							int sourceBytes = 0;
							while ((sourceBytes = fs.Read(buffer, 0, buffer.Length)) > 0)
								s.Write(buffer, 0, sourceBytes);
						}
					}
					s.Close();
				}

			}
			catch (System.Exception e)
			{
				string alarmtext = ResMap.Lookup("MMI::ZipFileFail") + "\n" + e.Message;
				ShowMessageBox.Show(alarmtext);
			}

		}


		/// <summary>
		/// Folders inside the archive are dropped: every entry is written directly under targetPath
		/// by its base name, so entries sharing a base name in different folders leave only the
		/// last one written.
		/// </summary>
		public static void Uncompress(string zipFileName, string targetPath)
		{
			try
			{
				using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFileName)))
				{
					DirectoryInfo folder = new DirectoryInfo(targetPath);
					if (!folder.Exists)
						folder.Create();
					ZipEntry theEntry;
					while ((theEntry = s.GetNextEntry()) != null)
					{
						// Directory entries such as "docs/" have an empty base name and are
						// skipped.
						if (GetBasename(theEntry.Name).Length == 0)
							continue;
						int size = 2048;
						byte[] data = new byte[2048];
						using (FileStream fs = new FileStream(folder.FullName + "\\" + GetBasename(theEntry.Name), FileMode.Create))
						{
							while (true)
							{
								size = s.Read(data, 0, data.Length);
								if (size > 0)
									fs.Write(data, 0, size);
								else
									break;
							}
						}
					}
					s.Close();
									
				}
			}
			catch (System.Exception e)
			{
				ShowMessageBox.Show(ResMap.Lookup("MMI::UnZipFileFail") + "\n" + e.Message);
			}
		}
		/// <summary>
		/// Keeps the part after the last backslash or slash, so "a/b\c.txt" gives "c.txt"; a name
		/// with neither separator gives pos -1 and is returned whole.
		/// </summary>
		static string GetBasename(string fullName)
		{
			
			int pos = fullName.LastIndexOfAny(new char[] { '\\', '/' });
			string reslut = fullName.Substring(pos+1);
			return reslut;
		}

		/// <summary>
		/// Result codes of UnzipOneFile: NoName for an empty zip or source name, EOF when no entry
		/// matches, WriteFail when StreamToFile returns false.
		/// </summary>
		public enum EStatus
		{
			Success		= 0,
			NoName		= 1,
			EOF		= 2,
			WriteFail	= 3,
		}
		


		/*
				解壓縮一個壓縮檔案內的某個檔案
				
				szZipFile:	zip檔路徑
				szSrcFile:	zip檔內的路徑
		*/
		public static EStatus UnzipOneFile(string szZipFile, string szSrcFile)
		{
			return UnzipOneFile(szZipFile, szSrcFile, null);
		}
		

		/*
				解壓縮一個壓縮檔案內的某個檔案
				
				szZipFile:	zip檔路徑
				szSrcFile:	zip檔內的路徑
				szDstFile:	要輸出的路徑，若為null，表示以zip檔內的路徑為輸出路徑
		*/
		public static EStatus UnzipOneFile(string szZipFile, string szSrcFile, string szDstFile)
		{
			if(szZipFile.Length==0 || szSrcFile.Length==0) return EStatus.NoName;

			ZipEntry theEntry;
			int indexOfEntry=0;
			// The archive is opened before the try, so the finally closes it on every later
			// return, including EOF and WriteFail.
			ZipFile zip = new ZipFile(File.OpenRead(szZipFile));
			try
			{
			theEntry=FindEntry(zip, szSrcFile, out indexOfEntry);
			if(theEntry==null)
				return EStatus.EOF;

			bool bWriteOK = false;
			if (szDstFile == null)
				bWriteOK = StreamToFile(zip.GetInputStream(indexOfEntry), theEntry, theEntry.Name);
			else
				bWriteOK = StreamToFile(zip.GetInputStream(indexOfEntry), theEntry, szDstFile);
			
			if(!bWriteOK)
				return EStatus.WriteFail;

			return EStatus.Success;
			}
			finally
			{
				zip.Close();
			}
		}

		

		private static ZipEntry FindEntry(ZipFile zip, string szSrcFile, out int nIndexOfEntry )
		{
			nIndexOfEntry = 0;
			for (int i = 0; i < zip.Count; ++i)
			{
				ZipEntry entry = zip[i];
				// Entry names are compared in backslash form, so an entry "bin/x.dll" matches
				// szSrcFile "bin\x.dll".
				string szEntryFile = entry.Name.Replace("/", "\\");//解決OCX4.3使用7z壓縮卻沒有自動安裝的問題
				if (Str.Equ(szEntryFile, szSrcFile))
				{
					nIndexOfEntry=i;
					return entry;
				}
				
			}
			return null;
		}


		/// <summary>
		/// Creates the destination folder first, copies in 64 KB chunks, then applies the entry's
		/// external attributes to the file; any exception becomes false.
		/// </summary>
		private static bool StreamToFile(Stream stream, ZipEntry entry, string szDstFile)
		{
			byte[] readBuf = new byte[0x10000];
			try
			{
				string szDir = Disk.File.Path(szDstFile);
				Disk.Dir.CheckAndCreate(szDir);

				int nReadBytes;
				FileStream fileToWrite = new FileStream(szDstFile, FileMode.Create);
				while ((nReadBytes = stream.Read(readBuf, 0, readBuf.Length)) > 0)
				{
					fileToWrite.Write(readBuf, 0, nReadBytes);
				}
				FileInfo info = new FileInfo(szDstFile);
				info.Attributes = (FileAttributes)entry.ExternalFileAttributes;
				fileToWrite.Close();
			}
			catch
			{
				return false;
			}
			return true;
		}
		





		public static string GetComment(string fullName)
		{
			string comment = "";
			FileStream objfs = new FileStream(fullName, FileMode.Open);
			byte[] objbt = new byte[MAXCOMMENT];
			// A file shorter than MAXCOMMENT is read from its start, and has no comment.
			objfs.Seek(Math.Max(0, objfs.Length - MAXCOMMENT), SeekOrigin.Begin);

			int readHowManyByte = objfs.Read(objbt, 0, MAXCOMMENT);
			objfs.Close();
			// Only a full 200-byte read is parsed: scanning backward finds the last zero byte, and
			// the bytes after it are decoded as UTF-8. A zero at index 150 yields bytes 151 to
			// 199, 49 in all; with no zero, beginPos stays -1 and all 200 bytes are decoded.
			if (readHowManyByte == MAXCOMMENT)
			{
				int beginPos = -1;
				for (int i = MAXCOMMENT-1; i >= 0; --i)
				{
					if (objbt[i] == 0)
					{
						beginPos = i;
						break;
					}
				}
				UTF8Encoding theEncoding = new UTF8Encoding();

				comment = theEncoding.GetString(objbt, beginPos + 1, MAXCOMMENT - 1 - beginPos);
			}
			return comment;
		}
	}
}
