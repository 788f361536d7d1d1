/*
 * Plays the guide voices through FMOD as a lazily created singleton, beside BGMMgr's music. A bank
 * must be loaded before its events can play; loading creates one instance per event path. TryPlay
 * plays a guide voice only once per run, and not while muted, while another voice is playing or
 * when its bank is not loaded; Playing tells BGMMgr to lower the music meanwhile. The mute flag
 * starts from the saved setting.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 引导语音管理器
/// </summary>
public class SoundMgr
{
    private static SoundMgr _instance;
    public static SoundMgr Instance
    {
        get
        {
            return _instance ?? (_instance = new SoundMgr());
        }
    }

    private readonly Dictionary<string, EventInstance> eventInstances = new Dictionary<string, EventInstance>();
    private readonly List<string> loadedBanks = new List<string>();
    /// <summary>
    /// Voices already played in this run.
    /// </summary>
    private readonly HashSet<string> played = new HashSet<string>();
    private bool mute;

    protected SoundMgr()
    {
        Mute = GameManager.Instance.setting.soundOff;
    }

    /// <summary>
    /// Muting stops the voice that is playing.
    /// </summary>
    public bool Mute
    {
        get { return mute; }
        set
        {
            mute = value;
            if (mute)
            {
                foreach (var ei in eventInstances.Values)
                {
                    ei.stop(STOP_MODE.IMMEDIATE);
                }
            }
        }
    }

    /// <summary>
    /// 是否有语音正在播放
    /// </summary>
    public bool Playing
    {
        get
        {
            return eventInstances.Values.Any(ei =>
            {
                ei.getPlaybackState(out PLAYBACK_STATE state);
                return state == PLAYBACK_STATE.PLAYING || state == PLAYBACK_STATE.STARTING;
            });
        }
    }

    /// <summary>
    /// 加载音效bank
    /// </summary>
    public void LoadBank(string bank)
    {
        if (loadedBanks.Contains(bank))
        {
            return;
        }
        RuntimeManager.LoadBank(bank);
        foreach (string path in EventPaths(bank))
        {
            if (!eventInstances.ContainsKey(path))
            {
                eventInstances.Add(path, RuntimeManager.CreateInstance(path));
            }
        }
        loadedBanks.Add(bank);
    }

    /// <summary>
    /// 卸载音效bank，其事件先停止
    /// </summary>
    public void UnloadBank(string bank)
    {
        if (!loadedBanks.Contains(bank))
        {
            return;
        }
        foreach (string path in EventPaths(bank))
        {
            if (eventInstances.TryGetValue(path, out var ei))
            {
                ei.stop(STOP_MODE.IMMEDIATE);
                eventInstances.Remove(path);
            }
        }
        RuntimeManager.UnloadBank(bank);
        loadedBanks.Remove(bank);
    }

    private static IEnumerable<string> EventPaths(string bank)
    {
        if (RuntimeManager.StudioSystem.getBank("bank:/" + bank, out Bank studioBank) != FMOD.RESULT.OK)
        {
            throw new Exception();
        }
        studioBank.getEventList(out EventDescription[] descriptions);
        return descriptions.Select(d =>
        {
            d.getPath(out string path);
            return path;
        }).ToList();
    }

    /// <summary>
    /// 尝试播放引导语音: skipped when muted, while a voice plays, when played before in this run
    /// or when its bank is not loaded.
    /// </summary>
    public void TryPlay(string eventPath)
    {
        if (Mute || Playing || played.Contains(eventPath) || !eventInstances.TryGetValue(eventPath, out var ei))
        {
            return;
        }
        played.Add(eventPath);
        ei.start();
    }
}
