// Stand-in for Avalonia.Controls.WebView's NativeWebView (the package is served only for Avalonia
// 12): a web view is a renderer, so this control only keeps the address it is sent to. It shows
// nothing, runs no script and never raises WebMessageReceived.
namespace Avalonia.Controls;

public sealed class WebMessageReceivedEventArgs : EventArgs
{
    public string? Body { get; init; }
}

public class NativeWebView : Control
{
    public static readonly StyledProperty<Uri?> SourceProperty = AvaloniaProperty.Register<NativeWebView, Uri?>(nameof(Source));

    public Uri? Source
    {
        get => GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public event EventHandler<WebMessageReceivedEventArgs>? WebMessageReceived;

    public void Navigate(Uri url) => Source = url;

    public Task<string?> InvokeScript(string script) => Task.FromResult<string?>(null);
}
