// Stand-in for the ClockStone Audio Toolkit (AudioController, AudioItem, AudioSubItem, AudioObject): the calls
// the game makes. The controller is a component of a view (bgm bundle, AudioController) holding its items; an
// item plays its sub-items in order and loops the last one, on an AudioSource of its own AudioObject.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class AudioSubItem
{
    public AudioClip Clip;
}

[Serializable]
public class AudioItem
{
    public string Name;
    public List<AudioSubItem> subItems = new List<AudioSubItem>();
}

public class AudioController : MonoBehaviour
{
    [SerializeField]
    List<AudioItem> items;

    float m_volume = 1f;

    public static AudioController Instance { get; private set; }

    /// <summary>The global volume; playing objects follow it.</summary>
    public float Volume
    {
        get { return m_volume; }
        set
        {
            m_volume = value;
            foreach (var o in FindObjectsOfType<AudioObject>()) { o.volume = o.volume; }
        }
    }

    void Awake() { Instance = this; }

    public static AudioItem GetAudioItem(string name)
    {
        return Instance.items.FirstOrDefault(i => i.Name == name);
    }

    public static AudioObject Play(string name)
    {
        var item = GetAudioItem(name);
        if (item == null || item.subItems.Count == 0) { return null; }
        var go = new GameObject("AudioObject " + name, typeof(AudioSource), typeof(AudioObject));
        var audio = go.GetComponent<AudioObject>();
        audio.Begin(item);
        return audio;
    }
}

public class AudioObject : MonoBehaviour
{
    AudioItem m_item;
    int m_index;
    float m_volume = 1f;
    AudioSource m_source;

    /// <summary>The source it plays on, kept past Stop (the toolkit pools a stopped object, so setting it stays harmless).</summary>
    AudioSource source { get { return m_source ?? (m_source = GetComponent<AudioSource>()); } }

    /// <summary>The sub-item now playing.</summary>
    public AudioClip currentClip { get { return source.clip; } }

    public float volume
    {
        get { return m_volume; }
        set
        {
            m_volume = value;
            source.volume = value * (AudioController.Instance != null ? AudioController.Instance.Volume : 1f);
        }
    }

    internal void Begin(AudioItem item)
    {
        m_item = item;
        PlayAt(0);
    }

    void PlayAt(int index)
    {
        m_index = index;
        source.clip = m_item.subItems[index].Clip;
        source.loop = index == m_item.subItems.Count - 1;
        source.Play();
    }

    void Update()
    {
        if (m_item != null && !source.isPlaying && m_index < m_item.subItems.Count - 1) { PlayAt(m_index + 1); }
    }

    public bool IsPlaying() { return m_item != null && source.isPlaying; }

    public void Stop()
    {
        source.Stop();
        m_item = null;
        Destroy(gameObject);
    }
}
