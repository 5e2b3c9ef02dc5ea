/*
 * Playback control contract whose outcomes come back as Result values, not exceptions.
 */
using CSharpFunctionalExtensions;

namespace User.Interfaces;

public interface IControlService
{
    Task<Result> Play(string id, int? position);

    Task<Result> Pause(string id);

    ValueTask<Result> Clear();
}
