/*
 * Drives the single status panel for CharacterUnit.CurrentUnit. Each frame, Update hides the panel
 * when no unit is current. For a controllable unit it shows the panel, refreshes portrait, border
 * colour and class name when the unit changes, and then rewrites the AP and HP bars and texts plus
 * either PP or MP. Awake keeps the first instance and destroys later copies.
 */
using LegendWarProConfigCenter;
using SuperConfig;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 人物头像。这个脚本与角色对应到一起后，会接受角色的数据反馈，然后做出相应的状态变化
/// </summary>
public class CharacterStatement : MonoBehaviour
{
    public GameObject content;
    public Image HearIcon;
    public Image border;
    public Text name;
    public ProgressBar apBar;
    public ProgressBar hpBar;
    public ProgressBar mpBar;
    public ProgressBar ppBar;
    public Text apText;
    public Text hpText;
    public Text mpText;
    public Text ppText;

    /// <summary>
    /// Update reads indices 0, 1 and 2, so at least three colours must be set.
    /// </summary>
    public Color[] colors;

    public static CharacterStatement Instance
    {
        get { return _instance; }
    }

    private static CharacterStatement _instance;
    private void Awake()
    {
        // The first instance stays; a later copy logs a warning and destroys its own GameObject.
        if (_instance != null && _instance.gameObject!=null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(CharacterStatement));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<CharacterStatement>();
    }

    private CharacterUnit last;
    private void Update()
    {
        CharacterUnit current = CharacterUnit.CurrentUnit;
        if (current == null)
        {
            content.SetActive(false);
            return;
        }
        // A current unit that cannot be controlled leaves the panel as it was, neither hidden nor
        // refreshed.
        if (current.CanControl)
        {
            if (!content.activeSelf)
                content.SetActive(true);

            // Portrait, border and name reload only when the current unit changes; the bars below
            // refresh every frame.
            if (current != last)
            {
                last = current;
                HearIcon.sprite = SuperResource.GetObject<GameObject>(current.Cha.config.Face).GetComponent<SpriteRenderer>().sprite;
                // Non-Player units get colors[2]; Player units get colors[0] or
                // colors[1] by CanControl.
                if (current.Cha.CharacterCamp != CharacterCamp.Player)
                {
                    border.color = colors[2];
                }
                else
                {
                    if (current.CanControl)
                    {
                        border.color = colors[0];
                    }
                    else
                    {
                        border.color = colors[1];
                    }
                }
                name.text = current.Cha.config.ClassName;
            }

            // AP is measured against the world-wide MaxAp in Property.worldPropertys, not a
            // per-character maximum. Example: current AP 6 with world MaxAp 10 gives a 0.6 bar and
            // the text "6 / 10".
            apBar.SetPercent(current.Cha.GetProperty(e_GameProperty.CurrentAp, true) / Property.worldPropertys[e_GameProperty.MaxAp]);
            apText.text = current.Cha.GetProperty(e_GameProperty.CurrentAp, true).ToString("F0") + " / " + Property.worldPropertys[e_GameProperty.MaxAp].ToString("F0");
            hpBar.SetPercent(current.Cha.GetProperty(e_GameProperty.CurrentHp, true) / current.Cha.GetProperty(e_GameProperty.MaxHp, true));
            hpText.text = current.Cha.GetProperty(e_GameProperty.CurrentHp, true).ToString("F0") + " / " + current.Cha.GetProperty(e_GameProperty.MaxHp, true).ToString("F0");

            // PP users show only the PP bar; otherwise a positive MaxMp shows only the MP bar, and
            // with neither both bars are hidden.
            if (current.Cha.config.ppUser)
            {
                ppBar.gameObject.SetActive(true);
                mpBar.gameObject.SetActive(false);
                ppBar.SetPercent(current.Cha.GetProperty(e_GameProperty.CurrentPp, true) / current.Cha.GetProperty(e_GameProperty.MaxPp, true));
                ppText.text = current.Cha.GetProperty(e_GameProperty.CurrentPp, true).ToString("F0") + " / " + current.Cha.GetProperty(e_GameProperty.MaxPp, true).ToString("F0");
            }
            else if (current.Cha.GetProperty(e_GameProperty.MaxMp, true) > 0)
            {
                ppBar.gameObject.SetActive(false);
                mpBar.gameObject.SetActive(true);
                mpBar.SetPercent(current.Cha.GetProperty(e_GameProperty.CurrentMp, true) / current.Cha.GetProperty(e_GameProperty.MaxMp, true));
                mpText.text = current.Cha.GetProperty(e_GameProperty.CurrentMp, true).ToString("F0") + " / " + current.Cha.GetProperty(e_GameProperty.MaxMp, true).ToString("F0");
            }
            else
            {
                ppBar.gameObject.SetActive(false);
                mpBar.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 点击该图标，跳转到这个角色的位置
    /// </summary>
    public void OnClickHead()
    {
        //标记为静态点击
        ClickMask.Click();
        // Marks a static click first so ClickMask.Clicked reports it, then makes the camera follow
        // the current unit.
        CameraFollow.Instance.Unit = CharacterUnit.CurrentUnit;
    }

    /// <summary>
    /// 长按时显示属性
    /// </summary>
    public void OnLongPress()
    {
        if (CharacterUnit.CurrentUnit == null)
            return;

        // Shows the attributes by reusing the unit's long-press handler with no touch info.
        CharacterUnit.CurrentUnit.Blow.On_LongPress(null);
    }
}
