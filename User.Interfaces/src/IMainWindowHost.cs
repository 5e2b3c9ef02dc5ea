/*
 * Window-side callbacks that reflect playback state changes and forward Avalonia pointer presses.
 */
using Avalonia.Input;
using User.Interfaces.Models;

namespace User.Interfaces;

// MainWindow should implement
public interface IMainWindowHost
{    
    void SetPause(SPlaylistItem item);
    
    void SetPlay(SPlaylistItem item, int? position);

    void SetClear();
    
    void ExecutePointerPressed(PointerPressedEventArgs e);
}
