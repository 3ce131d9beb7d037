/*
 * Program entry point for single-instance hosting: Main sets service and restart modes and passes
 * the arguments to the base Start. The overrides supply fixed instance names, start App and build
 * a per-process channel identity.
 */
using System;
using System.Windows;
using Common.WinInterop.Serialization;
using FolderColorPicker;

namespace ColorPalette
{
    internal sealed class SingleInstanceHost : SingleInstanceHostBase
    {

        [STAThread]
        public static Int32 Main(String[] args)
        {
            var p = new SingleInstanceHost {CmdOptions = InstanceMode.Service|InstanceMode.Restart};
          
            return p.Start(args);
        }

        public override string InstanceId
        {
            get { return "FolderColorizer2"; }
            // Both identifiers are fixed; assigning either throws NotSupportedException.
            set { throw new NotSupportedException("Can't set program Id."); }
        }

        public override string SemaphoreName
        {
            get { return "FolderColorizer2Semaphore"; }
            set { throw new NotSupportedException("Can't set semaphore name."); }
        }

        public override string RestartArgument
        {
            get
            {
                return "/restart";
            }
        }

        public override void RunApplication(System.Collections.Generic.List<string> args)
        {
            // Application.Current must already hold an App, or InitializeComponent throws on the
            // null cast result.
            var app = (App)Application.Current;
            app.InitializeComponent();
            app.DispatcherUnhandledException += app_DispatcherUnhandledException;
            app.Run();
        }

        /// <summary>
        /// Leaves Handled unset, so unhandled UI exceptions still end the app.
        /// </summary>
        void app_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
        }

        public override void ActivateExistingInstance(string[] args)
        {
            // Posted asynchronously; the arguments are ignored.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {                          
                var result = LicenseBootstrap.Start();                            
            }));
        }

        public override void HandleSecondInstance(System.Collections.Generic.List<string> args)
        {
        }

        public override ChannelConfig CreateChannelConfig(int processId)
        {
            return new AppIdentity 
            {
                UserName = ChannelConfig.RemotingServiceName,
                ServiceAddr = "SingleInstanceService",
                Suffix = processId.ToString()
            };
        }
    }
}
