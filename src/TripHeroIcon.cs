/*
 * Slot in the trip party showing one character's face, a close button and, if there is a place for
 * it, the first sale item's icon. Setting Character redraws all three and then calls the virtual
 * OnSetCharacter hook.
 */
using UnityEngine;
using UnityEngine.UI;
using SuperUI;

public class TripHeroIcon : MonoBehaviour
{
    public Image icon;
    public GameObject closeButton;
    public Transform saleItemPos;
    Character character;
    public Character Character
    {
        get => character;
        set
        {
            character = value;
            // A null character hides the icon and close button and clears the sale item place.
            icon.enabled = character != null;
            if (character != null)
                icon.sprite = SuperResource.GetObject<GameObject>(character.config.Face).GetComponent<SpriteRenderer>().sprite;
            closeButton.SetActive(character != null);
            if (saleItemPos != null)
            {
                SuperTool.Clear(saleItemPos);
                if (character != null)
                {
                    SuperTool.SetParentReset(SuperResource.GetInstance(character.config.GetPlayer().item_sale.item[0].icon).transform, saleItemPos);
                }
            }

            OnSetCharacter();
        }
    }

    /// <summary>
    /// Hook for subclasses that runs after every Character assignment.
    /// </summary>
    protected virtual void OnSetCharacter() { }

    public void OnCancel()
    {
        // Posts the cancel before clearing, so listeners still see the character in this slot.
        MessengerBulider.Post<TripHeroIcon>("MSG_HeroBoxCancel", this, MessengerMode.DONT_REQUIRE_LISTENER);
        this.Character = null;
    }

    public void OnClick()
    {
        // Clicking an empty slot does nothing.
        if (this.Character == null) return;
        UnitInf.Instance.Set(this.Character);
    }
}
