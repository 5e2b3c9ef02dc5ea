using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;

namespace TortaDex.Models;

/// <summary>
/// Represents a generic api call model /vlc/pause
/// </summary> 
[ExportTsInterface]
public sealed record JPauseModel([Required] string ID);
