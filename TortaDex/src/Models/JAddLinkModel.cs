using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;
using User.Interfaces.Models;
using static User.Interfaces.Models.PlaylistLinkType;

namespace TortaDex.Models;

/// <summary>
/// Represents a generic api call model /vlc/add_link
/// </summary> 
[ExportTsInterface]
public sealed record JAddLinkModel([Required] string Link, PlaylistLinkType Type = Youtube);
