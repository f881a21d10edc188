/// <summary>
/// Deferred StateMachine request kinds.
/// </summary>
public enum EStateCommand
{
    PushState,
    PopState,
    PopAllState,
    ChangeState,
    Override
}
