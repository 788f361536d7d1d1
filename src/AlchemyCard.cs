/*
 * Opens the alchemy building page when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlchemyCard : MonoBehaviour
{
    public void OnClick()
    {
        BuildingPage.Instance.Open("alchemy");
    }
}
