namespace Common.Messages
{
    /// <summary>
    /// Message carrying play or pause state for a category.
    /// </summary>
    public class PlayPauseMessage
    {
        public string Category { get; set; }
        public bool State { get; set; }
        public bool From { get; set; }
    }
}
