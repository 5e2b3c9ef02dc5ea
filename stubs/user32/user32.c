/*
 * Stand-in for Windows' user32.dll, built as user32.dll into the app's output on other systems.
 * Hotkeys are accepted (no key ever arrives), MessageBoxW prints its caption and text to stderr,
 * and the display is one mode kept in memory whose every change is printed.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef uint16_t WCHAR;

/* DEVMODEW, display fields */
typedef struct {
    WCHAR dmDeviceName[32];
    uint16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    uint32_t dmFields;
    int32_t dmPositionX, dmPositionY;
    uint32_t dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    WCHAR dmFormName[32];
    uint16_t dmLogPixels;
    uint32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    uint32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
} DEVMODEW;

static DEVMODEW display = { .dmSize = sizeof(DEVMODEW), .dmBitsPerPel = 32, .dmPelsWidth = 1920, .dmPelsHeight = 1080, .dmDisplayFrequency = 60 };

static void print(const WCHAR *s)
{
    for (; s && *s; ++s) {
        unsigned c = *s;
        if (c < 0x80) fputc((int)c, stderr);
        else if (c < 0x800) fprintf(stderr, "%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else fprintf(stderr, "%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
}

int RegisterHotKey(void *hWnd, int id, unsigned modifiers, unsigned vk) { return 1; }

int UnregisterHotKey(void *hWnd, int id) { return 1; }

int MessageBoxW(void *hWnd, const WCHAR *text, const WCHAR *caption, unsigned type)
{
    fputs("[MessageBox] ", stderr);
    print(caption);
    fputs(": ", stderr);
    print(text);
    fputc('\n', stderr);
    return 1; /* IDOK */
}

int EnumDisplaySettingsW(const WCHAR *device, uint32_t mode, DEVMODEW *dm)
{
    memcpy(dm, &display, sizeof(DEVMODEW));
    return 1;
}

int ChangeDisplaySettingsExW(const WCHAR *device, DEVMODEW *dm, void *hwnd, uint32_t flags, void *param)
{
    display.dmPelsWidth = dm->dmPelsWidth;
    display.dmPelsHeight = dm->dmPelsHeight;
    display.dmDisplayOrientation = dm->dmDisplayOrientation;
    fprintf(stderr, "[Display] %ux%u, orientation %u\n", display.dmPelsWidth, display.dmPelsHeight, display.dmDisplayOrientation);
    return 0; /* DISP_CHANGE_SUCCESSFUL */
}
