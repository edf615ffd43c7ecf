/*
 * Runs the WinForms message loop with the main form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace TKTest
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
