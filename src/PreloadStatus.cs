/// <summary>
/// Startup loading stages, from not started through login to done.
/// </summary>
public enum PreloadStatus
{
    NotStarted,
    PreloadStaticData,
    CompletePreloadStaticData,
    GameLogin,
    GameLoginNoAccount,
    GameRetrievePlayerData,
    Done,
}
