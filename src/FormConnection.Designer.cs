namespace BLEOTATool
{
    partial class FormConnection
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormConnection));
            this.listBoxMessage = new System.Windows.Forms.ListBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.buttonScan = new System.Windows.Forms.Button();
            this.listViewDevice = new System.Windows.Forms.ListView();
            this.DeviceName = new System.Windows.Forms.ColumnHeader();
            this.Mac = new System.Windows.Forms.ColumnHeader();
            this.buttonOTA = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelState = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.labelDevAddr = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.labelDevName = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.buttonPartialOTA = new System.Windows.Forms.Button();
            this.buttonDel = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.listViewFile = new System.Windows.Forms.ListView();
            this.columnHeaderNo = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderFileName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSize = new System.Windows.Forms.ColumnHeader();
            this.labelFileRomVer = new System.Windows.Forms.Label();
            this.labelDevRomVer = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.labelFileVer = new System.Windows.Forms.Label();
            this.labelDevVer = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.timer_scan = new System.Windows.Forms.Timer(this.components);
            this.timer_download = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBoxMessage
            // 
            this.listBoxMessage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.listBoxMessage.ContextMenuStrip = this.contextMenuStrip1;
            resources.ApplyResources(this.listBoxMessage, "listBoxMessage");
            this.listBoxMessage.Name = "listBoxMessage";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // buttonConnect
            // 
            resources.ApplyResources(this.buttonConnect, "buttonConnect");
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // buttonScan
            // 
            resources.ApplyResources(this.buttonScan, "buttonScan");
            this.buttonScan.Name = "buttonScan";
            this.buttonScan.UseVisualStyleBackColor = true;
            this.buttonScan.Click += new System.EventHandler(this.buttonScan_Click);
            // 
            // listViewDevice
            // 
            this.listViewDevice.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.DeviceName,
            this.Mac});
            this.listViewDevice.FullRowSelect = true;
            this.listViewDevice.GridLines = true;
            resources.ApplyResources(this.listViewDevice, "listViewDevice");
            this.listViewDevice.MultiSelect = false;
            this.listViewDevice.Name = "listViewDevice";
            this.listViewDevice.UseCompatibleStateImageBehavior = false;
            this.listViewDevice.View = System.Windows.Forms.View.Details;
            this.listViewDevice.SelectedIndexChanged += new System.EventHandler(this.listViewDevice_SelectedIndexChanged);
            // 
            // DeviceName
            // 
            resources.ApplyResources(this.DeviceName, "DeviceName");
            // 
            // Mac
            // 
            resources.ApplyResources(this.Mac, "Mac");
            // 
            // buttonOTA
            // 
            resources.ApplyResources(this.buttonOTA, "buttonOTA");
            this.buttonOTA.Name = "buttonOTA";
            this.buttonOTA.UseVisualStyleBackColor = true;
            this.buttonOTA.Click += new System.EventHandler(this.buttonOTA_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelState);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.labelDevAddr);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.labelDevName);
            this.groupBox1.Controls.Add(this.label7);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // labelState
            // 
            resources.ApplyResources(this.labelState, "labelState");
            this.labelState.Name = "labelState";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // labelDevAddr
            // 
            resources.ApplyResources(this.labelDevAddr, "labelDevAddr");
            this.labelDevAddr.Name = "labelDevAddr";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // labelDevName
            // 
            resources.ApplyResources(this.labelDevName, "labelDevName");
            this.labelDevName.Name = "labelDevName";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // buttonDisconnect
            // 
            resources.ApplyResources(this.buttonDisconnect, "buttonDisconnect");
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.UseVisualStyleBackColor = true;
            this.buttonDisconnect.Click += new System.EventHandler(this.buttonDisconnect_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.buttonPartialOTA);
            this.groupBox2.Controls.Add(this.buttonDel);
            this.groupBox2.Controls.Add(this.buttonAdd);
            this.groupBox2.Controls.Add(this.listViewFile);
            this.groupBox2.Controls.Add(this.labelFileRomVer);
            this.groupBox2.Controls.Add(this.labelDevRomVer);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.label14);
            this.groupBox2.Controls.Add(this.labelFileVer);
            this.groupBox2.Controls.Add(this.labelDevVer);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // buttonPartialOTA
            // 
            resources.ApplyResources(this.buttonPartialOTA, "buttonPartialOTA");
            this.buttonPartialOTA.Name = "buttonPartialOTA";
            this.buttonPartialOTA.UseVisualStyleBackColor = true;
            this.buttonPartialOTA.Click += new System.EventHandler(this.buttonPartialOTA_Click);
            // 
            // buttonDel
            // 
            resources.ApplyResources(this.buttonDel, "buttonDel");
            this.buttonDel.Name = "buttonDel";
            this.buttonDel.UseVisualStyleBackColor = true;
            this.buttonDel.Click += new System.EventHandler(this.buttonDel_Click);
            // 
            // buttonAdd
            // 
            resources.ApplyResources(this.buttonAdd, "buttonAdd");
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // listViewFile
            // 
            this.listViewFile.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderNo,
            this.columnHeaderFileName,
            this.columnHeaderSize});
            this.listViewFile.FullRowSelect = true;
            this.listViewFile.GridLines = true;
            resources.ApplyResources(this.listViewFile, "listViewFile");
            this.listViewFile.MultiSelect = false;
            this.listViewFile.Name = "listViewFile";
            this.listViewFile.UseCompatibleStateImageBehavior = false;
            this.listViewFile.View = System.Windows.Forms.View.Details;
            this.listViewFile.SelectedIndexChanged += new System.EventHandler(this.listViewFile_SelectedIndexChanged);
            // 
            // columnHeaderNo
            // 
            resources.ApplyResources(this.columnHeaderNo, "columnHeaderNo");
            // 
            // columnHeaderFileName
            // 
            resources.ApplyResources(this.columnHeaderFileName, "columnHeaderFileName");
            // 
            // columnHeaderSize
            // 
            resources.ApplyResources(this.columnHeaderSize, "columnHeaderSize");
            // 
            // labelFileRomVer
            // 
            resources.ApplyResources(this.labelFileRomVer, "labelFileRomVer");
            this.labelFileRomVer.Name = "labelFileRomVer";
            // 
            // labelDevRomVer
            // 
            resources.ApplyResources(this.labelDevRomVer, "labelDevRomVer");
            this.labelDevRomVer.Name = "labelDevRomVer";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // labelFileVer
            // 
            resources.ApplyResources(this.labelFileVer, "labelFileVer");
            this.labelFileVer.Name = "labelFileVer";
            // 
            // labelDevVer
            // 
            resources.ApplyResources(this.labelDevVer, "labelDevVer");
            this.labelDevVer.Name = "labelDevVer";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // timer_scan
            // 
            this.timer_scan.Interval = 1000;
            this.timer_scan.Tick += new System.EventHandler(this.timer_scan_Tick);
            // 
            // timer_download
            // 
            this.timer_download.Interval = 1000;
            this.timer_download.Tick += new System.EventHandler(this.timer_download_Tick);
            // 
            // FormConnection
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttonDisconnect);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonOTA);
            this.Controls.Add(this.listBoxMessage);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.buttonScan);
            this.Controls.Add(this.listViewDevice);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConnection";
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox listBoxMessage;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.Button buttonScan;
        private System.Windows.Forms.ListView listViewDevice;
        private System.Windows.Forms.ColumnHeader DeviceName;
        private System.Windows.Forms.ColumnHeader Mac;
        private System.Windows.Forms.Button buttonOTA;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonDisconnect;
        private System.Windows.Forms.Label labelState;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label labelDevAddr;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label labelDevName;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.ListView listViewFile;
        private System.Windows.Forms.ColumnHeader columnHeaderNo;
        private System.Windows.Forms.ColumnHeader columnHeaderFileName;
        private System.Windows.Forms.ColumnHeader columnHeaderSize;
        private System.Windows.Forms.Label labelFileRomVer;
        private System.Windows.Forms.Label labelDevRomVer;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label labelFileVer;
        private System.Windows.Forms.Label labelDevVer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonDel;
        private System.Windows.Forms.Button buttonPartialOTA;
        private System.Windows.Forms.Timer timer_scan;
        private System.Windows.Forms.Timer timer_download;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
    }
}
