/*
 * Immutable record carrying one flag, the play/pause state requested.
 */
namespace Common.Messages;

public sealed record PlayPauseMessage(bool NewState);
