using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TortaDex.ViewModels;

/// <summary>
/// Holds the QR code image for the QR window. Null is allowed, and a notification is raised only
/// when a different image is set.
/// </summary>
public class ShowQRViewModel : ObservableObject
{
    private IImage? qrSource;
    public IImage? QRSource
    {
        get => qrSource;
        set
        {
            if (value == qrSource) return;
            qrSource = value;
            OnPropertyChanged(nameof(QRSource));
        }
    }
}
