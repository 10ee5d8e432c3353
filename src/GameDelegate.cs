/// <summary>
/// A callback with no arguments: dialog buttons, retries of a server call and ad rewards.
/// </summary>
public delegate void GameDelegate();
