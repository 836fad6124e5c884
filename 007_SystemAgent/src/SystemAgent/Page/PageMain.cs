/*
 * Start page that lists the operations as radio buttons. NextOpMode reports which one is checked.
 * Layout disables some choices and shows a warning when the system folders on DiskC are missing.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace SystemAgent.Page
{
	public class PageMain : PageBase
	{
        private Label lblWarning;
        private Label lblWarningText;

		public EOperation NextOpMode
		{
			get
			{
				// The loop starts at 1 and casts the list index directly, so the list order must
				// match the EOperation values. Index 0 is a hidden, disabled "Main" placeholder
				// that keeps the indexes aligned.
				for (int i = 1; i < OpItemList.Count; i++)
				{
					if (OpItemList[i].Checked)
					{
						return (EOperation)i;
					}
				}

				return EOperation.NULL;
			}
		}

		private List<RadioButton> OpItemList = new List<RadioButton>();

		private string[] strOpMode = new string[] {
			"Main",
			"系統資訊(System Information)",
			"原廠資料備份(Backup System Data)",
			"原廠資料還原(Restore System Data)",
			"軟體安裝(Install Software)",
			"映像檔安裝(Install Image)", 
			"移除人機客製檔案(Remove OCRes)"
		};

		public PageMain(EPageId pgIndex) : base(pgIndex)
		{
		}

		/// <summary>
		/// Item 1 sits at y 95 and each later item i at 105 + (i-1)*50, so item 2 lands at 155 and
		/// item 6 at 355. Item 1 starts checked.
		/// </summary>
		public override void InitializeComponent()
		{
			base.InitializeComponent();      
            lblEsc.Text = "離開(Exit)";

			lblPageHint = new Label();
			lblPageHint.Location = new System.Drawing.Point(30, 30);
			lblPageHint.Size = new System.Drawing.Size(650, 25);
			lblPageHint.Text = "請選擇欲進行的程序(Please select the process to execute):";
			lblPageHint.Font = UI.UIUtility._Font.Arial_14;
			this.Controls.Add(lblPageHint);

            lblWarning = new Label();
            lblWarning.Location = new System.Drawing.Point(30, 420);
            lblWarning.Size = new System.Drawing.Size(140, 50);
            lblWarning.Text = "警告(Warning):";
            lblWarning.Visible = false;
            lblWarning.Font = UI.UIUtility._Font.Arial_12B;
            this.Controls.Add(lblWarning);

            lblWarningText = new Label();
            lblWarningText.Location = new System.Drawing.Point(180, 420);
            lblWarningText.Size = new System.Drawing.Size(570, 50);
            lblWarningText.Font = UI.UIUtility._Font.Arial_12B;
            this.Controls.Add(lblWarningText);

			for (int i = 0; i < strOpMode.Length; i++)
			{
				RadioButton rdbtn = new RadioButton();
				rdbtn.Text = strOpMode[i];
				rdbtn.Size = new System.Drawing.Size(400, 23);
				rdbtn.Font = new System.Drawing.Font("Arial", 14, System.Drawing.FontStyle.Regular);

                if (i == 0)
                {
                    rdbtn.Enabled = false;
                    rdbtn.Visible = false;
                }
				else if (i == 1)
				{
					rdbtn.Location = new System.Drawing.Point(40, 95);
				}
				else
				{
                    rdbtn.Location = new System.Drawing.Point(40, 105 + (i - 1) * 50);
				}

				OpItemList.Add(rdbtn);
				this.Controls.Add(OpItemList[i]);
			}

			OpItemList[1].Checked = true;
		}

		public override void Layout(EOperation OpMode, object[] data)
		{
			// Either folder missing counts as lost system data: the flag is set, the warning is
			// shown and focus goes to the first choice.
			if (!System.IO.Directory.Exists(@"\DiskC\Shared")
                || !System.IO.Directory.Exists(@"\DiskC\OpenCNC"))
            {
                SB.bDiskCisEmpty = true;
                lblWarning.Visible = true;
                lblWarningText.Text = "系統資料遺失，請執行原廠資料還原或軟體安裝\n" +
                    "(Miss system datas, please restore system or install software.)";
                // Indexes 6 and 5 are Remove OCRes and Install Image, disabled while system data
                // is missing. Restore and Install Software stay available.
                OpItemList[6].Enabled = false;
                OpItemList[5].Enabled = false;
                OpItemList[1].Focus();
            }
            else
            {
                for (int i = 0; i < OpItemList.Count; i++)
                {
                    if (OpItemList[i].Checked)
                    {
                        OpItemList[i].Focus();
                    }
                }
            }
		}
	}
}
