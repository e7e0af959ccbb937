/*
 * Keeps a scene's music and sound-effect sliders, the saved volume preferences and an AudioMixer
 * in step. On Start it fixes both slider ranges, reads the saved linear volumes, shows them on the
 * sliders without raising their change events and applies them to the mixer. The public setters
 * apply a new linear value and save it at once. Both apply methods turn the 0–1 value into
 * decibels before writing the mixer parameter.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class IngameAudioController : MonoBehaviour
{
    [Header("Audio Mixer (Перетащите сюда ваш микшер на игровой сцене)")]
    [SerializeField] private AudioMixer audioMixer;
    [SerializeField] private string musicVolumeParameter = "MusicVolume";
    [SerializeField] private string sfxVolumeParameter = "SFXVolume";

    [Header("UI Слайдеры этой сцены")]
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;

    private void Start()
    {
        // Настройка диапазонов
        if(musicSlider != null)
        {
            // The floor stays above zero because Log10(0) is negative infinity; 0.0001 maps to -80
            // dB.
            musicSlider.minValue = 0.0001f;
            musicSlider.maxValue = 1f;
        }
        
        if (sfxSlider != null)
        {
            sfxSlider.minValue = 0.0001f;
            sfxSlider.maxValue = 1f;
        }

        // These keys are fixed strings, separate from the serialized mixer parameter names, and
        // the setters below write the same keys. The default 0.75 gives about -2.5 dB.
        float savedMusic = PlayerPrefs.GetFloat("MusicVolume", 0.75f);
        float savedSFX = PlayerPrefs.GetFloat("SFXVolume", 0.75f);

        if (musicSlider != null)
        {
            // Setting without notify keeps any onValueChanged listener, such as the setters, from
            // firing and saving during setup.
            musicSlider.SetValueWithoutNotify(savedMusic);
        }
            
        if (sfxSlider != null)
        {
            sfxSlider.SetValueWithoutNotify(savedSFX);
        }

        ApplyMusicVolume(savedMusic);
        ApplySFXVolume(savedSFX);
    }

    public void SetMusicVolume(float volume)
    {
        ApplyMusicVolume(volume);
        PlayerPrefs.SetFloat("MusicVolume", volume);
        PlayerPrefs.Save();
    }

    public void SetSFXVolume(float volume)
    {
        ApplySFXVolume(volume);
        PlayerPrefs.SetFloat("SFXVolume", volume);
        PlayerPrefs.Save();
    }

    private void ApplyMusicVolume(float volume)
    {
        // For example, 0.5 gives 20 × Log10(0.5) ≈ -6.02 dB and 1 gives 0 dB. The clamp keeps
        // values from outside the slider range finite.
        float db = Mathf.Log10(Mathf.Clamp(volume, 0.0001f, 1f)) * 20;
        audioMixer.SetFloat(musicVolumeParameter, db);
    }

    private void ApplySFXVolume(float volume)
    {
        float db = Mathf.Log10(Mathf.Clamp(volume, 0.0001f, 1f)) * 20;
        audioMixer.SetFloat(sfxVolumeParameter, db);
    }
}
