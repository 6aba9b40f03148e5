/*
 * A right-aligned label that shows the stream recording state as one line of text in a colour for
 * that state. It starts in the not-started look.
 */
using System.Drawing;
using System.Windows.Forms;
using Pribenix.MicroRecorder.Model;

namespace Pribenix.MicroRecorder.Controls
{
    /// <summary>
    /// Shows the state of the stream recording in one short line.
    /// </summary>
    public class StreamRecordState : Label
    {
        public StreamRecordState()
        {
            TextAlign = ContentAlignment.MiddleRight;
            SwitchStreamState(StreamState.None);
        }

        public void SwitchStreamState(StreamState state)
        {
            // Text and colour are always set together. StreamState.None, and any value not listed,
            // fall to the grey "not started" line.
            switch (state)
            {
                case StreamState.Recording:
                    Text = "Идёт потоковая запись";
                    // Red marks an ongoing recording, dark red a failure, and the normal text
                    // colour a stop.
                    ForeColor = Color.Red;
                    break;
                case StreamState.Stopped:
                    Text = "Потоковая запись остановлена";
                    ForeColor = SystemColors.ControlText;
                    break;
                case StreamState.Failed:
                    Text = "Ошибка потоковой записи";
                    ForeColor = Color.DarkRed;
                    break;
                default:
                    Text = "Потоковая запись не начата";
                    ForeColor = SystemColors.GrayText;
                    break;
            }
        }
    }
}
