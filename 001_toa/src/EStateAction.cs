/// <summary>
/// Callback slots of a StateMachine state. Count sizes the callback array, so it stays last.
/// </summary>
public enum EStateAction
{
    OnEnter,
    OnExit,
    Update,
    FixedUpdate,
    LateUpdate,
    OnForward,
    OnBackward,
    Count
}
