/*
 * Makes the camera ease toward a target unit or grid each LateUpdate, keeping z at -10, and then
 * lets the stage clamp the view. Setting a null or hidden target clears it and stops the
 * following.
 */
using UnityEngine;

//摄像机跟随对象
public class CameraFollow : MonoBehaviour
{
    private static CameraFollow _instance;
    public static CameraFollow Instance => _instance;

    private Transform trans;

    public CharacterUnit Unit
    {
        set
        {
            if (value == null || value.Blow == null || !value.Blow.Visible)
            {
                trans = null;
                return;
            }
            trans = value.transform;
        }
    }

    public StageGrid Grid
    {
        set
        {
            if (value == null || !value.Visible)
            {
                trans = null;
                return;
            }
            trans = value.transform;
        }
    }

    private const float Speed = 2f;

    private void Awake()
    {
        // A destroyed earlier instance compares equal to null in Unity, so a new object may
        // replace it.
        if(_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(CameraFollow));
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<CameraFollow>();
    }

    private void LateUpdate()
    {
        //寻找不到跟随目标时，不跟随
        if (trans == null)
        {
            return;
        }

        Vector2 origin = transform.position;
        Vector2 target = trans.position;

        // Moves a share of the remaining distance each frame; at DeltaTime 0.016 the factor is
        // 0.032, which covers 3.2% of the gap. Lerp clamps the factor to 1.
        Vector2 position = Vector2.Lerp(origin, target, Speed * SuperTimer.DeltaTime);
        transform.position = new Vector3(position.x, position.y, -10);

        //视野超出边界控制
        Stage.Instance.CamPositionFix();
    }
}
