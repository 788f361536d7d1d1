/*
 * Shows the heroes from StoreManager.GetTripHero in an item-use panel and lets the player drop bag
 * items onto one of them to consume the item. On Start, ItemUseFrame clears chaPos and adds one
 * instance of the "角色物品使用框" resource per hero, initialising its ItemUser. Each ItemUser redraws
 * its HP and MP bars every frame and can show an expected value through HpPlus and MpPlus. It
 * enlarges its container while an unlocked Item is dragged over it, and on drop runs OnUse;
 * success removes the item's store from the bag and destroys the item object.
 */
using UnityEngine;
using UnityEngine.UI;
using LegendWarProConfigCenter;
using System.Collections.Generic;
using SuperUI;

public class ItemUseFrame:MonoBehaviour
{
    public Transform chaPos;
    void Start()
    {
        chaPos.Clear();
        var list = StoreManager.Instance.GetTripHero();
        foreach (var item in list)
        {
            var obj = SuperResource.GetInstance("角色物品使用框");
            obj.GetComponent<ItemUser>().init(item);
            obj.transform.SetParentLocal(chaPos);
        }
    }
}
public class ItemUser:MonoBehaviour
{
    public Character cha;
    public Image face;
    public ProgressBar hp;
    public HpDisplayWithImage hpChange;
    public ProgressBar mp;
    public HpDisplayWithImage mpChange;
    public Animator ani;
    public Transform container;
    public void init(Character cha)
    {
        this.cha = cha;
        // The face sprite is taken from the SpriteRenderer of the prefab named by cha.config.Face.
        face.sprite = SuperResource.GetObject<GameObject>(cha.config.Face).GetComponent<SpriteRenderer>().sprite;
    }

    public void HpPlus(int v)
    {
        // Passes current HP plus v, divided by max HP, to hpChange as the expected value; MpPlus
        // does the same for MP.
        hpChange.Expected( (cha.GetProperty(e_GameProperty.CurrentHp,true)+v)/cha.GetProperty(e_GameProperty.MaxHp,true));
    }

    public void MpPlus(int v)
    {
        mpChange.Expected((cha.GetProperty(e_GameProperty.CurrentMp, true) + v) / cha.GetProperty(e_GameProperty.MaxMp, true));
    }
    public void StopPlus()
    {
        hpChange.Stop();
        mpChange.Stop();
    }

    void Update()
    {
        // Nothing is drawn until init has assigned a character.
        if(cha==null)
        {
            return;
        }
        hp.SetPercent(cha.GetProperty(e_GameProperty.CurrentHp,true) / cha.GetProperty(e_GameProperty.MaxHp,true));
        float maxMp = cha.GetProperty(e_GameProperty.MaxMp,true);
        // Characters with no MP pool, meaning maxMp of zero or less, have the MP bar hidden, so
        // the division never uses a zero maximum.
        if(maxMp >0)
        {
            mp.gameObject.SetActive(true);
            mp.SetPercent(cha.GetProperty(e_GameProperty.CurrentMp, true) / maxMp);
        }else
        {
            mp.gameObject.SetActive(false);
        }

        face.color = cha.IsDead ? Color.black : Color.white;
    }

    public void OnDrag(SuperDrag drag)
    {
        Item item=drag.GetComponent<Item>();
        if(item!=null&&!item.locked)
        {
            // Scaling x and y by 1.2 marks this character as a drop target; OnExit and OnDrop
            // restore the scale.
            container.localScale=new Vector3(1.2f,1.2f,1);
        }
    }

    public void OnExit(SuperDrag drag)
    {
        container.localScale=Vector3.one;
    }

    public void OnDrop(SuperDrag drag)
    {
        Item item = drag.GetComponent<Item>();
        if (item != null && !item.locked)
        {
            if (OnUse(item))
            {
                BagManager.Instance.Remove(item.data.store,true);
                Destroy(item.gameObject);
            }else
            {
                Tip.Instance.Tips("tip_物品不适用",null);
            }
        }
        // The scale is reset on every drop, including drops of locked items or of drags without an
        // Item.
        container.localScale = Vector3.one;
    }

    private bool OnUse(Item item)
    {
        c_Item config = item.data.config;
        var type = config.item_type;
        // Only Pharm items have an effect, and not on a dead character; every other type returns
        // false, and OnDrop then shows the not-applicable tip.
        if (type==e_ItemType.Pharm)
        {
            if(cha.IsDead)
            {
                return false;
            }
            //执行表达式
            if (config.arg_rpn != null)
            {
                // Every expression list is parsed into an RPN before any of them is executed
                // against the character.
                List<RPN> l_rpn = new List<RPN>();
                foreach (List<string> l_base in config.arg_rpn)
                {
                    RPN rpn = new RPN(l_base.ToArray());
                    l_rpn.Add(rpn);
                }
                foreach (RPN t_rpn in l_rpn)
                {
                    t_rpn.Execute(cha);//除了技能以外就只能说角色了
                }
            }
            //执行状态
            if (config.arg_state != null)
            {
                // arg_num[0] is passed along with arg_state, so a Pharm item with a state needs at
                // least one arg_num entry.
                StoreManager.Instance.storeExplore.AddStateToCharacter(cha, config.arg_state, config.arg_num[0]);
            }
            Effect();
            return true;
        }
        return false;
    }

    private void Effect()
    {
        ani.gameObject.SetActive(true);
        ani.SetBool("show",true);
    }
}
