/*
 * A singleton fills the bottom roster container with one display-only hero card for each living
 * hero from StoreManager. Refresh clears the row and rebuilds it. It runs in Awake and whenever
 * "MSG_RemoveHero" arrives while the manager is enabled. Add appends a single card without
 * clearing the row.
 */
using LegendWarProConfigCenter;
using UnityEngine;
using System.Collections.Generic;
public class HeroBoxBottomManager : MonoBehaviour
{
    private static HeroBoxBottomManager _instance;
    public static HeroBoxBottomManager Instance
    {
        get
        {
            return _instance;
        }
    }
    void Awake()
    {
        // A second copy logs a warning and destroys its own GameObject, keeping the first
        // instance.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\n" + "Error@" + typeof(HeroBoxBottomManager));
            Destroy(this.gameObject);
            return;
        }
        _instance = GetComponent<HeroBoxBottomManager>();
        Refresh();
    }
    public Transform heroAddPos;

    private void OnEnable()
    {
        MessengerBulider msgBulider = new MessengerBulider(this);
        // The removed character is ignored; the whole row is rebuilt from the current living
        // heroes.
        msgBulider.AddListener<Character>("MSG_RemoveHero", (Character c) =>
        {
            Refresh();
        }); 
    }

    private void OnDisable()
    {
        // Drops the listeners owned by this manager, so a disabled manager does not rebuild on
        // removals.
        MessengerBulider.DisposeWith(this); 
    }
    public void Refresh()
    {
        SuperTool.Clear(heroAddPos);
        List<Character> list = StoreManager.Instance.GetAliveHero();
        foreach (Character item in list)
        {
            GameObject heroGo = SuperResource.GetInstance("英雄框(底)");
            SuperTool.SetParentReset(heroGo.transform, heroAddPos);
            HeroBoxBottom hb = heroGo.GetComponent<HeroBoxBottom>();
            hb.Init(item);
        }
    }
    /// <summary>
    /// Appends a card without checking whether the hero is already shown, so the caller must avoid
    /// duplicates.
    /// </summary>
    public void Add(Character hero)
    {
         
        GameObject heroGo = SuperResource.GetInstance("英雄框(底)");
        SuperTool.SetParentReset(heroGo.transform, heroAddPos);
        HeroBoxBottom hb = heroGo.GetComponent<HeroBoxBottom>();
        hb.Init(hero);
    }
}
