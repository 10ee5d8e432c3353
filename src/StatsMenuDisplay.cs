/// <summary>
/// The two pages the stats menu can show.
/// </summary>
public enum StatsMenuDisplay
{
    Stats,
    Skills,
}
