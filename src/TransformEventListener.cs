/// <summary>
/// Listener type that binds TransformEvent to TransformUnityEvent responses.
/// </summary>
public class TransformEventListener : GameEventListener<TransformEvent, TransformUnityEvent>
{
}
