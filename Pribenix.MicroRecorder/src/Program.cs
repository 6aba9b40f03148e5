using System;
using System.IO;
using System.Windows.Forms;

namespace Pribenix.MicroRecorder
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The recorders and the list of recordings use the Recordings folder beside the
            // program.
            Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Recordings"));
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
