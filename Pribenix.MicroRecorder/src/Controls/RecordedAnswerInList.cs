using System;
using System.IO;
using System.Windows.Forms;

namespace Pribenix.MicroRecorder.Controls
{
    /// <summary>
    /// One entry of the recordings list, for one ".ogg" file given by its full path.
    /// </summary>
    public class RecordedAnswerInList : LinkLabel
    {
        public event Action<string> FileLinkClicked = s => { };

        public RecordedAnswerInList(string filePath)
        {
            // Names are laid out as MainForm builds them: "yyyy.MM.dd-SSSSSS-AAAA-" and then the
            // answer number, or "stream-HHmmss-HHmmss" for a renamed stream recording. A name
            // that does not fit throws, and the caller leaves that file out.
            var name = Path.GetFileNameWithoutExtension(filePath);
            var rest = name.Substring(23);
            Text = rest.StartsWith("stream")
                ? string.Format("{0} поток {1}-{2}", name.Substring(0, 10), Time(rest.Substring(7, 6)), Time(rest.Substring(14, 6)))
                : string.Format("Ответ участника №{0}", rest.Substring(0, 6));
            AutoSize = true;
            LinkClicked += (s, e) => FileLinkClicked(filePath);
        }

        static string Time(string hhmmss)
        {
            return string.Format("{0}:{1}:{2}", hhmmss.Substring(0, 2), hhmmss.Substring(2, 2), hhmmss.Substring(4, 2));
        }
    }
}
