/// <summary>
/// Tutorial steps; None is the first member and so the default value.
/// </summary>
public enum TutorialState
{
    None,
    AddCaveTutorial,
}
