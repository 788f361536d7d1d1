// Stand-in for the FMOD sound engine and its Unity integration (a device: nothing is heard).
// Banks load and unload by name: a bank is a text file <name>.bank under
// Application.streamingAssetsPath listing one event path a line, optionally followed by the
// event's length in seconds (without one the event plays until stopped). Event instances are
// created, start, stop and report their playback state, which follows UnityEngine.Time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FMOD
{
    public enum RESULT { OK, ERR_EVENT_NOTFOUND, ERR_INVALID_HANDLE }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    internal sealed class EventData
    {
        public string path;
        public float length = -1;
    }

    internal sealed class InstanceData
    {
        public EventData ev;
        public float volume = 1;
        public float startedAt = -1;
    }

    public struct EventDescription
    {
        internal EventData data;

        public RESULT getPath(out string path)
        {
            path = data == null ? null : data.path;
            return data == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct EventInstance
    {
        internal InstanceData data;

        public bool isValid() { return data != null; }

        public RESULT start()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.startedAt = UnityEngine.Time.time;
            return RESULT.OK;
        }

        /// <summary>
        /// Both stop modes stop the instance at once here. In FMOD, ALLOWFADEOUT lets the event
        /// fade out and report STOPPING until it ends.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.startedAt = -1;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            data.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = isValid() ? data.volume : 0;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Only PLAYING or STOPPED is ever reported, unlike FMOD, which also reports STARTING and
        /// STOPPING. The length is timed with UnityEngine.Time.time, so it stretches with
        /// Time.timeScale, which FMOD playback does not follow.
        /// </summary>
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = PLAYBACK_STATE.STOPPED;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (data.startedAt >= 0 && (data.ev.length < 0 || UnityEngine.Time.time - data.startedAt < data.ev.length))
                state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }
    }

    public struct Bank
    {
        internal List<EventData> events;

        public RESULT getEventList(out EventDescription[] array)
        {
            array = (events ?? new List<EventData>()).Select(e => new EventDescription { data = e }).ToArray();
            return events == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct System
    {
        public RESULT getBank(string path, out Bank bank)
        {
            var name = path.StartsWith("bank:/") ? path.Substring(6) : path;
            bank = new Bank();
            if (!FMODUnity.RuntimeManager.banks.TryGetValue(name, out var events)) return RESULT.ERR_EVENT_NOTFOUND;
            bank.events = events;
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    public class BankLoadException : Exception
    {
        public BankLoadException(string path, string message) : base("could not load bank " + path + ": " + message) { }
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("event not found: " + path) { }
    }

    public static class RuntimeManager
    {
        internal static readonly Dictionary<string, List<FMOD.Studio.EventData>> banks = new Dictionary<string, List<FMOD.Studio.EventData>>();

        public static FMOD.Studio.System StudioSystem { get { return new FMOD.Studio.System(); } }

        public static void LoadBank(string bankName, bool loadSamples = false)
        {
            // A repeated load is ignored and UnloadBank drops the bank at once, with loadSamples
            // ignored. FMOD's RuntimeManager counts loads and unloads a bank only when every load
            // has been matched by an unload.
            if (banks.ContainsKey(bankName)) return;
            var file = Path.Combine(UnityEngine.Application.streamingAssetsPath, bankName + ".bank");
            if (!File.Exists(file)) throw new BankLoadException(file, "File not found");
            banks[bankName] = File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0).Select(l =>
            {
                var parts = l.Split('\t');
                return new FMOD.Studio.EventData
                {
                    path = parts[0],
                    length = parts.Length > 1 ? float.Parse(parts[1], global::System.Globalization.CultureInfo.InvariantCulture) : -1
                };
            }).ToList();
        }

        public static void UnloadBank(string bankName) { banks.Remove(bankName); }

        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            var ev = banks.Values.SelectMany(b => b).FirstOrDefault(e => e.path == path);
            if (ev == null) throw new EventNotFoundException(path);
            return new FMOD.Studio.EventInstance { data = new FMOD.Studio.InstanceData { ev = ev } };
        }
    }
}
