namespace FolderColorPicker
{
    /// <summary>Where the share prompt was opened from (sent as the tracked event's label).</summary>
    public enum TweetSource
    {
        Start
    }
}
