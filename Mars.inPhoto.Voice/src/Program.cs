/*
 * Initializes logging and then runs TestForm as the main window on an STA thread with visual
 * styles enabled.
 */
using Mars.Common.Logging;
using System;
using System.Windows.Forms;

namespace Mars.inPhoto.Voice
{

    internal class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Log.Init("MainLog");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new TestForm());
        }
    }
}
