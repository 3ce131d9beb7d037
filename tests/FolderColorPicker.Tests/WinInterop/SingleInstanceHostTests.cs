/*
 * Runs two single-instance hosts in one process. It checks that a second start with the same
 * instance id hands its arguments to the running first host and returns, and that after the first
 * ends a third start runs the application itself. TestHost derives the instance id, semaphore name
 * and channel from one random Id, so separate runs do not clash, and it records what each callback
 * received.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.WinInterop.Serialization;
using Xunit;

namespace FolderColorPicker.Tests.WinInterop
{
    public class SingleInstanceHostTests
    {
        class TestHost : SingleInstanceHostBase
        {
            /// <summary>
            /// Id must be set before Start, because InstanceId, SemaphoreName and
            /// CreateChannelConfig all derive from it; their setters ignore any assigned value.
            /// </summary>
            public string Id;
            public readonly ManualResetEventSlim Running = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Quit = new ManualResetEventSlim();
            public string[] ActivatedWith;
            public List<string> HandledAsSecond;

            public override string InstanceId { get { return Id; } set { } }
            public override string SemaphoreName { get { return Id + "Semaphore"; } set { } }
            public override string RestartArgument { get { return "/restart"; } }

            /// <summary>
            /// Signals Running, then blocks until Quit is set or 30 seconds pass, so the test
            /// decides when the instance ends.
            /// </summary>
            public override void RunApplication(List<string> args)
            {
                Running.Set();
                Quit.Wait(TimeSpan.FromSeconds(30));
            }

            public override void ActivateExistingInstance(string[] args)
            {
                ActivatedWith = args;
            }

            public override void HandleSecondInstance(List<string> args)
            {
                HandledAsSecond = args;
            }

            public override ChannelConfig CreateChannelConfig(int processId)
            {
                return new ChannelConfig { UserName = Id, ServiceAddr = "SingleInstanceService", Suffix = processId.ToString() };
            }
        }

        [Fact]
        public async Task SecondStartHandsItsArgumentsToTheRunningInstance()
        {
            var id = "FcpTest" + Guid.NewGuid().ToString("N");
            var first = new TestHost { Id = id, CmdOptions = InstanceMode.Service | InstanceMode.Restart };
            // Start blocks inside RunApplication, so it runs on the thread pool, and the test
            // waits for Running before starting the second host.
            var firstRun = Task.Run(() => first.Start(new[] { "first" }));
            Assert.True(first.Running.Wait(TimeSpan.FromSeconds(30)));

            var second = new TestHost { Id = id, CmdOptions = InstanceMode.Service | InstanceMode.Restart };
            // The second host is expected to return 0 without running the application, after
            // passing its arguments to the first host.
            Assert.Equal(0, second.Start(new[] { @"C:\Folder", "/c:Carrot" }));

            Assert.Equal(new[] { @"C:\Folder", "/c:Carrot" }, first.ActivatedWith);
            Assert.Equal(new[] { @"C:\Folder", "/c:Carrot" }, second.HandledAsSecond);
            Assert.False(second.Running.IsSet);
            // Ended only now: ending while the hand-over call is still being answered unregisters the
            // channel under it, and Mono then drops the reply.
            first.Quit.Set();
            Assert.Equal(0, await firstRun);

            // The ended instance gave the semaphore back, so the next start runs the application.
            var third = new TestHost { Id = id, CmdOptions = InstanceMode.Service };
            // Quit is set first, so RunApplication returns at once and Start can finish on this
            // thread.
            third.Quit.Set();
            Assert.Equal(0, third.Start(new string[0]));
            Assert.True(third.Running.IsSet);
        }
    }
}
