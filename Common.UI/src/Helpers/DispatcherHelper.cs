/*
 * Runs pending dispatcher work synchronously by pushing a nested frame that ends once a
 * Background-priority callback fires.
 */
using System;
using System.Windows.Threading;

namespace Common.Helpers
{
    public sealed class DispatcherHelper
    {
        #region Constructors
        public DispatcherHelper()
        {
        }
        #endregion

        #region Methods
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();

            // Input and render items outrank Background, so they are processed before ExitFrame
            // lets PushFrame return.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ExitFrame));

            Dispatcher.PushFrame(frame);

            return;

            void ExitFrame()
            {
                frame.Continue = false;
            }
        }
        #endregion
    }
}
