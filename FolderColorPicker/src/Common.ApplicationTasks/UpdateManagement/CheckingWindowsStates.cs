namespace Common.ApplicationTasks.UpdateManagement
{
    /// <summary>
    /// The five views of UpdateWindow.
    /// </summary>
    public enum CheckingWindowsStates
    {
        CheckingForUpdate,
        NeedUpdate,
        NoUpdate,
        Downloading,
        ErrorOccurred
    }
}
