/*
 * Plain settable general settings with no defaults, so every member stays null until something
 * assigns it.
 */
namespace Common;

public class ConfigGeneral
{   
    public string VideoLocation { get; set; }
    public string VideoPath { get; set; }
    public string PlaylistPath { get; set; }
    public string[] ExternalStorages { get; set; }
    public string ServerUrl { get; set; }
    public string PingAddress { get; set; }
}
