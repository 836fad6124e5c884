/*
 * Offers the choices of a system backup or restore wizard step as radio buttons and turns the
 * checked one into an SB.SelectItem. Layout shows the two backup choices or the three restore
 * choices for the current mode, refreshes the SB availability flags from the disks, and focuses
 * the selected choice. SelectItem is read back from the same button array.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SystemAgent.Page
{
    /// <summary>
    /// Picks where a backup goes (internal, external) or where a restore comes from (DiskC, DiskA,
    /// file); the radio index is the SB.SelectItem value.
    /// </summary>
    public class PageSBSelect : PageBase
    {
        EOperation m_OpMode;
        RadioButton[] m_Items;

        /// <summary>
        /// The order is fixed: indices 0–1 are the backup choices and 2–4 the restore choices, and
        /// SelectItem casts the index straight to SB.SelectItem.
        /// </summary>
        string[] strItems = new string[] {
            "備份至內部裝置(Backup to internal disk)",
            "備份至外部裝置(Backup to external disk)",
            "還原DiskC(Restore DiskC from DiskA)",
            "還原DiskA(Restore DiskA from DiskC)",
            "從檔案還原(Restore from file)"
        };

        public SB.SelectItem SelectItem
        {
            get
            {
                // Only the buttons of the current mode are searched: 0–1 for backup, 2–4
                // otherwise.
                int nFirst = (m_OpMode == EOperation.SYSTEM_BACKUP) ? 0 : 2;
                int nLast = (m_OpMode == EOperation.SYSTEM_BACKUP) ? 1 : 4;
                for (int i = nFirst; i <= nLast; i++)
                {
                    if (m_Items[i].Checked)
                        return (SB.SelectItem)i;
                }
                // If no button in range is checked, the mode's first choice is returned.
                return (SB.SelectItem)nFirst;
            }
        }

        public PageSBSelect(EPageId pgIndex) : base(pgIndex)
        {
        }

        public override void InitializeComponent()
        {
            base.InitializeComponent();

            lblPageHint = new Label();
            lblPageHint.Location = new Point(30, 30);
            lblPageHint.Size = new Size(650, 25);
            lblPageHint.Font = UIUtility._Font.Arial_14;
            this.Controls.Add(lblPageHint);

            m_Items = new RadioButton[strItems.Length];
            for (int i = 0; i < strItems.Length; i++)
            {
                m_Items[i] = new RadioButton();
                m_Items[i].Text = strItems[i];
                m_Items[i].Font = UIUtility._Font.Arial_14;
                m_Items[i].Size = new Size(500, 23);
                m_Items[i].Location = new Point(40, 95 + (i < 2 ? i : i - 2) * 50);
                this.Controls.Add(m_Items[i]);
            }
        }

        /// <summary>
        /// data is {true} on entry (the first choice of the mode is checked) and null on Back (the
        /// choice is kept). The SB flags are set from the disks each time.
        /// </summary>
        public override void Layout(EOperation OpMode, object[] data)
        {
            m_OpMode = OpMode;
            bool bBackup = (OpMode == EOperation.SYSTEM_BACKUP);
            lblPageHint.Text = bBackup ? "請選擇備份位置(Please select where to backup):" : "請選擇還原來源(Please select what to restore):";

            // The flags are refreshed on every Layout, so a disk added or removed since the last
            // visit is seen.
            SB.bCanInternalBackup = Directory.Exists(@"\DiskA");
            SB.bCanRestoreDiskC = HasPackage(SB.DiskASBDir);
            SB.bCanRestoreDiskA = HasPackage(SB.DiskCSBDir);

            // Both groups take the same positions, because InitializeComponent places item i at
            // row i or i-2.
            for (int i = 0; i < m_Items.Length; i++)
                m_Items[i].Visible = bBackup == (i < 2);

            if (data != null)
                m_Items[bBackup ? 0 : 2].Checked = true;
            // SelectItem is an index into m_Items, so focus goes to the checked button of the
            // visible group.
            m_Items[(int)SelectItem].Focus();
        }

        static bool HasPackage(string strDir)
        {
            return Directory.Exists(strDir) && Directory.GetFiles(strDir, SB.FilePattern).Length > 0;
        }
    }
}
