using CSharpFunctionalExtensions;
using Microsoft.Extensions.DependencyInjection;
using User.Interfaces;
using User.Interfaces.Models;

namespace User.Services
{
    /// <summary>
    /// Playback control through the main window, asked for at each call because it exists only
    /// after start-up.
    /// </summary>
    sealed class ControlService : IControlService
    {
        private readonly IPlaylistService playlistService;
        private readonly IServiceProvider serviceProvider;

        public ControlService(IPlaylistService playlistService, IServiceProvider serviceProvider)
        {
            this.playlistService = playlistService;
            this.serviceProvider = serviceProvider;
        }

        private IMainWindowHost host => serviceProvider.GetRequiredService<IMainWindowHost>();

        public Task<Result> Play(string id, int? position) => Task.FromResult(withItem(id, item => host.SetPlay(item, position)));

        public Task<Result> Pause(string id) => Task.FromResult(withItem(id, host.SetPause));

        public ValueTask<Result> Clear()
        {
            host.SetClear();
            return ValueTask.FromResult(Result.Success());
        }

        private Result withItem(string id, Action<SPlaylistItem> action)
        {
            var item = playlistService.Get(id);
            if (item == null) return Result.Failure($"Item {id} not found");

            action(item);
            return Result.Success();
        }
    }
}
