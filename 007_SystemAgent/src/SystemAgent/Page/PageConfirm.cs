/*
 * Confirmation page that shows the file an operation will use: its path, its name and, for
 * backups, an editable comment. Layout fills the fields from the data array passed with the page
 * change, where data[0] is the path and the optional data[1] is the name. It also picks the
 * visible controls and the hint text for each operation. The FilePath, FileName and FileComment
 * properties then read back what the user confirmed or typed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace SystemAgent.Page
{
	public class PageConfirm : PageBase
	{
        private Label lblExplain;
		private Label lblFilePath;
		private TextBox tbxFilePath;
		private Label lblFileName;
		private TextBox tbxFileName;
		private Label lblFileExtension;
		private Label lblFileComment;
		private TextBox tbxFileComment;

		public string FilePath
		{
			get { return tbxFilePath.Text; }
		}

		/// <summary>
		/// Appends the extension label to the typed name. For backups the label is "_SB_CRC.zip";
		/// for restore and install it is cleared, so only the given name comes back.
		/// </summary>
		public string FileName
		{
			get { return tbxFileName.Text + lblFileExtension.Text; }
		}

		public string FileComment
		{
			get { return tbxFileComment.Text; }
		}

		public PageConfirm(EPageId pgIndex) : base(pgIndex)
		{
		}

		/// <summary>
		/// Runs the base setup first. The inherited lblPageHint is created last, after all file
		/// controls.
		/// </summary>
		public override void InitializeComponent()
		{
			base.InitializeComponent();
            
            lblExplain = new Label();
            lblExplain.Location = new System.Drawing.Point(40, 260);
            lblExplain.Size = new System.Drawing.Size(650, 25);
            lblExplain.Text = "使用'Enter'可切換至檔案註解(Change to file comment by pressing 'Enter'.)";
            lblExplain.Font = UI.UIUtility._Font.Arial_12;
            this.Controls.Add(lblExplain);

			lblFilePath = new Label();
			lblFilePath.Font = UI.UIUtility._Font.Arial_14;
			lblFilePath.Location = new System.Drawing.Point(40, 120);
			lblFilePath.Size = new System.Drawing.Size(240, 25);
			lblFilePath.Text = "檔案路徑(File path):";
			this.Controls.Add(lblFilePath);

			tbxFilePath = new TextBox();
			tbxFilePath.BackColor = Color.White;
			tbxFilePath.Font = UI.UIUtility._Font.Arial_12;
			tbxFilePath.Location = new System.Drawing.Point(300, 120);
			tbxFilePath.Size = new System.Drawing.Size(300, 25);
			this.Controls.Add(tbxFilePath);

			lblFileName = new Label();
			lblFileName.Font = UI.UIUtility._Font.Arial_14;
			lblFileName.Location = new System.Drawing.Point(40, 160);
			lblFileName.Size = new System.Drawing.Size(240, 25);
			lblFileName.Text = "檔案名稱(File name):";
			this.Controls.Add(lblFileName);

			tbxFileName = new TextBox();
			tbxFileName.Font = UI.UIUtility._Font.Arial_12;
			tbxFileName.Location = new System.Drawing.Point(300, 160);
			tbxFileName.Size = new System.Drawing.Size(300, 25);
			tbxFileName.KeyDown += new KeyEventHandler(tbxFileName_KeyDown);
			this.Controls.Add(tbxFileName);

			lblFileExtension = new Label();
			lblFileExtension.Font = UI.UIUtility._Font.Arial_12;
			lblFileExtension.Location = new System.Drawing.Point(615, 163);
			lblFileExtension.Size = new System.Drawing.Size(150, 22);
            lblFileExtension.Text = "_SB_CRC.zip";
			this.Controls.Add(lblFileExtension);

			lblFileComment = new Label();
			lblFileComment.Font = UI.UIUtility._Font.Arial_14;
			lblFileComment.Location = new System.Drawing.Point(40, 200);
			lblFileComment.Size = new System.Drawing.Size(240, 25);
			lblFileComment.Text = "檔案註解(File comment):";
			this.Controls.Add(lblFileComment);

			tbxFileComment = new TextBox();
			tbxFileComment.BackColor = Color.White;
			tbxFileComment.Font = UI.UIUtility._Font.Arial_12;
			tbxFileComment.Location = new System.Drawing.Point(300, 200);
			tbxFileComment.Size = new System.Drawing.Size(420, 25);
			this.Controls.Add(tbxFileComment);

			lblPageHint = new Label();
			lblPageHint.Location = new System.Drawing.Point(30, 30);
			lblPageHint.Size = new System.Drawing.Size(700, 50);
			lblPageHint.Text = "請確認檔案資訊\n" + "(Please confirm the infomation):";
			lblPageHint.Font = UI.UIUtility._Font.Arial_14;
			this.Controls.Add(lblPageHint);
		}

		public override void Layout(EOperation OpMode, object[] data)
		{
			// Null data leaves the page exactly as it was.
			if (data == null)
				return;

			tbxFilePath.Text = (string)data[0];

			// An empty path means the operation needs no file chosen here. Every file control is
			// hidden and only the hint text changes.
			if (tbxFilePath.Text.Length == 0)
			{
				SetFileComponent(false, false);

				switch (OpMode)
				{
					case EOperation.SYSTEM_BACKUP:
						lblPageHint.Text = "按下一步以進行系統備份至內部裝置(Please press next to start process.)";
						break;

					case EOperation.SYSTEM_RESTORE:
						lblPageHint.Text = "按下一步以進行系統還原(Please press next to start process.)";
						break;

					case EOperation.OCRES_REMOVE:
						lblPageHint.Text = "按下一步以進行人機客製檔案刪除(Please press next to remove OCRes files.)";
						break;
				}
				return;
			}
			
			switch (OpMode)
			{
				case EOperation.SYSTEM_BACKUP:
					lblPageHint.Text = "請輸入檔案名稱或註解並按下一步開始進行系統備份至外部裝置\n" + "(Please input the file name or comment, then press next to start process.)";
					SetFileComponent(true, false);

					// Proposes the serial number, an underscore, then the date as a four-digit
					// year and two-digit month and day, so month 3 becomes "03". The "_SB_CRC.zip"
					// label follows the name.
					DateTime dtDateTime = DateTime.Now;
					string strYear  = String.Format("{0:0000}", dtDateTime.Year);
					string strMonth = String.Format("{0:00}", dtDateTime.Month);
					string strDay   = String.Format("{0:00}", dtDateTime.Day);
                    string strSerialNo = OpenNETCF.Win32.Registry.LocalMachine.GetCNCKeyValue("SerialNo");
                    string strFileName = strSerialNo + "_" + strYear + strMonth + strDay;

					tbxFileName.Text = strFileName;
                    lblFileExtension.Text = "_SB_CRC.zip";
					break;

				case EOperation.SYSTEM_RESTORE:
					lblPageHint.Text = "請確認檔案資訊並按下一步開始進行系統還原\n" + "(Please confirm the infomation, then press next to start process.)";
					SetFileComponent(true, true);

					// data[1], when present, carries the name of the existing file; without it the
					// field shows "Unknown".
					if (data.Length > 1)
					{
						tbxFileName.Text = (string)data[1];
					}
					else
					{
						tbxFileName.Text = "Unknown";
					}

					tbxFileComment.Text = "";
					lblFileExtension.Text = "";
					break;

				case EOperation.SOFTWARE_INSTALL:
				case EOperation.IMAGE_UPGRADE:
					lblPageHint.Text = "請確認檔案資訊並按下一步開始進行安裝\n" + "(Please confirm the infomation, then press next to start process.)";
					SetFileComponent(true, true);

					if (data.Length > 1)
					{
						tbxFileName.Text = (string)data[1];
					}
					else
					{
						tbxFileName.Text = "Unknown";
					}

					tbxFileComment.Text = "";
					lblFileExtension.Text = "";
					break;
			}
		}

		/// <summary>
		/// Enter in the name field moves focus to the comment field, as the explanation label tells
		/// the user.
		/// </summary>
		void tbxFileName_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				tbxFileComment.Focus();
			}
		}

		/// <summary>
		/// With bNeedFile false, every file control is hidden. With bFileExist true, path and name
		/// are shown but left out of the tab order, and the comment is hidden. Otherwise the name
		/// and comment fields are shown and tab-stopped, and the name field gets focus for typing.
		/// </summary>
		void SetFileComponent(bool bNeedFile, bool bFileExist)
		{
			if (!bNeedFile)
			{
				this.lblFilePath.Visible = false;
				this.tbxFilePath.Visible = false;
				this.lblFileName.Visible = false;
				this.tbxFileName.Visible = false;
				this.lblFileExtension.Visible = false;
				this.lblFileComment.Visible = false;
				this.tbxFileComment.Visible = false;
                this.lblExplain.Visible = false;
			}
			else
			{
				this.lblFilePath.Visible = true;
				this.tbxFilePath.Visible = true;
				this.tbxFilePath.TabStop = false;
				this.lblFileName.Visible = true;
				this.tbxFileName.Visible = true;

				if (bFileExist)
				{
					this.tbxFileName.TabStop = false;
					this.lblFileExtension.Visible = false;
					this.lblFileComment.Visible = false;
					this.tbxFileComment.Visible = false;
					this.tbxFileComment.TabStop = false;
                    this.lblExplain.Visible = false;
				}
				else
				{
					this.tbxFileName.TabStop = true;
					this.tbxFileName.Focus();
					this.lblFileExtension.Visible = true;
					this.lblFileComment.Visible = true;
					this.tbxFileComment.Visible = true;
					this.tbxFileComment.TabStop = true;
                    this.lblExplain.Visible = true;
				}
			}
		}
	}
}
