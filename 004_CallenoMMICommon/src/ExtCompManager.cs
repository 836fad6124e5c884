/*
 * Keeps a static registry of external UI components, keyed by name, and routes "COMP_..." action
 * strings to the matching component. ProcessAction splits an action into a command part and a
 * component name, looks the name up in the shared table, and stops if the entry is missing or its
 * control has not been created yet. Simulation views, text editors and file lists each get their
 * own command set, and focus commands also record the control in the shared focused-object field.
 * File-list commands end by reloading the list and selecting a file name chosen by the command,
 * unless a confirmation path returns early.
 */
using System;
using System.Collections;
using Calleno.OpenCNC;
using System.Windows.Forms;
using Calleno.OpenCNC.Forms;
using System.IO;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon
{
    public class ExtCompManager
    {
        #region mamber
        /// <summary>
        /// Maps a component name to its ComApi.ComInfo entry. The table uses the default comparer,
        /// so lookups are case-sensitive and the name part of an action must match the registered
        /// key exactly.
        /// </summary>
        private static Hashtable m_extComps = new Hashtable();
        /// <summary>
        /// Last control that received a focus command through ProcessAction; this class only
        /// replaces it and never clears it.
        /// </summary>
        private static Control m_focusExtObj = null;
        #endregion mamber

        #region property
        /// <summary>
        /// Exposes the live table itself, so callers that add or remove entries change what
        /// ProcessAction can find.
        /// </summary>
        public static Hashtable extComps{
            get {
                return m_extComps;
            }
        }
        
        public static Control focusedExtObj
        {
            get
            {
                return m_focusExtObj;    
            }
        }
        #endregion property

        #region function
        /// <summary>
        /// Returns null when nothing is registered under the name, because Hashtable indexing
        /// yields null for a missing key.
        /// </summary>
        public static ComApi.ComInfo FindCompInfo(string name)
        {
            ComApi.ComInfo comInfo = (ComApi.ComInfo)m_extComps[name];

            return comInfo;
        }

        /// <summary>
        /// Expects actions shaped as COMP_&lt;command&gt;_&lt;name&gt;. For "Comp_OcsStep_View1"
        /// the upper-case copy is "COMP_OCSSTEP_VIEW1"; after skipping the five characters of
        /// "COMP_" the next underscore is at index 7, so endComp is 7 + 5 + 1 = 13 and the name cut
        /// from the unmodified action is "View1". Only the command is matched case-insensitively;
        /// the name keeps its original case.
        /// </summary>
        public static void ProcessAction(Object sender, ActionEventArgs e)
        {
            string cmd1 = e.Action.ToUpper();

            int len = "COMP_".Length;
            // When no underscore follows "COMP_", IndexOf gives -1 and endComp becomes 5, so the
            // whole remainder is taken as the name. An action shorter than five characters makes
            // Substring throw.
            int endComp = cmd1.Substring(len).IndexOf("_") + len + "_".Length;
            string name = e.Action.Substring(endComp);
            ComApi.ComInfo comInfo = (ComApi.ComInfo)m_extComps[name];

            if (comInfo == null)
                return;

            // if not created, nothing to do
            if (comInfo.obj == null)
                return;
                                    

            // A command that matches an OCS or OCT family prefix but none of its subcommands falls
            // through without any effect.
            if (cmd1.StartsWith("COMP_OCS"))
            {
                // The cast assumes the object registered for an OCS command is an OCSimuView; any
                // other type throws InvalidCastException.
                OCSimuView ocs = (OCSimuView)comInfo.obj;

                if (cmd1.StartsWith("COMP_OCSREFRESH_"))
                {
                    ocs.Refresh();
                    ocs.Play();
                    return;
                }
                if (cmd1.StartsWith("COMP_OCSSTEP_"))
                {
                    ocs.Step();
                    return;
                }
                if (cmd1.StartsWith("COMP_OCSCONTINU_"))
                {
                    // Grid units follow CNC state slot 13: zero selects millimetres and any other
                    // value inches, and the mode is set before Play so the run uses it.
                    if (Cnc.State[13] == 0)
						ocs.GridUnitMode = OCSimuView.EGridUnitMode.MM;
                    else
                        ocs.GridUnitMode = OCSimuView.EGridUnitMode.Inch;

            		ocs.Play();
                    return;
                }
                if (cmd1.StartsWith("COMP_OCSABORT_"))
                {
                    ocs.Abort();
                    return;
                }
                if (cmd1.StartsWith("COMP_OCSFOCUS_"))
                {
                    ocs.Focus();
                    // Recording the control lets other code read it back through focusedExtObj.
                    m_focusExtObj = ocs;
                    return;
                }
            }
            else if (cmd1.StartsWith("COMP_OCT"))
            {
                OCText oct = (OCText)comInfo.obj;
                // These two prefixes carry no trailing underscore, unlike the OCS ones.
                if (cmd1.StartsWith("COMP_OCTSAVE"))
                {
                    // Saves back to the editor's current file name rather than asking for a new
                    // one.
                    oct.SaveFile(oct.FileName);
                    return;
                }
                if (cmd1.StartsWith("COMP_OCTFOCUS"))
                {
                    oct.Focus();
                    m_focusExtObj = oct;
                    return;
                }
            }
            else if (cmd1.StartsWith("COMP_FILELT"))
            {
                OBFileList obfl = (OBFileList)comInfo.obj;
                // Default selection after the command is the file focused before it runs; the
                // delete, new-file and rename branches replace it with another name.
                string strSelFile = obfl.GetFileName(obfl.FileIndex);
                if (cmd1.StartsWith("COMP_FILELTSTOREFOCUSITEM"))
                {
                    // store focused item
                    string strFileToStore = obfl.GetFileName(obfl.FileIndex);
                    // The entry is cast to LtView.Info to reach its storage key, and the stored
                    // value is the name of the focused file.
                    ComApi.PutStringToStorage(((LtView.Info)comInfo).selStorage, strFileToStore);
                }
                else if (cmd1.StartsWith("COMP_FILELTFOCUS_"))
                {
                    obfl.Focus();
                    m_focusExtObj = obfl;
                }
                else if (cmd1.StartsWith("COMP_FILELTDELFILE"))
                {
                    // delete button pressed
                    try
                    {
                        if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::DelFileCheck"), "", MMI_MessageBox.InputButton.YesNo) == DialogResult.Yes)
                        {
                            File.Delete(obfl.DirPath + "\\" + obfl.GetFileName(obfl.FileIndex));
                            // Takes the name at the next index from the list as it was before the
                            // refresh below, so focus moves to the file that followed the deleted
                            // one.
                            strSelFile = obfl.GetFileName(obfl.FileIndex + 1);
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Common::DelFileOK"));
                        }
                    }
                    catch
                    {
                        // Any exception during deletion, including from the dialogs, ends here
                        // with a failure message, and the list is still refreshed afterwards.
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::DelFileFail"));
                    }
                }
                else if (cmd1.StartsWith("COMP_FILELTNEWFILE"))
                {
                    if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"), "") == DialogResult.OK)
                    {
                        // strip off leading and trailing whitespace
                        string szName = InputBox.InputValue.Trim();

                        // An empty name after trimming, or one that already exists in the
                        // directory, is ignored without any message.
                        if ((szName.Length > 0) && !File.Exists(obfl.DirPath + "\\" + szName))
                        {
                            try
                            {
                                using (StreamWriter sw = File.CreateText(obfl.DirPath + "\\" + szName))
                                {
                                    // The new file holds one empty line rather than zero bytes.
                                    sw.WriteLine("");
                                }
                                strSelFile = szName;
                            }
                            catch (Exception excp)
                            {
                                ShowMessageBox.Show(excp.Message, ResMap.Lookup("MMI::FileMgr::Title"));
                            }
                        }
                    }
                }
                else if (cmd1.StartsWith("COMP_FILELTRENAMEFILE"))
                {
                    // Unlike the new-file branch, the typed name here is not trimmed.
                    string szOldFileName = obfl.DirPath + "\\" + obfl.GetFileName(obfl.FileIndex);

                    if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), "") == DialogResult.OK)
                    {
                        if (InputBox.InputValue.Length > 0)
                        {
                            string szNewFileName = obfl.DirPath + "\\" + InputBox.InputValue;

                            // Renaming onto the current main program path is refused, and the
                            // early return also skips the refresh and reselection at the end.
                            if (Str.Equ(szNewFileName, Cnc.State.CurrentMainProgram, true))
                            {
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::RenFileInhibit"));
                                obfl.SetFocus();
                                return;
                            }

                            if (File.Exists(szNewFileName))
                            {
                                if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::OverWrite"), "", MMI_MessageBox.InputButton.YesNo) == DialogResult.No)
                                {
                                    obfl.SetFocus();
                                    return;
                                }
                            }

                            try
                            {
                                // File.Move fails when the target exists, so a confirmed
                                // overwrite removes the existing target first.
                                if (File.Exists(szNewFileName) && !Str.Equ(szNewFileName, szOldFileName, true))
                                    File.Delete(szNewFileName);
                                File.Move(szOldFileName, szNewFileName);
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::RenameOK"));
                                // The selection follows the file to its new name only after the
                                // move succeeded.
                                strSelFile = InputBox.InputValue;
                            }
                            catch
                            {
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::RenameFail"));
                            }
                        }
                    }
                }
                else if (cmd1.StartsWith("COMP_FILELTCOPYFILE"))
                {
                    // Resets the selection to the source file, so after a copy focus stays on the
                    // original rather than the new copy.
                    strSelFile = obfl.GetFileName(obfl.FileIndex);
                    string szOldFileName = obfl.DirPath + "\\" + strSelFile;

                    if (InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), "") == DialogResult.OK)
                    {
                        if (InputBox.InputValue.Length > 0)
                        {
                            string szNewFileName = obfl.DirPath + "\\" + InputBox.InputValue;
                            // Same guard as rename: the current main program cannot be the copy
                            // target.
                            if (Str.Equ(szNewFileName, Cnc.State.CurrentMainProgram, true))
                            {
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Program::OverWriteInhibit"));
                                obfl.SetFocus();
                                return;
                            }

                            if (File.Exists(szNewFileName))
                            {
                                if (ShowMessageBox.Show(ResMap.Lookup("MMI::Program::OverWrite"), "", MMI_MessageBox.InputButton.YesNo) == DialogResult.No)
                                {
                                    obfl.SetFocus();
                                    return;
                                }
                            }

                            try
                            {
                                // Overwrite has already been confirmed above, so this runs only
                                // when the target is new or the user agreed to replace it.
                                Disk.File.CopyFile(szOldFileName, szNewFileName, false, true);
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyOk"));
                            }
                            catch
                            {
                                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyFail"));
                            }
                        }
                    }
                }

                // Reached by every file-list command that does not return early, including an
                // unrecognised one, so the list reflects disk changes before strSelFile is
                // focused.
                obfl.RefreshFileList();
                obfl.SetFocus(strSelFile);
            }
        }
        #endregion
    }
}
