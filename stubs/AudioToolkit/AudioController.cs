// Stand-in for the audio toolkit (SingletonMonoBehaviour, AudioController, AudioObject). There is
// no sound device: an item plays for its clip length. A finished or stopped AudioObject goes back
// to the controller's pool, as the toolkit's pooled audio objects do: it stays a live object that
// no longer plays (a caller's reference is not null), and a later Play may reuse it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType(typeof(T)) as T;
            return instance;
        }
    }

    public static bool DoesInstanceExist() { return Instance != null; }
}

/// <summary>A named category with its volume, as set in the inspector.</summary>
[System.Serializable]
public class AudioCategory
{
    public string Name;
    public float Volume = 1f;
    public bool paused;
}

/// <summary>A named sound with the category it plays in and its clip length in seconds.</summary>
[System.Serializable]
public class AudioItem
{
    public string Name;
    public string category = "_SFX";
    public float clipLength;
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    public List<AudioCategory> AudioCategories = new List<AudioCategory>();
    public List<AudioItem> AudioItems = new List<AudioItem>();
    public string[] musicPlaylist = new string[0];

    internal readonly List<AudioObject> playing = new List<AudioObject>();
    internal readonly Stack<AudioObject> pool = new Stack<AudioObject>();
    AudioObject music;

    IEnumerable<AudioObject> Live { get { playing.RemoveAll(o => o == null); return playing.ToArray(); } }

    AudioCategory Category(string name) { return AudioCategories.FirstOrDefault(c => c.Name == name); }

    AudioObject Start(string audioID, string category, float volume, float delay, bool loop)
    {
        AudioItem item = AudioItems.FirstOrDefault(i => i.Name == audioID);
        AudioObject o = null;
        while (o == null && pool.Count > 0) o = pool.Pop();
        if (o == null)
        {
            var go = new GameObject("AudioObject");
            go.transform.parent = transform;
            o = go.AddComponent<AudioObject>();
            o.controller = this;
        }
        o.name = "AudioObject " + audioID;
        o.gameObject.SetActive(true);
        o.audioID = audioID;
        // An ID with no item still gives an object, in the category passed and with no clip
        // length, which stops once its delay has passed; the toolkit instead logs a warning and
        // returns null.
        o.category = item != null ? item.category : category;
        o.clipLength = item != null ? item.clipLength : 0f;
        o.volume = volume;
        o.delay = delay;
        o.loop = loop;
        AudioCategory c = Category(o.category);
        if (c != null && c.paused) o.Pause();
        playing.Add(o);
        return o;
    }

    public static AudioObject Play(string audioID) { return Play(audioID, 1f, 0f); }

    public static AudioObject Play(string audioID, float volume, float delay)
    {
        return DoesInstanceExist() ? Instance.Start(audioID, "_SFX", volume, delay, false) : null;
    }

    public static bool Stop(string audioID) { return Stop(audioID, 0f); }

    public static bool Stop(string audioID, float fadeOut)
    {
        if (!DoesInstanceExist()) return false;
        AudioObject[] found = Instance.Live.Where(o => o.audioID == audioID).ToArray();
        foreach (AudioObject o in found) o.Stop();
        return found.Length > 0;
    }

    public static bool IsPlaying(string audioID)
    {
        return DoesInstanceExist() && Instance.Live.Any(o => o.audioID == audioID && o.IsPlaying());
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        AudioCategory c = DoesInstanceExist() ? Instance.Category(name) : null;
        if (c != null) c.Volume = volume;
    }

    public static void PauseCategory(string name) { SetPaused(name, true); }

    public static void UnpauseCategory(string name) { SetPaused(name, false); }

    static void SetPaused(string name, bool paused)
    {
        if (!DoesInstanceExist()) return;
        AudioCategory c = Instance.Category(name);
        if (c != null) c.paused = paused;
        foreach (AudioObject o in Instance.Live.Where(o => o.category == name))
        {
            if (paused) o.Pause(); else o.Unpause();
        }
    }

    /// <summary>Plays the first title of the playlist, in the music category, until StopMusic.</summary>
    public static AudioObject PlayMusicPlaylist()
    {
        if (!DoesInstanceExist() || Instance.musicPlaylist.Length == 0) return null;
        StopMusic();
        // The title loops and the list never moves on, whereas the toolkit's playlist goes on to
        // the next title when one ends.
        return Instance.music = Instance.Start(Instance.musicPlaylist[0], "_MUSIC", 1f, 0f, true);
    }

    public static void StopMusic()
    {
        if (DoesInstanceExist() && Instance.music != null) Instance.music.Stop();
        if (DoesInstanceExist()) Instance.music = null;
    }
}

public class AudioObject : MonoBehaviour
{
    public string audioID;
    public string category;
    public float clipLength;
    public float volume = 1f;
    public float delay;
    public bool loop;

    internal AudioController controller;
    float played;
    bool paused;

    public bool IsPlaying() { return this != null && gameObject.activeSelf && !paused; }
    public bool IsPaused() { return paused; }
    public void Pause() { paused = true; }
    public void Unpause() { paused = false; }

    public void Stop()
    {
        if (this == null || !gameObject.activeSelf) return;
        played = 0f;
        paused = false;
        gameObject.SetActive(false);
        if (controller == null) return;
        controller.playing.Remove(this);
        controller.pool.Push(this);
    }
    /// <summary>
    /// The fade length is ignored and the object stops at once; the toolkit's Stop with a fade
    /// lowers the volume over that many seconds before it stops.
    /// </summary>
    public void Stop(float fadeOut) { Stop(); }

    void Update()
    {
        if (paused) return;
        played += Time.deltaTime;
        if (!loop && played >= delay + clipLength) Stop();
    }
}
