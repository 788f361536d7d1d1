/*
 * Shows the sortie screen for a scheduled enemy attack. Init stores the battle config, rebuilds
 * the list of available heroes and listens for hero-box cancel messages. Update enables the fight
 * button only while the trip list holds a hero. OnFight asks for confirmation when the "battle"
 * bag is not empty, and Battle then records the attack key and configures the battle game state
 * before switching to it. Awake keeps a single instance and starts the page hidden.
 */
using LegendWarProConfigCenter;

using UnityEngine;
using UnityEngine.UI;

using SuperUI;

/// <summary>
/// 敌人来袭的出征界面
/// </summary>
public class EnemyAttackPage : MonoBehaviour
{
    /// <summary>
    /// Awake 设置单一实例
    /// </summary>
    private static EnemyAttackPage _instance;

    /// <summary>
    /// 挑战关卡数据
    /// </summary>
    private c_DaliyBattle config;

    /// <summary>
    /// 敌人来袭页面框架
    /// </summary>
    public GameObject container;

    /// <summary>
    /// 英雄选择框显示位置
    /// </summary>
    /// <value></value>
    public Transform heroPos;

    /// <summary>
    /// 本次出征英雄
    /// </summary>
    public TripList tripList;

    /// <summary>
    /// 挑战按钮
    /// </summary>
    public SuperButton bt_fight;
    /// <summary>
    /// Awake 设置单一实例Get
    /// </summary>
    public static EnemyAttackPage Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// 游戏初始化时调用
    /// </summary>
    void Awake()
    {
        // A second live instance destroys its own GameObject and leaves the registered one in
        // place.
        if (_instance != null && _instance.gameObject != null)
        {
            Debug.LogWarning("出现多个对象\nError@" + typeof(EnemyAttackPage));
            GameObject.Destroy(this.gameObject);
            return;
        }

        _instance = GetComponent<EnemyAttackPage>();
        // The page starts hidden and only appears once Init calls Open.
        Close();
    }

    /// <summary>
    /// 初始化方法，由EnemyAttackProgress在当前日期达到时调用
    /// </summary>
    /// <param name="config"></param>
    public void Init(c_DaliyBattle config)
    {
        // The config must be stored before Open, because Open reads number_of_combatants from it.
        this.config = config;
        Open();

        // The listener of an earlier Init goes first, so one listener answers.
        MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
        MessengerBulider builder = new MessengerBulider(this);
        builder.AddListener<TripHeroIcon>("MSG_HeroBoxCancel", (icon) =>
        {
            // Finds the first hero box whose character matches the cancelled icon, unticks it and
            // stops searching.
            for (int i = 0; i < heroPos.childCount; i++)
            {
                HeroBoxLeft boxLeft = heroPos.GetChild(i).GetComponent<HeroBoxLeft>();
                if (boxLeft.cha == icon.Character)
                {
                    boxLeft.IsOn = false;
                    break;
                }
            }
        });
    }

    /// <summary>
    /// 设置挑战按钮的状态
    /// </summary>
    void Update()
    {
        // Runs every frame, so the button follows the trip list at once; for example, a Count of 0
        // gives Failure and 1 gives Normal.
        bt_fight.ButtonState = tripList.Count > 0 ? SupperButtonState.Normal : SupperButtonState.Failure;
    }

    /// <summary>
    /// 关闭界面
    /// </summary>
    public void Close()
    {
        container.SetActive(false);
    }

    /// <summary>
    /// 打开界面，由Init调用
    /// </summary>
    public void Open()
    {
        // Sizes the trip list from the config before any hero boxes are built.
        tripList.Init(config.number_of_combatants);

        //移除所有英雄左
        SuperTool.Clear(heroPos);
        //找到正常的英雄，除了死去的和受伤的
        var aliveHero = StoreManager.Instance.heros.FindAll(h => !h.IsDead && h.storeHero.state != HeroState.OnExplore);
        foreach (Character character in aliveHero)
        {
            GameObject obj = SuperResource.GetInstance("英雄框(出征)");
            // Each hero gets a fresh box instance parented under heroPos with a reset transform.
            SuperTool.SetParentReset(obj.transform, heroPos);
            HeroBoxLeft boxLeft = obj.GetComponent<HeroBoxLeft>();
            boxLeft.Init(character);
        }
        // The container is shown only after the list is fully rebuilt.
        container.SetActive(true);
    }

    /// <summary>
    /// 声明出战方式
    /// </summary>
    public void OnFight()
    {
        // Any item in the "battle" bag triggers a question first, and Battle runs only from the
        // confirm callback.
        if(BagManager.Instance.GetBag("battle").ItemCount > 0)
        {
            MsgBox.Instance.Ask
            (
                "notice_清空背包",
                () => { Battle(); },
                null
            );
        }
        else
        {
            Battle();
        }
        
    }

    /// <summary>
    /// 开始战斗
    /// </summary>
    void Battle()
    {
        // Records which daily battle is being fought and raises the store unit's Change flag.
        StoreManager.Instance.storeAttackData.daliyBattle = config.key;
        StoreManager.Instance.storeAttackData.Change = true;

        // The battle state's fields are filled before Switch so they are in place when the state
        // starts; enemies use config positions, not random ones.
        GameStateBattle battle = (GameDispatcher.Instance.GetGameStateInstance("Battle") as GameStateBattle);
        battle.map = config.map;
        battle.extraEvents = config.extra_event;
        battle.createEnemyRandomPosition = false;
        battle.playerCharacters = tripList.Characters;
        battle.enemyGroup = config.enemy;
        battle.enemyLv = config.level;
        battle.brightness = config.brightness;

        // The battle music starts in the callback passed to Switch.
        GameDispatcher.Instance.Switch("Battle", true, () =>
        {
            BGMMgr.Instance.Play(config.bgm);
        });
    }
}
