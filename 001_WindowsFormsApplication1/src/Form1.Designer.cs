namespace WindowsFormsApplication1
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button Mon_btn;
        private System.Windows.Forms.Button Sim_btn;
        private System.Windows.Forms.Button Editor_btn;
        private System.Windows.Forms.Button File_manager_btn;
        private System.Windows.Forms.Panel File_manager_pan;
        private System.Windows.Forms.Panel Sim_pan;
        private System.Windows.Forms.Panel Mon_pan;
        private Calleno.OpenCNC.Forms.OCSimuView ocMonView;
        private System.Windows.Forms.GroupBox Mon_viewpoint;
        private System.Windows.Forms.RadioButton Mon_ZX;
        private System.Windows.Forms.RadioButton Mon_YX;
        private System.Windows.Forms.RadioButton Mon_XZ;
        private System.Windows.Forms.RadioButton Mon_YZ;
        private System.Windows.Forms.RadioButton Mon_XY;
        private System.Windows.Forms.RadioButton Mon_XYZ;
        private System.Windows.Forms.RadioButton Mon_ZY;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.RadioButton radioButton4;
        private System.Windows.Forms.RadioButton radioButton5;
        private System.Windows.Forms.RadioButton radioButton6;
        private System.Windows.Forms.RadioButton radioButton7;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Panel Editor_pan;
        private System.Windows.Forms.TextBox editor_box;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem OpenToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem downloadToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem renameToolStripMenuItem;
        private System.Windows.Forms.Timer Mon_timer;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel Editor_filename_label;
        private System.Windows.Forms.Panel ShowStatusPan;
        private System.Windows.Forms.Button connect_btn;
        private System.Windows.Forms.Label OnlineStatus_Label;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label IP_Label;
        private System.Windows.Forms.TextBox IP_box;
        private System.Windows.Forms.Label Param_limit_label;
        private System.Windows.Forms.Button Sys_btn;
        private System.Windows.Forms.Button DbgValBtn;
        private System.Windows.Forms.Panel System_Pan;
        private System.Windows.Forms.Label KerVer_Label;
        private System.Windows.Forms.GroupBox SysInfo_gbox;
        private System.Windows.Forms.TextBox Ker_textbox;
        private System.Windows.Forms.GroupBox ConnStatus_gbox;
        private System.Windows.Forms.Label ConnStatus_Label;
        private System.Windows.Forms.GroupBox Para_gpbox;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage ParaTab1;
        private System.Windows.Forms.TabPage ParaTab2;
        private System.Windows.Forms.Button ParaUpdateBtn;
        private System.Windows.Forms.Button ParaRefreshBtn;
        private System.Windows.Forms.GroupBox StatusShowGpbox;
        private System.Windows.Forms.PictureBox StatusShowPicBox;
        private System.Windows.Forms.Label MarqMsg;
        private System.Windows.Forms.Panel DbgValPan;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.DataGridView DbgValGridView;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label program_Z_axis;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label program_Y_axis;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label program_X_axis;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label machine_Z_axis;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label machine_Y_axis;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label machine_X_axis;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label running_program_line;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.RichTextBox Mon_file_context_box;
        private System.Windows.Forms.Label pro_label;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label FeedrateZ;
        private System.Windows.Forms.Label FeedrateY;
        private System.Windows.Forms.Label FeedrateX;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.Button FeedHoldBtn;
        private System.Windows.Forms.Button stop_btn;
        private System.Windows.Forms.Button run_btn;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.Button LoadFileBtn;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Label sim_Z_label;
        private System.Windows.Forms.Label sim_Y_label;
        private System.Windows.Forms.Label sim_x_label;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private Calleno.OpenCNC.Forms.OCSimuView ocSimView;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.RichTextBox File_box;
        private System.Windows.Forms.Button Step_btn;
        private System.Windows.Forms.Button Play_btn;
        private System.Windows.Forms.Label sim_lineNo;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label NCFileNameLbl;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.TextBox LoadNCFileTBox;
        private System.Windows.Forms.GroupBox groupBox11;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.RichTextBox FTP_MSG_box;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.TreeView Local_treeView;
        private System.Windows.Forms.ListView FTP_listView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.TextBox LocalDir_TextBox;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox UtilityVerTbox;
        private System.Windows.Forms.Label GMMon_Ver_Label;
        private System.Windows.Forms.DataGridView ParaGridView1;
        private System.Windows.Forms.DataGridView ParaGridView2;
        private System.Windows.Forms.Button FileManaConnBtn;
        private System.Windows.Forms.TextBox FileManaIpAddrTBox;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.ComboBox LanguageCbb;
        private System.Windows.Forms.Label Language_Label;
        private System.Windows.Forms.Button ParaExportBtn;
        private System.Windows.Forms.Button ParaImportBtn;
        private System.Windows.Forms.Button KerExportBtn;
        private System.Windows.Forms.Button KerImportBtn;
        private System.Windows.Forms.TextBox IOVer_Tbox;
        private System.Windows.Forms.Label IOVer_Label;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.File_manager_btn = new System.Windows.Forms.Button();
            this.Sys_btn = new System.Windows.Forms.Button();
            this.Mon_btn = new System.Windows.Forms.Button();
            this.Editor_btn = new System.Windows.Forms.Button();
            this.Sim_btn = new System.Windows.Forms.Button();
            this.DbgValBtn = new System.Windows.Forms.Button();
            this.ShowStatusPan = new System.Windows.Forms.Panel();
            this.StatusShowGpbox = new System.Windows.Forms.GroupBox();
            this.MarqMsg = new System.Windows.Forms.Label();
            this.StatusShowPicBox = new System.Windows.Forms.PictureBox();
            this.UtilityVerTbox = new System.Windows.Forms.TextBox();
            this.GMMon_Ver_Label = new System.Windows.Forms.Label();
            this.System_Pan = new System.Windows.Forms.Panel();
            this.Para_gpbox = new System.Windows.Forms.GroupBox();
            this.ParaImportBtn = new System.Windows.Forms.Button();
            this.ParaExportBtn = new System.Windows.Forms.Button();
            this.ParaUpdateBtn = new System.Windows.Forms.Button();
            this.ParaRefreshBtn = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.ParaTab1 = new System.Windows.Forms.TabPage();
            this.ParaGridView1 = new System.Windows.Forms.DataGridView();
            this.ParaTab2 = new System.Windows.Forms.TabPage();
            this.ParaGridView2 = new System.Windows.Forms.DataGridView();
            this.ConnStatus_gbox = new System.Windows.Forms.GroupBox();
            this.ConnStatus_Label = new System.Windows.Forms.Label();
            this.IP_box = new System.Windows.Forms.TextBox();
            this.IP_Label = new System.Windows.Forms.Label();
            this.OnlineStatus_Label = new System.Windows.Forms.Label();
            this.connect_btn = new System.Windows.Forms.Button();
            this.SysInfo_gbox = new System.Windows.Forms.GroupBox();
            this.IOVer_Tbox = new System.Windows.Forms.TextBox();
            this.IOVer_Label = new System.Windows.Forms.Label();
            this.Language_Label = new System.Windows.Forms.Label();
            this.LanguageCbb = new System.Windows.Forms.ComboBox();
            this.KerExportBtn = new System.Windows.Forms.Button();
            this.Ker_textbox = new System.Windows.Forms.TextBox();
            this.KerImportBtn = new System.Windows.Forms.Button();
            this.KerVer_Label = new System.Windows.Forms.Label();
            this.Sim_pan = new System.Windows.Forms.Panel();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.NCFileNameLbl = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.File_box = new System.Windows.Forms.RichTextBox();
            this.Step_btn = new System.Windows.Forms.Button();
            this.Play_btn = new System.Windows.Forms.Button();
            this.sim_lineNo = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.sim_Z_label = new System.Windows.Forms.Label();
            this.sim_Y_label = new System.Windows.Forms.Label();
            this.sim_x_label = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.LoadNCFileTBox = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.LoadFileBtn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.radioButton4 = new System.Windows.Forms.RadioButton();
            this.radioButton5 = new System.Windows.Forms.RadioButton();
            this.radioButton6 = new System.Windows.Forms.RadioButton();
            this.radioButton7 = new System.Windows.Forms.RadioButton();
            this.ocSimView = new Calleno.OpenCNC.Forms.OCSimuView();
            this.Mon_pan = new System.Windows.Forms.Panel();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.FeedHoldBtn = new System.Windows.Forms.Button();
            this.stop_btn = new System.Windows.Forms.Button();
            this.run_btn = new System.Windows.Forms.Button();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.FeedrateZ = new System.Windows.Forms.Label();
            this.FeedrateY = new System.Windows.Forms.Label();
            this.FeedrateX = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.running_program_line = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.Mon_file_context_box = new System.Windows.Forms.RichTextBox();
            this.pro_label = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.program_Z_axis = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.program_Y_axis = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.program_X_axis = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.machine_Z_axis = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.machine_Y_axis = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.machine_X_axis = new System.Windows.Forms.Label();
            this.Param_limit_label = new System.Windows.Forms.Label();
            this.Mon_viewpoint = new System.Windows.Forms.GroupBox();
            this.Mon_ZY = new System.Windows.Forms.RadioButton();
            this.Mon_ZX = new System.Windows.Forms.RadioButton();
            this.Mon_YX = new System.Windows.Forms.RadioButton();
            this.Mon_XZ = new System.Windows.Forms.RadioButton();
            this.Mon_YZ = new System.Windows.Forms.RadioButton();
            this.Mon_XY = new System.Windows.Forms.RadioButton();
            this.Mon_XYZ = new System.Windows.Forms.RadioButton();
            this.ocMonView = new Calleno.OpenCNC.Forms.OCSimuView();
            this.File_manager_pan = new System.Windows.Forms.Panel();
            this.groupBox11 = new System.Windows.Forms.GroupBox();
            this.FileManaConnBtn = new System.Windows.Forms.Button();
            this.FileManaIpAddrTBox = new System.Windows.Forms.TextBox();
            this.label25 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.FTP_MSG_box = new System.Windows.Forms.RichTextBox();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.Local_treeView = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.FTP_listView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.LocalDir_TextBox = new System.Windows.Forms.TextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.DbgValPan = new System.Windows.Forms.Panel();
            this.label10 = new System.Windows.Forms.Label();
            this.DbgValGridView = new System.Windows.Forms.DataGridView();
            this.Editor_pan = new System.Windows.Forms.Panel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.Editor_filename_label = new System.Windows.Forms.ToolStripStatusLabel();
            this.editor_box = new System.Windows.Forms.TextBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.OpenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Mon_timer = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.downloadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.ShowStatusPan.SuspendLayout();
            this.StatusShowGpbox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StatusShowPicBox)).BeginInit();
            this.System_Pan.SuspendLayout();
            this.Para_gpbox.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.ParaTab1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParaGridView1)).BeginInit();
            this.ParaTab2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ParaGridView2)).BeginInit();
            this.ConnStatus_gbox.SuspendLayout();
            this.SysInfo_gbox.SuspendLayout();
            this.Sim_pan.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.Mon_pan.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.Mon_viewpoint.SuspendLayout();
            this.File_manager_pan.SuspendLayout();
            this.groupBox11.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.DbgValPan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DbgValGridView)).BeginInit();
            this.Editor_pan.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer1.Panel2.Controls.Add(this.ShowStatusPan);
            this.splitContainer1.Panel2.Controls.Add(this.System_Pan);
            this.splitContainer1.Panel2.Controls.Add(this.Sim_pan);
            this.splitContainer1.Panel2.Controls.Add(this.Mon_pan);
            this.splitContainer1.Panel2.Controls.Add(this.File_manager_pan);
            this.splitContainer1.Panel2.Controls.Add(this.DbgValPan);
            this.splitContainer1.Panel2.Controls.Add(this.Editor_pan);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.File_manager_btn, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.Sys_btn, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.Mon_btn, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.Editor_btn, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.Sim_btn, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.DbgValBtn, 0, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // File_manager_btn
            // 
            resources.ApplyResources(this.File_manager_btn, "File_manager_btn");
            this.File_manager_btn.Name = "File_manager_btn";
            this.File_manager_btn.UseVisualStyleBackColor = true;
            this.File_manager_btn.Click += new System.EventHandler(this.FileMang_btn_Click);
            // 
            // Sys_btn
            // 
            resources.ApplyResources(this.Sys_btn, "Sys_btn");
            this.Sys_btn.Image = global::WindowsFormsApplication1.Properties.Resources.SysInfo48x48;
            this.Sys_btn.Name = "Sys_btn";
            this.Sys_btn.UseVisualStyleBackColor = true;
            this.Sys_btn.Click += new System.EventHandler(this.Sys_btn_Click);
            // 
            // Mon_btn
            // 
            resources.ApplyResources(this.Mon_btn, "Mon_btn");
            this.Mon_btn.Name = "Mon_btn";
            this.Mon_btn.UseVisualStyleBackColor = true;
            this.Mon_btn.Click += new System.EventHandler(this.Mon_btn_Click);
            // 
            // Editor_btn
            // 
            resources.ApplyResources(this.Editor_btn, "Editor_btn");
            this.Editor_btn.Name = "Editor_btn";
            this.Editor_btn.UseVisualStyleBackColor = true;
            this.Editor_btn.Click += new System.EventHandler(this.Editor_btn_Click);
            // 
            // Sim_btn
            // 
            resources.ApplyResources(this.Sim_btn, "Sim_btn");
            this.Sim_btn.Name = "Sim_btn";
            this.Sim_btn.UseVisualStyleBackColor = true;
            this.Sim_btn.Click += new System.EventHandler(this.Sim_btn_Click);
            // 
            // DbgValBtn
            // 
            resources.ApplyResources(this.DbgValBtn, "DbgValBtn");
            this.DbgValBtn.Image = global::WindowsFormsApplication1.Properties.Resources.Bug48x48;
            this.DbgValBtn.Name = "DbgValBtn";
            this.DbgValBtn.UseVisualStyleBackColor = true;
            this.DbgValBtn.Click += new System.EventHandler(this.DbgValBtn_Click);
            // 
            // ShowStatusPan
            // 
            this.ShowStatusPan.Controls.Add(this.StatusShowGpbox);
            resources.ApplyResources(this.ShowStatusPan, "ShowStatusPan");
            this.ShowStatusPan.Name = "ShowStatusPan";
            // 
            // StatusShowGpbox
            // 
            this.StatusShowGpbox.Controls.Add(this.MarqMsg);
            this.StatusShowGpbox.Controls.Add(this.StatusShowPicBox);
            this.StatusShowGpbox.Controls.Add(this.UtilityVerTbox);
            this.StatusShowGpbox.Controls.Add(this.GMMon_Ver_Label);
            resources.ApplyResources(this.StatusShowGpbox, "StatusShowGpbox");
            this.StatusShowGpbox.Name = "StatusShowGpbox";
            this.StatusShowGpbox.TabStop = false;
            // 
            // MarqMsg
            // 
            resources.ApplyResources(this.MarqMsg, "MarqMsg");
            this.MarqMsg.ForeColor = System.Drawing.Color.Blue;
            this.MarqMsg.Name = "MarqMsg";
            // 
            // StatusShowPicBox
            // 
            this.StatusShowPicBox.Image = global::WindowsFormsApplication1.Properties.Resources.Off;
            resources.ApplyResources(this.StatusShowPicBox, "StatusShowPicBox");
            this.StatusShowPicBox.Name = "StatusShowPicBox";
            this.StatusShowPicBox.TabStop = false;
            // 
            // UtilityVerTbox
            // 
            resources.ApplyResources(this.UtilityVerTbox, "UtilityVerTbox");
            this.UtilityVerTbox.Name = "UtilityVerTbox";
            this.UtilityVerTbox.ReadOnly = true;
            // 
            // GMMon_Ver_Label
            // 
            resources.ApplyResources(this.GMMon_Ver_Label, "GMMon_Ver_Label");
            this.GMMon_Ver_Label.Name = "GMMon_Ver_Label";
            // 
            // System_Pan
            // 
            this.System_Pan.Controls.Add(this.Para_gpbox);
            this.System_Pan.Controls.Add(this.ConnStatus_gbox);
            this.System_Pan.Controls.Add(this.SysInfo_gbox);
            resources.ApplyResources(this.System_Pan, "System_Pan");
            this.System_Pan.Name = "System_Pan";
            // 
            // Para_gpbox
            // 
            this.Para_gpbox.Controls.Add(this.ParaImportBtn);
            this.Para_gpbox.Controls.Add(this.ParaExportBtn);
            this.Para_gpbox.Controls.Add(this.ParaUpdateBtn);
            this.Para_gpbox.Controls.Add(this.ParaRefreshBtn);
            this.Para_gpbox.Controls.Add(this.tabControl1);
            resources.ApplyResources(this.Para_gpbox, "Para_gpbox");
            this.Para_gpbox.Name = "Para_gpbox";
            this.Para_gpbox.TabStop = false;
            // 
            // ParaImportBtn
            // 
            resources.ApplyResources(this.ParaImportBtn, "ParaImportBtn");
            this.ParaImportBtn.Name = "ParaImportBtn";
            this.ParaImportBtn.UseVisualStyleBackColor = true;
            this.ParaImportBtn.Click += new System.EventHandler(this.ParaImportBtn_Click);
            // 
            // ParaExportBtn
            // 
            resources.ApplyResources(this.ParaExportBtn, "ParaExportBtn");
            this.ParaExportBtn.Name = "ParaExportBtn";
            this.ParaExportBtn.UseVisualStyleBackColor = true;
            this.ParaExportBtn.Click += new System.EventHandler(this.ParaExportBtn_Click);
            // 
            // ParaUpdateBtn
            // 
            resources.ApplyResources(this.ParaUpdateBtn, "ParaUpdateBtn");
            this.ParaUpdateBtn.Name = "ParaUpdateBtn";
            this.ParaUpdateBtn.UseVisualStyleBackColor = true;
            this.ParaUpdateBtn.Click += new System.EventHandler(this.ParaUpdateBtn_Click);
            // 
            // ParaRefreshBtn
            // 
            resources.ApplyResources(this.ParaRefreshBtn, "ParaRefreshBtn");
            this.ParaRefreshBtn.Name = "ParaRefreshBtn";
            this.ParaRefreshBtn.UseVisualStyleBackColor = true;
            this.ParaRefreshBtn.Click += new System.EventHandler(this.ParaRefreshBtn_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.ParaTab1);
            this.tabControl1.Controls.Add(this.ParaTab2);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // ParaTab1
            // 
            this.ParaTab1.Controls.Add(this.ParaGridView1);
            resources.ApplyResources(this.ParaTab1, "ParaTab1");
            this.ParaTab1.Name = "ParaTab1";
            this.ParaTab1.UseVisualStyleBackColor = true;
            // 
            // ParaGridView1
            // 
            this.ParaGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.ParaGridView1, "ParaGridView1");
            this.ParaGridView1.Name = "ParaGridView1";
            this.ParaGridView1.RowTemplate.Height = 24;
            this.ParaGridView1.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.ParaGridView1_CellBeginEdit);
            this.ParaGridView1.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.ParaGridView1_CellValidating);
            this.ParaGridView1.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.ParaGridView1_CellValueChanged);
            // 
            // ParaTab2
            // 
            this.ParaTab2.Controls.Add(this.ParaGridView2);
            resources.ApplyResources(this.ParaTab2, "ParaTab2");
            this.ParaTab2.Name = "ParaTab2";
            this.ParaTab2.UseVisualStyleBackColor = true;
            // 
            // ParaGridView2
            // 
            this.ParaGridView2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.ParaGridView2, "ParaGridView2");
            this.ParaGridView2.Name = "ParaGridView2";
            this.ParaGridView2.RowTemplate.Height = 24;
            this.ParaGridView2.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.ParaGridView2_CellBeginEdit);
            this.ParaGridView2.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.ParaGridView2_CellValidating);
            this.ParaGridView2.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.ParaGridView2_CellValueChanged);
            // 
            // ConnStatus_gbox
            // 
            this.ConnStatus_gbox.Controls.Add(this.ConnStatus_Label);
            this.ConnStatus_gbox.Controls.Add(this.IP_box);
            this.ConnStatus_gbox.Controls.Add(this.IP_Label);
            this.ConnStatus_gbox.Controls.Add(this.OnlineStatus_Label);
            this.ConnStatus_gbox.Controls.Add(this.connect_btn);
            resources.ApplyResources(this.ConnStatus_gbox, "ConnStatus_gbox");
            this.ConnStatus_gbox.Name = "ConnStatus_gbox";
            this.ConnStatus_gbox.TabStop = false;
            // 
            // ConnStatus_Label
            // 
            resources.ApplyResources(this.ConnStatus_Label, "ConnStatus_Label");
            this.ConnStatus_Label.Name = "ConnStatus_Label";
            // 
            // IP_box
            // 
            resources.ApplyResources(this.IP_box, "IP_box");
            this.IP_box.Name = "IP_box";
            this.IP_box.Validating += new System.ComponentModel.CancelEventHandler(this.IP_box_Validating);
            // 
            // IP_Label
            // 
            resources.ApplyResources(this.IP_Label, "IP_Label");
            this.IP_Label.Name = "IP_Label";
            // 
            // OnlineStatus_Label
            // 
            resources.ApplyResources(this.OnlineStatus_Label, "OnlineStatus_Label");
            this.OnlineStatus_Label.BackColor = System.Drawing.SystemColors.Control;
            this.OnlineStatus_Label.Name = "OnlineStatus_Label";
            // 
            // connect_btn
            // 
            resources.ApplyResources(this.connect_btn, "connect_btn");
            this.connect_btn.Name = "connect_btn";
            this.connect_btn.UseVisualStyleBackColor = true;
            this.connect_btn.Click += new System.EventHandler(this.connect_btn_Click);
            // 
            // SysInfo_gbox
            // 
            this.SysInfo_gbox.Controls.Add(this.IOVer_Tbox);
            this.SysInfo_gbox.Controls.Add(this.IOVer_Label);
            this.SysInfo_gbox.Controls.Add(this.Language_Label);
            this.SysInfo_gbox.Controls.Add(this.LanguageCbb);
            this.SysInfo_gbox.Controls.Add(this.KerExportBtn);
            this.SysInfo_gbox.Controls.Add(this.Ker_textbox);
            this.SysInfo_gbox.Controls.Add(this.KerImportBtn);
            this.SysInfo_gbox.Controls.Add(this.KerVer_Label);
            resources.ApplyResources(this.SysInfo_gbox, "SysInfo_gbox");
            this.SysInfo_gbox.Name = "SysInfo_gbox";
            this.SysInfo_gbox.TabStop = false;
            // 
            // IOVer_Tbox
            // 
            resources.ApplyResources(this.IOVer_Tbox, "IOVer_Tbox");
            this.IOVer_Tbox.Name = "IOVer_Tbox";
            this.IOVer_Tbox.ReadOnly = true;
            // 
            // IOVer_Label
            // 
            resources.ApplyResources(this.IOVer_Label, "IOVer_Label");
            this.IOVer_Label.Name = "IOVer_Label";
            // 
            // Language_Label
            // 
            resources.ApplyResources(this.Language_Label, "Language_Label");
            this.Language_Label.Name = "Language_Label";
            // 
            // LanguageCbb
            // 
            resources.ApplyResources(this.LanguageCbb, "LanguageCbb");
            this.LanguageCbb.FormattingEnabled = true;
            this.LanguageCbb.Items.AddRange(new object[] {
            resources.GetString("LanguageCbb.Items"),
            resources.GetString("LanguageCbb.Items1"),
            resources.GetString("LanguageCbb.Items2")});
            this.LanguageCbb.Name = "LanguageCbb";
            this.LanguageCbb.SelectedIndexChanged += new System.EventHandler(this.LanguageCbb_SelectedIndexChange);
            // 
            // KerExportBtn
            // 
            resources.ApplyResources(this.KerExportBtn, "KerExportBtn");
            this.KerExportBtn.Name = "KerExportBtn";
            this.KerExportBtn.UseVisualStyleBackColor = true;
            this.KerExportBtn.Click += new System.EventHandler(this.KerExportBtn_Click);
            // 
            // Ker_textbox
            // 
            resources.ApplyResources(this.Ker_textbox, "Ker_textbox");
            this.Ker_textbox.Name = "Ker_textbox";
            this.Ker_textbox.ReadOnly = true;
            // 
            // KerImportBtn
            // 
            resources.ApplyResources(this.KerImportBtn, "KerImportBtn");
            this.KerImportBtn.Name = "KerImportBtn";
            this.KerImportBtn.UseVisualStyleBackColor = true;
            this.KerImportBtn.Click += new System.EventHandler(this.KerImportBtn_Click);
            // 
            // KerVer_Label
            // 
            resources.ApplyResources(this.KerVer_Label, "KerVer_Label");
            this.KerVer_Label.Name = "KerVer_Label";
            // 
            // Sim_pan
            // 
            this.Sim_pan.Controls.Add(this.groupBox10);
            this.Sim_pan.Controls.Add(this.groupBox9);
            this.Sim_pan.Controls.Add(this.groupBox8);
            this.Sim_pan.Controls.Add(this.groupBox1);
            this.Sim_pan.Controls.Add(this.ocSimView);
            resources.ApplyResources(this.Sim_pan, "Sim_pan");
            this.Sim_pan.Name = "Sim_pan";
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.NCFileNameLbl);
            this.groupBox10.Controls.Add(this.label21);
            this.groupBox10.Controls.Add(this.File_box);
            this.groupBox10.Controls.Add(this.Step_btn);
            this.groupBox10.Controls.Add(this.Play_btn);
            this.groupBox10.Controls.Add(this.sim_lineNo);
            this.groupBox10.Controls.Add(this.label8);
            resources.ApplyResources(this.groupBox10, "groupBox10");
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.TabStop = false;
            // 
            // NCFileNameLbl
            // 
            resources.ApplyResources(this.NCFileNameLbl, "NCFileNameLbl");
            this.NCFileNameLbl.Name = "NCFileNameLbl";
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            // 
            // File_box
            // 
            resources.ApplyResources(this.File_box, "File_box");
            this.File_box.Name = "File_box";
            this.File_box.ReadOnly = true;
            // 
            // Step_btn
            // 
            resources.ApplyResources(this.Step_btn, "Step_btn");
            this.Step_btn.Name = "Step_btn";
            this.toolTip1.SetToolTip(this.Step_btn, resources.GetString("Step_btn.ToolTip"));
            this.Step_btn.UseVisualStyleBackColor = true;
            this.Step_btn.Click += new System.EventHandler(this.Step_btn_Click);
            // 
            // Play_btn
            // 
            resources.ApplyResources(this.Play_btn, "Play_btn");
            this.Play_btn.Name = "Play_btn";
            this.toolTip1.SetToolTip(this.Play_btn, resources.GetString("Play_btn.ToolTip"));
            this.Play_btn.UseVisualStyleBackColor = true;
            this.Play_btn.Click += new System.EventHandler(this.Play_btn_Click);
            // 
            // sim_lineNo
            // 
            resources.ApplyResources(this.sim_lineNo, "sim_lineNo");
            this.sim_lineNo.Name = "sim_lineNo";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.sim_Z_label);
            this.groupBox9.Controls.Add(this.sim_Y_label);
            this.groupBox9.Controls.Add(this.sim_x_label);
            this.groupBox9.Controls.Add(this.label7);
            this.groupBox9.Controls.Add(this.label6);
            this.groupBox9.Controls.Add(this.label5);
            resources.ApplyResources(this.groupBox9, "groupBox9");
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.TabStop = false;
            // 
            // sim_Z_label
            // 
            resources.ApplyResources(this.sim_Z_label, "sim_Z_label");
            this.sim_Z_label.Name = "sim_Z_label";
            // 
            // sim_Y_label
            // 
            resources.ApplyResources(this.sim_Y_label, "sim_Y_label");
            this.sim_Y_label.Name = "sim_Y_label";
            // 
            // sim_x_label
            // 
            resources.ApplyResources(this.sim_x_label, "sim_x_label");
            this.sim_x_label.Name = "sim_x_label";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.LoadNCFileTBox);
            this.groupBox8.Controls.Add(this.label12);
            this.groupBox8.Controls.Add(this.LoadFileBtn);
            resources.ApplyResources(this.groupBox8, "groupBox8");
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.TabStop = false;
            // 
            // LoadNCFileTBox
            // 
            resources.ApplyResources(this.LoadNCFileTBox, "LoadNCFileTBox");
            this.LoadNCFileTBox.Name = "LoadNCFileTBox";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // LoadFileBtn
            // 
            resources.ApplyResources(this.LoadFileBtn, "LoadFileBtn");
            this.LoadFileBtn.Name = "LoadFileBtn";
            this.LoadFileBtn.UseVisualStyleBackColor = true;
            this.LoadFileBtn.Click += new System.EventHandler(this.LoadFileBtn_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.radioButton3);
            this.groupBox1.Controls.Add(this.radioButton4);
            this.groupBox1.Controls.Add(this.radioButton5);
            this.groupBox1.Controls.Add(this.radioButton6);
            this.groupBox1.Controls.Add(this.radioButton7);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // radioButton1
            // 
            resources.ApplyResources(this.radioButton1, "radioButton1");
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            resources.ApplyResources(this.radioButton2, "radioButton2");
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // radioButton3
            // 
            resources.ApplyResources(this.radioButton3, "radioButton3");
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.UseVisualStyleBackColor = true;
            this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButton3_CheckedChanged);
            // 
            // radioButton4
            // 
            resources.ApplyResources(this.radioButton4, "radioButton4");
            this.radioButton4.Name = "radioButton4";
            this.radioButton4.UseVisualStyleBackColor = true;
            this.radioButton4.CheckedChanged += new System.EventHandler(this.radioButton4_CheckedChanged);
            // 
            // radioButton5
            // 
            resources.ApplyResources(this.radioButton5, "radioButton5");
            this.radioButton5.Name = "radioButton5";
            this.radioButton5.UseVisualStyleBackColor = true;
            this.radioButton5.CheckedChanged += new System.EventHandler(this.radioButton5_CheckedChanged);
            // 
            // radioButton6
            // 
            resources.ApplyResources(this.radioButton6, "radioButton6");
            this.radioButton6.Name = "radioButton6";
            this.radioButton6.UseVisualStyleBackColor = true;
            this.radioButton6.CheckedChanged += new System.EventHandler(this.radioButton6_CheckedChanged);
            // 
            // radioButton7
            // 
            resources.ApplyResources(this.radioButton7, "radioButton7");
            this.radioButton7.Checked = true;
            this.radioButton7.Name = "radioButton7";
            this.radioButton7.TabStop = true;
            this.radioButton7.UseVisualStyleBackColor = true;
            this.radioButton7.CheckedChanged += new System.EventHandler(this.radioButton7_CheckedChanged);
            // 
            // ocSimView
            // 
            resources.ApplyResources(this.ocSimView, "ocSimView");
            this.ocSimView.Name = "ocSimView";
            this.ocSimView.RefreshEnabled = true;
            // 
            // Mon_pan
            // 
            this.Mon_pan.Controls.Add(this.groupBox7);
            this.Mon_pan.Controls.Add(this.groupBox6);
            this.Mon_pan.Controls.Add(this.groupBox5);
            this.Mon_pan.Controls.Add(this.groupBox2);
            this.Mon_pan.Controls.Add(this.Param_limit_label);
            this.Mon_pan.Controls.Add(this.Mon_viewpoint);
            this.Mon_pan.Controls.Add(this.ocMonView);
            resources.ApplyResources(this.Mon_pan, "Mon_pan");
            this.Mon_pan.Name = "Mon_pan";
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.FeedHoldBtn);
            this.groupBox7.Controls.Add(this.stop_btn);
            this.groupBox7.Controls.Add(this.run_btn);
            resources.ApplyResources(this.groupBox7, "groupBox7");
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.TabStop = false;
            // 
            // FeedHoldBtn
            // 
            resources.ApplyResources(this.FeedHoldBtn, "FeedHoldBtn");
            this.FeedHoldBtn.Name = "FeedHoldBtn";
            this.FeedHoldBtn.UseVisualStyleBackColor = true;
            this.FeedHoldBtn.Click += new System.EventHandler(this.FeedHoldBtn_Click);
            // 
            // stop_btn
            // 
            resources.ApplyResources(this.stop_btn, "stop_btn");
            this.stop_btn.Name = "stop_btn";
            this.stop_btn.UseVisualStyleBackColor = true;
            this.stop_btn.Click += new System.EventHandler(this.stop_btn_Click);
            // 
            // run_btn
            // 
            resources.ApplyResources(this.run_btn, "run_btn");
            this.run_btn.Name = "run_btn";
            this.run_btn.UseVisualStyleBackColor = true;
            this.run_btn.Click += new System.EventHandler(this.run_btn_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.label18);
            this.groupBox6.Controls.Add(this.label19);
            this.groupBox6.Controls.Add(this.label20);
            this.groupBox6.Controls.Add(this.label17);
            this.groupBox6.Controls.Add(this.label14);
            this.groupBox6.Controls.Add(this.label3);
            this.groupBox6.Controls.Add(this.FeedrateZ);
            this.groupBox6.Controls.Add(this.FeedrateY);
            this.groupBox6.Controls.Add(this.FeedrateX);
            resources.ApplyResources(this.groupBox6, "groupBox6");
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.TabStop = false;
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // FeedrateZ
            // 
            resources.ApplyResources(this.FeedrateZ, "FeedrateZ");
            this.FeedrateZ.Name = "FeedrateZ";
            // 
            // FeedrateY
            // 
            resources.ApplyResources(this.FeedrateY, "FeedrateY");
            this.FeedrateY.Name = "FeedrateY";
            // 
            // FeedrateX
            // 
            resources.ApplyResources(this.FeedrateX, "FeedrateX");
            this.FeedrateX.Name = "FeedrateX";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.running_program_line);
            this.groupBox5.Controls.Add(this.label9);
            this.groupBox5.Controls.Add(this.Mon_file_context_box);
            this.groupBox5.Controls.Add(this.pro_label);
            this.groupBox5.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // running_program_line
            // 
            resources.ApplyResources(this.running_program_line, "running_program_line");
            this.running_program_line.Name = "running_program_line";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // Mon_file_context_box
            // 
            resources.ApplyResources(this.Mon_file_context_box, "Mon_file_context_box");
            this.Mon_file_context_box.Name = "Mon_file_context_box";
            this.Mon_file_context_box.ReadOnly = true;
            // 
            // pro_label
            // 
            resources.ApplyResources(this.pro_label, "pro_label");
            this.pro_label.Name = "pro_label";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.groupBox4);
            this.groupBox2.Controls.Add(this.groupBox3);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.program_Z_axis);
            this.groupBox4.Controls.Add(this.label13);
            this.groupBox4.Controls.Add(this.program_Y_axis);
            this.groupBox4.Controls.Add(this.label15);
            this.groupBox4.Controls.Add(this.label16);
            this.groupBox4.Controls.Add(this.program_X_axis);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // program_Z_axis
            // 
            resources.ApplyResources(this.program_Z_axis, "program_Z_axis");
            this.program_Z_axis.Name = "program_Z_axis";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // program_Y_axis
            // 
            resources.ApplyResources(this.program_Y_axis, "program_Y_axis");
            this.program_Y_axis.Name = "program_Y_axis";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // program_X_axis
            // 
            resources.ApplyResources(this.program_X_axis, "program_X_axis");
            this.program_X_axis.Name = "program_X_axis";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.machine_Z_axis);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.machine_Y_axis);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label11);
            this.groupBox3.Controls.Add(this.machine_X_axis);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // machine_Z_axis
            // 
            resources.ApplyResources(this.machine_Z_axis, "machine_Z_axis");
            this.machine_Z_axis.Name = "machine_Z_axis";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // machine_Y_axis
            // 
            resources.ApplyResources(this.machine_Y_axis, "machine_Y_axis");
            this.machine_Y_axis.Name = "machine_Y_axis";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // machine_X_axis
            // 
            resources.ApplyResources(this.machine_X_axis, "machine_X_axis");
            this.machine_X_axis.Name = "machine_X_axis";
            // 
            // Param_limit_label
            // 
            resources.ApplyResources(this.Param_limit_label, "Param_limit_label");
            this.Param_limit_label.Name = "Param_limit_label";
            // 
            // Mon_viewpoint
            // 
            this.Mon_viewpoint.Controls.Add(this.Mon_ZY);
            this.Mon_viewpoint.Controls.Add(this.Mon_ZX);
            this.Mon_viewpoint.Controls.Add(this.Mon_YX);
            this.Mon_viewpoint.Controls.Add(this.Mon_XZ);
            this.Mon_viewpoint.Controls.Add(this.Mon_YZ);
            this.Mon_viewpoint.Controls.Add(this.Mon_XY);
            this.Mon_viewpoint.Controls.Add(this.Mon_XYZ);
            resources.ApplyResources(this.Mon_viewpoint, "Mon_viewpoint");
            this.Mon_viewpoint.Name = "Mon_viewpoint";
            this.Mon_viewpoint.TabStop = false;
            // 
            // Mon_ZY
            // 
            resources.ApplyResources(this.Mon_ZY, "Mon_ZY");
            this.Mon_ZY.Name = "Mon_ZY";
            this.Mon_ZY.UseVisualStyleBackColor = true;
            this.Mon_ZY.CheckedChanged += new System.EventHandler(this.Mon_ZY_CheckedChanged);
            // 
            // Mon_ZX
            // 
            resources.ApplyResources(this.Mon_ZX, "Mon_ZX");
            this.Mon_ZX.Name = "Mon_ZX";
            this.Mon_ZX.UseVisualStyleBackColor = true;
            this.Mon_ZX.CheckedChanged += new System.EventHandler(this.Mon_ZX_CheckedChanged);
            // 
            // Mon_YX
            // 
            resources.ApplyResources(this.Mon_YX, "Mon_YX");
            this.Mon_YX.Name = "Mon_YX";
            this.Mon_YX.UseVisualStyleBackColor = true;
            this.Mon_YX.CheckedChanged += new System.EventHandler(this.Mon_YX_CheckedChanged);
            // 
            // Mon_XZ
            // 
            resources.ApplyResources(this.Mon_XZ, "Mon_XZ");
            this.Mon_XZ.Name = "Mon_XZ";
            this.Mon_XZ.UseVisualStyleBackColor = true;
            this.Mon_XZ.CheckedChanged += new System.EventHandler(this.Mon_XZ_CheckedChanged);
            // 
            // Mon_YZ
            // 
            resources.ApplyResources(this.Mon_YZ, "Mon_YZ");
            this.Mon_YZ.Name = "Mon_YZ";
            this.Mon_YZ.UseVisualStyleBackColor = true;
            this.Mon_YZ.CheckedChanged += new System.EventHandler(this.Mon_YZ_CheckedChanged);
            // 
            // Mon_XY
            // 
            resources.ApplyResources(this.Mon_XY, "Mon_XY");
            this.Mon_XY.Name = "Mon_XY";
            this.Mon_XY.UseVisualStyleBackColor = true;
            this.Mon_XY.CheckedChanged += new System.EventHandler(this.Mon_XY_CheckedChanged);
            // 
            // Mon_XYZ
            // 
            resources.ApplyResources(this.Mon_XYZ, "Mon_XYZ");
            this.Mon_XYZ.Checked = true;
            this.Mon_XYZ.Name = "Mon_XYZ";
            this.Mon_XYZ.TabStop = true;
            this.Mon_XYZ.UseVisualStyleBackColor = true;
            this.Mon_XYZ.CheckedChanged += new System.EventHandler(this.Mon_XYZ_CheckedChanged);
            // 
            // ocMonView
            // 
            resources.ApplyResources(this.ocMonView, "ocMonView");
            this.ocMonView.Name = "ocMonView";
            this.ocMonView.RefreshEnabled = true;
            // 
            // File_manager_pan
            // 
            this.File_manager_pan.Controls.Add(this.groupBox11);
            resources.ApplyResources(this.File_manager_pan, "File_manager_pan");
            this.File_manager_pan.Name = "File_manager_pan";
            // 
            // groupBox11
            // 
            this.groupBox11.Controls.Add(this.FileManaConnBtn);
            this.groupBox11.Controls.Add(this.FileManaIpAddrTBox);
            this.groupBox11.Controls.Add(this.label25);
            this.groupBox11.Controls.Add(this.label23);
            this.groupBox11.Controls.Add(this.label22);
            this.groupBox11.Controls.Add(this.FTP_MSG_box);
            this.groupBox11.Controls.Add(this.splitContainer2);
            this.groupBox11.Controls.Add(this.LocalDir_TextBox);
            this.groupBox11.Controls.Add(this.textBox1);
            resources.ApplyResources(this.groupBox11, "groupBox11");
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.TabStop = false;
            // 
            // FileManaConnBtn
            // 
            resources.ApplyResources(this.FileManaConnBtn, "FileManaConnBtn");
            this.FileManaConnBtn.Name = "FileManaConnBtn";
            this.FileManaConnBtn.UseVisualStyleBackColor = true;
            this.FileManaConnBtn.Click += new System.EventHandler(this.FileManaConnBtn_Click);
            // 
            // FileManaIpAddrTBox
            // 
            resources.ApplyResources(this.FileManaIpAddrTBox, "FileManaIpAddrTBox");
            this.FileManaIpAddrTBox.Name = "FileManaIpAddrTBox";
            this.FileManaIpAddrTBox.Validating += new System.ComponentModel.CancelEventHandler(this.FileManaIpAddrTBox_Validating);
            // 
            // label25
            // 
            resources.ApplyResources(this.label25, "label25");
            this.label25.Name = "label25";
            // 
            // label23
            // 
            resources.ApplyResources(this.label23, "label23");
            this.label23.Name = "label23";
            // 
            // label22
            // 
            resources.ApplyResources(this.label22, "label22");
            this.label22.Name = "label22";
            // 
            // FTP_MSG_box
            // 
            resources.ApplyResources(this.FTP_MSG_box, "FTP_MSG_box");
            this.FTP_MSG_box.Name = "FTP_MSG_box";
            // 
            // splitContainer2
            // 
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add(this.Local_treeView);
            this.splitContainer2.Panel2.Controls.Add(this.FTP_listView);
            // 
            // Local_treeView
            // 
            this.Local_treeView.AllowDrop = true;
            resources.ApplyResources(this.Local_treeView, "Local_treeView");
            this.Local_treeView.HideSelection = false;
            this.Local_treeView.ImageList = this.imageList1;
            this.Local_treeView.Name = "Local_treeView";
            this.Local_treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.Local_treeView_ItemDrag);
            this.Local_treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.Local_treeView_NodeMouseDoubleClick);
            this.Local_treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.Local_treeView_DragDrop);
            this.Local_treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.Local_treeView_DragEnter);
            this.Local_treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.Local_treeView_DragOver);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this.imageList1, "imageList1");
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // FTP_listView
            // 
            this.FTP_listView.AllowDrop = true;
            this.FTP_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            resources.ApplyResources(this.FTP_listView, "FTP_listView");
            this.FTP_listView.Name = "FTP_listView";
            this.FTP_listView.SmallImageList = this.imageList1;
            this.FTP_listView.UseCompatibleStateImageBehavior = false;
            this.FTP_listView.View = System.Windows.Forms.View.Details;
            this.FTP_listView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.FTP_listView_ColumnClick);
            this.FTP_listView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.FTP_listView_ItemDrag);
            this.FTP_listView.DragDrop += new System.Windows.Forms.DragEventHandler(this.FTP_listView_DragDrop);
            this.FTP_listView.DragEnter += new System.Windows.Forms.DragEventHandler(this.FTP_listView_DragEnter);
            this.FTP_listView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.FTP_listView_MouseClick);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // LocalDir_TextBox
            // 
            this.LocalDir_TextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            resources.ApplyResources(this.LocalDir_TextBox, "LocalDir_TextBox");
            this.LocalDir_TextBox.Name = "LocalDir_TextBox";
            this.LocalDir_TextBox.ReadOnly = true;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            // 
            // DbgValPan
            // 
            this.DbgValPan.Controls.Add(this.label10);
            this.DbgValPan.Controls.Add(this.DbgValGridView);
            resources.ApplyResources(this.DbgValPan, "DbgValPan");
            this.DbgValPan.Name = "DbgValPan";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // DbgValGridView
            // 
            this.DbgValGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.DbgValGridView, "DbgValGridView");
            this.DbgValGridView.Name = "DbgValGridView";
            this.DbgValGridView.RowTemplate.Height = 24;
            // 
            // Editor_pan
            // 
            this.Editor_pan.Controls.Add(this.statusStrip1);
            this.Editor_pan.Controls.Add(this.editor_box);
            this.Editor_pan.Controls.Add(this.menuStrip1);
            resources.ApplyResources(this.Editor_pan, "Editor_pan");
            this.Editor_pan.Name = "Editor_pan";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Editor_filename_label});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // Editor_filename_label
            // 
            this.Editor_filename_label.Name = "Editor_filename_label";
            resources.ApplyResources(this.Editor_filename_label, "Editor_filename_label");
            // 
            // editor_box
            // 
            resources.ApplyResources(this.editor_box, "editor_box");
            this.editor_box.Name = "editor_box";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.OpenToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // OpenToolStripMenuItem
            // 
            this.OpenToolStripMenuItem.Name = "OpenToolStripMenuItem";
            resources.ApplyResources(this.OpenToolStripMenuItem, "OpenToolStripMenuItem");
            this.OpenToolStripMenuItem.Click += new System.EventHandler(this.OpenToolStripMenuItem_Click);
            // 
            // Mon_timer
            // 
            this.Mon_timer.Tick += new System.EventHandler(this.Mon_timer_Tick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.downloadToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.renameToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // downloadToolStripMenuItem
            // 
            this.downloadToolStripMenuItem.Name = "downloadToolStripMenuItem";
            resources.ApplyResources(this.downloadToolStripMenuItem, "downloadToolStripMenuItem");
            this.downloadToolStripMenuItem.Click += new System.EventHandler(this.downloadToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            resources.ApplyResources(this.renameToolStripMenuItem, "renameToolStripMenuItem");
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Leave += new System.EventHandler(this.Form1_Leave);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ShowStatusPan.ResumeLayout(false);
            this.StatusShowGpbox.ResumeLayout(false);
            this.StatusShowGpbox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StatusShowPicBox)).EndInit();
            this.System_Pan.ResumeLayout(false);
            this.Para_gpbox.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.ParaTab1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ParaGridView1)).EndInit();
            this.ParaTab2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ParaGridView2)).EndInit();
            this.ConnStatus_gbox.ResumeLayout(false);
            this.ConnStatus_gbox.PerformLayout();
            this.SysInfo_gbox.ResumeLayout(false);
            this.SysInfo_gbox.PerformLayout();
            this.Sim_pan.ResumeLayout(false);
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.Mon_pan.ResumeLayout(false);
            this.Mon_pan.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.Mon_viewpoint.ResumeLayout(false);
            this.Mon_viewpoint.PerformLayout();
            this.File_manager_pan.ResumeLayout(false);
            this.groupBox11.ResumeLayout(false);
            this.groupBox11.PerformLayout();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.DbgValPan.ResumeLayout(false);
            this.DbgValPan.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DbgValGridView)).EndInit();
            this.Editor_pan.ResumeLayout(false);
            this.Editor_pan.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
