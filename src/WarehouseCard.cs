/*
 * Opens the warehouse on click and lights the effect while the battle bag holds items.
 */
using UnityEngine;

public class WarehouseCard : MonoBehaviour
{
    public GameObject effect;

    public void OnClick()
    {
        BuildingPage.Instance.Open("warehouse");
    }

    private void Update()
    {
        effect.SetActive(BagManager.Instance.GetBag("battle").ItemCount > 0);
    }
}
