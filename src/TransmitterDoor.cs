/*
 * Teleport door in the base: a click opens the trip page unless an attack is going on, and its
 * panel lists one info row per unlocked mission. The row list is rebuilt on enable and on each
 * DayPass message.
 */
using UnityEngine;

public class TransmitterDoor : MonoBehaviour
{
    public Transform infPos;
    public GameObject ins;

    public void OnClick()
    {
        if (StoreManager.Instance.storeAttackData.isAttack)
        {
            Tip.Instance.Tips("tip_无法进入");
            return;
        }

        BuildingPage.Instance.Open("trip");
    }

    void OnEnable()
    {
        RefreshInf(Daily.Instance.Today);

        var builder = new MessengerBulider(this);
        // Listener is removed by DisposeWith in OnDisable.
        builder.AddListener<int>(MSG_Daily.DayPass, RefreshInf);
    }
    void OnDisable()
    {
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
    }

    void RefreshInf(int a)
    {
        SuperTool.Clear(infPos);
        var list = StoreManager.Instance.storeExplore.unlockMission;
        // Walks the list backwards, so the newest unlocked mission is added first.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            // The ins template is copied and activated for each row.
            GameObject go = GameObject.Instantiate(ins);
            go.SetActive(true);
            go.GetComponent<TransDoorInf>().Init(list[i]);
            SuperTool.SetParentReset(go.transform, infPos);
        }
    }
}
