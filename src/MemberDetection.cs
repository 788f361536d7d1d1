/*
 * Shows a return prompt once every travelling hero is dead. Its button sends the party back to the
 * city without the retreat penalty.
 */
using LegendWarProConfigCenter;
using System.Collections.Generic;
using UnityEngine;
public class MemberDetection : MonoBehaviour
{
    public GameObject container;
    List<Character> all;
    private void Start()
    {
        all = StoreManager.Instance.GetTripHero();
        this.container.gameObject.SetActive(false);
    }
    private void Update()
    {
        // The check stops once the prompt is showing.
        if (container.activeSelf)
        {
            return;
        }
        if (!all.Exists((Character c) => !c.IsDead))
        {
            this.container.SetActive(true);
        }
    }
    public void OnClick()
    {
        ExploreManager.BackToCity();
    }
}
