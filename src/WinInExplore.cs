/*
 * Runs the reward choice after an explore win. Init fills the kill-count texts and builds a frame
 * for each trip hero, and OnSelect previews the chosen reward on those frames. OnClick applies the
 * choice only once the Settlement closes. Option 0 restores HP and MP to living heroes, option 1
 * changes nothing further, and option 2 passes the kill count to MineManager.ChangeWorkers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;
using SuperUI;

public class WinInExplore : MonoBehaviour
{
    public Transform heroPos;
    public Text notice;
    public Text slavery;
    public SuperToggleGroup group;
    public SuperButton selectButton;
    private List<ItemUser> chaFrame = new List<ItemUser>();

    public void Init()
    {
        int killCount = StoreManager.Instance.storeBattle.killMonster.Count;
        // Both texts replace %n% with the same killCount.
        notice.text = SuperConfig.ConfigDataBase<c_Language>.Get("text_杀敌数量").ToString().Replace("%n%", killCount.ToString());
        slavery.text = SuperConfig.ConfigDataBase<c_Language>.Get("text_奴役数量").ToString().Replace("%n%", killCount.ToString());
        SuperTool.Clear(heroPos);
        chaFrame.Clear();
        foreach (var hero in StoreManager.Instance.GetTripHero())
        {
            var obj = SuperResource.GetInstance("角色物品使用框");
            var frame = obj.GetComponent<ItemUser>();
            frame.init(hero);
            SuperTool.SetParentReset(obj.transform, heroPos);
            this.chaFrame.Add(frame);
        }
    }

    public void OnClick()
    {
        // If Settlement refuses to close during its first 1.5 seconds, nothing is stored or
        // applied, so the click can be repeated.
        if (!GetComponentInParent<Settlement>().Close())
        {
            return;
        }
        StoreManager.Instance.storeBattle.selectIndex = group.OnIndex;
        StoreManager.Instance.storeBattle.Change = true;

        switch (group.OnIndex)
        {
            case 0:
                CalculationRecovery(out int hp, out int mp);
                foreach (var hero in StoreManager.Instance.GetTripHero())
                {
                    if (hero.IsDead){
                        continue;
                    }
                    hero.SetProperty(e_GameProperty.CurrentHp, hp);
                    hero.SetProperty(e_GameProperty.CurrentMp, mp);
                }
                break;
            case 1:
                break;
            case 2:
                int number = StoreManager.Instance.storeBattle.killMonster.Count; 
                if (number > 0){
                    MineManager.Instance.ChangeWorkers(number);
                }
                break;
            default:
                break;
        }
    }

    public void CalculationRecovery(out int hp,out int mp)
    {
        hp = 0;
        mp = 0;
        float hpSum = 0;
        float mpSum = 0;
        // Each kill pairs an enemy key (x) with a property template key (y). The enemy's initial
        // values are multiplied by the template values at the same index.
        var kills = StoreManager.Instance.storeBattle.killMonster;
        foreach (var kill in kills)
        {
            var enemy = SuperConfig.ConfigDataBase<c_EnemyUnit>.Get(kill.x);
            Dictionary<e_GameProperty, float> init = new Dictionary<e_GameProperty, float>();
            var template = SuperConfig.ConfigDataBase<c_EnemyPropertyTemplate>.Get(kill.y);
            Dictionary<e_GameProperty, float> mult = new Dictionary<e_GameProperty, float>();
            // template.value must be at least as long as init_property, and a property listed
            // twice makes Dictionary.Add throw.
            for (int i = 0; i < enemy.init_property.Count; i++)
            {
                init.Add(enemy.init_property[i], enemy.init_value[i]);
                mult.Add(enemy.init_property[i], template.value[i]);
            }
            Property p1 = new Property { DicFloat = init };
            Property p2 = new Property { DicFloat = mult };
            var p3 = p1 * p2;
            hpSum += p3[e_GameProperty.MaxHp];
            mpSum += p3[e_GameProperty.MaxMp];
        }
        // The result is the mean MaxHp and MaxMp over all kills, scaled by distribution entries 0
        // and 1 and truncated to int. Kills giving 100 and 300 with distribution[0] at 0.5 yield
        // an hp of 100. With no kills, both stay 0.
        if (kills.Count > 0){
            hp = (int)(hpSum / kills.Count * SuperConfig.ConfigDataBase<c_Parameters>.First.distribution[0]);
            mp = (int)(mpSum / kills.Count * SuperConfig.ConfigDataBase<c_Parameters>.First.distribution[1]);
        }
    }

    public void OnSelect(int index)
    {
        switch (index)
        {
            case 0:
                CalculationRecovery(out int hp, out int mp);
                notice.text = SuperConfig.ConfigDataBase<c_Language>.Get("text_s1").ToString();
                // This only previews the gain on the frames of living heroes, and OnClick applies
                // the real values.
                foreach (var item in chaFrame)
                {
                    if (item.cha.IsDead){
                        continue;
                    }
                    item.HpPlus(hp);
                    item.MpPlus(mp);
                }
                break;
            case 1:
                notice.text = SuperConfig.ConfigDataBase<c_Language>.Get("text_s2").ToString();
                foreach (var item in chaFrame)
                {
                    item.StopPlus();
                    item.StopPlus();
                }
                break;
            case 2:
                notice.text = SuperConfig.ConfigDataBase<c_Language>.Get("text_s3").ToString();
                foreach (var item in chaFrame)
                {
                    item.StopPlus();
                    item.StopPlus();
                }
                break;
            default:
                break;
        }
        // A negative index puts the confirm button in its Failure state.
        selectButton.ButtonState = index < 0 ? SupperButtonState.Failure : SupperButtonState.Normal;
    }
}
