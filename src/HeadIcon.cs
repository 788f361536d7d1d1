/*
 * Portrait icon for one character. Init sets the face sprite and border, Update switches the
 * border when the colour index changes, and LateUpdate shows the face only while the unit's Blow
 * is visible. Clicks move the camera to the unit, and long presses show its attributes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 角色的头像UI
/// </summary>
public class HeadIcon : MonoBehaviour
{
    [SerializeField]
    private GameObject[] border;
    [SerializeField]
    private Image face;


    /// <summary>
    /// Border index last shown, so SetBorder runs only when the index changes.
    /// </summary>
    private int lastColor;
    private Character cha;

    public void Init(Character cha)
    {
        //显示边框
        lastColor = ColorIndex(cha);
        SetBorder(lastColor);
        this.cha = cha;
        //人脸
        face.sprite = cha.Unit.Sprite;
    }

    // Update is called once per frame
    void Update()
    {
        if (cha == null)
            return;

        int currentColor = ColorIndex(cha);
        if (lastColor != currentColor)
        {
            SetBorder(currentColor);
            lastColor = currentColor;
        }
    }
    /// <summary>每帧末刷新显示状况</summary>
    private void LateUpdate()
    {
        if (cha == null || cha.Unit == null || cha.Unit.Blow==null)
            return;

        face.gameObject.SetActive(cha.Unit.Blow.Visible);
    }


    /// <summary>决定索引值</summary>
    private int ColorIndex(Character cha)
    {
        // 0 for camps other than Player; Player units get 1 if controllable, else
        // 2, indexing the border array.
        int i = 0;
        if (cha.CharacterCamp == CharacterCamp.Player)
        {
            i = cha.Unit.CanControl ? 1 : 2;
        }
        return i;
    }

    /// <summary>显示对应序号的边框</summary>
    private void SetBorder(int index)
    {
        for (int i = 0; i < border.Length; i++)
        {
            border[i].SetActive(index == i);
        }
    }

    /// <summary>
    /// 点击该图标，跳转到这个角色的位置
    /// </summary>
    public void OnClickHead()
    {
        //标记为静态点击
        ClickMask.Click();
        CameraFollow.Instance.Unit = cha.Unit;
    }

    /// <summary>
    /// 长按时显示属性
    /// </summary>
    public void OnLongPress()
    {
        // Long presses do nothing while the unit is hidden or off the grids.
        if (cha.Unit.Blow == null || !cha.Unit.Blow.Visible)
            return;

        cha.Unit.Blow.On_LongPress(null);
    }
}
