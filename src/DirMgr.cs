/*
 * Shows a row of direction icons that mirrors storeExplore.historyMarks. OnEnable clears the icons
 * and subscribes to MSG_FindPath; when that message arrives, icons index to index+len-1 shine two
 * frames later. Update first skips a short wait, then adds one icon for each new mark, sets it up
 * with that mark, and re-centres the row. OnDisable releases the subscriptions tied to this
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

public class DirMgr : MonoBehaviour
{
    public static DirMgr Instance { get { return _instance; } }
    static DirMgr _instance;

    public RectTransform pos;
    private readonly List<DirIcon> icons = new List<DirIcon>();
    /// <summary>
    /// This is static, so the width is measured once from the first icon ever created and then
    /// shared by every instance.
    /// </summary>
    private static float iconSizeX;

    void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning($"出现多个对象\nError@{typeof(DirMgr)}");
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<DirMgr>();
    }

    int waitFrame = 0;

    void OnEnable()
    {
        // With waitFrame at 1, Update returns on two frames (1 becomes 0, then 0 becomes -1) and
        // starts adding icons on the third.
        waitFrame = 1;
        SuperTool.Clear(pos);
        icons.Clear();
        MessengerBulider builder = new MessengerBulider(this);
        builder.AddListener<int, int>("MSG_FindPath", (index, len) =>
        {
            SuperTimer.SetFramer(() =>
            {
                for (int i = 0; i < len; i++)
                {
                    icons[index + i].Shine();
                }
            }, 2);
        });
    }

    void OnDisable()
    {
        MessengerBulider.DisposeWith(this);
    }

    // Update is called once per frame
    void Update()
    {
        if (waitFrame >= 0)
        {
            waitFrame--;
            return;
        }
        // Icons are only ever appended for marks beyond the current icon count; a shorter history
        // leaves the existing icons as they are until OnEnable clears them.
        if (StoreManager.Instance.storeExplore.historyMarks.Count > icons.Count)
        {
            StoreUnitExplore store = StoreManager.Instance.storeExplore;
            for (int i = icons.Count; i < store.historyMarks.Count; i++)
            {
                int mark = store.historyMarks[i];
                GameObject d = SuperResource.GetInstance("dir_icon");
                if (iconSizeX <= 0)
                {
                    iconSizeX = d.GetComponent<RectTransform>().sizeDelta.x;
                }
                DirIcon di = d.GetComponent<DirIcon>();
                di.Init(mark);
                SuperTool.SetParentReset(d.transform, pos);
                icons.Add(di);
            }
            //刷新位置
            pos.anchoredPosition = new Vector2(-iconSizeX * StoreManager.Instance.storeExplore.historyMarks.Count / 2, 0);
        }
    }
}
