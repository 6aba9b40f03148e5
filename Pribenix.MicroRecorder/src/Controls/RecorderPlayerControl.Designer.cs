namespace Pribenix.MicroRecorder.Controls {
    partial class RecorderPlayerControl {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Disposing while recording finishes and keeps the recording.
                CloseAndFreeRecources();
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.pnlWaveform = new Pribenix.MicroRecorder.Controls.RealUpdatePanel();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.lblTime = new System.Windows.Forms.Label();
            this.btPlay = new System.Windows.Forms.Button();
            this.btRecord = new System.Windows.Forms.Button();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlWaveform
            // 
            this.pnlWaveform.BackColor = System.Drawing.Color.Black;
            this.pnlWaveform.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlWaveform.Location = new System.Drawing.Point(0, 0);
            this.pnlWaveform.Name = "pnlWaveform";
            this.pnlWaveform.Size = new System.Drawing.Size(356, 73);
            this.pnlWaveform.TabIndex = 0;
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.lblTime);
            this.pnlButtons.Controls.Add(this.btPlay);
            this.pnlButtons.Controls.Add(this.btRecord);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 73);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(356, 29);
            this.pnlButtons.TabIndex = 1;
            // 
            // lblTime
            // 
            this.lblTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTime.Location = new System.Drawing.Point(286, 8);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(67, 13);
            this.lblTime.TabIndex = 2;
            this.lblTime.Text = "00:00";
            this.lblTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btPlay
            // 
            this.btPlay.Location = new System.Drawing.Point(84, 3);
            this.btPlay.Name = "btPlay";
            this.btPlay.Size = new System.Drawing.Size(100, 23);
            this.btPlay.TabIndex = 1;
            this.btPlay.Text = "Воспроизвести";
            this.btPlay.UseVisualStyleBackColor = true;
            this.btPlay.Click += new System.EventHandler(this.btPlay_Click);
            // 
            // btRecord
            // 
            this.btRecord.Location = new System.Drawing.Point(3, 3);
            this.btRecord.Name = "btRecord";
            this.btRecord.Size = new System.Drawing.Size(75, 23);
            this.btRecord.TabIndex = 0;
            this.btRecord.Text = "Запись";
            this.btRecord.UseVisualStyleBackColor = true;
            this.btRecord.Click += new System.EventHandler(this.btRecord_Click);
            // 
            // timer
            // 
            this.timer.Interval = 200;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // RecorderPlayerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlWaveform);
            this.Controls.Add(this.pnlButtons);
            this.Name = "RecorderPlayerControl";
            this.Size = new System.Drawing.Size(356, 102);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private RealUpdatePanel pnlWaveform;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Label lblTime;
        private System.Windows.Forms.Button btPlay;
        private System.Windows.Forms.Button btRecord;
        private System.Windows.Forms.Timer timer;
    }
}
