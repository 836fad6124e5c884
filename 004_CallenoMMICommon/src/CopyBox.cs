/*
 * Shows a small progress window while files are copied or merged through FileUtilities, and asks
 * the user about overwrites along the way. Each of the four public entry points picks an ECopyType
 * and hands off to ImpCopyTo for one file or ImpListCopyTo for a list of files and folders. Those
 * two methods reset the byte counters and the m_isSingleFileCopy flag. Callback then reads them
 * while FileUtilities reports progress. For a list, folders are expanded into files, the
 * destination paths are built, and the total size is summed before DoListCopy starts copying.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Calleno.OpenCNC;

using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon 
{
	/// <summary>
	/// This class is used to copy file 
	/// </summary>
	public class CopyBox : Form
	{
        enum ECopyType {Copy, MergeHugeNc};

		Label m_lbCopyInfo;
		ProgressBar m_Copy_ProgressBar;
		Label m_lbPercent;

		/// <summary>
		/// Total bytes expected for the whole run; the percentage is computed against this. In
		/// single-file mode Callback overwrites it with the file size on every call.
		/// </summary>
		ulong m_nTotalCopyBytes;
		/// <summary>
		/// Bytes reported so far by Callback, summed over every file in the run.
		/// </summary>
		ulong m_nAccCopyBytes;
		bool m_isSingleFileCopy = true;
        /// <summary>
        /// Last percent text shown, kept so the form is repainted only when the visible percentage
        /// changes.
        /// </summary>
        string m_PreProgress = "";

		public CopyBox()
		{
			InitializeComponent();
		}

		public bool CopyTo(string szSrc, string szDst, bool bNeedAskOverWrite, bool bSafe)
		{
			return ImpCopyTo(ECopyType.Copy, szSrc, szDst, bNeedAskOverWrite, bSafe);
		}
		
		public bool ListCopyTo(List<string> szSrcList, string szDstDir, bool bForceOverWriteAll, bool bRemoveSrc)
		{
			return ImpListCopyTo(ECopyType.Copy, szSrcList, szDstDir, bForceOverWriteAll, bRemoveSrc);
		}		

		public bool MergeHugeNc(string szSrc, string szDst, bool bNeedAskOverWrite)
		{
			return ImpCopyTo(ECopyType.MergeHugeNc, szSrc, szDst, bNeedAskOverWrite, false);
		}
		
		public bool MergeHugeNcs(List<string> szSrcList, string szDstDir, bool bForceOverWriteAll)
		{
			return ImpListCopyTo(ECopyType.MergeHugeNc, szSrcList, szDstDir, bForceOverWriteAll, false);
		}		
		
		void InitializeComponent()
		{
			this.m_lbCopyInfo = new System.Windows.Forms.Label();
			this.m_Copy_ProgressBar = new System.Windows.Forms.ProgressBar();
			this.m_lbPercent = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_lbCopyInfo
			// 
			this.m_lbCopyInfo.Location = new System.Drawing.Point(4, 24);
			this.m_lbCopyInfo.Name = "m_lbCopyInfo";
			this.m_lbCopyInfo.Size = new System.Drawing.Size(330, 36);
			this.m_lbCopyInfo.TabIndex = 0;
			this.m_lbCopyInfo.Text = "Copy File";
			// 
			// m_Copy_ProgressBar
			// 
			this.m_Copy_ProgressBar.Location = new System.Drawing.Point(12, 66);
			this.m_Copy_ProgressBar.Name = "m_Copy_ProgressBar";
			this.m_Copy_ProgressBar.Size = new System.Drawing.Size(270, 21);
			this.m_Copy_ProgressBar.TabIndex = 1;
			// 
			// m_lbPercent
			// 
			this.m_lbPercent.Font = new System.Drawing.Font(
			    MMIConfig.DefAppFontType,
			    12f * MMIConfig.FontStretch,
			    System.Drawing.FontStyle.Regular);
			this.m_lbPercent.Location = new System.Drawing.Point(288, 66);
			this.m_lbPercent.Name = "m_lbPercent";
			this.m_lbPercent.Size = new System.Drawing.Size(45, 19);
			this.m_lbPercent.TabIndex = 2;
			this.m_lbPercent.Text = "0%";
			// 
			// CopyBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.ClientSize = new System.Drawing.Size(332, 114);
			this.Location = new System.Drawing.Point(
                    (Screen.PrimaryScreen.Bounds.Width - this.Width) / 2, 
                    (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2 - 50);
			this.Controls.Add(this.m_lbPercent);
			this.Controls.Add(this.m_Copy_ProgressBar);
			this.Controls.Add(this.m_lbCopyInfo);
			this.Name = "CopyBox";
			this.Text = ResMap.Lookup("MMI::FileCopy");
			this.ResumeLayout(false);
		}
		
		/// <summary>
		/// Only an explicit Yes returns true; No or closing the box counts as a refusal.
		/// </summary>
		bool isOverWriteAllFiles()
        {
            string message = ResMap.Lookup("MMI::FileCopy::OverWriteAll");
            string capital = ResMap.Lookup("MMI::FileMgr::Title");
            MMI_MessageBox.InputButton InBtn = MMI_MessageBox.InputButton.YesNo;
            DialogResult res = ShowMessageBox.Show(message, capital, InBtn);
            if (res != DialogResult.Yes)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A destination that does not exist needs no question and counts as permission to write.
        /// </summary>
        bool isOverWrite(string szDst)
        {
            if (!File.Exists(szDst))
            {
                return true;
            }
            string message = ResMap.Lookup("MMI::Program::OverWrite");
            string capital = ResMap.Lookup("MMI::FileMgr::Title");
            MMI_MessageBox.InputButton InBtn = MMI_MessageBox.InputButton.YesNo;
            DialogResult res = ShowMessageBox.Show(message, capital, InBtn);
            if (res != DialogResult.Yes)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Progress handler passed to FileUtilities. Example: with a total of 2000 and 500 bytes
		/// accumulated, the bar shows 25%. Once the accumulated bytes exceed the total, the bar is
		/// held at 100 so the ProgressBar never gets an out-of-range value.
		/// </summary>
		CopyFileCallbackAction Callback(FileInfo src, FileInfo dst, long nFileSize, long nBytesTransferred) 
		{
			if(m_isSingleFileCopy)
				m_nTotalCopyBytes = (ulong)nFileSize;
				
			// A zero total would divide by zero below, so progress is not shown in that case.
			if(m_nTotalCopyBytes == 0)
			{
				return CopyFileCallbackAction.Quiet;
			}
			m_nAccCopyBytes += (ulong)nBytesTransferred;
			if(m_nAccCopyBytes <= m_nTotalCopyBytes)
			{
				m_Copy_ProgressBar.Value = (int)((m_nAccCopyBytes * 100) / (m_nTotalCopyBytes));
			}
			else
			{
				m_Copy_ProgressBar.Value = 100;
			}

            m_lbPercent.Text = m_Copy_ProgressBar.Value.ToString() + "%";
            // Calling Update on every callback would repaint far too often, so the form is
            // repainted only on a change.
            if (m_PreProgress != m_lbPercent.Text)
            {
                m_PreProgress = m_lbPercent.Text;
                this.Update();
            }

			return CopyFileCallbackAction.Continue;
		}

		
		/// <summary>
		/// Returns false without any message when the source file is missing. On a missing
		/// destination drive, a refusal to overwrite, or an exception, it shows a message where
		/// noted and returns false.
		/// </summary>
		bool ImpCopyTo(ECopyType CopyType, string szSrc, string szDst, bool bNeedAskOverWrite, bool bSafe) 
		{
			bool bRetVal = false;
			if (!File.Exists(szSrc)) 
			{
				return bRetVal;
			}
			
			string szDstDisk = Disk.GetRootDisk(szDst);
			if(!Directory.Exists(szDstDisk))
			{
				ShowMessageBox.Show( 
					szDstDisk + ResMap.Lookup("MMI::FileMgr::DirNotExist"),
					ResMap.Lookup("MMI::FileCopy")); 
				return bRetVal;
			}

			if (bNeedAskOverWrite)
			{
                bRetVal = isOverWrite(szDst);
                if (!bRetVal)
                {
                    return false;
                }
			}
			
			// The counters are shared with Callback and kept from any earlier run, so they must be
			// reset before the copy begins.
			m_isSingleFileCopy = true;
			m_nAccCopyBytes = 0;
			m_nTotalCopyBytes = 0;
			m_Copy_ProgressBar.Value = 0;
			m_lbCopyInfo.Text = ResMap.Lookup("MMI::From")+szSrc+ResMap.Lookup("MMI::To")+szDst;
            m_lbPercent.Text = "0%";
			Show();
            this.Update();
			
			bRetVal = false;
			try 
			{
				if(CopyType == ECopyType.Copy)
				{
					bRetVal = FileUtilities.CopyFile(szSrc, szDst, CopyFileOptions.None, Callback, false, bSafe); 
				}
				else if(CopyType == ECopyType.MergeHugeNc) 
				{
					bRetVal = FileUtilities.MergeHugeNc(szSrc, szDst, Callback); 
				}
			}
			catch(Exception ex)
			{
				string Capital = ResMap.Lookup("MMI::FileCopy");
				string strMassage = ex.Message+" "+szDst;
				ShowMessageBox.Show(strMassage, Capital); 
			}
			
			// The window is hidden whether the copy succeeded or threw.
			Hide();
			
			return bRetVal;
		}
		
		/// <summary>
		/// The destination must not lie inside any source folder, and its drive root must exist.
		/// Each list item is then expanded into files, and every source file is paired with a
		/// destination at the same index.
		/// </summary>
		bool ImpListCopyTo(ECopyType CopyType, List<string> szSrcList, string szDstDir, bool bForceOverWriteAll, bool bRemoveSrc) 
		{
			m_isSingleFileCopy = false;
			m_nAccCopyBytes = 0;
			m_Copy_ProgressBar.Value = 0;
            m_lbPercent.Text = "0%";

			bool isDstPathOk = CheckDstPath (szSrcList, szDstDir);
			if(!isDstPathOk)
			{

				string Capital = ResMap.Lookup("MMI::FileCopy");
				string strMassage = ResMap.Lookup("MMI::FileCopy::FolderRecursive");
				ShowMessageBox.Show(strMassage, Capital);
				return false;

			}

			string szDstDisk = Disk.GetRootDisk(szDstDir);
			if(!Directory.Exists(szDstDisk))
			{
				ShowMessageBox.Show( 
					szDstDisk + ResMap.Lookup("MMI::FileMgr::DirNotExist"),
					ResMap.Lookup("MMI::FileCopy")); 
				return false;
			}

			List<string> szSrcFileList = new List<string>();
			List<string> szDstFileList = new List<string>();
			for(int i=0; i<szSrcList.Count; i++)
			{
				string szOldDir = Disk.File.Path(szSrcList[i]);
				List<string> szFiles = GetAllSubDirFileList(szSrcList[i]);
				szDstFileList.AddRange(ReplacePath(szFiles, szOldDir, szDstDir));
				szSrcFileList.AddRange(szFiles);
			}
			
			// Sizes are summed before copying, so one percentage covers the whole list.
			m_nTotalCopyBytes = Disk.GetSize( szSrcFileList);
			// A zero total is raised to 1 so that Callback does not take its quiet path. Any
			// transferred byte then exceeds the total and the bar shows 100%.
			if(m_nTotalCopyBytes==0)
				m_nTotalCopyBytes = 1;
			Show();
			
			bool bRetVal = false;
			try 
			{				
				bRetVal = DoListCopy(CopyType, szSrcFileList, szDstFileList, bForceOverWriteAll, bRemoveSrc);
			}
			catch(Exception ex)
			{
				ShowMessageBox.Show(ex.Message+" "+szDstDir, ResMap.Lookup("MMI::FileCopy"));
			}
			Hide();
			
			return bRetVal;
		}		

		/// <summary>
		/// Sources that no longer exist are skipped. The return value of each copy is ignored, so
		/// the result is false only when a source and destination path are identical.
		/// </summary>
		bool DoListCopy(ECopyType CopyType, List<string> szSrcList, List<string> szDstList, bool bForceOverWriteAll, bool bRemoveSrc)
		{
			bool bOverWriteAll = bForceOverWriteAll;
			bool bAsk = true;
			int nCount = szSrcList.Count;
			for(int i=0; i<nCount; i++)
			{
				string szSrc = szSrcList[i];
				string szDst = szDstList[i];
				if(File.Exists(szSrc))
				{
					m_lbCopyInfo.Text = ResMap.Lookup("MMI::From")+szSrc+ResMap.Lookup("MMI::To")+szDst;
                    this.Update();
					if(!System.IO.File.Exists(szDst))
					{
						if(CopyType == ECopyType.Copy)
						{
							FileUtilities.CopyFile(szSrc, szDst, CopyFileOptions.None, Callback, bRemoveSrc, true); 
						}
						else if(CopyType == ECopyType.MergeHugeNc)
						{
							FileUtilities.MergeHugeNc(szSrc, szDst, Callback);
						}
					}
					else
					{
						if(szSrc==szDst){
							// The progress window is hidden first so the error box is not shown
							// behind it.
							Hide();
							ShowMessageBox.Show(ResMap.Lookup("MMI::FileCopy::SameFilePath"), ResMap.Lookup("MMI::FileCopy"));
							return false;
						}
						
						// In a multi-file run, the first destination that already exists triggers
						// a single overwrite-all question. Its answer replaces bOverWriteAll for
						// the rest of the loop. If that answer is No, each later clash is asked
						// about one file at a time.
						if(nCount>1)
						{
							if(bAsk)
							{
								bAsk = false;
								bOverWriteAll = isOverWriteAllFiles();
							}
						}

						if(bOverWriteAll || isOverWrite(szDst))
						{
							if(CopyType == ECopyType.Copy)
							{
								FileUtilities.CopyFile(szSrc, szDst, CopyFileOptions.None, Callback, bRemoveSrc, true);
							}
							else if(CopyType == ECopyType.MergeHugeNc)
							{
								FileUtilities.MergeHugeNc(szSrc, szDst, Callback); 
							}
						}
					}
				}
			}			
			
			return true;
		}
		
		/// <summary>
		/// A folder is expanded through Disk.GetAllSubFiles; anything else is returned as a
		/// one-item list.
		/// </summary>
		List<string> GetAllSubDirFileList(string szSrcName)
		{
			List<string> szSrcList = new List<string>();
			
			if(Directory.Exists(szSrcName))
			{
				List<string> szBuffer = new List<string>();
				Disk.GetAllSubFiles(szBuffer, szSrcName);
				szSrcList.AddRange(szBuffer);
			}
			else
			{
				szSrcList.Add(szSrcName);
			}
			
			return szSrcList;
		}

		List<string>  ReplacePath(List<string> szSrcList, string szSrcDir, string szDstDir)
		{
			List<string> szDstList = new List<string>();
			
			for(int i=0; i<szSrcList.Count; i++)
			{
				// Slashes are normalised first so szSrcDir can match. Every occurrence of szSrcDir
				// is replaced, so "C:\src\sub\f.nc" with "C:\src" mapped to "D:\dst" becomes
				// "D:\dst\sub\f.nc".
				szDstList.Add(szSrcList[i].Replace('/', '\\').Replace(szSrcDir, szDstDir)); // szSrcDir comes with '\' only
			}
			
			return szDstList;
		}

		bool CheckDstPath(List<string> szSrcList, string szDstDir)
		{
			for(int i=0; i<szSrcList.Count; i++)
			{
				
                string szSrcItem = szSrcList[i];
                // This is a case-sensitive prefix test. For example, source folder "C:\A" with
                // destination "C:\A\B" fails, which prevents copying a folder into itself.
                if (Directory.Exists(szSrcItem) && 
                    szDstDir.Length >= szSrcItem.Length &&
                    szDstDir.Substring(0, szSrcItem.Length) == szSrcItem)
				{
					return false;
				}
			}

			return true;
		}
	}
}
