using System;
using System.Windows.Forms;

namespace UITexMaker
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The main form runs on the single STA UI thread that Windows Forms needs.
            Application.Run(new UITexMaker());
        }
    }
}
