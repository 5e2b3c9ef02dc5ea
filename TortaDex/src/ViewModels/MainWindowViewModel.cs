using CommunityToolkit.Mvvm.ComponentModel;

namespace TortaDex.ViewModels;


/// <summary>
/// Switches the main window between web view and video or camera. The CurrentView setter derives
/// both visibility flags and raises change notifications for all three properties.
/// </summary>
public class MainWindowViewModel : BaseModel
{
    public string Current;
    
    public bool WebViewVisible => webViewVisible;
    public bool VideoVisible => videoVisible;
    private bool videoVisible = true;
    
    /// <summary>
    /// The defaults match: VideoOrCamera with videoVisible true and webViewVisible false.
    /// </summary>
    private CurrentView currentView = CurrentView.VideoOrCamera;

    public CurrentView CurrentView
    {
        get => currentView;
        set
        {
            if (currentView == value) return;
            currentView = value;
            
            // Any view other than the two checked here leaves both flags false.
            webViewVisible = currentView == CurrentView.WebView;
            videoVisible = currentView == CurrentView.VideoOrCamera;
            
            OnPropertyChanged(nameof(CurrentView));
            OnPropertyChanged(nameof(WebViewVisible));
            OnPropertyChanged(nameof(VideoVisible));

        }
    }

    private bool webViewVisible;
}
