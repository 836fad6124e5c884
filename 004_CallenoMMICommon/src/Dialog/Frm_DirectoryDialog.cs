/*
 * A directory chooser built on the file dialog: it hides the file name box and label, disables the
 * filter, and hands the chosen folder to the caller through FileDialogBox.SelectedDirPath. Layout
 * opens on the device list at the configured external disk. The selection handlers keep
 * SelectedDirPath, the location box and FileDialogBox in step. Confirming closes the form with
 * DialogResult.OK, while Cancel and Escape both go through SelectCancel.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Calleno.MMICommon.OBControl;

namespace Calleno.MMICommon.Dialog
{
  class Frm_DirectoryDialog : Frm_FileDialog
  {
    /// <summary>
    /// Sizes and button positions follow the client area, so the list grows with the form and the
    /// buttons stay 58 pixels above its bottom edge.
    /// </summary>
    protected override void MyLayout(String SaveDefualtName)
    {
      //Size
      FileListBox.Size = new Size(ClientSize.Width - 103, ClientSize.Height - 85);

      // buttons
      Btn_Ok.Location = new Point(495, ClientSize.Height - 58);
      Btn_Cancel.Location = new Point(570, ClientSize.Height - 58);
      // if we were passed a default filename, use it
      if (SaveDefualtName.Length != 0)
      {
        // Keeps the part before the last underscore. A non-empty name with no underscore is
        // used whole.
        int underscoreIndex = SaveDefualtName.LastIndexOf("_");
        // Example: "Part_A_01" gives "Part_A"; the box is filled even though it is hidden just
        // below.
        TxtFileName.Text = underscoreIndex >= 0 ? SaveDefualtName.Substring(0, underscoreIndex) : SaveDefualtName;
      }

      TxtFileName.Visible = false;
      TxtFileName.TabStop = false;
      TxtFilter.Enabled = false;
      
      LabFileNameTitle.Visible = false;

      // The start index is set before focusing so the list opens on the external disk entry.
      DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;

      DeviceListBox.SetFocus();
      // Recording the device list as current makes the next ControlFocusForward step move on from
      // it rather than from the file list.
      CurrentControl = (int)ECurrentEvent.EvDriverList;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public Frm_DirectoryDialog()
    {

    }

    public override void ControlFocusForward()
    {
      // Sequence is FileBox --> DriverBox --> LocationEdit --> OK --> Cancel
      CurrentControl++;
      // The modulo wraps past the last member back to whichever control has value zero, so
      // repeated forward steps cycle endlessly.
      CurrentControl %= (int)ECurrentEvent.EvCurrentEventCount;

      switch (CurrentControl)
      {
          case ((int)ECurrentEvent.EvFileList):
              FileListBox.SetFocus();
              break;

          case ((int)ECurrentEvent.EvDriverList):
              DeviceListBox.SetFocus();
              break;

          case ((int)ECurrentEvent.EvFileName):
              TxtLocation.Focus();
              break;

          case ((int)ECurrentEvent.EvOkButton):
              Btn_Ok.Focus();
              break;

          case ((int)ECurrentEvent.EvCancelButton):
              Btn_Cancel.Focus();
              break;
      }
    }

    protected override void Frm_FileDialog_Shown(object sender, EventArgs e)
    {
      if (DeviceListBox != null)
      {
        DeviceListBox.SetFocus();
      }
    }

    protected override void FileListBox_CursorChange(Object sender, OBFileList.SelectEventArgs e)
    {
      // A negative index means no item; only entries typed "SubDir" replace the selected name,
      // while the status text is refreshed for every move.
      if (e.m_SelectItem >= 0 && FileListBox.GetItemType(e.m_SelectItem) == "SubDir") 
      {
        FileDialogBox.SelectedFileName = FileListBox.GetFileName(e.m_SelectItem);
      }
      FileStatus.Text = GetStatusText(e.m_SelectItem);
    }

    protected override void FileListBox_OnFileSelected(Object sender, OBFileList.SelectEventArgs e)
    {
      // Indexes below SubDirsCount are treated as subdirectories; only then do the path and
      // location box change.
      if (FileListBox.FileIndex < FileListBox.SubDirsCount)
      {
        FileListBox.Focus();
        SelectedDirPath = FileListBox.InnerDirPath;
        TxtLocation.Text = SelectedDirPath;
      }

      // Published even when a plain file was picked, in which case the caller gets the previous
      // folder.
      FileDialogBox.SelectedDirPath = SelectedDirPath;
      FileStatus.Text = GetStatusText(e.m_SelectItem);
    }


    protected override void ProcessInput()
    {
      FileDialogBox.SelectedDirPath = SelectedDirPath;
      Deinit();
    }

    public override void OBDriverList_OnDriverSelected(Object sender, OBDriverList.SelectEventArgs e)
    {
      // Copied after the base handler runs, so the caller sees whatever SelectedDirPath the drive
      // change left.
      base.OBDriverList_OnDriverSelected(sender, e);
      FileDialogBox.SelectedDirPath = SelectedDirPath;
    }


    protected override void Deinit()
    {
      DialogResult = DialogResult.OK;
      Close();
    }

    protected override void Btn_Cancel_Click(object sender, System.EventArgs e)
    {
      SelectCancel();
    }

    protected override void Btn_Esc()
    {
      SelectCancel();
    }

  }
  // classDirectoryDialog
}
