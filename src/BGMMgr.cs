/*
 * Plays background music through FMOD as a lazily created singleton. The constructor registers a
 * per-poll Update with SuperTimer and copies the saved mute flag. A bank must be loaded before its
 * events can play; loading creates one reusable instance per event path. Play stops everything
 * else and starts one event, which becomes the target of later volume changes. Update lowers the
 * music to 0.3 while SoundMgr reports sound playing and raises it back to 1 afterwards.
 */
using FMOD.Studio;

using FMODUnity;

using System;
using System.Collections.Generic;

/// <summary>
/// 音乐音效管理器，音效使用fmod插件实现
/// </summary>
public class BGMMgr
{
    private static BGMMgr _instance;
    public static BGMMgr Instance
    {
        get
        {
            return _instance ?? (_instance = new BGMMgr());
        }
    }

    /// <summary>
    /// One instance per event path, created when its bank loads and reused by every later Play.
    /// </summary>
    private readonly Dictionary<string, EventInstance> eventInstances = new Dictionary<string, EventInstance>();
    private readonly List<string> loadedBanks = new List<string>();
    /// <summary>
    /// The event that Volume and Mute act on; until the first Play it is not valid, so volume
    /// changes are not applied.
    /// </summary>
    private EventInstance playingEvent;
    /// <summary>
    /// Last unmuted volume; the getter reports 0 instead while muted.
    /// </summary>
    private float volume = 1f;
    private bool mute = false;
    protected BGMMgr()
    {
        // Direct construction after the singleton exists throws; Instance only assigns _instance
        // after the constructor returns.
        if (_instance != null)
        {
            throw new ArgumentException(string.Format("单利模式不能使用new，使用Instance访问唯一对象\nError@{0}", typeof(BGMMgr)));
        }
        SuperTimer.TryRegisterUpdate(Update);
        Init();
    }

    public string CurrentBgm { get; private set; } = null;


    public float Volume
    {
        get
        {
            if (Mute)
            {
                return 0;
            }
            return volume;
        }
        // While muted, the playing event gets 0 and the requested value is not stored, so the
        // earlier volume comes back on unmute.
        set
        {
            // With no valid playing event, the setter changes nothing, not even the stored volume.
            if (playingEvent.isValid())
            {

                if (Mute)
                {
                    playingEvent.setVolume(0);
                }
                else
                {
                    volume = value;
                    playingEvent.setVolume(value);
                }
            }
        }
    }
    public bool Mute
    {
        get { return mute; }
        // Assigning Volume to itself reapplies the state: muted, the getter yields 0; unmuted, it
        // yields the stored volume.
        set { mute = value; Volume = Volume; }
    }

    private bool last;
    /// <summary>
    /// Acts only when SoundMgr's playing flag flips, so the volume is not rewritten on every poll.
    /// </summary>
    private bool Update()
    {
        if (last != SoundMgr.Instance.Playing)
        {
            last = SoundMgr.Instance.Playing;
            if (last)
            {
                Volume = 0.3f;
            }
            else
            {
                Volume = 1;
            }
        }
        return false;
    }
    private void Init()
    {
        Mute = GameManager.Instance.setting.soundOff;
    }

    /// <summary>
    /// 加载音效bank
    /// </summary>
    /// <param name="bank">bank名</param>
    public void LoadBank(string bank)
    {
        // Loading the same bank twice is a no-op.
        if (loadedBanks.Contains(bank))
        {
            return;
        }

        RuntimeManager.LoadBank(bank);

        FMOD.Studio.Bank studioBank;
        // A bank that cannot be found after loading throws a plain Exception.
        if (RuntimeManager.StudioSystem.getBank("bank:/" + bank, out studioBank) != FMOD.RESULT.OK)
        {
            throw new Exception();
        }

        FMOD.Studio.EventDescription[] descriptions;
        studioBank.getEventList(out descriptions);

        string path;
        foreach (FMOD.Studio.EventDescription description in descriptions)
        {
            description.getPath(out path);
            // Paths that are already known keep their existing instance.
            if (!eventInstances.ContainsKey(path))
            {
                eventInstances.Add(path, RuntimeManager.CreateInstance(path));
            }
        }
        loadedBanks.Add(bank);
    }

    /// <summary>
    /// 卸载音效bank
    /// </summary>
    /// <param name="bank">bank名</param>
    public void UnloadBank(string bank)
    {
        // Unknown banks are ignored.
        if (!loadedBanks.Contains(bank))
        {
            return;
        }

        FMOD.Studio.Bank studioBank;
        if (RuntimeManager.StudioSystem.getBank("bank:/" + bank, out studioBank) != FMOD.RESULT.OK)
        {
            throw new Exception();
        }

        FMOD.Studio.EventDescription[] descriptions;
        studioBank.getEventList(out descriptions);

        string path;
        foreach (FMOD.Studio.EventDescription description in descriptions)
        {
            description.getPath(out path);
            // Each event is stopped and its instance dropped before the bank itself is unloaded.
            Stop(path);
            if (eventInstances.ContainsKey(path))
            {
                eventInstances.Remove(path);
            }
        }
        RuntimeManager.UnloadBank(bank);
        loadedBanks.Remove(bank);
    }

    /// <summary>
    /// 播放音效，eventName不能为""或null
    /// </summary>
    public EventInstance Play(string eventName, string stopMark = null)
    {

        // Throws when the event's bank has not been loaded.
        if (!eventInstances.ContainsKey(eventName))
        {
            throw new ArgumentException(string.Format("不存在{0}，播放事件前，要先加载相应的BANK", eventName));
        }

        PLAYBACK_STATE state;
        eventInstances[eventName].getPlaybackState(out state);
        // An event that is already current, playing or starting is returned as is; calling
        // Play("a") twice in a row starts it only once.
        if (CurrentBgm != eventName && state != PLAYBACK_STATE.PLAYING && state != PLAYBACK_STATE.STARTING)
        {
            StopAll();
            eventInstances[eventName].start();
            eventInstances[eventName].setVolume(Volume);
            playingEvent = eventInstances[eventName];
            CurrentBgm = eventName;
        }
        return eventInstances[eventName];
    }



    /// <summary>
    /// Unknown names are ignored; otherwise the event is stopped with fade-out unless it is already
    /// stopping or stopped.
    /// </summary>
    public void Stop(string eventName)
    {
        PLAYBACK_STATE state;
        if (!eventInstances.ContainsKey(eventName))
        {
            return;
        }
        eventInstances[eventName].getPlaybackState(out state);

        switch (state)
        {
            case PLAYBACK_STATE.STOPPING:
            case PLAYBACK_STATE.STOPPED:
                break;
            default:
                eventInstances[eventName].stop(STOP_MODE.ALLOWFADEOUT);
                break;
        }
        SuperTimer.CoroutineStop(eventName);
        // CurrentBgm is cleared whichever event was stopped, so StopAll always leaves it null.
        CurrentBgm = null;
    }

    /// <summary>
    /// Stops every loaded event, which is how Play makes sure only one track sounds.
    /// </summary>
    public void StopAll()
    {

        foreach (KeyValuePair<string, EventInstance> ei in eventInstances)
        {
            Stop(ei.Key);
        }
    }
}
