using System;
using System.Threading;

namespace StoringServer
{
    static class Program
    {
        /// <summary>
        /// Serves until killed, on the prefix given or on http://localhost:5080/.
        /// </summary>
        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:5080/";
            new Server(prefix).Start();
            Console.WriteLine("StoringServer: " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
