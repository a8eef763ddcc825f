/*
 * Runs StoringForm as the main window on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace Storing
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new StoringForm());
        }
    }
}
