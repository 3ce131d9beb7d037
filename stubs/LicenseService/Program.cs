// STAND-IN for the licensing web service; see LicenseServiceStandIn. It always refuses.
using System;
using System.Threading;

namespace LicenseService
{
    public static class Program
    {
        /// <summary>LicenseService.exe [port] (default 8765); runs until Ctrl+C.</summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            var service = new LicenseServiceStandIn();
            service.Start(port);
            Console.WriteLine("Licence service stand-in (always refuses) on http://127.0.0.1:" + service.Port + "/");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            service.Stop();
            return 0;
        }
    }
}
