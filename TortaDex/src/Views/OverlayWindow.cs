/*
 * Shows an overlay on top of the playing item and polls internet reachability once a second for a
 * status text. ChangeOverlay is the entry point: it stops both frame timers, looks up the item's
 * overlay in the repository and on disk, then either decodes a still image into viewModel.Overlay
 * or loads a PNGStore of frames and starts the forward timer. The two timer handlers step the
 * shared FrameStore and hand control to each other through the animation field, and Render draws
 * its current frame. clearOverlay resets timers, image and store whenever loading fails or
 * playback ends.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Common;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TortaDex.Helpers;
using TortaDex.ViewModels;
using User.Interfaces;
using User.Interfaces.Models;
using static TortaDex.Helpers.ScreenRotation;
using Point = Avalonia.Point;
using Size = Avalonia.Size;
using Path = System.IO.Path;

namespace TortaDex.Views;

public partial class OverlayWindow : Window
{
    /// <summary>
    /// Decode width in pixels for still overlays.
    /// </summary>
    private const int WIDTH = 3840;

    /// <summary>
    /// Cast on every access, so DataContext must already be an OverlayViewModel before any handler
    /// here runs.
    /// </summary>
    private OverlayViewModel viewModel => (OverlayViewModel)DataContext;
    private readonly DispatcherTimer dispatcherTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Resolved from the service provider on each access rather than kept in a field.
    /// </summary>
    private ConfigGeneral config => Program.ServiceProvider.GetRequiredService<ConfigGeneral>();
    private ILogger<OverlayWindow> logger => Program.ServiceProvider.GetRequiredService<ILogger<OverlayWindow>>();
    private IMainWindowHost mainWindowHost => Program.ServiceProvider.GetRequiredService<IMainWindowHost>();
    private IOverlaysRepository overlaysRepository => Program.ServiceProvider.GetRequiredService<IOverlaysRepository>();
    /// <summary>
    /// The 1 s interval is only a starting value; ChangeOverlay sets both timers to one frame
    /// period before starting either.
    /// </summary>
    private readonly DispatcherTimer gifTimerForw = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly DispatcherTimer gifTimerBack = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Size of the current playlist item, or 0×0 when it has no valid size; passed to the draw
    /// operation with each frame.
    /// </summary>
    private Size imageSize;
    /// <summary>
    /// Current playback mode; the tick handlers switch it as playback changes direction.
    /// </summary>
    private OverlayAnimate animation = OverlayAnimate.Forward;

    public OverlayWindow()
    {
        InitializeComponent();
    }

    private void Control_OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Keeps the designer from starting timers and pings.
        if (Design.IsDesignMode) return;
        
        gifTimerForw.Tick += gifTimerForw_Tick;
        gifTimerBack.Tick += gifTimerBack_Tick;
        
        // DispatcherTimer does not await this async handler, so a slow ping does not delay the
        // next tick.
        dispatcherTimer.Tick += async (_, _) =>
        {
            using var ping = new Ping();
            try
            {
                // A PingAddress that is not an IP literal makes Parse throw, which the catch below
                // reports as offline.
                var r = await ping.SendPingAsync(IPAddress.Parse(config.PingAddress));

                // Gives, for example, "Internet: Online, RTT: 12 ms" or "Internet: Offline
                // (TimedOut)".
                await Dispatcher.UIThread.InvokeAsync(() => viewModel.InternetStatus = "Internet: "+ (r.Status == IPStatus.Success ? $"Online, RTT: {r.RoundtripTime} ms" : $"Offline ({r.Status})"));
            }
            catch (Exception ex)
            {
                // A ping that cannot be sent, e.g. with no network, means offline too.
                viewModel.InternetStatus = $"Internet: Offline ({ex.GetBaseException().Message})";
            }
        };
        dispatcherTimer.Start(); 
    }

    /// <summary>
    /// Runs only while a frame store exists. When the last frame is reached, the mode decides what
    /// happens: Forward, None and Full clear the overlay, and ForwardBackward stops this timer,
    /// pauses 2 s and hands over to the backward timer.
    /// </summary>
    private async void gifTimerForw_Tick(object? sender, EventArgs e)
    {
        if (viewModel.FrameStore is null) return;
        // A false result means no further frame; InvalidateVisual then makes Render draw whichever
        // frame is current.
        var res = viewModel.FrameStore.MoveToNextFrame();
        InvalidateVisual();
        if (!res)
        {
            switch (animation)
            {
                case OverlayAnimate.Forward:
                case OverlayAnimate.None:
                case OverlayAnimate.Full:
                {
                    clearOverlay();
                    break;
                }
                case OverlayAnimate.ForwardBackward:
                {
                    gifTimerForw.Stop();
                    // The timer is stopped before the pause, so no tick runs during the 2 s wait.
                    await Task.Delay(2000);
                    animation = OverlayAnimate.BackwardForward;
                    gifTimerBack.Start();
                    break;
                }
                // In this mode the forward timer does nothing at the last frame and keeps ticking.
                case OverlayAnimate.BackwardForward:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Runs only after the forward timer has reached the last frame. In BackwardForward mode,
    /// reaching the first frame stops this timer, waits 2 s, switches to Forward and restarts the
    /// forward timer. A ForwardBackward overlay therefore plays forward, backward, forward, and is
    /// cleared at the final end.
    /// </summary>
    private async void gifTimerBack_Tick(object? sender, EventArgs e)
    {
        if (viewModel.FrameStore is null) return;
        var res = viewModel.FrameStore.MoveToPrevFrame();
        InvalidateVisual();
        if (!res)
        {
            switch (animation)
            {
                case OverlayAnimate.Forward:
                {
                    clearOverlay();
                    break;
                }
                case OverlayAnimate.ForwardBackward:
                {
                    break;
                }
                case OverlayAnimate.BackwardForward:
                {
                    gifTimerBack.Stop();
                    await Task.Delay(2000);
                    animation = OverlayAnimate.Forward;
                    gifTimerForw.Start();
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public async Task UpdatePosition(int positionMs, int durationMs)
    {
        await Task.CompletedTask;
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        // With no frame store (still image or cleared overlay) nothing extra is drawn.
        if (viewModel.FrameStore is null) return;
        var img = viewModel.FrameStore.CurrentFrame;
        context.Custom(new CustomDrawOp(Bounds, img!, imageSize));
    }

    public void ChangeOverlay(SPlaylistItem? current)
    {
        // Both timers stop and the mode resets first, so ticks from the previous overlay cannot
        // step the new store.
        gifTimerForw.Stop();
        gifTimerBack.Stop();
        animation = OverlayAnimate.Forward;
        
        // A 1920×1080 item gives Size(1920, 1080); a null item or a zero width or height gives
        // 0×0.
        imageSize = current is not null && current.Width > 0 && current.Height > 0 ? new Size(current.Width, current.Height) : new Size(0, 0);
        if (current == null || string.IsNullOrEmpty(current.AttachedOverlayID))
        {
            clearOverlay();
            return;
        }

        // The repository is loaded again on every change; the result is null when no entry has
        // this ID.
        var overlayItem = overlaysRepository.Load().Items.FirstOrDefault(p => p.ID == current.AttachedOverlayID);
        // The overlay file is named by its ID inside the overlays folder under VideoLocation.
        var overlayPath = Path.Combine(config.VideoLocation, "overlays", current.AttachedOverlayID);
        
        // Both the file on disk and the repository entry are required; missing either clears the
        // overlay.
        if (!File.Exists(overlayPath) || overlayItem is null)
        {
            logger.LogError("[{0}] Can't found overlay [{1}], skip & set transparent", current.ID, current.AttachedOverlayID);
            clearOverlay();
            return;
        }
        
        switch (overlayItem.Type)
        {
            case OverlayType.Image:
            {
                // Clearing the store makes Render and both tick handlers skip frame drawing for a
                // still image.
                viewModel.FrameStore = null;
                
                var memStream = new MemoryStream(File.ReadAllBytes(overlayPath));
                // DecodeToWidth keeps the aspect ratio, so a 1920×1080 source decodes to
                // 3840×2160.
                var bitmap = Bitmap.DecodeToWidth(memStream, WIDTH, BitmapInterpolationMode.HighQuality);

                viewModel.Overlay = bitmap;
            } break;
            case OverlayType.Video:
            {
                try
                {
                    // Only frame overlays take the item's animation mode; still images keep
                    // Forward.
                    animation = current.OverlayAnimation;
                    viewModel.Overlay = OverlayViewModel.TRANSPARENT;

                    viewModel.FrameStore = new PNGStore(overlayPath);
                    
                    // At 25 fps this gives 40 ms for both timers. A frame rate of 0 yields an
                    // infinite value that TimeSpan rejects, so the catch clears the overlay.
                    gifTimerForw.Interval = TimeSpan.FromSeconds(1d / viewModel.FrameStore.FrameRate);
                    gifTimerBack.Interval = gifTimerForw.Interval;
                    
                    // Steps to the first frame before starting; if that fails the forward timer is
                    // not started.
                    var res = viewModel.FrameStore.MoveToNextFrame();

                    if (res) gifTimerForw.Start();
                }
                catch(Exception ex)
                {
                    // Any failure while loading the store or setting intervals ends here and
                    // leaves the overlay cleared.
                    logger.LogWarning("[{0}] Can't load overlay GIF [{1}], skip & set transparent. Exception: {2}", current.ID, current.AttachedOverlayID, ex);
                    clearOverlay();
                }
            } break;
            default:
                clearOverlay();
                break;
        }
    }

    private void VideoView_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        mainWindowHost.ExecutePointerPressed(e);
    }

    private void InputElement_OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Q and Alt+F4 end the process at once without normal shutdown; each orientation has a
        // digit key and a letter key that both call the matching menu handler.
        switch (e.Key)
        {
            case Key.Q:
                Process.GetCurrentProcess().Kill();
                break;
            case Key.F4:
                if (e.KeyModifiers.HasFlag(KeyModifiers.Alt)) Process.GetCurrentProcess().Kill();
                break;
            case Key.W:
                btnSOUND_MIXER_Click(sender, e);
                break;
            case Key.D1:
            case Key.A:
                btnDISPLAY_LANDSCAPE_Click(sender, e);
                break;
            case Key.D2:
            case Key.S:
                btnDISPLAY_PORTRAIT_Click(sender, e);
                break;
            case Key.D3:
            case Key.D:
                btnDISPLAY_LANDSCAPE_INV_Click(sender, e);
                break;
            case Key.D4:
            case Key.F:
                btnDISPLAY_PORTRAIT_INV_Click(sender, e);
                break;
        }
    }

    /// <summary>
    /// Called when no overlay applies, when loading fails and when playback finishes, so it resets
    /// every piece of overlay state.
    /// </summary>
    private void clearOverlay()
    {
        gifTimerBack.Stop();
        gifTimerForw.Stop();
        viewModel.Overlay = OverlayViewModel.TRANSPARENT;
        viewModel.FrameStore = null;
        InvalidateMeasure();
    }
    public void ShowContextMenu()
    {
        // Toggles the flag first; when the menu opens, focus goes to the quit button so keys reach
        // the menu.
        viewModel.ContextMenuVisible = !viewModel.ContextMenuVisible;      
        if(viewModel.ContextMenuVisible)
        {
            FlyoutBase.ShowAttachedFlyout(image);
            btnQUIT.Focus();
        }
        else FlyoutBase.GetAttachedFlyout(image)?.Hide();
    }

    private void btnQUIT_Click(object? sender, RoutedEventArgs e)
    {
        Process.GetCurrentProcess().Kill();
    }

    private void btnSOUND_MIXER_Click(object? sender, RoutedEventArgs e)
    {
        // Opens the Windows Settings volume mixer page through its ms-settings URI.
        Process.Start(new ProcessStartInfo("explorer.exe"){ Arguments = "ms-settings:apps-volume"});
    }

    private void btnDISPLAY_LANDSCAPE_Click(object? sender, RoutedEventArgs e)
    {
        // SetOrientation comes from the statically imported ScreenRotation helper.
        SetOrientation(Avalonia.Platform.ScreenOrientation.Landscape);
    }
    
    private void btnDISPLAY_PORTRAIT_Click(object? sender, RoutedEventArgs e)
    {
        SetOrientation(Avalonia.Platform.ScreenOrientation.Portrait);
    }
    
    private void btnDISPLAY_LANDSCAPE_INV_Click(object? sender, RoutedEventArgs e)
    {
        SetOrientation(Avalonia.Platform.ScreenOrientation.LandscapeFlipped);
    }
    
    private void btnDISPLAY_PORTRAIT_INV_Click(object? sender, RoutedEventArgs e)
    {
        SetOrientation(Avalonia.Platform.ScreenOrientation.PortraitFlipped);
    }
}
