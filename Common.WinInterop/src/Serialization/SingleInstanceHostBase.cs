using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;

namespace Common.WinInterop.Serialization
{
    /// <summary>
    /// Runs an application once per session. The first start takes the named semaphore and runs
    /// RunApplication; with InstanceMode.Service it also publishes itself over a .NET Remoting IPC
    /// channel named by CreateChannelConfig(its process id). A later start hands its arguments to the
    /// running instance's ActivateExistingInstance, calls HandleSecondInstance and exits. With
    /// InstanceMode.Restart, a later start given the RestartArgument ends the running instance and
    /// runs in its place.
    /// </summary>
    public abstract class SingleInstanceHostBase
    {
        private static readonly TimeSpan HandOverTimeout = TimeSpan.FromSeconds(10);

        private InstanceMode cmdOptions;

        public InstanceMode CmdOptions { get { return cmdOptions; } set { cmdOptions = value; } }

        /// <summary>
        /// Names this host's remoting channels inside the process.
        /// </summary>
        public abstract string InstanceId { get; set; }

        /// <summary>
        /// The named semaphore held by the running instance.
        /// </summary>
        public abstract string SemaphoreName { get; set; }

        public abstract string RestartArgument { get; }

        public abstract void RunApplication(List<string> args);

        /// <summary>
        /// Called in the running instance, on a remoting thread, with a later start's arguments.
        /// </summary>
        public abstract void ActivateExistingInstance(string[] args);

        /// <summary>
        /// Called in a later start that found the application running, before it exits.
        /// </summary>
        public virtual void HandleSecondInstance(List<string> args)
        {
        }

        public abstract ChannelConfig CreateChannelConfig(int processId);

        /// <summary>
        /// Returns 0 when the application ran or the arguments were handed over, 1 when the running
        /// instance could not be reached or replaced.
        /// </summary>
        public int Start(string[] args)
        {
            var argList = new List<string>(args ?? new string[0]);
            var semaphore = new Semaphore(1, 1, SemaphoreName);
            try
            {
                if (!semaphore.WaitOne(0))
                {
                    if ((CmdOptions & InstanceMode.Restart) == 0 || !argList.Contains(RestartArgument))
                        return HandOver(argList) ? 0 : 1;

                    // Our handle would keep the ended instance's taken semaphore alive.
                    semaphore.Close();
                    semaphore = null;
                    if (!EndRunningInstance())
                        return 1;

                    semaphore = new Semaphore(1, 1, SemaphoreName);
                    if (!semaphore.WaitOne(HandOverTimeout))
                        return 1;
                }

                try
                {
                    Run(argList);
                }
                finally
                {
                    semaphore.Release();
                }
                return 0;
            }
            finally
            {
                if (semaphore != null)
                    semaphore.Close();
            }
        }

        private void Run(List<string> args)
        {
            if ((CmdOptions & InstanceMode.Service) == 0)
            {
                RunApplication(args);
                return;
            }

            var config = CreateChannelConfig(Process.GetCurrentProcess().Id);
            var channel = new IpcServerChannel(InstanceId, config.PortName);
            ChannelServices.RegisterChannel(channel, false);
            var service = new InstanceService(this);
            RemotingServices.Marshal(service, config.ServiceAddr);
            try
            {
                RunApplication(args);
            }
            finally
            {
                RemotingServices.Disconnect(service);
                ChannelServices.UnregisterChannel(channel);
            }
        }

        private bool HandOver(List<string> args)
        {
            if ((CmdOptions & InstanceMode.Service) != 0 && !CallRunningInstance(service => service.Activate(args.ToArray())))
                return false;

            HandleSecondInstance(args);
            return true;
        }

        private bool EndRunningInstance()
        {
            int processId = 0;
            if ((CmdOptions & InstanceMode.Service) == 0 || !CallRunningInstance(service => processId = service.ProcessId))
                return false;

            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    process.Kill();
                    return process.WaitForExit((int)HandOverTimeout.TotalMilliseconds);
                }
            }
            catch (ArgumentException) { return true; }           // no longer running
            catch (InvalidOperationException) { return true; }   // exited meanwhile
            catch (Win32Exception) { return false; }
        }

        /// <summary>
        /// Tries the channel of every process with this program's name (the running instance may
        /// still be registering its channel) until one answers or the timeout passes.
        /// </summary>
        private bool CallRunningInstance(Action<InstanceService> call)
        {
            var channel = new IpcClientChannel(new Hashtable { { "name", InstanceId + ".client" } }, null);
            ChannelServices.RegisterChannel(channel, false);
            try
            {
                var deadline = DateTime.UtcNow + HandOverTimeout;
                do
                {
                    var current = Process.GetCurrentProcess();
                    var processIds = Process.GetProcessesByName(current.ProcessName).Select(p => p.Id)
                        .Where(id => id != current.Id).Concat(new[] { current.Id });
                    foreach (var processId in processIds)
                    {
                        var config = CreateChannelConfig(processId);
                        try
                        {
                            call((InstanceService)Activator.GetObject(typeof(InstanceService), config.Url));
                            return true;
                        }
                        catch (RemotingException) { /* nothing serves there */ }
                        catch (Exception) { return false; }
                    }
                    Thread.Sleep(200);
                }
                while (DateTime.UtcNow < deadline);
                return false;
            }
            finally
            {
                ChannelServices.UnregisterChannel(channel);
            }
        }

        /// <summary>
        /// The remoting object a running instance publishes; it lives as long as the instance.
        /// </summary>
        internal sealed class InstanceService : MarshalByRefObject
        {
            private readonly SingleInstanceHostBase host;

            public InstanceService(SingleInstanceHostBase host)
            {
                this.host = host;
            }

            public int ProcessId { get { return Process.GetCurrentProcess().Id; } }

            public void Activate(string[] args)
            {
                host.ActivateExistingInstance(args);
            }

            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
