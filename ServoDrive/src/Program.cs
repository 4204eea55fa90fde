using System;
using System.Windows.Forms;

namespace ServoDrive
{
    static class Program
    {
        /// <summary>
        /// Opens the main window; everything else starts from its menu.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
