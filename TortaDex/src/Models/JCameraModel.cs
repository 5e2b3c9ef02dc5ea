/*
 * A camera's IP address and scan state, exported as a TypeScript interface with both fields
 * required.
 */
using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;
using User.Services.Helpers;

namespace TortaDex.Models;

[ExportTsInterface]
public sealed record JCameraModel([Required] string IPAddress, [Required] HostScanState State);
