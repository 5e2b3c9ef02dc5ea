/*
 * Builds a fingerprint when each instance is constructed. It joins the first motherboard serial
 * and the first BIOS version with a slash and returns the lowercase hex of their SHA-1 hash.
 */
using System.Security.Cryptography;
using System.Text;
using Hardware.Info;

namespace Common;

public sealed class SystemInfo
{
    public readonly string DeviceFingerprint = get();
    private static string get()
    {
        var hardwareInfo = new HardwareInfo();
        hardwareInfo.RefreshMotherboardList();
        hardwareInfo.RefreshBIOSList();
        // First() throws when no motherboard is listed, while a missing BIOS entry becomes "-".
        var key = hardwareInfo.MotherboardList.First().SerialNumber + "/" + (hardwareInfo.BiosList.FirstOrDefault()?.Version ?? "-");
        return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(key)));
    }
}
