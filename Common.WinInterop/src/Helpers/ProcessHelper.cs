using System.Diagnostics;

namespace Common.WinInterop.Helpers
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Opens the link with the shell (the default browser for http links). Returns whether it
        /// started; never throws.
        /// </summary>
        public static bool SafeStartBrowserLink(string link)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(link))
                    return false;

                using (Process.Start(new ProcessStartInfo(link) { UseShellExecute = true }))
                {
                }
                return true;
            }
            catch { return false; }
        }
    }
}
