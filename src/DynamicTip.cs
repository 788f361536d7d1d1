/*
 * Places a tooltip next to a world object or UI element and keeps it inside the visible canvas.
 * Set chooses the anchor's camera and starts Wait. Two frames later, Wait reparents the tip under
 * content and converts the anchor to canvas coordinates. It then pushes the tip toward the screen
 * centre according to the anchor's quadrant, corrects for the tip's pivot, clamps it to the UI
 * camera's bounds and shows it. Close empties and hides content after the same two-frame wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DynamicTip : MonoBehaviour
{
    [SerializeField]private Camera uiCamera;
    [SerializeField]private RectTransform canvas;
    [SerializeField]private GameObject content;
    public bool Show => content.activeSelf;
    private static DynamicTip _instance;
    public static DynamicTip Instance => _instance;

    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null) {
            Debug.LogWarning("出现多个对象\nError@" + typeof(DynamicTip));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<DynamicTip>();
        Close();
    }

    public void Set(Transform align, RectTransform tar)
    {
        // A RectTransform anchor is read through the UI camera and any other Transform through
        // Camera.main. The tip itself is always measured with the UI camera.
        if (align is RectTransform){
            SuperTimer.CoroutineStart(Wait(align, uiCamera, tar,uiCamera), this);
        } else {
            SuperTimer.CoroutineStart(Wait(align, Camera.main, tar, uiCamera), this);
        }
    }

    private IEnumerator Wait(Transform align,Camera alignCamera, RectTransform tar,Camera tarCamera)
    {
        RectTransform rtAlign = align as RectTransform;
        yield return SuperTimer.WaitFrame(2);
        SuperTool.SetParentReset(tar, content.transform);
        Vector2 pos = SuperTool.ToCanvasPostion(canvas, alignCamera, align.position);
        // align is typed Transform here, so this call resolves to the Transform overload even when
        // align is a RectTransform.
        int quadrant = GetQuadrant(alignCamera, align);
        // Each case moves the tip toward the screen centre by half its size. In quadrant 1 (upper
        // right), a 200 by 100 tip moves by (-100, -50), which puts its corner on the anchor
        // point.
        if (rtAlign == null){
            switch (quadrant)
            {
                case 1:
                    pos.x -= tar.sizeDelta.x / 2f;
                    pos.y -= tar.sizeDelta.y / 2f;
                    break;
                case 2:
                    pos.x += tar.sizeDelta.x / 2f;
                    pos.y -= tar.sizeDelta.y / 2f;
                    break;
                case 3:
                    pos.x += tar.sizeDelta.x / 2f;
                    pos.y += tar.sizeDelta.y / 2f;
                    break;
                case 4:
                    pos.x -= tar.sizeDelta.x / 2f;
                    pos.y += tar.sizeDelta.y / 2f;
                    break;
                default:
                    break;
            }
        } else {
            // For a UI anchor, the offset also clears the anchor's own rect on that side. In
            // quadrant 1, a 100-wide anchor with pivot.x 0.5 adds another 50 to the left shift.
            switch (quadrant)
            {
                case 1:
                    pos.x -= tar.sizeDelta.x / 2f + rtAlign.sizeDelta.x * rtAlign.pivot.x;
                    pos.y -= tar.sizeDelta.y / 2f + rtAlign.sizeDelta.y * rtAlign.pivot.y;
                    break;
                case 2:
                    pos.x += tar.sizeDelta.x / 2f + rtAlign.sizeDelta.x * (1 - rtAlign.pivot.x);
                    pos.y -= tar.sizeDelta.y / 2f + rtAlign.sizeDelta.y * rtAlign.pivot.y;
                    break;
                case 3:
                    pos.x += tar.sizeDelta.x / 2f + rtAlign.sizeDelta.x * (1 - rtAlign.pivot.x);
                    pos.y += tar.sizeDelta.y / 2f + rtAlign.sizeDelta.y * (1 - rtAlign.pivot.y);
                    break;
                case 4:
                    pos.x -= tar.sizeDelta.x / 2f + rtAlign.sizeDelta.x * rtAlign.pivot.x;
                    pos.y += tar.sizeDelta.y / 2f + rtAlign.sizeDelta.y * (1 - rtAlign.pivot.y);
                    break;
                default:
                    break;
            }
        }

        //Pivot处理，将UI中心对齐到Pivot上
        pos.x += tar.sizeDelta.x * (tar.pivot.x - 0.5f);
        // For example, a width of 200 with pivot.x 0 moves pos.x by -100, so the left edge, where
        // the pivot sits, ends up 100 left of the intended centre.
        pos.y += tar.sizeDelta.y * (tar.pivot.y - 0.5f);
        //计算可点范围
        var corners = SuperTool.GetOrthogonalCameraCorners(tarCamera);
        // The code treats l as the left and top bound and r as the right and bottom bound.
        Vector2 l = SuperTool.ToCanvasPostion(canvas, tarCamera, corners[0]);
        Vector2 r = SuperTool.ToCanvasPostion(canvas, tarCamera, corners[3]);
        //碰撞处理
        if (pos.x - tar.sizeDelta.x * tar.pivot.x < l.x) {
            pos.x = l.x + tar.sizeDelta.x * tar.pivot.x;
        } else if (pos.x + tar.sizeDelta.x * (1 - tar.pivot.x) > r.x) {
            pos.x = r.x - tar.sizeDelta.x * (1 - tar.pivot.x);
        }
        if (pos.y - tar.sizeDelta.y * tar.pivot.y < r.y) {
            pos.y = r.y + tar.sizeDelta.y * tar.pivot.y;
        } else if (pos.y + tar.sizeDelta.y * (1 - tar.pivot.y) > l.y) {
            pos.y = l.y - tar.sizeDelta.y * (1 - tar.pivot.y);
        }

        tar.anchoredPosition3D = pos;
        content.SetActive(true);
    }

    public void Close()
    {
        SuperTimer.CoroutineStart(WaitAndClose(), this);
    }

    private IEnumerator WaitAndClose()
    {
        yield return SuperTimer.WaitFrame(2);
        SuperTool.Clear(content.transform);
        content.SetActive(false);
        SuperTimer.CoroutineStop(this);
    }

    public static int GetQuadrant(Camera cam, Transform trans)
    {
        Vector3 screenPosition = cam.WorldToScreenPoint(trans.position); // 将世界坐标转换为屏幕坐标
        float halfWidth = cam.pixelWidth / 2f;
        float halfHeight = cam.pixelHeight / 2f;


        // The screen is split at its pixel centre, and points on the centre lines count as right
        // or upper. The throw is reached only when a coordinate is NaN.
        if (screenPosition.x >= halfWidth && screenPosition.y >= halfHeight)
        {
            return 1;
        }
        else if (screenPosition.x < halfWidth && screenPosition.y >= halfHeight)
        {
            return 2;
        }
        else if (screenPosition.x < halfWidth && screenPosition.y < halfHeight)
        {
            return 3;
        }
        else if (screenPosition.x >= halfWidth && screenPosition.y < halfHeight)
        {
            return 4;
        }
        else
        {
            throw new System.ArgumentException();
        }
    }

    public static int GetQuadrant(Camera cam, RectTransform trans)
    {
        // This overload takes the RectTransform's world position directly as screen coordinates,
        // with no camera conversion.
        Vector3 screenPosition = trans.position;
        float halfWidth = cam.pixelWidth / 2f;
        float halfHeight = cam.pixelHeight / 2f;


        if (screenPosition.x >= halfWidth && screenPosition.y >= halfHeight) {
            return 1;
        } else if (screenPosition.x < halfWidth && screenPosition.y >= halfHeight) {
            return 2;
        } else if (screenPosition.x < halfWidth && screenPosition.y < halfHeight) {
            return 3;
        } else if (screenPosition.x >= halfWidth && screenPosition.y < halfHeight) {
            return 4;
        } else {
            throw new System.ArgumentException();
        }
    }
}
