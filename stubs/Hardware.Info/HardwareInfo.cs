// Stand-in for the Hardware.Info package (not served here): the motherboard serial number and the
// BIOS version, read from Linux's DMI files under /sys/class/dmi/id.
namespace Hardware.Info;

public sealed class Motherboard
{
    public string SerialNumber { get; init; } = "";
}

public sealed class BIOS
{
    public string Version { get; init; } = "";
}

public sealed class HardwareInfo
{
    private const string DMI = "/sys/class/dmi/id";

    public List<Motherboard> MotherboardList { get; } = [];
    public List<BIOS> BiosList { get; } = [];

    /// <summary>
    /// A machine has one motherboard; its serial number stays empty when it can't be read.
    /// </summary>
    public void RefreshMotherboardList()
    {
        MotherboardList.Clear();
        MotherboardList.Add(new Motherboard { SerialNumber = read("board_serial") ?? "" });
    }

    /// <summary>
    /// A BIOS is listed only when its version can be read.
    /// </summary>
    public void RefreshBIOSList()
    {
        BiosList.Clear();
        if (read("bios_version") is { } version) BiosList.Add(new BIOS { Version = version });
    }

    private static string? read(string name)
    {
        try
        {
            return File.ReadAllText(Path.Combine(DMI, name)).Trim();
        }
        catch (Exception)
        {
            return null;
        }
    }
}
