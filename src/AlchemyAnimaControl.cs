/*
 * Marks the linked alchemy level item as selected while this object is enabled.
 */
using UnityEngine;

public class AlchemyAnimaControl : MonoBehaviour
{
    public AlchemyLevelItem item;
    private void OnEnable()
    {
        item.select = true;
    }

    private void OnDisable()
    {
        item.select = false;
    }
}
