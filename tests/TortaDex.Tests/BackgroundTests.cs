using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using MassTransit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using User.Services.Consumers;
using User.Services.Helpers;

namespace TortaDex.Tests;

public class BackgroundTests
{
    private sealed class Observer : IConsumeObserver
    {
        public readonly TaskCompletionSource<object> Consumed = new();

        public Task PreConsume<T>(ConsumeContext<T> context) where T : class => Task.CompletedTask;
        public Task PostConsume<T>(ConsumeContext<T> context) where T : class => Task.FromResult(Consumed.TrySetResult(context.Message));
        public Task ConsumeFault<T>(ConsumeContext<T> context, Exception exception) where T : class => Task.FromResult(Consumed.TrySetException(exception));
    }

    [Fact]
    public async Task The_bus_hands_play_pause_messages_to_their_consumer()
    {
        await using var app = TestApp.Start();
        var bus = app.Get<IBus>();
        var observer = new Observer();
        bus.ConnectConsumeObserver(observer);
        var messageType = typeof(PlayPauseConsumer).GetInterfaces().Single(p => p.IsGenericType).GetGenericArguments()[0];

        await bus.Publish(Activator.CreateInstance(messageType)!, messageType);

        Assert.IsType(messageType, await observer.Consumed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task Scan_reports_the_access_state_of_a_host_on_a_local_network()
    {
        await using var app = TestApp.Start();
        var address = NetworkInterface.GetAllNetworkInterfaces()
            .Where(p => p.SupportsMulticast && p.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211)
            .SelectMany(p => p.GetIPProperties().UnicastAddresses)
            .FirstOrDefault(p => p.Address.AddressFamily == AddressFamily.InterNetwork && p.PrefixLength == 24)?.Address.ToString();
        var scanner = app.Get<ScannerService>();

        if (address == null)
        {
            // No /24 network here: nothing is found.
            Assert.All(await scanner.Scan("0.0.0.0"), p => Assert.Empty(p.Hosts));
            return;
        }

        // A TV's web server that asks for digest authentication.
        var tv = WebApplication.Create();
        tv.Urls.Add($"http://{address}:80");
        tv.Run(context =>
        {
            context.Response.StatusCode = 401;
            context.Response.Headers.WWWAuthenticate = "Digest realm=\"tv\", nonce=\"1\"";
            return Task.CompletedTask;
        });
        await tv.StartAsync();
        try
        {
            var found = (await scanner.Scan(address)).ToDictionary(p => p.State, p => p.Hosts);
            Assert.Equal([address], found[HostScanState.DigestAuth]);
            Assert.Empty(found[HostScanState.Anonymous]);
        }
        finally
        {
            await tv.DisposeAsync();
        }
    }
}
