/*
 * Immutable record describing one overlay, which TypeGen exports as a TypeScript interface for the
 * client.
 */
using System;
using CSharpFunctionalExtensions;
using Common;
using TypeGen.Core.TypeAnnotations;
using User.Interfaces.Models;

namespace User.Interfaces
{
    [ExportTsInterface]
    public sealed record JOverlayItemModel(string ID, string FileName, string Thumbnail, int Width, int Height, OverlayType Type)
    {
    }
}
