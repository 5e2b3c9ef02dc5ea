/*
 * Hosts the playback window that plays a playlist of local files, camera streams and web links,
 * and reports what is playing to a state repository. Control_OnLoaded resolves services and
 * creates the LibVLC player, a 200 ms timer, an overlay window that sits on top of this one, and a
 * QR window for the local IP address. It then starts the first item. Every later change goes
 * through onNext, which runs on the UI thread and sends the item either to the VLC video view or
 * to the embedded web page. The next item is requested when media ends, when the page reports an
 * end or an error, from window keys, from global hotkeys caught in the window procedure, and from
 * the IMainWindowHost methods.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Common;
using LibVLCSharp.Shared;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TortaDex.ViewModels;
using QRCoder;
using User.Interfaces;
using User.Interfaces.Models;

namespace TortaDex.Views;

public partial class MainWindow : Window, IMainWindowHost
{
    /// <summary>
    /// Holds the hotkey IDs registered with Windows, so the hook callback can ignore hotkeys it
    /// does not own and unregisterHotKeys knows what to release.
    /// </summary>
    private static readonly List<int> HOOK_IDS = new();

    /// <summary>
    /// Playlist items cached by ID and shared by every instance. Access goes only through
    /// getItemFromCache, which locks the dictionary.
    /// </summary>
    private static readonly Dictionary<string, SPlaylistItem> durations = new();
    private nint? _windowHandle;
    private const int WM_HOTKEY_MESSAGE = 0x0312;
    /// <summary>
    /// First hotkey ID. Each key in Consts.BTN_HOOKs gets the next ID, so three keys use HK_ID,
    /// HK_ID+1 and HK_ID+2.
    /// </summary>
    private const int HK_ID = 0x2328;
    private MediaPlayer? mediaPlayer;

    private IPlaylistService playlistService;
    private IPlaylistRepository playlistRepository;
    private IScreenStateRepository screenStateRepository;
    private ILogger logger;
    private readonly LibVLC libVLC = new();
    private readonly DispatcherTimer dispatcherTimer = new() { Interval = TimeSpan.FromMilliseconds(200) };
    private OverlayWindow? overlayWindow = null;
    private ConfigGeneral config;
    /// <summary>
    /// Counts timer ticks so the screen state is sent on one tick in five, about once per second at
    /// the 200 ms interval.
    /// </summary>
    private int dispatcherTimerCounter;

    public MainWindowViewModel viewModel => (MainWindowViewModel)DataContext!;

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool RegisterHotKey(nint hWnd, int id, uint fsModifiers, uint vk);

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool UnregisterHotKey(nint hWnd, int id);

    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Does nothing in the designer, because the service provider and native players are not
    /// available there.
    /// </summary>
    private void Control_OnLoaded(object? sender, RoutedEventArgs e)
    {
        if (Avalonia.Controls.Design.IsDesignMode)
        { return; }

        playlistService = Program.ServiceProvider.GetRequiredService<IPlaylistService>();
        playlistRepository = Program.ServiceProvider.GetRequiredService<IPlaylistRepository>();
        config = Program.ServiceProvider.GetRequiredService<ConfigGeneral>();
        screenStateRepository = Program.ServiceProvider.GetRequiredService<IScreenStateRepository>();
        logger = Program.ServiceProvider.GetRequiredService<ILogger<MainWindow>>();

        //Media Player
        {
            // Forwards LibVLC log lines to the app logger at the matching level. Levels not listed
            // here are dropped.
            libVLC.Log += (o, args) =>
            {
                switch (args.Level)
                {
                    case LibVLCSharp.Shared.LogLevel.Debug:
                        logger.LogDebug("[{0}] {1}", args.Module, args.Message);
                        break;

                    case LibVLCSharp.Shared.LogLevel.Notice:
                        logger.LogInformation("[{0}] {1}", args.Module, args.Message);
                        break;

                    case LibVLCSharp.Shared.LogLevel.Warning:
                        logger.LogWarning("[{0}] {1}", args.Module, args.Message);
                        break;

                    case LibVLCSharp.Shared.LogLevel.Error:
                        logger.LogError("[{0}] {1}", args.Module, args.Message);
                        break;
                }
            };

            // Core.Initialize loads the native VLC libraries and must run before the MediaPlayer
            // is built on the next line.
            Core.Initialize();
            videoView.MediaPlayer = mediaPlayer = new MediaPlayer(libVLC);
            mediaPlayer.EndReached += onEndReached;
            mediaPlayer.Volume = 100;

            //timer
            dispatcherTimer.Tick += control_TimerTick;
            dispatcherTimer.Start();
        }
        {
            // The overlay is a separate window placed at this window's position and size.
            // Control_OnSizeChanged and WindowBase_OnPositionChanged keep it aligned afterwards.
            overlayWindow = new OverlayWindow
            {
                DataContext = new OverlayViewModel(),
                Position = Position,
                Width = Width,
                Height = Height
            };
            overlayWindow.Show();
        }

        // web view
        {
            webView.WebMessageReceived += webViewMessageReceived;
        }

        // Search for local network
        if (NetworkInterface.GetIsNetworkAvailable())
        {
            // Keeps only running Ethernet or Wi-Fi adapters with IPv4, and takes the first IPv4
            // unicast address of each. DHCP-assigned addresses are sorted first, so they win over
            // static or link-local ones.
            var ip = NetworkInterface.GetAllNetworkInterfaces()
                .Where(p => p.OperationalStatus == OperationalStatus.Up)
                .Where(p => (p.NetworkInterfaceType == NetworkInterfaceType.Ethernet || p.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                .Where(p => p.Supports(NetworkInterfaceComponent.IPv4))
                .Select(p => p.GetIPProperties().UnicastAddresses.FirstOrDefault(c => c.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
                .Where(p => p != null)
                .OrderByDescending(p => p!.PrefixOrigin == PrefixOrigin.Dhcp)
                .ToArray();
            logger.LogInformation("Founded interfaces: {0}", string.Join(",", ip.Select(p => p!.Address)));
            // Stays null when no suitable address is found, and then no QR window is shown.
            ShowQR.CurrentIP = ip.FirstOrDefault()?.Address?.ToString();

            if (ShowQR.CurrentIP is not null)
            {
                var qr = new ShowQR()
                {
                    DataContext = new ShowQRViewModel()
                    {
                        QRSource = new Bitmap(new MemoryStream(
                            PngByteQRCodeHelper.GetQRCode(
                                $"http://{ShowQR.CurrentIP}",
                                QRCodeGenerator.ECCLevel.Q,
                                50,
                                true
                            )
                        ))
                    }
                };
                qr.Show();
            }
        }

        {
            ((OverlayViewModel)overlayWindow.DataContext)!.IPAddress =
                $"IP Address: {(!string.IsNullOrEmpty(ShowQR.CurrentIP) ? ShowQR.CurrentIP : "Unknown")}";
        }

        // Starts playback from the item after the current one, or shows the empty placeholder
        // video when the playlist gives nothing.
        SPlaylistItem? item = playlistService.GetNext(viewModel.Current);
        if (item != null)
        { onNext(item: item); }
        else
        { onNextStub(); }
        registerGlobalHotKeys();
    }

    private void Control_OnUnloaded(object? sender, RoutedEventArgs e)
    {
        unregisterHotKeys();
    }

    /// <summary>
    /// Looks an item up by ID and queries the playlist service only on a cache miss. Null results
    /// are not cached, so an unknown ID is queried again on every call.
    /// </summary>
    private SPlaylistItem? getItemFromCache(string id)
    {
        lock (durations)
        {
            if (durations.TryGetValue(id, out SPlaylistItem? item))
            {
                return item;
            }

            item = playlistService.Get(id);
            if (item != null)
            {
                durations.Add(id, item);
            }

            return item;
        }
    }

    /// <summary>
    /// Runs every 200 ms. It works out whether media is playing, the position and the length in
    /// seconds, then reports them to the repository and the overlay.
    /// </summary>
    private async void control_TimerTick(object? sender, EventArgs e)
    {
        // Reads Current through the UI dispatcher, because the view model is bound to the UI.
        string? current = await Dispatcher.UIThread.InvokeAsync(() => viewModel.Current);

        bool isPlaying = mediaPlayer.IsPlaying && !string.IsNullOrWhiteSpace(current);
        double? length = null;
        double position = 0;
        if (!string.IsNullOrWhiteSpace(current))
        {
            // Camera items take their length from Duration in minutes. Duration 2 gives 120 s, and
            // a player position fraction of 0.5 gives 60 s.
            if (getItemFromCache(current)?.IsCamera == true)
            {
                SPlaylistItem? item = getItemFromCache(current);
                if (item is not null)
                {
                    double l = item.Duration * 60;
                    if (l > 0)
                    {
                        length = l;
                    }

                    // With no positive length the product is null and the position falls back to
                    // 0.
                    position = mediaPlayer.Position * length ?? 0;
                }
            }
            else if (current.StartsWith("https://") || current.StartsWith("http://"))
            {
                SPlaylistItem? item = getItemFromCache(current);
                if (item is not null)
                {
                    double l = item.Duration * 60;
                    if (l > 0)
                    {
                        length = l;
                    }
                }
            }
            else
            {
                // For local files LibVLC reports Length in milliseconds, so 90000 becomes 90 s.
                // Position is a fraction from 0 to 1 and is scaled by that length.
                double l = ((double)mediaPlayer.Length) / 1000;
                if (l > 0)
                {
                    length = l;
                }

                position = length is not null ? (mediaPlayer.Position) * length.Value : 0;
            }
        }

        // The counter starts at 0, so the first tick reports at once and every fifth tick after it
        // reports again.
        if ((dispatcherTimerCounter++ % 5) == 0)
        {
            screenStateRepository.ChangeState(new ScreenChangeStateMessage(
                viewModel.Current,
                isPlaying,
                Math.Round(position, 1),
                length is not null
                    ? Math.Round(length.Value, 1)
                    : null,
                mediaPlayer.Volume
            ));
        }

        if (length is not null)
        {
            // The overlay takes milliseconds, so 60 s of 120 s is sent as 60000 and 120000.
            await overlayWindow!.UpdatePosition((int)(position * 1_000), (int)(length.Value * 1_000));
        }
    }

    /// <summary>
    /// Needs a native window handle. Without one, no hotkeys are registered and the unregister step
    /// also returns early.
    /// </summary>
    private void registerGlobalHotKeys()
    {
        _windowHandle = TryGetPlatformHandle()?.Handle;
        if (!_windowHandle.HasValue)
        {
            return;
        }

        for (int c = 0; c < Consts.BTN_HOOKs.Length; ++c)
        {
            // Registers each key with no modifier as a system-wide hotkey on this window, so it
            // reaches the app even when another window has focus.
            RegisterHotKey(_windowHandle.Value, HK_ID + c, 0, (uint)Consts.BTN_HOOKs[c]);
            HOOK_IDS.Add(HK_ID + c);
        }

        // Adds hotKeyCallback to this window's message procedure so WM_HOTKEY messages reach it.
        Win32Properties.AddWndProcHookCallback(this, hotKeyCallback);
    }

    private void unregisterHotKeys()
    {
        if (!_windowHandle.HasValue)
        {
            return;
        }

        foreach (int hookId in HOOK_IDS)
        {
            UnregisterHotKey(_windowHandle.Value, hookId);
        }
    }

    /// <summary>
    /// Window-procedure hook. It acts only on WM_HOTKEY messages whose ID is in HOOK_IDS and always
    /// returns zero. handled is set only for the keys it acts on.
    /// </summary>
    private nint hotKeyCallback(
        nint hWnd,
        uint msg,
        nint wParam,
        nint lParam,
        ref bool handled)
    {
        if (msg is not WM_HOTKEY_MESSAGE)
        {
            return nint.Zero;
        }

        if (!HOOK_IDS.Contains((int)wParam))
        { return nint.Zero; }

        // For WM_HOTKEY the high word of lParam holds the virtual-key code, so shifting right by
        // 16 bits extracts it.
        var vk = (int)lParam >> 16;

        switch (vk)
        {
            case Consts.VK_APPS:
            case Consts.VK_BROWSER_SEARCH:
                handled = true;
                // Work is posted to the UI thread because it touches windows, the view model and
                // the player.
                Dispatcher.UIThread.InvokeAsync(() => overlayWindow!.ShowContextMenu());
                break;

            case Consts.BTN_HOME:
                handled = true;
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // Passing null asks the service for the first item, so the home key restarts
                    // the playlist. When it is empty, the overlay is cleared.
                    var item = playlistService.GetNext(null);
                    if (item == null)
                    {
                        overlayWindow.ChangeOverlay(null);
                        return;
                    }

                    onNext(item);
                });
                break;

            case Consts.BTN_FORW:
            case Consts.VK_MEDIA_NEXT_TRACK:
                handled = true;
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    SPlaylistItem? item = playlistService.GetNext(viewModel.Current);
                    if (item == null)
                    { mediaPlayer.Stop(); }
                    else
                    { onNext(item); }
                });
                break;

            case Consts.VK_MEDIA_PLAY_PAUSE:
                handled = true;
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // LibVLC Pause toggles, so this key both pauses and resumes.
                    mediaPlayer.Pause();
                });
                break;
            case Consts.BTN_BACK:
            case Consts.VK_MEDIA_PREV_TRACK:
                handled = true;
                break;
            case 0xA8:
                break;
            case 0xA9:
                break;
            case 0xAB:
                break;
            case 0xB2:
                break;
        }

        return nint.Zero;
    }

    /// <summary>
    /// Called from the VLC end event and from web page end or error messages. It advances to the
    /// next item. When there is none, it reloads the playlist and loops to its first item unless
    /// looping is disabled. An empty playlist gets the placeholder video.
    /// </summary>
    private async void onEndReached(object? sender, EventArgs e)
    {
        string? current = await Dispatcher.UIThread.InvokeAsync(() => viewModel.Current);

        SPlaylistItem? item = playlistService.GetNext(current);
        if (item != null)
        {
            onNext(item);
            return;
        }

        //second try
        SPlaylist playlist = playlistRepository.Load();
        if (playlist.LoopDisabled)
        { return; }

        SPlaylistItem? playlistItem = playlist.Items.Length != 0 ? playlist.Items[0] : null;
        if (playlistItem != null)
        { onNext(playlistItem); }
        else
        { await Dispatcher.UIThread.InvokeAsync(onNextStub); }
    }

    /// <summary>
    /// Plays empty.mp4 from the app folder as a placeholder, sizes the video view to the window and
    /// clears the overlay.
    /// </summary>
    private void onNextStub()
    {
        var emptyImageFile = Path.Combine(Consts.Location, "empty.mp4");
        using var media = new Media(libVLC, $"file:///{emptyImageFile}", FromType.FromLocation);
        mediaPlayer!.Play(media);

        videoView.Width = Width;
        videoView.Height = Height;

        overlayWindow!.ChangeOverlay(null);
    }

    /// <summary>
    /// The single entry point for switching items. It runs on the UI thread, sets Current before
    /// loading the media, then updates the overlay with the item.
    /// </summary>
    private void onNext(SPlaylistItem item)
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (viewModel.Current is not null)
            {
                logger.LogInformation("[{0}] Stop playing", viewModel.Current);
            }

            logger.LogInformation("[{0}] Start playing ({1})", item.ID, item.FileName);
            viewModel.Current = item.ID;

            // Any item with a Type goes to the web page, and all others are played by VLC.
            if (item.Type is not null)
            {
                onNextLink(item);
            }
            else
            {
                onNextFileOrCamera(item);
            }

            overlayWindow!.ChangeOverlay(item);
        });
    }

    private void onNextFileOrCamera(SPlaylistItem item)
    {
        // Camera items are recognised by their IsCamera flag and opened from CameraSettings,
        // forcing RTSP over TCP. Files are resolved relative to config.VideoLocation.
        using var media = item.IsCamera
            ? new Media(
                libVLC,
                item.CameraSettings!,
                FromType.FromLocation,
                ":rtsp-tcp")
            : new Media(
                libVLC,
                $"file:///{Path.Combine(config.VideoLocation, item.ID)}",
                FromType.FromLocation);

        mediaPlayer!.Play(media);

        viewModel.CurrentView = CurrentView.VideoOrCamera;
        videoView.Width = Width;
        videoView.Height = Height;

        // Calls the page's STOP() script so a web link that was playing before goes quiet when VLC
        // takes over.
        webView.InvokeScript("STOP()");
    }

    private void onNextLink(SPlaylistItem item)
    {
        mediaPlayer!.Stop();
        viewModel.CurrentView = CurrentView.WebView;
        webView.Navigate(new Uri($"http://localhost/youtube.html?src={Uri.EscapeDataString(item.ID)}"));
    }

    /// <summary>
    /// Shape of the page's state message. System.Text.Json matches the property names eventType and
    /// newState case-sensitively by default and reads the enum from its number.
    /// </summary>
    private sealed record YoutubeStateChanged(string eventType, YoutubeVideoState newState);

    private enum YoutubeVideoState
    {
        Unstarted = -1,
        Ended = 0,
        Playing = 1,
        Paused = 2,
        Buffering = 3,
        Cued = 5
    }

    private sealed record YoutubeErrorMessage(string eventType, YoutubeError error);

    private enum YoutubeError
    {
        UnknownParameter = 2,
        HTML5Error = 5,
        NotFound = 100,
        Restricted = 101,
        RestrictedAlso = 3,
        HttpRefererMustIncluded = 153
    }

    /// <summary>
    /// Handles JSON messages from the web page. Any body containing "error" skips to the next item.
    /// A stateChanged message advances on Ended and unmutes on Playing.
    /// </summary>
    private void webViewMessageReceived(object? sender, WebMessageReceivedEventArgs args)
    {
        if (string.IsNullOrWhiteSpace(args.Body)) { return; }

        // The check is a plain substring test, so it runs before the stateChanged check and wins
        // for any body that contains the word error.
        if (args.Body.Contains("error"))
        {
            var json = JsonSerializer.Deserialize<YoutubeErrorMessage>(args.Body);
            onEndReached(sender, args);
            return;
        }

        if (args.Body.Contains("stateChanged"))
        {
            var json = JsonSerializer.Deserialize<YoutubeStateChanged>(args.Body);
            switch (json.newState)
            {
                case YoutubeVideoState.Ended:
                    onEndReached(sender, args);
                    break;
                case YoutubeVideoState.Playing:
                    webView.InvokeScript("UNMUTE()");
                    break;
            }
        }
    }

    #region Window Events

    /// <summary>
    /// Marks the item as current and pauses whatever media the player holds. It does not load the
    /// item's media.
    /// </summary>
    public async void SetPause(SPlaylistItem item)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            viewModel.Current = item.ID;

            mediaPlayer.SetPause(true);
        });
    }

    public async void SetPlay(SPlaylistItem item, int? position)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (viewModel.Current == item.ID && mediaPlayer.Length > 0 && position.HasValue)
            {
                // position is in seconds and Length in milliseconds. Seeking 30 s into 120000 ms
                // sets 0.25, and a paused item plays on from there. Another item, or one without a
                // known length or a position, is started from the beginning instead.
                mediaPlayer.Position = (float)(position.Value * 1_000) / mediaPlayer.Length;
                mediaPlayer.SetPause(false);
            }
            else
            {
                onNext(item);
            }
        });
    }

    /// <summary>
    /// Stops playback and clears Current, so the timer then reports nothing playing with position
    /// 0.
    /// </summary>
    public async void SetClear()
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            mediaPlayer.Stop();
            viewModel.Current = null;
        });
    }

    #endregion Window Events

    #region Interactive Events

    /// <summary>
    /// A left click toggles pause. A right click reopens the QR window when a local IP address is
    /// known.
    /// </summary>
    public void ExecutePointerPressed(PointerPressedEventArgs e)
    {
        if (e.Properties.IsLeftButtonPressed)
        {
            mediaPlayer!.Pause();
        }
        else if (e.Properties.IsRightButtonPressed)
        {
            if (!string.IsNullOrWhiteSpace(ShowQR.CurrentIP))
            {
                var qr = new ShowQR()
                {
                    DataContext = new ShowQRViewModel()
                    {
                        QRSource = new Bitmap(new MemoryStream(
                            PngByteQRCodeHelper.GetQRCode(
                                $"http://{ShowQR.CurrentIP}",
                                QRCodeGenerator.ECCLevel.Q,
                                50,
                                true
                            )
                        ))
                    }
                };
                qr.Show();
            }
        }
    }

    private void videoView_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    => ExecutePointerPressed(e);

    private void InputElement_OnKeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.F4:
                if (e.KeyModifiers.HasFlag(KeyModifiers.Alt))
                {
                    // Alt+F4 kills the process at once instead of closing windows, so no unload
                    // handler, and so no hotkey unregistering, runs.
                    Process.GetCurrentProcess().Kill();
                }
                break;
            case Key.MediaNextTrack:
            case Key.PageDown:
                {
                    // Advances to the next item, or stops the player at the end of the playlist
                    // without looping.
                    var item = playlistService.GetNext(viewModel.Current);
                    if (item == null)
                    { mediaPlayer.Stop(); }
                    else
                    { onNext(item); }
                }

                break;

            case Key.BrowserHome:
                {
                    // Jumps to the first item. When the playlist is empty the key does nothing.
                    var item = playlistService.GetNext(null);
                    if (item == null)
                    { return; }
                    onNext(item);
                }

                break;

            case Key.PageUp:
                break;
        }
    }

    #endregion Interactive Events

    /// <summary>
    /// Keeps the video view and the overlay the same size as this window.
    /// </summary>
    private void Control_OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        videoView.Width = e.NewSize.Width;
        videoView.Height = e.NewSize.Height;
        if (overlayWindow != null)
        {
            overlayWindow.Width = e.NewSize.Width;
            overlayWindow.Height = e.NewSize.Height;
        }
    }

    /// <summary>
    /// Moves the overlay with this window so it stays on top of the video.
    /// </summary>
    private void WindowBase_OnPositionChanged(object? sender, PixelPointEventArgs e)
    {
        if (overlayWindow != null)
        {
            overlayWindow.Position = e.Point;
        }
    }
}
