namespace Day2Checking
{
    partial class FormMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStatusCaption = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnLogin = new System.Windows.Forms.Button();
            this.btnLogoff = new System.Windows.Forms.Button();
            this.lblSessionId = new System.Windows.Forms.Label();
            this.txtSessionId = new System.Windows.Forms.TextBox();
            this.btnUseSession = new System.Windows.Forms.Button();
            this.lblDate = new System.Windows.Forms.Label();
            this.dtpDate = new System.Windows.Forms.DateTimePicker();
            this.lblTeam = new System.Windows.Forms.Label();
            this.cboTeam = new System.Windows.Forms.ComboBox();
            this.btnGenerate = new System.Windows.Forms.Button();
            this.lblCounts = new System.Windows.Forms.Label();
            this.clbReports = new System.Windows.Forms.CheckedListBox();
            this.btnDownload = new System.Windows.Forms.Button();
            this.dgvRequests = new System.Windows.Forms.DataGridView();
            this.colCustomID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colRequestType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colOperator = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnCheck = new System.Windows.Forms.Button();
            this.dgvResult = new System.Windows.Forms.DataGridView();
            this.txtLog = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRequests)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).BeginInit();
            this.SuspendLayout();
            // 
            // lblStatusCaption
            // 
            this.lblStatusCaption.Location = new System.Drawing.Point(12, 15);
            this.lblStatusCaption.Name = "lblStatusCaption";
            this.lblStatusCaption.Size = new System.Drawing.Size(50, 20);
            this.lblStatusCaption.TabIndex = 0;
            this.lblStatusCaption.Text = "Status:";
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(65, 15);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(110, 20);
            this.lblStatus.TabIndex = 1;
            this.lblStatus.Text = "Disconnected";
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(180, 10);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(75, 25);
            this.btnLogin.TabIndex = 2;
            this.btnLogin.Text = "Login";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // btnLogoff
            // 
            this.btnLogoff.Location = new System.Drawing.Point(260, 10);
            this.btnLogoff.Name = "btnLogoff";
            this.btnLogoff.Size = new System.Drawing.Size(75, 25);
            this.btnLogoff.TabIndex = 3;
            this.btnLogoff.Text = "Log off";
            this.btnLogoff.Click += new System.EventHandler(this.btnLogoff_Click);
            // 
            // lblSessionId
            // 
            this.lblSessionId.Location = new System.Drawing.Point(350, 15);
            this.lblSessionId.Name = "lblSessionId";
            this.lblSessionId.Size = new System.Drawing.Size(70, 20);
            this.lblSessionId.TabIndex = 4;
            this.lblSessionId.Text = "Session id:";
            // 
            // txtSessionId
            // 
            this.txtSessionId.Location = new System.Drawing.Point(425, 12);
            this.txtSessionId.Name = "txtSessionId";
            this.txtSessionId.Size = new System.Drawing.Size(200, 20);
            this.txtSessionId.TabIndex = 5;
            // 
            // btnUseSession
            // 
            this.btnUseSession.Location = new System.Drawing.Point(630, 10);
            this.btnUseSession.Name = "btnUseSession";
            this.btnUseSession.Size = new System.Drawing.Size(75, 25);
            this.btnUseSession.TabIndex = 6;
            this.btnUseSession.Text = "Use";
            this.btnUseSession.Click += new System.EventHandler(this.btnUseSession_Click);
            // 
            // lblDate
            // 
            this.lblDate.Location = new System.Drawing.Point(12, 50);
            this.lblDate.Name = "lblDate";
            this.lblDate.Size = new System.Drawing.Size(75, 20);
            this.lblDate.TabIndex = 7;
            this.lblDate.Text = "Report date:";
            // 
            // dtpDate
            // 
            this.dtpDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpDate.Location = new System.Drawing.Point(90, 47);
            this.dtpDate.Name = "dtpDate";
            this.dtpDate.Size = new System.Drawing.Size(120, 20);
            this.dtpDate.TabIndex = 8;
            // 
            // lblTeam
            // 
            this.lblTeam.Location = new System.Drawing.Point(225, 50);
            this.lblTeam.Name = "lblTeam";
            this.lblTeam.Size = new System.Drawing.Size(40, 20);
            this.lblTeam.TabIndex = 9;
            this.lblTeam.Text = "Team:";
            // 
            // cboTeam
            // 
            this.cboTeam.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTeam.Items.AddRange(new object[] {
            "AMD",
            "AO"});
            this.cboTeam.Location = new System.Drawing.Point(268, 47);
            this.cboTeam.Name = "cboTeam";
            this.cboTeam.Size = new System.Drawing.Size(70, 21);
            this.cboTeam.TabIndex = 10;
            // 
            // btnGenerate
            // 
            this.btnGenerate.Location = new System.Drawing.Point(345, 45);
            this.btnGenerate.Name = "btnGenerate";
            this.btnGenerate.Size = new System.Drawing.Size(75, 25);
            this.btnGenerate.TabIndex = 11;
            this.btnGenerate.Text = "Generate";
            this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
            // 
            // lblCounts
            // 
            this.lblCounts.Location = new System.Drawing.Point(430, 50);
            this.lblCounts.Name = "lblCounts";
            this.lblCounts.Size = new System.Drawing.Size(445, 20);
            this.lblCounts.TabIndex = 12;
            this.lblCounts.Text = "";
            // 
            // clbReports
            // 
            this.clbReports.CheckOnClick = true;
            this.clbReports.Location = new System.Drawing.Point(12, 80);
            this.clbReports.Name = "clbReports";
            this.clbReports.Size = new System.Drawing.Size(250, 300);
            this.clbReports.TabIndex = 13;
            // 
            // btnDownload
            // 
            this.btnDownload.Location = new System.Drawing.Point(12, 385);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(100, 25);
            this.btnDownload.TabIndex = 14;
            this.btnDownload.Text = "Download";
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // dgvRequests
            // 
            this.dgvRequests.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colCustomID,
            this.colRequestType,
            this.colOperator});
            this.dgvRequests.Location = new System.Drawing.Point(275, 80);
            this.dgvRequests.Name = "dgvRequests";
            this.dgvRequests.Size = new System.Drawing.Size(600, 150);
            this.dgvRequests.TabIndex = 15;
            // 
            // colCustomID
            // 
            this.colCustomID.HeaderText = "Customer ID";
            this.colCustomID.Name = "colCustomID";
            // 
            // colRequestType
            // 
            this.colRequestType.HeaderText = "Request Type";
            this.colRequestType.Name = "colRequestType";
            // 
            // colOperator
            // 
            this.colOperator.HeaderText = "Operator";
            this.colOperator.Name = "colOperator";
            // 
            // btnCheck
            // 
            this.btnCheck.Location = new System.Drawing.Point(275, 235);
            this.btnCheck.Name = "btnCheck";
            this.btnCheck.Size = new System.Drawing.Size(75, 25);
            this.btnCheck.TabIndex = 16;
            this.btnCheck.Text = "Check";
            this.btnCheck.Click += new System.EventHandler(this.btnCheck_Click);
            // 
            // dgvResult
            // 
            this.dgvResult.ReadOnly = true;
            this.dgvResult.AllowUserToAddRows = false;
            this.dgvResult.Location = new System.Drawing.Point(275, 265);
            this.dgvResult.Name = "dgvResult";
            this.dgvResult.Size = new System.Drawing.Size(600, 145);
            this.dgvResult.TabIndex = 17;
            // 
            // txtLog
            // 
            this.txtLog.Multiline = true;
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Location = new System.Drawing.Point(12, 420);
            this.txtLog.Name = "txtLog";
            this.txtLog.Size = new System.Drawing.Size(863, 150);
            this.txtLog.TabIndex = 18;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(887, 582);
            this.Controls.Add(this.lblStatusCaption);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.btnLogoff);
            this.Controls.Add(this.lblSessionId);
            this.Controls.Add(this.txtSessionId);
            this.Controls.Add(this.btnUseSession);
            this.Controls.Add(this.lblDate);
            this.Controls.Add(this.dtpDate);
            this.Controls.Add(this.lblTeam);
            this.Controls.Add(this.cboTeam);
            this.Controls.Add(this.btnGenerate);
            this.Controls.Add(this.lblCounts);
            this.Controls.Add(this.clbReports);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.dgvRequests);
            this.Controls.Add(this.btnCheck);
            this.Controls.Add(this.dgvResult);
            this.Controls.Add(this.txtLog);
            this.Name = "FormMain";
            this.Text = "Day2Checking";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvRequests)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblStatusCaption;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Button btnLogoff;
        private System.Windows.Forms.Label lblSessionId;
        private System.Windows.Forms.TextBox txtSessionId;
        private System.Windows.Forms.Button btnUseSession;
        private System.Windows.Forms.Label lblDate;
        private System.Windows.Forms.DateTimePicker dtpDate;
        private System.Windows.Forms.Label lblTeam;
        private System.Windows.Forms.ComboBox cboTeam;
        private System.Windows.Forms.Button btnGenerate;
        private System.Windows.Forms.Label lblCounts;
        private System.Windows.Forms.CheckedListBox clbReports;
        private System.Windows.Forms.Button btnDownload;
        private System.Windows.Forms.DataGridView dgvRequests;
        private System.Windows.Forms.DataGridViewTextBoxColumn colCustomID;
        private System.Windows.Forms.DataGridViewTextBoxColumn colRequestType;
        private System.Windows.Forms.DataGridViewTextBoxColumn colOperator;
        private System.Windows.Forms.Button btnCheck;
        private System.Windows.Forms.DataGridView dgvResult;
        private System.Windows.Forms.TextBox txtLog;
    }
}
