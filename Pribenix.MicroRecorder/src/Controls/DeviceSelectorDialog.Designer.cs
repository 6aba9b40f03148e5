namespace Pribenix.MicroRecorder.Controls {
    partial class DeviceSelectorDialog {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.cbDevicesList = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.recorderPlayerControl1 = new Pribenix.MicroRecorder.Controls.RecorderPlayerControl();
            this.btSaveAndBegin = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.pnlIndicator = new System.Windows.Forms.Panel();
            this.lblPositioner = new System.Windows.Forms.Label();
            this.llNewTestRecord = new System.Windows.Forms.LinkLabel();
            this.groupBox1.SuspendLayout();
            this.pnlIndicator.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Image = global::Pribenix.MicroRecorder.Properties.Resources.mic_10_241;
            this.label1.Location = new System.Drawing.Point(12, 143);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(16, 25);
            this.label1.TabIndex = 1;
            // 
            // cbDevicesList
            // 
            this.cbDevicesList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDevicesList.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbDevicesList.FormattingEnabled = true;
            this.cbDevicesList.Location = new System.Drawing.Point(159, 20);
            this.cbDevicesList.Name = "cbDevicesList";
            this.cbDevicesList.Size = new System.Drawing.Size(250, 21);
            this.cbDevicesList.TabIndex = 2;
            this.cbDevicesList.SelectedIndexChanged += new System.EventHandler(this.cbDevicesList_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(44, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(109, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Устройство записи:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.recorderPlayerControl1);
            this.groupBox1.Location = new System.Drawing.Point(47, 47);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(362, 121);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Проверка оборудования";
            // 
            // recorderPlayerControl1
            // 
            this.recorderPlayerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.recorderPlayerControl1.Location = new System.Drawing.Point(3, 16);
            this.recorderPlayerControl1.Name = "recorderPlayerControl1";
            this.recorderPlayerControl1.Size = new System.Drawing.Size(356, 102);
            this.recorderPlayerControl1.TabIndex = 0;
            // 
            // btSaveAndBegin
            // 
            this.btSaveAndBegin.Location = new System.Drawing.Point(15, 189);
            this.btSaveAndBegin.Name = "btSaveAndBegin";
            this.btSaveAndBegin.Size = new System.Drawing.Size(244, 23);
            this.btSaveAndBegin.TabIndex = 5;
            this.btSaveAndBegin.Text = "Сохранить и начать потоковую запись";
            this.btSaveAndBegin.UseVisualStyleBackColor = true;
            this.btSaveAndBegin.Click += new System.EventHandler(this.btSaveAndBegin_Click);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(333, 189);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 6;
            this.btCancel.Text = "Отмена";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // pnlIndicator
            // 
            this.pnlIndicator.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlIndicator.Controls.Add(this.lblPositioner);
            this.pnlIndicator.Location = new System.Drawing.Point(12, 12);
            this.pnlIndicator.Name = "pnlIndicator";
            this.pnlIndicator.Size = new System.Drawing.Size(16, 128);
            this.pnlIndicator.TabIndex = 0;
            // 
            // lblPositioner
            // 
            this.lblPositioner.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.lblPositioner.Location = new System.Drawing.Point(0, 128);
            this.lblPositioner.Name = "lblPositioner";
            this.lblPositioner.Size = new System.Drawing.Size(16, 128);
            this.lblPositioner.TabIndex = 0;
            // 
            // llNewTestRecord
            // 
            this.llNewTestRecord.AutoSize = true;
            this.llNewTestRecord.Location = new System.Drawing.Point(47, 171);
            this.llNewTestRecord.Name = "llNewTestRecord";
            this.llNewTestRecord.Size = new System.Drawing.Size(127, 13);
            this.llNewTestRecord.TabIndex = 7;
            this.llNewTestRecord.TabStop = true;
            this.llNewTestRecord.Text = "Новая тестовая запись";
            this.llNewTestRecord.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llNewTestRecord_LinkClicked);
            // 
            // DeviceSelectorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 224);
            this.Controls.Add(this.llNewTestRecord);
            this.Controls.Add(this.pnlIndicator);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btSaveAndBegin);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbDevicesList);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DeviceSelectorDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Выбор устройства записи";
            this.groupBox1.ResumeLayout(false);
            this.pnlIndicator.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbDevicesList;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox1;
        private RecorderPlayerControl recorderPlayerControl1;
        private System.Windows.Forms.Button btSaveAndBegin;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Panel pnlIndicator;
        private System.Windows.Forms.Label lblPositioner;
        private System.Windows.Forms.LinkLabel llNewTestRecord;
    }
}
