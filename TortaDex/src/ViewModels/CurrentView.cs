namespace TortaDex.ViewModels;

/// <summary>
/// Which of the main window's players is shown.
/// </summary>
public enum CurrentView
{
    VideoOrCamera,
    WebView
}
