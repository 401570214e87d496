/// <summary>
/// Holds a global season value, and IsSet tests whether any flag bit overlaps.
/// </summary>
public static class Season
{
    public static SeasonEnum saison;
    public static bool IsSet(this SeasonEnum value, SeasonEnum flag)
    {
        return (value & flag) != 0;
    }
}
