using System.Runtime.InteropServices;
using Avalonia.Platform;

namespace TortaDex.Helpers;

/// <summary>
/// Turns the primary display through user32.
/// </summary>
internal static partial class ScreenRotation
{
    private const int ENUM_CURRENT_SETTINGS = -1;

    [StructLayout(LayoutKind.Sequential)]
    private unsafe struct DEVMODE
    {
        public fixed ushort dmDeviceName[32];
        public short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
        public int dmFields;
        public int dmPositionX, dmPositionY;
        public int dmDisplayOrientation, dmDisplayFixedOutput;
        public short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
        public fixed ushort dmFormName[32];
        public short dmLogPixels;
        public int dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
        public int dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
    }

    [LibraryImport("user32.dll", EntryPoint = "EnumDisplaySettingsW", StringMarshalling = StringMarshalling.Utf16)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool EnumDisplaySettings(string? deviceName, int modeNum, ref DEVMODE devMode);

    [LibraryImport("user32.dll", EntryPoint = "ChangeDisplaySettingsExW", StringMarshalling = StringMarshalling.Utf16)]
    private static partial int ChangeDisplaySettingsEx(string? deviceName, ref DEVMODE devMode, nint hwnd, int flags, nint param);

    public static void SetOrientation(ScreenOrientation orientation)
    {
        var dm = new DEVMODE { dmSize = (short)Marshal.SizeOf<DEVMODE>() };
        if (!EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref dm)) return;

        // DMDO_DEFAULT, DMDO_90, DMDO_180, DMDO_270
        var newOrientation = orientation switch
        {
            ScreenOrientation.Portrait => 1,
            ScreenOrientation.LandscapeFlipped => 2,
            ScreenOrientation.PortraitFlipped => 3,
            _ => 0
        };

        // Width and height swap when turning between landscape and portrait.
        if (dm.dmDisplayOrientation % 2 != newOrientation % 2)
        {
            (dm.dmPelsWidth, dm.dmPelsHeight) = (dm.dmPelsHeight, dm.dmPelsWidth);
        }

        dm.dmDisplayOrientation = newOrientation;
        ChangeDisplaySettingsEx(null, ref dm, nint.Zero, 0, nint.Zero);
    }
}
