/*
 * Asynchronous notifications for two job kinds, storage copies and downloads, each with progress,
 * error-with-message and completion events.
 */
using User.Interfaces.Models;

namespace User.Interfaces;

public interface IHubRepository
{
    Task CopyProgress(JExternalStorageItemCopyWrapper m);

    Task CopyError(JExternalStorageItemCopyWrapper m, string error);

    Task CopyCompleted(JExternalStorageItemCopyWrapper m);
    
    Task DownloadProgress(JDownloadItem m);

    Task DownloadError(JDownloadItem m, string error);

    Task DownloadCompleted(JDownloadItem m);
}
