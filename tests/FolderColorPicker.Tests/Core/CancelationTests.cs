/*
 * Checks CancelationObject trees: a cancel request reaches every nested object, even one created
 * afterwards, but never its parent or siblings, and Finished is raised once however often
 * SetFinished is called. IsAllFinished turns true only when the object and every descendant have
 * called SetFinished.
 */
using System.Threading;
using Common.Core.Synchronization;
using Xunit;

namespace FolderColorPicker.Tests.Core
{
    public class CancelationTests
    {
        [Fact]
        public void CancelReachesNestedAndAllFinishedWaitsForEveryLevel()
        {
            var root = new CancelationObject();
            var child = root.CreateNested();
            var grandChild = child.CreateNested();
            var finished = new ManualResetEventSlim();
            root.Finished += co => finished.Set();

            root.RequestCancelation();
            Assert.True(child.IsCancelationRequested && grandChild.IsCancelationRequested);
            var late = root.CreateNested();
            Assert.True(late.IsCancelationRequested);

            root.SetFinished();
            Assert.True(root.WaitForFinished(1000));
            // The Finished event is awaited rather than assumed to have run inside SetFinished.
            Assert.True(finished.Wait(5000));
            Assert.True(root.IsFinished);
            // Finished itself, but its descendants are not yet.
            Assert.False(root.IsAllFinished);
            child.SetFinished();
            late.SetFinished();
            Assert.False(root.IsAllFinished);
            grandChild.SetFinished();
            Assert.True(root.IsAllFinished);
        }

        [Fact]
        public void CancelStaysBelowAndFinishedIsRaisedOnce()
        {
            var root = new CancelationObject();
            var left = root.CreateNested();
            var right = root.CreateNested();
            left.RequestCancelation();
            Assert.False(root.IsCancelationRequested || right.IsCancelationRequested);
            // Not finished, so this wait times out after 50 ms.
            Assert.False(right.WaitForFinished(50));

            int raised = 0;
            var first = new ManualResetEventSlim();
            right.Finished += co => { Interlocked.Increment(ref raised); first.Set(); };
            right.SetFinished();
            right.SetFinished();
            Assert.True(first.Wait(5000));
            // Leaves time for a second, unwanted raise to show up.
            Thread.Sleep(200);
            Assert.Equal(1, raised);
        }
    }
}
