using System.IO;
using Common;
using CSharpFunctionalExtensions;
using Shared;
using User.Interfaces;
using User.Interfaces.Models;

namespace User.Services.Repositories;

/// <summary>
/// Lists the video files of the configured storages and copies them, one at a time, into the video
/// folder and the playlist.
/// </summary>
internal sealed class ExternalStorageRepository : IExternalStorageRepository
{
	private readonly ConfigGeneral config;
	private readonly ExternalStorageInfo storageInfo;
	private readonly IHubRepository hubRepository;
	private readonly IPlaylistService playlistService;
	private readonly ILogger<ExternalStorageRepository> logger;

	/// <summary>
	/// Queued copies in order; the first is the one copying while a worker runs.
	/// </summary>
	private readonly List<JExternalStorageItemCopy> queue = new();
	private readonly Lock lck = new();
	private CancellationTokenSource? running;
	private bool working;

	public ExternalStorageRepository(ConfigGeneral config, ExternalStorageInfo storageInfo, IHubRepository hubRepository, IPlaylistService playlistService, ILogger<ExternalStorageRepository> logger)
	{
		this.config = config;
		this.storageInfo = storageInfo;
		this.hubRepository = hubRepository;
		this.playlistService = playlistService;
		this.logger = logger;
	}

	public JExternalStorages Get()
	{
		return new JExternalStorages(this.config.ExternalStorages.Where(Directory.Exists).Select(es => new JExternalStorageItems(
			es,
			this.storageInfo.GetSpaceInfo(Path.GetPathRoot(Path.GetFullPath(es))!),
			videoFiles(es).Select(p => new JExternalStorageItem(p.Info.Name, p.FileName, p.Info.Length, p.Info.CreationTimeUtc, progress(es, p.FileName))).ToArray()
		)).ToArray());
	}

	public Result Copy(JExternalStorageItemCopyCommand item)
	{
		if (!this.config.ExternalStorages.Contains(item.ES) || !Directory.Exists(item.ES))
			return Result.Failure("Unknown storage: " + item.ES);

		var file = videoFiles(item.ES).FirstOrDefault(p => p.FileName == item.FileName).Info;
		if (file == null)
			return Result.Failure("File not found: " + item.FileName);

		var copy = new JExternalStorageItemCopy(item.ES, file.Name, item.FileName, file.Length, file.CreationTimeUtc, 0);

		using (this.lck.EnterScope())
		{
			if (this.queue.Contains(copy))
				return Result.Failure("Already in the copy queue: " + item.FileName);

			this.queue.Add(copy);
			// One worker runs until the queue is empty.
			if (!this.working)
			{
				this.working = true;
				_ = Task.Run(work);
			}
		}

		return Result.Success();
	}

	public Result Cancel(JExternalStorageItemCopyCommand m)
	{
		using (this.lck.EnterScope())
		{
			var index = this.queue.FindIndex(p => p.ES == m.ES && p.FileName == m.FileName);
			if (index < 0)
				return Result.Failure("Not in the copy queue: " + m.FileName);

			// The running copy stops and removes its file itself.
			if (index == 0 && this.running != null)
				this.running.Cancel();
			else
				this.queue.RemoveAt(index);
		}

		return Result.Success();
	}

	private async Task work()
	{
		while (true)
		{
			JExternalStorageItemCopy item;
			using (this.lck.EnterScope())
			{
				if (this.queue.Count == 0)
				{
					this.working = false;
					return;
				}

				item = this.queue[0];
				this.running = new CancellationTokenSource();
			}

			await copy(item, this.running.Token);

			using (this.lck.EnterScope())
			{
				this.queue.RemoveAt(0);
				this.running.Dispose();
				this.running = null;
			}
		}
	}

	private async Task copy(JExternalStorageItemCopy item, CancellationToken token)
	{
		var newObjectId = $"{Guid.NewGuid()}{Path.GetExtension(item.FileName)}";
		var target = Path.Combine(this.config.VideoLocation, newObjectId);

		try
		{
			this.logger.LogInformation("[{0}] Copying {1} to {2}", item.ES, item.FileName, target);

			await using (var source = File.OpenRead(Path.Combine(item.ES, item.FileName)))
			await using (var fs = new FileStream(target, FileMode.CreateNew, FileAccess.Write, FileShare.None))
			{
				var buffer = new byte[1024 * 1024];
				long copied = 0;
				int read;
				while ((read = await source.ReadAsync(buffer, token)) > 0)
				{
					await fs.WriteAsync(buffer.AsMemory(0, read), token);
					copied += read;
					await this.hubRepository.CopyProgress(wrap(item with { Progress = (int)(copied * 100 / Math.Max(item.Length, 1)) }));
				}
			}

			var added = this.playlistService.Add(newObjectId, item.Name);
			if (added.TryGetError(out var error))
				throw new InvalidOperationException(error);

			await this.hubRepository.CopyCompleted(wrap(item with { Progress = 100 }));
		}
		catch (Exception ex)
		{
			this.logger.LogError("[{0}] Copy of {1} failed: {2}", item.ES, item.FileName, ex.Flatten().Message);
			File.Delete(target);
			await this.hubRepository.CopyError(wrap(item), ex.Flatten().Message);
		}
	}

	/// <summary>
	/// Stores the item's progress in the queue and pairs it with the queue.
	/// </summary>
	private JExternalStorageItemCopyWrapper wrap(JExternalStorageItemCopy item)
	{
		using (this.lck.EnterScope())
		{
			var index = this.queue.IndexOf(item);
			if (index >= 0)
				this.queue[index] = item;

			return new JExternalStorageItemCopyWrapper(item, this.queue.ToArray());
		}
	}

	private int? progress(string es, string fileName)
	{
		using (this.lck.EnterScope())
			return this.queue.FirstOrDefault(p => p.ES == es && p.FileName == fileName)?.Progress;
	}

	/// <summary>
	/// The storage's video files, each with its path within the storage.
	/// </summary>
	private static IEnumerable<(FileInfo Info, string FileName)> videoFiles(string es) =>
		new DirectoryInfo(es).EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true })
			.Where(p => Consts.SUPPORTED_VIDEO_EXTENSIONS.Contains(p.Extension.ToLowerInvariant()))
			.Select(p => (p, Path.GetRelativePath(es, p.FullName)));
}
