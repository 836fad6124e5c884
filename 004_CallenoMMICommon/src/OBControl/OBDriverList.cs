/*
 * Shows the drives that can be browsed, keeping m_Drives aligned by index with the list items.
 * Rebuild recomputes both from the visibility flags and from which folders exist, and it clears
 * the selection. m_nSel follows the list selection, and Enter or item activation raises
 * OnDriverSelected with that index. A one-second timer, switched by detectDeviceStates, greys
 * absent drives again but never adds or removes items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Calleno.MMICommon.OBControl
{
    /// <summary>
    /// The drives a file dialog can browse, one item each: USB disk (id 1), CF card \DiskA (id 2,
    /// when DiskAVisible), network (id 3), second USB disk (id 4), and the internal disk for a
    /// system restore. Missing drives are greyed; Enter, a double click or activation selects.
    /// </summary>
    public class OBDriverList : ListView
    {
        /// <summary>
        /// m_SelectItem is the index in the list, not the drive id.
        /// </summary>
        public class SelectEventArgs : EventArgs
        {
            public int m_SelectItem;

            public SelectEventArgs(int SelectItem)
            {
                m_SelectItem = SelectItem;
            }
        }

        public delegate void OnDriverSelectedEventHandler(object sender, SelectEventArgs e);
        public event OnDriverSelectedEventHandler OnDriverSelected;

        /// <summary>
        /// Each Drive sits at the same index as its ListViewItem, so an index into Items also
        /// indexes m_Drives.
        /// </summary>
        private class Drive { public string Path; public int ID; }
        private List<Drive> m_Drives = new List<Drive>();
        private bool m_bDiskAVisible;
        private bool m_bInternalDisk;
        private Timer m_tmrDetect = new Timer();
        /// <summary>
        /// A value of -1 means nothing is selected. Rebuild resets it to -1.
        /// </summary>
        private int m_nSel = -1;

        public OBDriverList()
        {
            View = View.List;
            MultiSelect = false;
            HideSelection = false;
            ItemActivate += new EventHandler(delegate(object s, EventArgs e) { RaiseSelected(); });
            // When the selection is emptied, m_nSel keeps the last selected index.
            SelectedIndexChanged += new EventHandler(delegate(object s, EventArgs e) { if (SelectedIndices.Count > 0) m_nSel = SelectedIndices[0]; });
            KeyDown += new KeyEventHandler(delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Enter) RaiseSelected(); });
            // The timer starts disabled and runs only after detectDeviceStates(true).
            m_tmrDetect.Interval = 1000;
            m_tmrDetect.Tick += new EventHandler(delegate(object s, EventArgs e) { RefreshDeviceStatus(); });
            Rebuild();
        }

        public bool DiskAVisible
        {
            get { return m_bDiskAVisible; }
            // Setting this rebuilds the list, which drops the current selection.
            set { m_bDiskAVisible = value; Rebuild(); }
        }

        public void AddInternalDiskItem()
        {
            m_bInternalDisk = true;
            Rebuild();
        }

        /// <summary>Selects the drive with this id (the external-disk parameter), else the first.</summary>
        public int StartIndex
        {
            // Returns the drive id of the selected item, or -1 when nothing is selected.
            get { return m_nSel >= 0 ? m_Drives[m_nSel].ID : -1; }
            set
            {
                // For example, an external-disk id of 4 when no second USB disk exists finds
                // nothing (-1), so the first drive is selected.
                int n = m_Drives.FindIndex(delegate(Drive d) { return d.ID == value; });
                Select(n < 0 ? 0 : n);
            }
        }

        public string SelectedPath
        {
            get { return m_nSel >= 0 ? m_Drives[m_nSel].Path : ""; }
        }

        public void SetFocus()
        {
            Focus();
            if (m_nSel < 0)
                Select(0);
        }

        /// <summary>Greys the drives that are not present.</summary>
        public void RefreshDeviceStatus()
        {
            for (int i = 0; i < m_Drives.Count && i < Items.Count; i++)
            {
                // Ids 0 and 3 always count as present without any disk check. Every other drive is
                // greyed when its folder is missing.
                bool bExist = m_Drives[i].ID == 0 || m_Drives[i].ID == 3 || Directory.Exists(m_Drives[i].Path);
                Items[i].ForeColor = bExist ? ForeColor : Color.Gray;
            }
        }

        /// <summary>Follows drives being plugged in and out while on.</summary>
        public void detectDeviceStates(bool bEnable)
        {
            if (bEnable)
                RefreshDeviceStatus();
            m_tmrDetect.Enabled = bEnable;
        }

        private void Rebuild()
        {
            m_Drives.Clear();
            // \Hard Disk is used when it exists, otherwise \USBDisk.
            m_Drives.Add(new Drive { Path = Directory.Exists("\\Hard Disk") ? "\\Hard Disk" : "\\USBDisk", ID = 1 });
            if (m_bDiskAVisible)
                m_Drives.Add(new Drive { Path = "\\DiskA", ID = 2 });
            m_Drives.Add(new Drive { Path = "\\NETWORK", ID = 3 });
            // The second disk is listed only if one of its folders exists at rebuild time. A disk
            // plugged in later appears only after the next rebuild.
            if (Directory.Exists("\\USBDisk2") || Directory.Exists("\\Hard Disk2"))
                m_Drives.Add(new Drive { Path = Directory.Exists("\\Hard Disk2") ? "\\Hard Disk2" : "\\USBDisk2", ID = 4 });
            if (m_bInternalDisk)
                m_Drives.Add(new Drive { Path = "Internal Disk", ID = 0 });
            Items.Clear();
            // Indexes change after a rebuild, so the old selection is dropped.
            m_nSel = -1;
            foreach (Drive d in m_Drives)
                Items.Add(new ListViewItem(d.Path));
            RefreshDeviceStatus();
        }

        private void Select(int nIndex)
        {
            // An out-of-range index leaves the selection unchanged.
            if (nIndex < 0 || nIndex >= Items.Count)
                return;
            m_nSel = nIndex;
            Items[nIndex].Selected = true;
            Items[nIndex].Focused = true;
        }

        private void RaiseSelected()
        {
            // The event is raised only when a drive is selected and a handler is attached.
            if (m_nSel >= 0 && OnDriverSelected != null)
                OnDriverSelected(this, new SelectEventArgs(m_nSel));
        }
    }
}
