/*
 * Plays sound effects and menu music through a fixed pool of AudioSources added to its own
 * GameObject and routed to an SFX mixer group. Each play picks a random clip from an array, takes
 * an idle source from the pool and adds a small random pitch shift. Hit ratings also set the
 * mixer's SfxCutoff parameter, and every other sound resets it to 22000. Because that value lives
 * on the shared mixer, whatever the latest call set applies to everything in the group. Awake sets
 * a static Instance for other scripts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SfxManager : MonoBehaviour
{
    public static SfxManager Instance { get; private set; }

    [Header("Настройки микшера")]
    [SerializeField] private string mixerNameInResources = "MainMixer";
    [SerializeField] private string sfxGroupName = "SFX";
    [Header("Связь с микшером")]
    [SerializeField] private AudioMixerGroup sfxGroup;

    [Header("Звуки интерфейса (UI)")]
    [SerializeField] private AudioClip[] buttonClickSounds;
    [SerializeField] private AudioClip[] buttonHoverSounds;
    [SerializeField] private AudioClip[] paperRustleSounds;
    [SerializeField] private AudioClip[] textDialogueSounds;
    [SerializeField] private AudioClip[] bellSounds;

    [Header("Звуки геймплея (Основа)")]
    [SerializeField] private AudioSource menuMusicSource;
    [SerializeField] private AudioClip[] menuThemes;
    [SerializeField] private AudioClip[] hitSounds;
    [SerializeField] private AudioClip[] wrongKeySounds;
    [SerializeField] private AudioClip[] missSounds;

    [Header("Настройки сочности (Juice)")]
    [Range(0.01f, 0.15f)]
    [SerializeField] private float pitchRandomness = 0.05f; 
    /// <summary>
    /// Minimum seconds between two typewriter sounds.
    /// </summary>
    [SerializeField] private float textSoundCooldown = 0.06f;

    /// <summary>
    /// Sources in the pool. When all are busy, slot 0 is cut off and reused, so the pool never
    /// grows past this.
    /// </summary>
    private const int POOL_SIZE = 16;
    private List<AudioSource> _pool = new List<AudioSource>();

    /// <summary>
    /// Time.time of the last typewriter sound that actually played.
    /// </summary>
    private float _lastTextSoundTime;

    void Awake()
    {
        Instance = this;
        // The pool is built in Awake, after serialized fields such as sfxGroup are loaded, so
        // every source gets the group.
        InitializePool();
    }

    void Start()
    {
        // Sounds start with the cutoff fully open.
        ResetMixerFilter();
    }

    private void InitializePool()
    {
        _pool.Clear();
        for (int i = 0; i < POOL_SIZE; i++)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;

            if (sfxGroup != null)
            {
                source.outputAudioMixerGroup = sfxGroup;
            }
            _pool.Add(source);
        }
    }

    private AudioSource GetFreeSource()
    {
        // An empty pool is rebuilt before searching.
        if (_pool == null || _pool.Count == 0)
            InitializePool();

        for (int i = 0; i < _pool.Count; i++)
        {
            // The first source that is not playing is returned; the null check passes over sources
            // destroyed elsewhere.
            if (_pool[i] != null && !_pool[i].isPlaying)
                return _pool[i];
        }

        // Every source is busy, so slot 0's sound is stopped and that source reused.
        if (_pool[0] != null)
        {
            _pool[0].Stop();
            return _pool[0];
        }
        // Slot 0 was destroyed, so a fresh source takes its place.
        AudioSource newSource = gameObject.AddComponent<AudioSource>();

        newSource.playOnAwake = false;
        if (sfxGroup != null)
        {
            newSource.outputAudioMixerGroup = sfxGroup;
        }

        _pool[0] = newSource;
        return newSource;
    }

    public void PlayMenuMusic()
    {
        // Random.Range with int bounds excludes the upper bound, so any theme can be picked;
        // menuThemes needs at least one clip.
        menuMusicSource.clip = menuThemes[Random.Range(0, menuThemes.Length)];
        menuMusicSource.Play();
    }

    public void PlaySfx(Rating rating)
    {
        // The defaults equal Perfect's settings, and each Rating value has its own case below.
        AudioClip[] target = hitSounds;
        float vol = 1f;
        float pan = 0f;
        float cutoff = 22000f;

        // Example: Bad plays a hit clip at volume 0.7 with a pan between -0.3 and 0.3 and a cutoff
        // of 10000. Miss keeps the cutoff at 22000 and the pan centred.
        switch (rating)
        {
            case Rating.Perfect:
                target = hitSounds;
                vol = 1.15f;
                pan = 0f;
                cutoff = 22000f;
                break;
            
            case Rating.Good:
                target = hitSounds;
                vol = 0.85f;
                pan = 0f;
                cutoff = 14000f;
                break;
            
            case Rating.Bad:
                target = hitSounds;
                vol = 0.7f;
                pan = Random.Range(-0.3f, 0.3f);
                cutoff = 10000f;
                break;
            
            case Rating.Wrong:
                target = wrongKeySounds;
                vol = 0.9f;
                cutoff = 8000f;
                break;
            
            case Rating.Miss:
                target = missSounds;
                vol = 0.7f;
                break;
        }
        if (sfxGroup != null && sfxGroup.audioMixer != null)
        {
            // This is set on the mixer, not on the source, so it also affects SFX still sounding
            // from the group.
            sfxGroup.audioMixer.SetFloat("SfxCutoff", cutoff);
        }

        PlayModifiedSound(target, vol, pan);
    }

    private void PlayModifiedSound(AudioClip[] clips, float volume, float pan)
    {
        if (clips == null || clips.Length == 0) return;

        AudioClip clip = clips[Random.Range(0, clips.Length)];
        AudioSource source = GetFreeSource();

        source.clip = clip;
        source.volume = volume;
        source.panStereo = pan;
        source.pitch = 1f + Random.Range(-pitchRandomness, pitchRandomness);

        source.Play();
    }

    public void PlayUiClick()
    {
        PlayStandardSound(buttonClickSounds);
    }

    public void PlayUiHover()
    {
        PlayStandardSound(buttonHoverSounds);
    }

    public void PlayPaperRustle()
    {
        PlayStandardSound(paperRustleSounds);
    }

    public void PlayBell()
    {
        PlayStandardSound(bellSounds);
    }

    /// <summary>
    /// Example: calls at 1.00, 1.04 and 1.08 s play sounds at 1.00 and 1.08 only, since 0.04 s is
    /// below the 0.06 s cooldown.
    /// </summary>
    public void PlayTextCharSound()
    {
        if (Time.time - _lastTextSoundTime < textSoundCooldown) return;
        
        _lastTextSoundTime = Time.time;

        PlayStandardSound(textDialogueSounds);
    }

    private void PlayStandardSound(AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0) return;
        
        AudioClip clip = clips[Random.Range(0, clips.Length)];
        AudioSource source = GetFreeSource();

        // The cutoff is reset so UI sounds play unfiltered, even right after a low-rated hit.
        ResetMixerFilter();
        
        source.clip = clip;
        source.volume = 1f; 
        source.panStereo = 0f;
        source.pitch = 1f + Random.Range(-pitchRandomness, pitchRandomness);

        source.Play();
    }

    private void ResetMixerFilter()
    {
        if (sfxGroup != null && sfxGroup.audioMixer != null)
        {
            sfxGroup.audioMixer.SetFloat("SfxCutoff", 22000f);
        }
    }
}
