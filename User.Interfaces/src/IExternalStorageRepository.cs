/*
 * Lists external storages and starts or cancels copy commands, each returning a Result.
 */
using CSharpFunctionalExtensions;
using User.Interfaces.Models;

namespace User.Interfaces;

public interface IExternalStorageRepository
{
    JExternalStorages Get();

    Result Copy(JExternalStorageItemCopyCommand item);

    Result Cancel(JExternalStorageItemCopyCommand m);
}
