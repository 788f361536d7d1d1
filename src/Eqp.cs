/*
 * Builds one piece of equipment from a stored item: the item key selects the equipment config,
 * each base property is placed between its configured minimum and maximum by the stored random
 * ratio, and the average of those ratios sets Rank and the store's quality. If the store lists
 * extra property indices, fixed extra values are added instead, and Rank is 4 and quality is 2.
 * The constructor writes quality back into the StoreItem it receives.
 */
using System.Collections.Generic;
using LegendWarProConfigCenter;

/// <summary>
/// 装备
/// </summary>
public class Eqp
{
    public c_Eqp config;

    private StoreItem store;

    public int Rank { get; private set; }

    public Property basePro = new Property();

    public Property extraPro = new Property();

    public Eqp(StoreItem store)
    {
        config = SuperConfig.ConfigDataBase<c_Item>.Get(store.c_Item_key).arg_eqp;
        float progress = 0;
        Dictionary<e_GameProperty, float> baseDic = new Dictionary<e_GameProperty, float>();
		for (int i = 0; i < store.eqp_BaseProRadValues.Count; i++)
		{
			// Base property i pairs config.propertys[i] with range config.values[i], so the config
			// needs at least as many entries as there are stored ratios; a property repeated in
			// the config makes Add throw.
			baseDic.Add(config.propertys[i], CountValue(config.values[i].ToArray(), (float)store.eqp_BaseProRadValues[i]));
            progress += (float)store.eqp_BaseProRadValues[i];
		}
		basePro.DicFloat = baseDic;
        // The float division averages the ratios; an empty list gives NaN, every comparison below
        // fails and the else branch sets Rank 3.
        progress /= store.eqp_BaseProRadValues.Count;
        // Any non-null index list, even an empty one, gives Rank 4 whatever the base rolls were.
        if (store.eqp_ExtraProIndex != null)
        {
            Dictionary<e_GameProperty, float> extraDic = new Dictionary<e_GameProperty, float>();
            for (int i = 0; i < store.eqp_ExtraProIndex.Count; i++)
			{
				int k = store.eqp_ExtraProIndex[i];
				extraDic.Add(config.extra_propertys[k], config.extra_values[k]);
			}
			extraPro.DicFloat = extraDic;
            Rank = 4;
            store.quality = 2;
        }
        else
        {
            // Example: ratios 0.2 and 0.6 average 0.4, giving Rank 1 and quality 0.
            if (progress < 0.25)
            {
                Rank = 0;
                store.quality = 0;
            }
            else if (progress < 0.5)
            {
                Rank = 1;
                store.quality = 0;
            }
            else if (progress < 0.75)
            {
                Rank = 2;
                store.quality = 1;
            }
            else
            {
                Rank = 3;
                store.quality = 1;
            }
        }
        this.store = store;
    }

    private float CountValue(float[] values, float rd)
    {
        // Example: values [10, 20] with rd 0.3 gives 10 + 10 * 0.3 = 13; an rd outside 0 to 1 goes
        // beyond the range.
        float dis = values[1] - values[0];
        return values[0] + dis * rd;
    }
}
