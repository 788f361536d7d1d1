/*
 * Saved attack state: an attack flag, the daily battle key, the minimum battle id still pending,
 * and serialized hero snapshots.
 */
using System.Collections.Generic;

public class StoreUnitAttack : StoreUnit<StoreUnitAttack>
{
	public bool isAttack;
	public string daliyBattle;
	public int clearance;
	public List<string> heroData = new List<string>();
}
