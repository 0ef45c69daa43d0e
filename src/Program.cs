/*
 * Runs Form1 as the application's only window on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace eDrawingsX64Helper
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
