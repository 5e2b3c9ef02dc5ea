using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;

namespace TortaDex.Models;

/// <summary>
/// Represents a generic api call model /vlc/play
/// </summary> 
[ExportTsInterface]
public sealed record JPlayModel([Required] string ID, [property: TsOptional] int? Position);
