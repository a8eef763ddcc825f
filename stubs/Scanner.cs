// Stand-in for the terminal's barcode scanner, which is not here: each non-empty line on the
// program's standard input is one scan. It is compiled into KTCommon.
using System;
using System.Threading;
using System.Windows.Forms;

namespace KTCommon.Scanner
{
    public class Scanner
    {
        public delegate void OnScanCodeHandler(string barcode);

        public event OnScanCodeHandler OnScanCode;

        private readonly SynchronizationContext context;

        private volatile bool scanning;

        private volatile bool terminated;

        public Scanner()
        {
            // Scans are raised on the thread that built the scanner: the form's UI thread.
            this.context = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            Thread reader = new Thread(this.ReadInput);
            reader.IsBackground = true;
            reader.Start();
            this.Inited = true;
        }

        public bool Inited { get; private set; }

        public void StartScan()
        {
            this.scanning = !this.terminated;
        }

        public void StopScan()
        {
            this.scanning = false;
        }

        public void Terminate()
        {
            this.terminated = true;
            this.scanning = false;
        }

        private void ReadInput()
        {
            string line;
            while (!this.terminated && (line = Console.In.ReadLine()) != null)
            {
                string barcode = line.Trim();
                if (barcode.Length > 0 && this.scanning)
                {
                    this.context.Post(this.Raise, barcode);
                }
            }
        }

        private void Raise(object barcode)
        {
            if (this.scanning && this.OnScanCode != null)
            {
                this.OnScanCode((string)barcode);
            }
        }
    }
}
