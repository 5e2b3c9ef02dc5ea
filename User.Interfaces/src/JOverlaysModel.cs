/*
 * Converts stored overlays into the exported client model, with one item per stored overlay, in
 * the same order.
 */
using System;
using System.IO;
using System.Linq;
using CSharpFunctionalExtensions;
using Common;
using TypeGen.Core.TypeAnnotations;
using User.Interfaces.Models;

namespace User.Interfaces
{
    [ExportTsInterface]
    public sealed record JOverlaysModel(JOverlayItemModel[] Items)
    {
        /// <summary>
        /// The thumbnail path comes from the ID, not the file name: an ID of "a1.png" becomes
        /// "a1.thumb.png".
        /// </summary>
        public static JOverlaysModel From(SOverlays from) => new JOverlaysModel(
            from.Items.Select(p => new JOverlayItemModel(p.ID, p.FileName, Path.ChangeExtension(p.ID, ".thumb.png"), p.Width, p.Height, p.Type)).ToArray()
        );
    }
}
