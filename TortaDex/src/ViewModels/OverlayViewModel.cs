/*
 * Holds the bindable state for the overlay window: an overlay image, context menu visibility, an
 * IP address and an internet status text. Each setter stores the value and raises a notification
 * only when the value differs, so bindings update once for each real change. FrameStore is a plain
 * field and raises no notification.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using TortaDex.Helpers;
using Consts = Common.Consts;

namespace TortaDex.ViewModels;

public class OverlayViewModel : BaseModel
{
    /// <summary>
    /// Loaded once from an application asset when the type initialises and used as the starting
    /// overlay.
    /// </summary>
    public static readonly Bitmap TRANSPARENT = new Bitmap(AssetLoader.Open(Consts.OVERLAY_TRANSPARENT));
    
    private IImage overlay = OverlayViewModel.TRANSPARENT;
    private bool contextMenuVisible;

    public PNGStore FrameStore;
    
    public IImage Overlay
    {
        get => overlay;
        set
        {
            // IImage is an interface, so == compares references: a new image object with the same
            // content still raises a notification.
            if (overlay == value) return;
            overlay = value;
            OnPropertyChanged();
        }
    }

    public bool ContextMenuVisible
    {
        get => contextMenuVisible;
        set
        {
            if (contextMenuVisible == value) return;
            contextMenuVisible = value;
            OnPropertyChanged();
        }
    }
    
    private string ipaddress = "";
    public string IPAddress
    {
        get => ipaddress;
        set
        {
            if (ipaddress == value) return;
            ipaddress = value;
            OnPropertyChanged();
        }
    }
    
    private string internetStatus = "Unknown";
    public string InternetStatus
    {
        get => internetStatus;
        set
        {
            if (internetStatus == value) return;
            internetStatus = value;
            OnPropertyChanged();
        }
    }
}
