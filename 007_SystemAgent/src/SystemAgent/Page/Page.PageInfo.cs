/*
 * Shows a system information page of caption and value label pairs. InitializeComponent builds the
 * labels, and Layout fills the value labels from registry reads each time it runs.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;


using OpenNETCF.Win32;

namespace SystemAgent.Page
{
    public class PageInfo : PageBase
    {
        #region Variables

        /// <summary>
        /// Filled by ReadWindowsReg and copied to the matching value labels by Layout.
        /// </summary>
        string m_strSerialNo;
        string m_strMachineModule;
        string m_strMachineType;
        string m_strPrdVersion;
        string m_strKnlVersion;
        string m_strImageVersion;

        Label lblSerialNo;
        Label lblMachineModule;
        Label lblMachineType;
        Label lblPrdVersion;
        Label lblKnlVersion;
        Label lblImageVersion;

        /// <summary>
        /// These value labels have no text until Layout runs.
        /// </summary>
        Label lblSerialNoText;
        Label lblMachineModuleText;
        Label lblMachineTypeText;
        Label lblPrdVersionText;
        Label lblKnlVersionText;
        Label lblImageVersionText;

        #endregion

        #region Contructor/Destructor

        public PageInfo(EPageId pgIndex) : base(pgIndex) { }

        #endregion

        #region Functions Override

        /// <summary>
        /// Captions sit at x 60 and values at x 350, in rows 40 pixels apart with a wider 60-pixel
        /// gap before the version rows.
        /// </summary>
        public override void InitializeComponent()
        {
            base.InitializeComponent();

            //Page Hint
            lblPageHint = new Label();
            lblPageHint.Location = new System.Drawing.Point(30, 30);
            lblPageHint.Size = new System.Drawing.Size(650, 25);
            lblPageHint.Text = "系統資訊(System Information):";
            lblPageHint.Font = UIUtility._Font.Arial_14;
            Controls.Add(lblPageHint);

            //SerialNo
            lblSerialNo = new Label();
            lblSerialNo.Font = UIUtility._Font.Arial_14;
            lblSerialNo.Location = new System.Drawing.Point(60, 85);
            lblSerialNo.Size = new System.Drawing.Size(250, 25);
            lblSerialNo.Text = "控制器序號(Serial No.):";
            this.Controls.Add(lblSerialNo);

            lblSerialNoText = new Label();
            lblSerialNoText.Font = UIUtility._Font.Arial_14;
            lblSerialNoText.Location = new System.Drawing.Point(350, 85);
            lblSerialNoText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblSerialNoText);


            //MachineModule
            lblMachineModule = new Label();
            lblMachineModule.Font = UIUtility._Font.Arial_14;
            lblMachineModule.Location = new System.Drawing.Point(60, 125);
            lblMachineModule.Size = new System.Drawing.Size(250, 25);
            lblMachineModule.Text = "機型代碼(Machine Module):";
            this.Controls.Add(lblMachineModule);

            lblMachineModuleText = new Label();
            lblMachineModuleText.Font = UIUtility._Font.Arial_14;
            lblMachineModuleText.Location = new System.Drawing.Point(350, 125);
            lblMachineModuleText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblMachineModuleText);

            //MachineType
            lblMachineType = new Label();
            lblMachineType.Font = UIUtility._Font.Arial_14;
            lblMachineType.Location = new System.Drawing.Point(60, 165);
            lblMachineType.Size = new System.Drawing.Size(250, 25);
            lblMachineType.Text = "機床屬性(Machine Type):";
            this.Controls.Add(lblMachineType);

            lblMachineTypeText = new Label();
            lblMachineTypeText.Font = UIUtility._Font.Arial_14;
            lblMachineTypeText.Location = new System.Drawing.Point(350, 165);
            lblMachineTypeText.Size = new System.Drawing.Size(150, 25);
            this.Controls.Add(lblMachineTypeText);

            //PrdVersion
            lblPrdVersion = new Label();
            lblPrdVersion.Font = UIUtility._Font.Arial_14;
            lblPrdVersion.Location = new System.Drawing.Point(60, 225);
            lblPrdVersion.Size = new System.Drawing.Size(250, 25);
            lblPrdVersion.Text = "產品版本(Product Version):";
            this.Controls.Add(lblPrdVersion);

            lblPrdVersionText = new Label();
            lblPrdVersionText.Font = UIUtility._Font.Arial_14;
            lblPrdVersionText.Location = new System.Drawing.Point(350, 225);
            lblPrdVersionText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblPrdVersionText);

            //KnlVersion
            lblKnlVersion = new Label();
            lblKnlVersion.Font = UIUtility._Font.Arial_14;
            lblKnlVersion.Location = new System.Drawing.Point(60, 265);
            lblKnlVersion.Size = new System.Drawing.Size(250, 25);
            lblKnlVersion.Text = "核心版本(Kernel Version):";
            this.Controls.Add(lblKnlVersion);

            lblKnlVersionText = new Label();
            lblKnlVersionText.Font = UIUtility._Font.Arial_14;
            lblKnlVersionText.Location = new System.Drawing.Point(350, 265);
            lblKnlVersionText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblKnlVersionText);

            //ImageVersion
            lblImageVersion = new Label();
            lblImageVersion.Font = UIUtility._Font.Arial_14;
            lblImageVersion.Location = new System.Drawing.Point(60, 305);
            lblImageVersion.Size = new System.Drawing.Size(250, 25);
            lblImageVersion.Text = "映像檔版本(Image Version):";
            this.Controls.Add(lblImageVersion);

            lblImageVersionText = new Label();
            lblImageVersionText.Font = UIUtility._Font.Arial_14;
            lblImageVersionText.Location = new System.Drawing.Point(350, 305);
            lblImageVersionText.Size = new System.Drawing.Size(250, 25);
            this.Controls.Add(lblImageVersionText);
        }

        /// <summary>
        /// The registry is re-read on every call, so the page shows current values rather than ones
        /// cached at construction.
        /// </summary>
        public override void Layout(EOperation OpMode, Object[] data)
        {
            ReadWindowsReg();

            if (m_strImageVersion == "Unknown")
            {
                lblImageVersionText.Text = m_strImageVersion;
            }
            else
            {
                // The DWORD text is divided by 100 for display, e.g. 725 shows as 7.25 and 700 as
                // 7.
                double imgVer = Convert.ToDouble(m_strImageVersion);
                imgVer /= 100.0;
                lblImageVersionText.Text = imgVer.ToString();
            }

            lblSerialNoText.Text = m_strSerialNo;
            lblMachineModuleText.Text = m_strMachineModule;
            lblMachineTypeText.Text = m_strMachineType;
            lblPrdVersionText.Text = m_strPrdVersion;
            lblKnlVersionText.Text = m_strKnlVersion;
        }

        private void ReadWindowsReg()
        {
            m_strSerialNo = Registry.LocalMachine.GetCNCKeyValue("SerialNo");
            m_strMachineModule = Registry.LocalMachine.GetCNCKeyValue("MachineModule");
            m_strMachineType = Registry.LocalMachine.GetCNCKeyValue("MachineType");
            m_strPrdVersion = Registry.LocalMachine.GetCNCKeyValue("ProductVersion");
            m_strKnlVersion = Registry.LocalMachine.GetCNCKeyValue("KernelVersion");

            // A missing Ident key and an NKVer value that is not a DWORD both give "Unknown",
            // which Layout shows as is instead of converting it.
            RegistryKey identKey = Registry.LocalMachine.OpenSubKey("Ident", true);

            if (identKey == null)
            {
                m_strImageVersion = "Unknown";
            }
            else
            {
                if (identKey.GetType("NKVer") == "DWORD")
                {
                    m_strImageVersion = identKey.GetValue("NKVer").ToString();
                }
                else
                {
                    m_strImageVersion = "Unknown";
                }
            }
        }

        #endregion
    }
}
