using Pribenix.MicroRecorder.Controls;

namespace Pribenix.MicroRecorder
{
    partial class MainForm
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btBeginExam = new System.Windows.Forms.Button();
            this.btSaveChange = new System.Windows.Forms.Button();
            this.tbAuditoriumCode = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbStationCode = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.flpRecordedStuds = new System.Windows.Forms.FlowLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.lblRecordNumberMain = new System.Windows.Forms.Label();
            this.pnlMainPlayerContainer = new System.Windows.Forms.Panel();
            this.btEndCurrentAndMoveToNext = new System.Windows.Forms.Button();
            this.llExportOgg = new System.Windows.Forms.LinkLabel();
            this.cmsExport = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiAllOggs = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOnlyAnswersOgg = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOnlyStreamOgg = new System.Windows.Forms.ToolStripMenuItem();
            this.streamRecordState = new StreamRecordState();
            this.panel1.SuspendLayout();
            this.cmsExport.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btBeginExam);
            this.panel1.Controls.Add(this.btSaveChange);
            this.panel1.Controls.Add(this.tbAuditoriumCode);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.tbStationCode);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(895, 46);
            this.panel1.TabIndex = 0;
            // 
            // btBeginExam
            // 
            this.btBeginExam.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btBeginExam.Enabled = false;
            this.btBeginExam.Location = new System.Drawing.Point(762, 10);
            this.btBeginExam.Name = "btBeginExam";
            this.btBeginExam.Size = new System.Drawing.Size(121, 23);
            this.btBeginExam.TabIndex = 5;
            this.btBeginExam.Text = "Начать запись";
            this.btBeginExam.UseVisualStyleBackColor = true;
            this.btBeginExam.Click += new System.EventHandler(this.btBeginExam_Click);
            // 
            // btSaveChange
            // 
            this.btSaveChange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btSaveChange.Location = new System.Drawing.Point(681, 10);
            this.btSaveChange.Name = "btSaveChange";
            this.btSaveChange.Size = new System.Drawing.Size(75, 23);
            this.btSaveChange.TabIndex = 4;
            this.btSaveChange.Text = "Сохранить";
            this.btSaveChange.UseVisualStyleBackColor = true;
            this.btSaveChange.Click += new System.EventHandler(this.btSaveChange_Click);
            // 
            // tbAuditoriumCode
            // 
            this.tbAuditoriumCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tbAuditoriumCode.Location = new System.Drawing.Point(360, 10);
            this.tbAuditoriumCode.Name = "tbAuditoriumCode";
            this.tbAuditoriumCode.Size = new System.Drawing.Size(105, 26);
            this.tbAuditoriumCode.TabIndex = 3;
            this.tbAuditoriumCode.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbAuditoriumCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NumbersKeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(280, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(74, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Аудитория №";
            // 
            // tbStationCode
            // 
            this.tbStationCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tbStationCode.Location = new System.Drawing.Point(143, 10);
            this.tbStationCode.Name = "tbStationCode";
            this.tbStationCode.Size = new System.Drawing.Size(105, 26);
            this.tbStationCode.TabIndex = 1;
            this.tbStationCode.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbStationCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NumbersKeyPress);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(125, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Код ОУ (по Параграфу)";
            // 
            // flpRecordedStuds
            // 
            this.flpRecordedStuds.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.flpRecordedStuds.AutoScroll = true;
            this.flpRecordedStuds.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpRecordedStuds.Location = new System.Drawing.Point(0, 71);
            this.flpRecordedStuds.Name = "flpRecordedStuds";
            this.flpRecordedStuds.Size = new System.Drawing.Size(226, 367);
            this.flpRecordedStuds.TabIndex = 1;
            this.flpRecordedStuds.WrapContents = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(136, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Уже записанные ответы:";
            // 
            // lblRecordNumberMain
            // 
            this.lblRecordNumberMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRecordNumberMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblRecordNumberMain.Location = new System.Drawing.Point(232, 49);
            this.lblRecordNumberMain.Name = "lblRecordNumberMain";
            this.lblRecordNumberMain.Size = new System.Drawing.Size(651, 31);
            this.lblRecordNumberMain.TabIndex = 3;
            this.lblRecordNumberMain.Text = "Запись участника № 000007";
            this.lblRecordNumberMain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlMainPlayerContainer
            // 
            this.pnlMainPlayerContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMainPlayerContainer.Location = new System.Drawing.Point(232, 83);
            this.pnlMainPlayerContainer.Name = "pnlMainPlayerContainer";
            this.pnlMainPlayerContainer.Size = new System.Drawing.Size(651, 327);
            this.pnlMainPlayerContainer.TabIndex = 4;
            // 
            // btEndCurrentAndMoveToNext
            // 
            this.btEndCurrentAndMoveToNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btEndCurrentAndMoveToNext.Location = new System.Drawing.Point(232, 416);
            this.btEndCurrentAndMoveToNext.Name = "btEndCurrentAndMoveToNext";
            this.btEndCurrentAndMoveToNext.Size = new System.Drawing.Size(293, 23);
            this.btEndCurrentAndMoveToNext.TabIndex = 6;
            this.btEndCurrentAndMoveToNext.Text = "Перейти к записи ответа следующего участника";
            this.btEndCurrentAndMoveToNext.UseVisualStyleBackColor = true;
            this.btEndCurrentAndMoveToNext.Click += new System.EventHandler(this.btEndCurrentAndMoveToNext_Click);
            // 
            // llExportOgg
            // 
            this.llExportOgg.AutoSize = true;
            this.llExportOgg.ContextMenuStrip = this.cmsExport;
            this.llExportOgg.Location = new System.Drawing.Point(146, 55);
            this.llExportOgg.Name = "llExportOgg";
            this.llExportOgg.Size = new System.Drawing.Size(48, 13);
            this.llExportOgg.TabIndex = 7;
            this.llExportOgg.TabStop = true;
            this.llExportOgg.Text = "экспорт";
            this.llExportOgg.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llExportOgg_LinkClicked);
            // 
            // cmsExport
            // 
            this.cmsExport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiAllOggs,
            this.tsmiOnlyAnswersOgg,
            this.tsmiOnlyStreamOgg});
            this.cmsExport.Name = "cmsExport";
            this.cmsExport.Size = new System.Drawing.Size(222, 70);
            // 
            // tsmiAllOggs
            // 
            this.tsmiAllOggs.Name = "tsmiAllOggs";
            this.tsmiAllOggs.Size = new System.Drawing.Size(221, 22);
            this.tsmiAllOggs.Text = "Все записи";
            // 
            // tsmiOnlyAnswersOgg
            // 
            this.tsmiOnlyAnswersOgg.Name = "tsmiOnlyAnswersOgg";
            this.tsmiOnlyAnswersOgg.Size = new System.Drawing.Size(221, 22);
            this.tsmiOnlyAnswersOgg.Text = "Только ответы участников";
            // 
            // tsmiOnlyStreamOgg
            // 
            this.tsmiOnlyStreamOgg.Name = "tsmiOnlyStreamOgg";
            this.tsmiOnlyStreamOgg.Size = new System.Drawing.Size(221, 22);
            this.tsmiOnlyStreamOgg.Text = "Только потоковые записи";
            // 
            // streamRecordState
            // 
            this.streamRecordState.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.streamRecordState.Location = new System.Drawing.Point(676, 421);
            this.streamRecordState.Name = "streamRecordState";
            this.streamRecordState.Size = new System.Drawing.Size(206, 16);
            this.streamRecordState.TabIndex = 5;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(895, 442);
            this.Controls.Add(this.llExportOgg);
            this.Controls.Add(this.btEndCurrentAndMoveToNext);
            this.Controls.Add(this.streamRecordState);
            this.Controls.Add(this.pnlMainPlayerContainer);
            this.Controls.Add(this.lblRecordNumberMain);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.flpRecordedStuds);
            this.Controls.Add(this.panel1);
            this.MaximumSize = new System.Drawing.Size(4000, 2000);
            this.MinimumSize = new System.Drawing.Size(720, 480);
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Запись ответов собеседования (апробация)";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.cmsExport.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btSaveChange;
        private System.Windows.Forms.TextBox tbAuditoriumCode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbStationCode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btBeginExam;
        private System.Windows.Forms.FlowLayoutPanel flpRecordedStuds;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblRecordNumberMain;
        private System.Windows.Forms.Panel pnlMainPlayerContainer;
        private StreamRecordState streamRecordState;
        private System.Windows.Forms.Button btEndCurrentAndMoveToNext;
        private System.Windows.Forms.LinkLabel llExportOgg;
        private System.Windows.Forms.ContextMenuStrip cmsExport;
        private System.Windows.Forms.ToolStripMenuItem tsmiAllOggs;
        private System.Windows.Forms.ToolStripMenuItem tsmiOnlyAnswersOgg;
        private System.Windows.Forms.ToolStripMenuItem tsmiOnlyStreamOgg;
    }
}
