/*
 * Checks a per-machine license before starting. A SHA-512 hash of the first motherboard serial and
 * the first BIOS version must match a byte array stored under the current user's registry. If it
 * does not, an error box is shown and Main returns without launching. Unless USERDOMAIN equals a
 * fixed value, Serilog is configured from settings and an init helper runs. BuildAvaloniaApp
 * builds an ASP.NET Core host with Kestrel and Serilog, starts it only after Avalonia setup, and
 * then publishes its services through the static ServiceProvider.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Logging;
using Avalonia.Skia;
using Common;
using Hardware.Info;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Shared.Services;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using WebHost;
using WebHost.Helpers;

namespace TortaDex;

internal sealed class Program
{
    /// <summary>
    /// Null until Avalonia's AfterSetup callback has started the web host, so code that reads it
    /// earlier sees no services.
    /// </summary>
    internal static IServiceProvider ServiceProvider;

    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
            var hInfo = new HardwareInfo();
            hInfo.RefreshMotherboardList();
            hInfo.RefreshBIOSList();
            // The fingerprint takes the form "serial/version", with "-" when no BIOS entry exists,
            // for example "ABC123/-".
            var fingerprint = hInfo.MotherboardList.First().SerialNumber + "/" + (hInfo.BiosList.FirstOrDefault()?.Version ?? "-");

            // The stored registry value must equal these 64 hash bytes exactly, byte for byte.
            var bytes = SHA512.HashData(Encoding.UTF8.GetBytes(fingerprint)); 
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion", true))
            {
                try
                {
                    var res = key.GetValue("ControlPlayer");
                    // A missing value, or a value of any non-binary registry type, counts as no
                    // license.
                    if (res is not byte[] value)
                    {
                        Interops.MessageBox(nint.Zero, "No license found [1]", "GardeRia", (int)Interops.MsgBox.OKOnly | (int)Interops.MsgBox.IconError);
                        return;
                    }
                    else if (!bytes.SequenceEqual(value))
                    {
                        Interops.MessageBox(nint.Zero, "No license found [2]", "GardeRia", (int)Interops.MsgBox.OKOnly | (int)Interops.MsgBox.IconError);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception raised while opening or reading the value shows its message
                    // and also stops startup.
                    Interops.MessageBox(nint.Zero, ex.Message, "ProtectPWZ", (int)Interops.MsgBox.OKOnly | (int)Interops.MsgBox.IconError);
                    return;
                }
            }

            if (Environment.GetEnvironmentVariable("USERDOMAIN") != "IXRELOR")
            {
                // These settings are built separately from the host's configuration, so this
                // Log.Logger is set up independently of the host's Serilog pipeline.
                var configuration = new ConfigurationBuilder().ConfigureSettings().Build();
                ConfigGeneral config = configuration.Get<ConfigGeneral>();
                Log.Logger = new LoggerConfiguration()
                    .ReadFrom.Configuration(configuration)
                    .MinimumLevel.Debug()
                    .CreateLogger();

                Log.Logger.Information("System info: {0}", new SystemInfo().DeviceFingerprint);
                TortaDex.Helpers.Init.Prepare(config, Log.Logger);
            }

        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
    {
        // Registers the legacy code pages so that Encoding.GetEncoding can resolve them for the
        // rest of the process.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var host = Host.CreateDefaultBuilder()
            .UseSerilog((context, services, config) =>
            {
                config
                    .ReadFrom.Configuration(context.Configuration)
                    .ReadFrom.Services(services)
                    .Enrich.FromLogContext()
                    .Enrich.With(new SourceContextEnricher());
            })
            .ConfigureWebHostDefaults(webBuilder =>
            {
                var configuration = new ConfigurationBuilder().ConfigureSettings().Build();
                webBuilder.UseConfiguration(configuration);
                webBuilder.ConfigureAppConfiguration(a => a.ConfigureSettings());
                // Startup receives the same configuration instance that was passed to
                // UseConfiguration.
                webBuilder.UseStartup<Startup>(_ => new Startup(configuration));
                webBuilder.ConfigureServices(s =>
                {
                    s.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(o =>
                    {
                        // Caps each multipart form body at int.MaxValue, which is 2,147,483,647
                        // bytes.
                        o.MultipartBodyLengthLimit = int.MaxValue;
                    });
                });
                webBuilder.ConfigureKestrel(c =>
                {
                    // 32 × 1000 × 1000 × 1000 allows 32,000,000,000 bytes per request body. The
                    // request buffer below is 10,000,000 bytes.
                    c.Limits.MaxRequestBodySize = 32L * 1000 * 1000 * 1000;
                    c.Limits.MaxRequestBufferSize = 10L * 1000 * 1000;
                    c.AddServerHeader = false;
                });
            })
            .Build();

        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace(LogEventLevel.Warning)
            .AfterSetup(_ =>
            {
                // The host starts only once Avalonia setup has finished, so web requests are
                // served after the UI framework is ready.
                host.Start();
                ServiceProvider = host.Services;
            });
    }
}
