/*
 * Shows a fixed set of removable-storage roots as large icons and reports which one the user
 * picks. The constructor sets up the view and pairs each root with a present icon and an absent
 * icon. On_Show rebuilds the items, chooses each icon by whether the directory exists at that
 * moment, and selects the first entry. Activating an item stores its index and its text in
 * strCurrentDriver and raises OnDriverSelected. On_Focus later restores that remembered selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SystemAgent.Properties;

namespace SystemAgent
{
    public class DriverListView : ListView
    {
        #region -----Define-----

        public class SelectEventArgs : EventArgs
        {
            /// <summary>
            /// Index of the activated item within Items, which matches its position in
            /// m_ExternalDirs.
            /// </summary>
            public int m_SelectItem;

            public SelectEventArgs(int SelectItem)
            {
                m_SelectItem = SelectItem;
            }
        }

        public delegate void OnDriverSelectedEventHandler(object sender, SelectEventArgs e);

        #endregion
        #region -----Event-----

        public event OnDriverSelectedEventHandler OnDriverSelected;

        #endregion

        #region ===== Variable =====
        
        //[Device Check]
        List<string> m_ExternalDirs = new List<string>();

        //[UI Item]
        public string strCurrentDriver;
        /// <summary>
        /// Shared by On_Show, On_Focus and the activate handler. It only ever holds item indices,
        /// so On_Focus needs On_Show to have filled Items first.
        /// </summary>
        int m_SelectIndex;

        #endregion ==================

        //=======================================================================
        public DriverListView()
        {

            InitializeComponent();

            SetupItemAndIcon();
        }

        //=======================================================================
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.ForeColor = Color.Black;
            this.BackColor = Color.White;

            this.View = View.LargeIcon;
            this.Columns.Add("Driver", 120, HorizontalAlignment.Center);

            this.ItemActivate += new EventHandler(DriverListView_ItemActivate);

            this.ResumeLayout(false);
        }
        //-----------------------------------------------------------------------
        private void SetupItemAndIcon()
        {
            // The order of these entries must match the image pairs added below, because item i
            // uses images 2i and 2i+1.
            m_ExternalDirs.Clear();
            m_ExternalDirs.Add("\\USBDisk");
            m_ExternalDirs.Add("\\DiskA");

            LargeImageList = new ImageList();
            this.LargeImageList.ImageSize = new Size(50, 50);
            // Images are added in present/absent pairs: USBDisk and USBDisk_NO serve entry 0, and
            // CF_Card and CF_Card_NO serve entry 1.
            this.LargeImageList.Images.Add(Resources.USBDisk);
            this.LargeImageList.Images.Add(Resources.USBDisk_NO);
            this.LargeImageList.Images.Add(Resources.CF_Card);
            this.LargeImageList.Images.Add(Resources.CF_Card_NO);
        }

        //=======================================================================
        public void On_Show()
        {
            this.Items.Clear();

            ListViewItem pLVItem;
            for (int i = 0; i < m_ExternalDirs.Count; i++)
            {
                pLVItem = new ListViewItem(m_ExternalDirs[i]);
                if (System.IO.Directory.Exists(m_ExternalDirs[i]))
                {
                    // An even index means the root exists now. For example, \DiskA at i = 1 gets
                    // image 2 (CF_Card) when present and image 3 (CF_Card_NO) when not.
                    pLVItem.ImageIndex = (i * 2) + 0;
                }
                else
                {
                    pLVItem.ImageIndex = (i * 2) + 1;
                }
                this.Items.Add(pLVItem);
            }

            // With the two fixed roots this branch is always taken; the backslash fallback applies
            // only if the list were empty.
            if (this.Items.Count > 0)
            {
                m_SelectIndex = 0;
                strCurrentDriver = this.Items[m_SelectIndex].Text;

                this.Items[m_SelectIndex].Selected = true;
                this.Items[m_SelectIndex].Focused = true;
            }
            else
                strCurrentDriver = "\\";

            this.Focus();
        }

        //-----------------------------------------------------------------------
        public void On_Focus()
        {
            strCurrentDriver = this.Items[m_SelectIndex].Text;

            this.Items[m_SelectIndex].Selected = true;
            this.Items[m_SelectIndex].Focused = true;

            this.Focus();
        }

        //=======================================================================
        private void DriverListView_ItemActivate(object sender, EventArgs e)
        {
            m_SelectIndex = -1;
            // Only the first selected index is used, and the event carries it so listeners can
            // tell which root was chosen.
            m_SelectIndex = this.SelectedIndices[0];

            if (m_SelectIndex >= 0)
            {
                strCurrentDriver = this.Items[m_SelectIndex].Text;

                SelectEventArgs SelectEvent = new SelectEventArgs(m_SelectIndex);

                if (OnDriverSelected != null)
                    OnDriverSelected(this, SelectEvent);
            }
        }
    }
}
