/*
 * Records exported as TypeScript interfaces describe external storages, their optional space info
 * and files, plus a copy command and copy items. A copy is identified by ES and FileName alone, as
 * in the command's Key.
 */
using JetBrains.Annotations;
using TypeGen.Core.TypeAnnotations;

namespace User.Interfaces.Models {
    [ExportTsInterface]
    public sealed record JExternalStorages([UsedImplicitly] JExternalStorageItems[] Storages);

    [ExportTsInterface]
    public sealed record JExternalStorageItems([UsedImplicitly] string Name, [UsedImplicitly] [TsOptional] JExternalStorageSpaceInfo? Info, [UsedImplicitly] JExternalStorageItem[] Items);

    [ExportTsInterface]
    public record JExternalStorageItem([UsedImplicitly] string Name, [UsedImplicitly] string FileName, [UsedImplicitly] long Length, [UsedImplicitly] DateTime Created, [UsedImplicitly] [TsOptional] int? Progress);

    [ExportTsInterface]
    public sealed record JExternalStorageItemCopyCommand(
        [UsedImplicitly] string ES,
        [UsedImplicitly] string FileName,
        [UsedImplicitly] long Length) {
        /// <summary>
        /// Left out of the TypeScript output; joins ES and FileName with a bar, so "disk" and
        /// "a.mp4" give "disk|a.mp4".
        /// </summary>
        [TsIgnore]
        public string Key => ES + "|" + FileName;
    }

    [ExportTsInterface]
    public sealed record JExternalStorageItemCopy(
        [UsedImplicitly] string ES,
        [UsedImplicitly] string Name,
        [UsedImplicitly] string FileName,
        [UsedImplicitly] long Length,
        [UsedImplicitly] DateTime Created,
        [UsedImplicitly] int? Progress
    ) : JExternalStorageItem(Name, FileName, Length, Created, Progress) {
        /// <summary>
        /// Copies are equal when ES and FileName match, even if Name, Length, Created or Progress
        /// differ.
        /// </summary>
        public bool Equals(JExternalStorageItemCopy? other) => other != null && ES == other.ES && FileName == other.FileName;

        /// <summary>
        /// Hashes only the fields Equals compares, so equal copies get equal hashes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(ES, FileName);
    }

    [ExportTsInterface]
    public sealed record JExternalStorageItemCopyWrapper([UsedImplicitly] JExternalStorageItemCopy Item, [UsedImplicitly] JExternalStorageItemCopy[] InQueue);
}
