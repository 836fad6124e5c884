/*
 * Runs the SystemAgent wizard: a PageManager holds the pages and an array of operations, indexed
 * by EOperation, drives them. Each operation raises PageChange to select and lay out a page, and
 * ModeChange to hand control to another operation. The form's key handler forwards Esc and F11 to
 * the current operation. The constructor that takes arguments builds no pages or controls; it only
 * applies the settings file line by line and then saves the parameters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using SystemAgent.Page;

namespace SystemAgent
{
    /// <summary>
    /// The SystemAgent window: hosts the pages and runs one operation at a time (Esc: back, F11:
    /// next). With an argument it applies that settings file (\USBDISK\Setting0.ini) and shows
    /// nothing. The file has one "Name=Value" a line; ';' starts a comment; other names are skipped:
    ///   IPAddress, SubnetMask, DefaultGateway, DNS, WINS = a.b.c.d[,a.b.c.d]  (TCP/IP of EMAC1)
    ///   EnableDHCP = 0|1
    ///   P&lt;n&gt; = value     (parameter n in Param.dat, e.g. P3219=3)
    ///   FTP = 1             (FTP server on, its folder the NcFiles of the system disk)
    ///   StatusOnTop, StatusAutoHide, DaylightSaving = 0|1
    ///   Date = yyyy/MM/dd, Time = HH:mm:ss
    /// </summary>
    public class frmSA : Form
    {
        PageManager m_PageManager;
        OperationBase[] m_Operations;
        OperationBase m_CurOperation;

        public frmSA()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ClientSize = new Size(800, 600);
            this.BackColor = UIUtility._Color.PageBack;
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(frmSA_KeyDown);

            // Operations look their pages up in PageManager, so it comes first.
            m_PageManager = new PageManager();
            m_PageManager.Size = new Size(800, 600);
            this.Controls.Add(m_PageManager);

            // Operation_ModeChange indexes this array with (int)OpMode, so each operation's
            // position must equal its EOperation value.
            m_Operations = new OperationBase[] { new OperationMain(), new OperationInfo(), new OperationSB(),
                new OperationSR(), new OperationInstall(), new OperationImgUpgrade(), new OperationOCResRemove() };
            foreach (OperationBase op in m_Operations)
            {
                op.PageChange += new OperationBase.PageChangeEventHandler(Operation_PageChange);
                op.ModeChange += new OperationBase.ModeChangeEventHandler(Operation_ModeChange);
            }
            // Enters the main operation, which sets m_CurOperation before any key can reach
            // frmSA_KeyDown.
            Operation_ModeChange(EOperation.MAIN);
        }

        public frmSA(string[] args)
        {
            // If Param.dat cannot be loaded, every P<n> line is skipped and nothing is saved at
            // the end.
            bool bParam = ParamUtil.ParamLoadFile();
            // Creates the EMAC1 TCP/IP key if it is absent, before any network values below are
            // assigned.
            OpenNETCF.Win32.Registry.LocalMachine.CreateSubKey(@"Comm\EMAC1\Parms\TCPIP");
            NetWork net = new NetWork();
            foreach (string strLine in File.ReadAllLines(args[0]))
            {
                // Text after the first ';' is dropped, then the rest is split on '='. For example,
                // "P3219=3 ;note" gives "P3219" and "3". A line with no '=' or with more than one
                // is skipped.
                string[] nv = strLine.Split(';')[0].Split('=');
                if (nv.Length != 2)
                    continue;
                string strName = nv[0].Trim(), strVal = nv[1].Trim();
                string[] vals = strVal.Split(',');
                switch (strName)
                {
                    case "IPAddress": net.IPAddress = vals; break;
                    case "SubnetMask": net.SubnetMask = vals; break;
                    case "DefaultGateway": net.DefaultGateway = vals; break;
                    case "DNS": net.DNS = vals; break;
                    case "WINS": net.WINS = vals; break;
                    // A value that is not an integer makes int.Parse throw. The exception leaves
                    // the constructor, so later lines are not applied and the parameters are not
                    // saved.
                    case "EnableDHCP": net.EnableDHCP = int.Parse(strVal); break;
                    case "FTP": if (strVal == "1") CE.FTP.ConfigServer(); break;
                    case "StatusOnTop": CE.RegKey.StatusOnTop(strVal == "1"); break;
                    case "StatusAutoHide": CE.RegKey.StatusAutoHide(strVal == "1"); break;
                    case "DaylightSaving": CE.RegKey.StatusDaylightSaving(strVal == "1"); break;
                    case "Date":
                        // The date must match yyyy/MM/dd exactly, or ParseExact throws.
                        DateTime dt = DateTime.ParseExact(strVal, "yyyy/MM/dd", null);
                        WinOS.SetSystemDate((short)dt.Year, (short)dt.Month, (short)dt.Day);
                        break;
                    case "Time":
                        DateTime tm = DateTime.ParseExact(strVal, "HH:mm:ss", null);
                        WinOS.SetSystemTime((short)tm.Hour, (short)tm.Minute, (short)tm.Second);
                        break;
                    default:
                        int nIndex;
                        // For "P3219=3", Substring(1) gives "3219", and parameter 3219 is set to
                        // 3. Names such as "Px" or a lowercase "p12" fall through unchanged.
                        if (bParam && strName.StartsWith("P") && int.TryParse(strName.Substring(1), out nIndex))
                            ParamUtil.ParamPutValue(nIndex, int.Parse(strVal));
                        break;
                }
            }
            if (bParam)
                ParamUtil.ParamSaveFile();
        }

        void Operation_PageChange(EPageId PageId, EOperation OpMode, object[] data)
        {
            // The page is selected before its layout is applied.
            m_PageManager.SelectedIndex = (int)PageId;
            m_PageManager.PageLayout(PageId, OpMode, data);
        }

        void Operation_ModeChange(EOperation OpMode)
        {
            // NULL leaves the current operation in place.
            if (OpMode == EOperation.NULL)
                return;
            m_CurOperation = m_Operations[(int)OpMode];
            m_CurOperation.Enter();
        }

        void frmSA_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key other than Esc and F11 returns before Handled is set, so it still reaches
            // the focused control.
            if (e.KeyCode == Keys.Escape)
                m_CurOperation.DoBack();
            else if (e.KeyCode == Keys.F11)
                m_CurOperation.DoNext();
            else
                return;
            e.Handled = true;
        }
    }
}
