/*
 * Provides a bed slot icon that adds a therapy effect to the trip hero icon. SetHeroHospitalized
 * puts the hero into therapy, flags the save as changed and redraws, which hides the close button
 * for that hero.
 */
using LegendWarProConfigCenter;
using SuperUI;
using UnityEngine;
public class HospitalHeroIcon : TripHeroIcon
{
    public GameObject therapeuticEffect;
    /// <summary>
    /// 将选中的英雄设置为治疗状态
    /// </summary>
    public void SetHeroHospitalized()
    { 
        if (Character == null) { return; }
        Character.storeHero.state = HeroState.InTherapy;
        Character.storeHero.Change = true;
        OnSetCharacter(); 
    }
    protected override void OnSetCharacter()
    {
        if (Character == null)
        {
            therapeuticEffect.SetActive(false);
            return;
        }
        therapeuticEffect.SetActive(Character.storeHero.state == HeroState.InTherapy);
        closeButton.SetActive(Character.storeHero.state != HeroState.InTherapy);
    }
}
