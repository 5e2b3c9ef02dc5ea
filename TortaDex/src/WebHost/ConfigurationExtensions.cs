using Common;
using Microsoft.Extensions.Configuration;

namespace WebHost.Helpers;

public static class ConfigurationExtensions
{
    /// <summary>
    /// appsettings.json beside the executable, then environment variables, which override it.
    /// </summary>
    public static IConfigurationBuilder ConfigureSettings(this IConfigurationBuilder builder) =>
        builder.SetBasePath(Consts.Location).AddJsonFile("appsettings.json").AddEnvironmentVariables();
}
