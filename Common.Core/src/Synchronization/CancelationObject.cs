/*
 * Tracks a cancellation request and a finished state for a unit of work, with nested objects for
 * sub-tasks. A parent and all objects created from it through CreateNested share one lock,
 * cancellation flows from parent to nested objects, and IsAllFinished checks the whole tree.
 * SetFinished signals an event that WaitForFinished blocks on and raises Finished on a background
 * thread.
 */
using System.Threading;
using System.Collections.Generic;
using System;

namespace Common.Core.Synchronization
{
    public class CancelationObject
    {
        object syncRoot = new object();

        bool isCancelationRequested = false;
        public bool IsCancelationRequested { get { lock (syncRoot) return isCancelationRequested; } }
        public void RequestCancelation()
        {
            lock (syncRoot)
            {
                isCancelationRequested = true;
                for (int i = 0; i < nestedCancelationObjects.Count; i++)
                    nestedCancelationObjects[i].RequestCancelation();
            }
        }

        bool isFinished = false;
        public bool IsFinished { get { lock (syncRoot) return isFinished; } }
        public bool IsAllFinished { get { lock (syncRoot) return (isFinished && nestedCancelationObjects.TrueForAll((co) => { return co.IsAllFinished; })); } }

        public void SetFinished()
        {
            lock (syncRoot)
            {
                // Only the first call signals and raises Finished; repeated calls do nothing.
                if (!isFinished)
                {
                    isFinished = true;
                    finished.Set();
                    RaiseFinishedAsync();
                }
            }
        }

        /// <summary>
        /// Manual reset keeps it signalled, so a WaitForFinished that starts after SetFinished
        /// returns at once; it tracks this object only, not nested ones.
        /// </summary>
        ManualResetEvent finished = new ManualResetEvent(false);

        public void WaitForFinished()
        {
            finished.WaitOne();
        }
        public bool WaitForFinished(int millisecondsTimeout)
        {
            return finished.WaitOne(millisecondsTimeout, false);
        }
        public bool WaitForFinished(TimeSpan timeout)
        {
            return finished.WaitOne(timeout, false);
        }

        List<CancelationObject> nestedCancelationObjects = new List<CancelationObject>();

        public CancelationObject CreateNested()
        {
            lock (syncRoot)
            {
                var result = new CancelationObject();
                // The shared lock makes the whole tree use one monitor, so the recursive
                // RequestCancelation re-enters it instead of taking further locks.
                result.syncRoot = this.syncRoot;
                // A nested object created after cancellation starts out already cancelled.
                result.isCancelationRequested = this.isCancelationRequested;
                nestedCancelationObjects.Add(result);
                return result;
            }
        }


        public event Action<CancelationObject> Finished;
        void RaiseFinished()
        {
            var d = Finished;
            if (d != null)
                d(this);
        }
        /// <summary>
        /// Handlers run on a new background thread, so they are not called while SetFinished holds
        /// the shared lock and may run after it returns.
        /// </summary>
        void RaiseFinishedAsync()
        {
            new System.Threading.Thread(RaiseFinished) { IsBackground = true }.Start();
        }
    }
}
