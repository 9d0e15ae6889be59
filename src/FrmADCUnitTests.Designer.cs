namespace ADCUnit
{
    partial class FrmADCUnitTests
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("No test file");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmADCUnitTests));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtADCDirectoryPath = new System.Windows.Forms.TextBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnRunAllTests = new System.Windows.Forms.Button();
            this.lblSuccessCount = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkAgainstFakes = new System.Windows.Forms.CheckBox();
            this.lblRunCount = new System.Windows.Forms.Label();
            this.lblFailureCount = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvwTests = new System.Windows.Forms.TreeView();
            this.txtTestResult = new System.Windows.Forms.TextBox();
            this.adcEngineTester = new AxADCEngineTesterLib.AxADCEngineTester();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.adcEngineTester)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.btnBrowse);
            this.groupBox1.Controls.Add(this.txtADCDirectoryPath);
            this.groupBox1.Controls.Add(this.btnRefresh);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(1011, 66);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "ADC Directory Path:";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBrowse.Location = new System.Drawing.Point(617, 30);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.BtnBrowseClick);
            // 
            // txtADCDirectoryPath
            // 
            this.txtADCDirectoryPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtADCDirectoryPath.Location = new System.Drawing.Point(15, 30);
            this.txtADCDirectoryPath.Name = "txtADCDirectoryPath";
            this.txtADCDirectoryPath.ReadOnly = true;
            this.txtADCDirectoryPath.Size = new System.Drawing.Size(585, 21);
            this.txtADCDirectoryPath.TabIndex = 0;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRefresh.Location = new System.Drawing.Point(698, 30);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(75, 23);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.BtnRefreshClick);
            // 
            // btnRunAllTests
            // 
            this.btnRunAllTests.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRunAllTests.Location = new System.Drawing.Point(15, 23);
            this.btnRunAllTests.Name = "btnRunAllTests";
            this.btnRunAllTests.Size = new System.Drawing.Size(75, 23);
            this.btnRunAllTests.TabIndex = 3;
            this.btnRunAllTests.Text = "Run";
            this.btnRunAllTests.UseVisualStyleBackColor = true;
            this.btnRunAllTests.Click += new System.EventHandler(this.BtnRunAllTestsClick);
            // 
            // lblSuccessCount
            // 
            this.lblSuccessCount.AutoSize = true;
            this.lblSuccessCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSuccessCount.ForeColor = System.Drawing.Color.Green;
            this.lblSuccessCount.Location = new System.Drawing.Point(11, 65);
            this.lblSuccessCount.Name = "lblSuccessCount";
            this.lblSuccessCount.Size = new System.Drawing.Size(97, 24);
            this.lblSuccessCount.TabIndex = 5;
            this.lblSuccessCount.Text = "0 Success";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkAgainstFakes);
            this.groupBox2.Controls.Add(this.lblRunCount);
            this.groupBox2.Controls.Add(this.btnRunAllTests);
            this.groupBox2.Controls.Add(this.lblFailureCount);
            this.groupBox2.Controls.Add(this.lblSuccessCount);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.Location = new System.Drawing.Point(12, 84);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(775, 100);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            // 
            // chkAgainstFakes
            // 
            this.chkAgainstFakes.AutoSize = true;
            this.chkAgainstFakes.Location = new System.Drawing.Point(122, 23);
            this.chkAgainstFakes.Name = "chkAgainstFakes";
            this.chkAgainstFakes.Size = new System.Drawing.Size(147, 22);
            this.chkAgainstFakes.TabIndex = 8;
            this.chkAgainstFakes.Text = "Test against fakes";
            this.chkAgainstFakes.UseVisualStyleBackColor = true;
            // 
            // lblRunCount
            // 
            this.lblRunCount.AutoSize = true;
            this.lblRunCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRunCount.ForeColor = System.Drawing.Color.Black;
            this.lblRunCount.Location = new System.Drawing.Point(277, 65);
            this.lblRunCount.Name = "lblRunCount";
            this.lblRunCount.Size = new System.Drawing.Size(216, 24);
            this.lblRunCount.TabIndex = 7;
            this.lblRunCount.Text = "0/0 Tests was run in 0ms";
            // 
            // lblFailureCount
            // 
            this.lblFailureCount.AutoSize = true;
            this.lblFailureCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFailureCount.ForeColor = System.Drawing.Color.Red;
            this.lblFailureCount.Location = new System.Drawing.Point(152, 65);
            this.lblFailureCount.Name = "lblFailureCount";
            this.lblFailureCount.Size = new System.Drawing.Size(77, 24);
            this.lblFailureCount.TabIndex = 6;
            this.lblFailureCount.Text = "0 Failed";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(12, 190);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvwTests);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.txtTestResult);
            this.splitContainer1.Size = new System.Drawing.Size(1011, 663);
            this.splitContainer1.SplitterDistance = 570;
            this.splitContainer1.TabIndex = 1;
            // 
            // tvwTests
            // 
            this.tvwTests.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvwTests.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tvwTests.Location = new System.Drawing.Point(0, 0);
            this.tvwTests.Name = "tvwTests";
            treeNode1.Name = "root";
            treeNode1.Text = "No test file";
            this.tvwTests.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
            this.tvwTests.Size = new System.Drawing.Size(570, 663);
            this.tvwTests.TabIndex = 0;
            this.tvwTests.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TvwTestsAfterSelect);
            // 
            // txtTestResult
            // 
            this.txtTestResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTestResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTestResult.Location = new System.Drawing.Point(0, 0);
            this.txtTestResult.Multiline = true;
            this.txtTestResult.Name = "txtTestResult";
            this.txtTestResult.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtTestResult.Size = new System.Drawing.Size(437, 663);
            this.txtTestResult.TabIndex = 9;
            // 
            // adcEngineTester
            // 
            this.adcEngineTester.Enabled = true;
            this.adcEngineTester.Location = new System.Drawing.Point(856, 105);
            this.adcEngineTester.Name = "adcEngineTester";
            this.adcEngineTester.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("adcEngineTester.OcxState")));
            this.adcEngineTester.Size = new System.Drawing.Size(100, 50);
            this.adcEngineTester.TabIndex = 7;
            this.adcEngineTester.Visible = false;
            // 
            // FrmADCUnitTests
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1035, 866);
            this.Controls.Add(this.adcEngineTester);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.groupBox1);
            this.Name = "FrmADCUnitTests";
            this.Text = "ADC Unit Tests";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.adcEngineTester)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox txtADCDirectoryPath;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnRunAllTests;
        private System.Windows.Forms.Label lblSuccessCount;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblRunCount;
        private System.Windows.Forms.Label lblFailureCount;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView tvwTests;
        private System.Windows.Forms.TextBox txtTestResult;
        private System.Windows.Forms.CheckBox chkAgainstFakes;
        private AxADCEngineTesterLib.AxADCEngineTester adcEngineTester;
    }
}
