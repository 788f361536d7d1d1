/// <summary>
/// Settings record with one field, soundOff, true when sound is switched off.
/// </summary>
public class StoreUnitSetting : StoreUnit<StoreUnitSetting>
{
    public bool soundOff;
}
