using System.Threading;
namespace Common.Core.Synchronization
{
    /// <summary>
    /// A flag that blocks the threads calling WaitForResumeIfPause while it is set.
    /// </summary>
    public class PauseObject
    {
        private readonly ManualResetEvent resumed = new ManualResetEvent(true);
        private volatile bool pause;

        public bool Pause
        {
            get { return pause; }
            set
            {
                pause = value;
                if (value) resumed.Reset(); else resumed.Set();
            }
        }

        public void WaitForResumeIfPause()
        {
            resumed.WaitOne();
        }
    }
}
