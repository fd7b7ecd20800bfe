/*
 * Starts the Windows Forms message loop with a settings form from the parameterless constructor.
 */
using System;
using System.Windows.Forms;

namespace AuditorNetFormApp
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new AuditorSettingsForm());
        }
    }
}
