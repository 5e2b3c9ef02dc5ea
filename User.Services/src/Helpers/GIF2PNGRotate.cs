namespace User.Services.Helpers
{
    /// <summary>
    /// Direction of rotation.
    /// </summary>
    public enum GIF2PNGRotate
    {
        Clockwise,
        AntiClockwise,
    }
}
