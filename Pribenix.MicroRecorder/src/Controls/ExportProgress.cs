using System.Windows.Forms;
using Pribenix.MicroRecorder.Extensions;

namespace Pribenix.MicroRecorder.Controls
{
    /// <summary>
    /// Shows how many of the exported files are copied; one step a file.
    /// </summary>
    public class ExportProgress : Form
    {
        readonly ProgressBar _progress;

        public ExportProgress(int filesCount)
        {
            _progress = new ProgressBar { Dock = DockStyle.Fill, Maximum = filesCount, Step = 1 };
            Controls.Add(_progress);
            ClientSize = new System.Drawing.Size(300, 24);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Экспорт файлов";
        }

        /// <summary>
        /// Advances one step; safe to call from the copying thread.
        /// </summary>
        public void InvokeIncrement()
        {
            this.DoInvoke(() => _progress.PerformStep());
        }
    }
}
