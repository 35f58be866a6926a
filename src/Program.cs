/*
 * Runs MainForm as the main window of a single-threaded Forms application.
 */
using System;
using System.Windows.Forms;

namespace PELSAVEL.TopCoins
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
