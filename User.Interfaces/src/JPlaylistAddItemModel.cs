/*
 * Exported record that pairs an item ID with its file name, generated as a TypeScript interface.
 */
using CSharpFunctionalExtensions;
using Common;
using TypeGen.Core.TypeAnnotations;
using User.Interfaces.Models;

namespace User.Interfaces
{
    [ExportTsInterface]
    public sealed record JPlaylistAddItemModel(string ID, string FileName)
    {
    }
}
