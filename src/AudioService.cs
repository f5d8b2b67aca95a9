/*
 * Keeps a pool of AudioSources on this object, two per channel, and hands them out configured for
 * a named clip. GetAudioSource finds the clip's AudioData by clip name, picks the channel's first
 * source, or the next one if the first holds another clip, then applies the category volume, mixer
 * group and loop flag. PlayClip and StopClip both resolve their source through GetAudioSource, so
 * a name works only if audioDatas lists it. ChangeVolume stores a category's new volume and
 * applies it to sources of that category that are playing. The object survives scene loads.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class AudioData
{
    public AudioClip Clip;
    public AudioMixerGroup AudioMixerGroup;
    public EAudioCategory Category;
    public EAudioChannel Channel;
}

[System.Serializable]
public class AudioVolume
{
    [Range(0, 0.1f)]
    public float Volume;
    public EAudioCategory Category;
}

public class AudioService : AMonoBehaviourSingleton<AudioService>
{
    [SerializeField]
    private AudioMixer soundMixer;

    [SerializeField, Tooltip("C'est la liste des sons que pourra jouer notre gestionnaire de sons.")]
    private AudioData[] audioDatas;

    [SerializeField]
    private AudioVolume[] audioVolumes;

    private AudioSource[] sources;

    public AudioMixer SoundMixer
    {
        get { return soundMixer; }
    }

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    protected override void InitializeInstance()
    {
        // Sources are indexed as channel*2 and channel*2+1 by GetAudioSource.
        sources = new AudioSource[EnumerationHelper.Count<EAudioChannel>() * 2];

        for (int index = 0; index < sources.Length; index++)
            sources[index] = gameObject.AddComponent<AudioSource>();
    }

    public AudioSource GetAudioSource(string name, bool loop = false)
    {
        // The first entry whose clip name matches wins, and an unknown name gives null.
        AudioData audioData = System.Array.Find(audioDatas, data => data.Clip.name.Equals(name));

        if (audioData == null)
        {
            return null;
        }

        AudioClip clip = audioData.Clip;
        // Two sources per channel: the channel's first, and the one after it for a second clip.
        int index = (int)audioData.Channel * 2;

        // Decor, value 6, maps to sources 12 and 13, so the pool needs at least 13 entries for
        // that index to pass.
        if (sources.Length <= index)
            return null;

        AudioSource source = sources[index];

        // A repeat of the same clip reuses the first source, so the second is taken only when the
        // first already holds a different clip.
        if (source.clip != null && source.clip.name != name)
            source = sources[index + 1];

        // Volume comes from the first AudioVolume of the clip's category, and is reapplied on
        // every call.
        AudioVolume audioVolume = System.Array.Find(audioVolumes, volume => audioData.Category == volume.Category);

        if (source == null || audioVolume == null)
            return null;

        source.volume = audioVolume.Volume;
        source.clip = clip;
        source.outputAudioMixerGroup = audioData.AudioMixerGroup;
        source.loop = loop;

        return source;
    }

    public void ChangeVolume(EAudioCategory audioCategory, float volume)
    {
        // Stores the volume so later GetAudioSource calls for this category use it.
        System.Array.Find<AudioVolume>(audioVolumes,
            audioVolume => audioCategory == audioVolume.Category).Volume = volume;

        // Only sources that are playing a clip of this category change now, and stopped ones get
        // the stored value when next configured.
        System.Array.ForEach(
            System.Array.FindAll(sources, audioSource => audioSource.isPlaying && 
            System.Array.Exists(audioDatas, audioData => audioData.Clip.name.Equals(audioSource.clip.name) && audioData.Category == audioCategory)), source => source.volume = volume);
    }

    public void PlayClip(string name, bool loop = false)
    {
        AudioSource audioSource = GetAudioSource(name, loop);
        audioSource.Play();
    }

    public void StopClip(string name)
    {
        // Stop resolves the source the same way as play, so it stops the second source if the
        // channel's first holds another clip.
        AudioSource audioSource = GetAudioSource(name, false);
        audioSource.Stop();
    }

    public void PlayOnClickSound()
    {
        PlayClip("clic_menu_sound");
    }

    public void PlayOnSelectSound()
    {
        PlayClip("navigate_sound");
    }
}
