/// <summary>
/// Saved day counter and explore time value, kept as a store unit.
/// </summary>
public class StoreUnitDaily : StoreUnit<StoreUnitDaily>
{
	public int today;
	public int exploreTime;
}
