/*
 * Shows the current day and drives the next-day button. Each frame it shows Next Day only when
 * there is no attack and dailyButton is unlocked, and shows Open Attack only during an attack. A
 * click shows tomorrow's number and plays the title animation. When this animator reports Done,
 * Daily.DayPass runs and the title resets.
 */
using LegendWarProConfigCenter;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CityTitle : MonoBehaviour
{
    private static CityTitle _instance;
    public static CityTitle Instance
    {
        get
        {
            return _instance;
        }

    }
    public Text todayText;
    public Text tomorrowText;
    public Animator ani;

    public SuperUI.SuperButton nextDay;
    public SuperUI.SuperButton openAttack;
    public GameObject daily;

    bool animation;


    void Awake()
    {
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(CityTitle));
            Destroy(gameObject);
        }
        else
        {
            _instance = GetComponent<CityTitle>();
        }
    }

    void Start()
    {
        Fresh();
    }

    private void Update()
    {
        nextDay.gameObject.SetActive(!StoreManager.Instance.storeAttackData.isAttack && !Locker.Instance.IsLock("dailyButton"));
        openAttack.gameObject.SetActive(StoreManager.Instance.storeAttackData.isAttack);
        daily.gameObject.SetActive(!StoreManager.Instance.storeAttackData.isAttack);
    }

    public void Fresh()
    {
        // Waits one frame before writing, likely so that Daily's stored data has been assigned
        // first.
        SuperTimer.SetFramer(() =>
        {
            todayText.text = c_Language._("text_key_daliy").Replace("%n%", Daily.storeUnitDaily.today.ToString());
        }, 1);
    }

    public void OnNextClick()
    {
        // Clicks are ignored while fallBack is locked, while a day change is animating and while
        // the enemy attack progress is moving, so one click advances exactly one day.
        if (Locker.Instance.IsLock("fallBack") || animation || EnemyAttackProgress.Instance.Moving)
        {
            return;
        }

        animation = true;
        // The preview reads today + 1, so on day 3 it shows 4 before the day really changes.
        tomorrowText.text = c_Language._("text_key_daliy").Replace("%n%", (Daily.storeUnitDaily.today + 1).ToString());
        ani.SetBool("ani", true);
        SuperTimer.CoroutineStart(Wait());
    }

    bool LockButton()
    {
        return false;
    }

    public IEnumerator Wait()
    {
        // LockButton always returns false; it stays registered with AlowFun for the whole wait and
        // is removed at the end.
        SuperUI.SuperUIBase.AlowFun += LockButton;
        // Only the Done message from this title's own animator ends the wait.
        yield return SuperTimer.WaitMsg(MSG_Animate.Done, (o) => o == ani);
        Daily.Instance.DayPass();
        todayText.text = c_Language._("text_key_daliy").Replace("%n%", Daily.storeUnitDaily.today.ToString());
        todayText.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        animation = false;
        SuperUI.SuperUIBase.AlowFun -= LockButton;
    }
}
