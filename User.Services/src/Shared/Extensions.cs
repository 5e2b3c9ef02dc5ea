namespace Shared;

public static class Extensions
{
    /// <summary>
    /// The innermost exception, whose message names the real cause.
    /// </summary>
    public static Exception Flatten(this Exception ex)
    {
        while (ex.InnerException != null) ex = ex.InnerException;
        return ex;
    }

    /// <summary>
    /// A Quartz identity derived from a key, e.g. "Job" with "trigger" gives "Job.trigger".
    /// </summary>
    public static string AsKey(this string key, string suffix) => $"{key}.{suffix}";
}
