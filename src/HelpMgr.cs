/*
 * Runs the help panel as a scene singleton that starts hidden. Open creates one toggle button per
 * help config from a template, registers each with the toggle group and leaves none selected.
 * Selecting an index shows that config's content in the shared text field.
 */
using SuperUI;

using UnityEngine;
using UnityEngine.UI;

public class HelpMgr : MonoBehaviour
{
    public GameObject ex_btn;
    public Transform btns;
    public SuperToggleGroup group;
    public Text text;
    public GameObject container;

    private static HelpMgr _instance;
    public static HelpMgr Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// A duplicate destroys its own GameObject, and the first instance is hidden at startup.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning(string.Format("出现多个对象\nError@{0}", typeof(HelpMgr)));
            Destroy(this.gameObject);
            return;
        }
        _instance = this.GetComponent<HelpMgr>();
        Close();
    }

    public void Open()
    {
        container.SetActive(true);
        // The group is reset and the content text emptied before the buttons are built, so no
        // earlier selection stays on screen.
        group.ClearTrigger(true);
        text.text = "";
        // Each config gets a fresh copy of the template, activated and placed under btns before
        // its trigger joins the group.
        SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Help>.All.ForEach(c =>
        {
            var go = Instantiate(ex_btn);
            go.SetActive(true);
            SuperTool.SetParentReset(go.transform, btns, 0f, true);
            go.GetComponent<HelpBtn>().Init(c);
            group.AddTrigger(go.GetComponent<SuperTrigger>());
        });
        // An index of -1 is set so that no help entry starts selected.
        group.TurnOnByIndex = -1;
    }

    public void Close()
    {
        container.SetActive(false);
    }

    /// <summary>
    /// Looks the config up by the index the group reports and shows its content.
    /// </summary>
    public void OnSelect(int index)
    {
        var config = SuperConfig.ConfigDataBase<LegendWarProConfigCenter.c_Help>.Get(index);
        text.text = config.content.ToString();
    }
}
