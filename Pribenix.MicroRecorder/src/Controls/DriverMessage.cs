/*
 * Builds a fixed-size dialog, centred on its parent, with a message label filling the form above
 * an OK button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pribenix.MicroRecorder.Controls
{
    /// <summary>
    /// Tells the operator that the recording device was lost and the stream recording stopped.
    /// </summary>
    public class DriverMessage : Form
    {
        public DriverMessage()
        {
            var text = new Label
            {
                Text = "Устройство записи отключено.\nПотоковая запись остановлена, записанное сохранено.\nПроверьте подключение микрофона.",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
            };
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // DialogResult closes the form when it is shown with ShowDialog; this handler also
            // closes it when it is shown without one.
            ok.Click += (s, e) => Close();
            // The label is added before the button, so the button is docked first and the filled
            // label gets only the space left above it.
            Controls.Add(text);
            Controls.Add(ok);
            AcceptButton = ok;
            ClientSize = new Size(360, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Внимание!";
        }
    }
}
