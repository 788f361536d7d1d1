/*
 * Opens the dialog that matches an explore option's type and passes the player's choice back
 * through the callback. Box options use the box dialog and Rocks options use the locker dialog.
 * Any other type opens nothing and never calls the callback. Both dialogs start hidden.
 */
using System;
using LegendWarProConfigCenter;
using UnityEngine;

public class OptionTipsManager : MonoBehaviour
{
    private static OptionTipsManager _instance;

    public static OptionTipsManager Instance
    {
        get { return _instance; }
    }

    public OpenBoxDialog openBoxDialog;
    public OpenLockerDialog openLockerDialog;

    private void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(OptionTipsManager));
            Destroy(gameObject);
            return;
        }

        _instance = GetComponent<OptionTipsManager>();

        openBoxDialog.gameObject.SetActive(false);
        openLockerDialog.gameObject.SetActive(false);

    }

    public void OpenDialog(c_ExploreOption exploreOption, Action<int, ItemData> select)
    {
        switch (exploreOption.explore_type)
        {
            case e_ExploreType.Box:
                openBoxDialog.Show(exploreOption, select);
                break;
            case e_ExploreType.Rocks:
                openLockerDialog.Show(exploreOption, select);
                break;
        }
    }
}
