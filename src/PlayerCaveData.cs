/// <summary>
/// One cave: the ids of the player monsters in its three slots.
/// </summary>
public class PlayerCaveData
{
    public const int SLOT_COUNT = 3;

    public long[] slotMonsterIds = new long[SLOT_COUNT];
}
