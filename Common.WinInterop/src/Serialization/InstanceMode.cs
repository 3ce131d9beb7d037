using System;

namespace Common.WinInterop.Serialization
{
    [Flags]
    public enum InstanceMode
    {
        None = 0,
        /// <summary>
        /// The running instance serves a remoting endpoint, so a later start hands its arguments over
        /// to it; without it a later start just exits.
        /// </summary>
        Service = 1,
        /// <summary>
        /// A start given the RestartArgument ends the running instance and runs in its place.
        /// </summary>
        Restart = 2
    }
}
