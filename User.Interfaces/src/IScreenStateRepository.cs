/*
 * Exposes a screen state flag and id, changed through a state-change message.
 */
using Common;

namespace User.Interfaces;

public interface IScreenStateRepository
{
    bool State { get; }

    string ID { get; }

    void ChangeState(ScreenChangeStateMessage  m);
}
