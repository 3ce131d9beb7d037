using System.Diagnostics;

namespace Common.ApplicationTasks
{
    /// <summary>
    /// An application that tells its product name and version (for analytics events and windows).
    /// </summary>
    public interface IUsesApplicationInfo
    {
        FileVersionInfo AppInfo { get; }
    }
}
