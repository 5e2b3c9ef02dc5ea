/*
 * MaxWindow is a constant true, so windows bound to these properties are full screen, always on
 * top and have no system decorations.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TortaDex.ViewModels;
public class BaseModel : ObservableObject
{
    private static readonly bool MaxWindow = true;
    
    public bool TopMost => MaxWindow;
    public WindowState State => MaxWindow ? WindowState.FullScreen : WindowState.Normal;
    public SystemDecorations SystemDecorations => MaxWindow ? SystemDecorations.None : SystemDecorations.Full;
}
