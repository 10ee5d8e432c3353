/// <summary>
/// The building that opens the monster codex.
/// </summary>
public class MondexBuilding : Building
{
    public override void OnTap()
    {
        baseSceneProperties.baseMenuManager.monDexMenu.show();
    }
}
