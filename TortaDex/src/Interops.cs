using System.Runtime.InteropServices;

namespace TortaDex;

internal static partial class Interops
{
    [LibraryImport("user32.dll", EntryPoint = "MessageBoxW", StringMarshalling = StringMarshalling.Utf16)]
    public static partial int MessageBox(nint hWnd, string text, string caption, int type);

    public enum MsgBox
    {
        OKOnly = 0x00000000,
        IconError = 0x00000010,
    }
}
