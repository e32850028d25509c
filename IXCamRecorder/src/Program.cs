using System;
using System.Windows.Forms;

namespace IX_Cam_Recorder
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // RecorderUI is the main form; closing it or calling Application.Exit ends the app.
            Application.Run(new RecorderUI());
        }
    }
}
