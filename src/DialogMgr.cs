/*
 * Drives a dialog panel whose state lives in StoreManager.Instance.storeExplore rather than in
 * this component. The public methods write the dialog text key and the option keys into that store
 * and set Change, and Update reads them back every frame. While the panel is hidden, Update shows
 * it once dialogText is non-null. While it is shown, Update rebuilds the option objects whenever
 * the option keys change, ordered by descending order. Close clears the stored text and options
 * and hides the panel. Awake keeps a single instance, and any later copy destroys itself.
 */
using LegendWarProConfigCenter;
using SuperConfig;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogMgr : MonoBehaviour
{
    public static DialogMgr Instance
    {
        get
        {
            return _instance;
        }
    }
    private static DialogMgr _instance;

    public GameObject container;

    public RectTransform optionAdd;

    public Text text;

    public Bag bag;

    void Awake()
    {
        // A second DialogMgr destroys its own GameObject and returns, so Instance keeps pointing
        // at the first one.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning($"出现多个对象\nError@{typeof(DialogMgr)}");
            Destroy(gameObject);
            return;
        }
        _instance = GetComponent<DialogMgr>();
    }

    // Start is called before the first frame update
    void Start()
    {
        container.SetActive(false);
    }

    public void Init(c_Dialog config)
    {
        // The title is set before the options, and each step marks the store as changed.
        SetTitle(config.default_text);
        SetOptions(config.options);
    }

    public void Close()
    {
        StoreUnitExplore store = StoreManager.Instance.storeExplore;
        // Clearing dialogText stops Update from reopening the panel on the next frame, because the
        // reopen check only fires while dialogText is non-null.
        store.dialogText = null;
        store.optionList.Clear();
        store.Change = true;
        container.SetActive(false);
    }

    /// <summary>
    /// 设置对话标题
    /// </summary>
    /// <param name="lag"></param>
    public void SetTitle(c_Language lag)
    {
        StoreUnitExplore store = StoreManager.Instance.storeExplore;
        // The text is shown at once, and the key is kept in the store so that Update can rebuild
        // the text through c_Language._ whenever it reopens the hidden panel.
        text.text = lag.ToString();
        //记录store
        store.dialogText = lag.key;
        store.Change = true;
    }


    // Update is called once per frame
    void Update()
    {
        StoreUnitExplore store = StoreManager.Instance.storeExplore;
        if (container.activeSelf == false)
        {
            if (store.dialogText != null)
            {
                //对话模式
                text.text = c_Language._(store.dialogText);
                container.SetActive(true);
            }
        }
        else
        {
            // Summing the hash codes of the non-null option keys gives a cheap signature of the
            // current option list, which is compared with lastHas to decide whether to rebuild.
            int hasNum = 0;
            store.optionList.ForEach(o =>
            {
                if (o != null)
                {

                    hasNum += o.GetHashCode();
                }
            });
            if (lastHas != hasNum)
            {
                lastHas = hasNum;
                // The old option objects under optionAdd are destroyed before the new ones are
                // generated, so the options never pile up.
                SuperTool.Clear(optionAdd);
                List<c_DialogOption> current = new List<c_DialogOption>();
                store.optionList.ForEach(o => current.Add(ConfigDataBase<c_DialogOption>.Get(o)));
                // The comparer returns -1 when l.order is larger, so higher order comes first; for
                // example, orders 1, 3, 2 come out as 3, 2, 1.
                current.Sort((l, r) => l.order > r.order ? -1 : l.order == r.order ? 0 : 1);
                foreach (var item in current)
                {
                    //生成对话选项
                    GameObject op = SuperResource.GetInstance("对话选项");
                    DialogOption dialogOption = op.GetComponent<DialogOption>();
                    dialogOption.Init(item);
                    SuperTool.SetParentReset(op.transform, optionAdd);
                }
            }
        }
    }

    /// <summary>
    /// This holds the hash-sum signature of the option list that was last drawn, and Update
    /// compares against it.
    /// </summary>
    private int lastHas = 0;

    public void SetOptions(List<c_DialogOption> ops)
    {
        StoreUnitExplore store = StoreManager.Instance.storeExplore;
        store.optionList.Clear();
        // Only the keys are stored; Update turns them back into configs through
        // ConfigDataBase<c_DialogOption>.Get.
        ops.ForEach(t => store.optionList.Add(t.key));
        store.Change = true;
    }

    public void RemoveOption(c_DialogOption op)
    {
        StoreUnitExplore store = StoreManager.Instance.storeExplore;
        // Only the first matching key is removed. A key that is missing leaves the list as it is,
        // but Change is still set.
        int index = store.optionList.IndexOf(op.key);
        if (index >= 0) store.optionList.RemoveAt(index);
        store.Change = true;
    }

    public void Clear()
    {
        StoreUnitExplore store = StoreManager.Instance.storeExplore;
        store.optionList.Clear();
        store.Change = true;
    }

    public void AddOption(c_DialogOption op)
    {
        StoreUnitExplore store = StoreManager.Instance.storeExplore;
        // Nothing stops duplicates, so adding the same option twice stores its key twice.
        store.optionList.Add(op.key);
        store.Change = true;
    }
}
