/*
 * The unit information panel, opened on a long press or right click of a hero box, a trip hero
 * icon or a unit on the battle grid. Set shows the unit's name and its main properties as ProPair
 * rows, hero or enemy alike. The view closes it (its close button turns container off).
 */
using LegendWarProConfigCenter;
using UnityEngine;
using UnityEngine.UI;

public class UnitInf : MonoBehaviour
{
    static readonly e_GameProperty[] pros =
    {
        e_GameProperty.CurrentHp, e_GameProperty.CurrentMp, e_GameProperty.BaseDamage, e_GameProperty.Physical,
        e_GameProperty.Magic, e_GameProperty.Defense, e_GameProperty.Resistance, e_GameProperty.Lucky,
        e_GameProperty.Speed, e_GameProperty.MoveCost, e_GameProperty.Vision
    };

    public static UnitInf Instance { get; private set; }

    public GameObject container;
    public Text unitName;
    public Transform propertyPos;

    void Awake()
    {
        Instance = this;
    }

    public void Set(Character cha)
    {
        container.SetActive(true);
        unitName.text = cha.Name;
        SuperTool.Clear(propertyPos);
        foreach (var pro in pros)
        {
            GameObject obj = SuperResource.GetInstance("ProPair");
            SuperTool.SetParentLocal(obj.transform, propertyPos);
            obj.GetComponent<ProPair>().Init(c_Language._(pro.ToString()), cha.GetProperty(pro).ToString("F0"));
        }
    }
}
