/*
 * Backs the settings menu. It fills the resolution and FPS dropdowns, applies resolution,
 * fullscreen, frame cap and two mixer volumes, and stores each in PlayerPrefs. Start builds both
 * dropdowns before LoadSettings so that restored indexes point into filled option lists.
 * LoadSettings reapplies fullscreen, FPS and volumes through the same public setters the UI calls,
 * and these setters save again. The saved resolution index only selects a dropdown entry, and a
 * resolution is applied only by SetResolution.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class GameSettings : MonoBehaviour
{
    [Header("Audio Settings")]
    [SerializeField] private AudioMixer audioMixer;
    [SerializeField] private string musicVolumeParameter = "MusicVolume";
    [SerializeField] private string sfxVolumeParameter = "SFXVolume";

    [Header("UI Elements (Drag & Drop here!)")]
    [SerializeField] private TMP_Dropdown resolutionDropdown;
    [SerializeField] private TMP_Dropdown fpsDropdown;
    [SerializeField] private Toggle fullscreenToggle;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;

    /// <summary>
    /// Holds the resolutions shown in the dropdown, in the same order, so a dropdown index maps
    /// straight into this array.
    /// </summary>
    private Resolution[] filteredResolutions;
    /// <summary>
    /// Dropdown index i maps to fpsOptions[i]. The saved FpsIndex is this index, not a frame rate.
    /// </summary>
    private List<int> fpsOptions = new List<int> { 30, 60, 120, 144, 240, 0 }; // 0 means Uncpped / V-Sync

    void Start()
    {
        SetupResolutionDropdown();
        SetupFpsDropdown();
        LoadSettings();
    }

    // --- 1. Разрешение ---
    private void SetupResolutionDropdown()
    {
        if (resolutionDropdown == null) return;

        Resolution[] allResolutions = Screen.resolutions;
        List<string> options = new List<string>();
        List<Resolution> validResolutions = new List<Resolution>();

        // Фильтруем только те разрешения, у которых частота обновления совпадает с текущей монитора
        int currentResolutionIndex = 0;
        // Only modes at the monitor's current refresh rate are listed, so a size is not repeated
        // for other refresh rates.
        double currentMonitorRefreshRate = Screen.currentResolution.refreshRateRatio.value;

        for (int i = 0; i < allResolutions.Length; i++)
        {
            if (Mathf.Approximately((float)allResolutions[i].refreshRateRatio.value, (float)currentMonitorRefreshRate))
            {
                validResolutions.Add(allResolutions[i]);
                string option = allResolutions[i].width + " x " + allResolutions[i].height;
                options.Add(option);

                // Запоминаем индекс текущего разрешения
                if (allResolutions[i].width == Screen.currentResolution.width &&
                    allResolutions[i].height == Screen.currentResolution.height)
                {
                    // If no listed mode matches the current size, index 0 is the default.
                    currentResolutionIndex = validResolutions.Count - 1;
                }
            }
        }

        filteredResolutions = validResolutions.ToArray();

        resolutionDropdown.ClearOptions();
        resolutionDropdown.AddOptions(options);

        // Устанавливаем либо сохраненное, либо текущее разрешение без вызова событий (чтобы не размылить экран при запуске)
        int savedIndex = PlayerPrefs.GetInt("ResolutionIndex", currentResolutionIndex);
        resolutionDropdown.value = savedIndex;
        resolutionDropdown.RefreshShownValue();
    }

    public void SetResolution(int resolutionIndex)
    {
        // Indexes past the end, and calls made before the list exists, are ignored. The current
        // fullscreen mode is kept.
        if (filteredResolutions == null || resolutionIndex >= filteredResolutions.Length) return;

        Resolution resolution = filteredResolutions[resolutionIndex];
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreenMode);

        PlayerPrefs.SetInt("ResolutionIndex", resolutionIndex);
        PlayerPrefs.Save();
    }

    // --- Полноэкранный режим ---
    public void SetFullscreen(bool isFullscreen)
    {
        // Saving here means that when LoadSettings calls this method, it rewrites the same value.
        Screen.fullScreen = isFullscreen;

        PlayerPrefs.SetInt("Fullscreen", isFullscreen ? 1 : 0);
        PlayerPrefs.Save();

        // Синхронизируем Toggle-бокс, если функция вызвана из кода
        if (fullscreenToggle != null && fullscreenToggle.isOn != isFullscreen)
        {
            // Sets the toggle without raising its event, so this method is not entered again.
            fullscreenToggle.SetIsOnWithoutNotify(isFullscreen);
        }
    }

    // --- 2. FPS / V-Sync ---
    private void SetupFpsDropdown()
    {
        if (fpsDropdown == null) return;

        fpsDropdown.ClearOptions();

        List<string> options = new List<string>();
        foreach (int fps in fpsOptions)
        {
            options.Add(fps == 0 ? "Uncapped" : fps + " FPS");
        }

        fpsDropdown.AddOptions(options);

        // The default of 1 is the 60 FPS entry of fpsOptions.
        int savedFpsIndex = PlayerPrefs.GetInt("FpsIndex", 1); // По умолчанию 60 FPS
        fpsDropdown.value = savedFpsIndex;
        fpsDropdown.RefreshShownValue();
    }

    public void SetFpsLimit(int index)
    {
        int targetFps = fpsOptions[index];

        // Отключаем V-Sync, если задан конкретный лимит FPS. Включаем, если выбран Uncapped.
        QualitySettings.vSyncCount = (targetFps == 0) ? 1 : 0;
        Application.targetFrameRate = (targetFps == 0) ? -1 : targetFps;

        PlayerPrefs.SetInt("FpsIndex", index);
        PlayerPrefs.Save();
    }

    // --- 3. Громкость (Музыка и SFX) ---
    public void SetMusicVolume(float volume)
    {
        // AudioMixer принимает значения в Децибелах (Logarithmic Scale)
        float dB = Mathf.Log10(Mathf.Clamp(volume, 0.0001f, 1f)) * 20;
        // A slider value in 0..1 becomes 20·log10 of that value. 1 gives 0 dB and 0.75 about -2.5
        // dB, while 0 is clamped to 0.0001, giving -80 dB.
        audioMixer.SetFloat(musicVolumeParameter, dB);

        // The linear slider value is stored, not the dB value.
        PlayerPrefs.SetFloat("MusicVolume", volume);
        PlayerPrefs.Save();
    }

    public void SetSFXVolume(float volume)
    {
        // Same conversion as SetMusicVolume, applied to the SFX parameter.
        float dB = Mathf.Log10(Mathf.Clamp(volume, 0.0001f, 1f)) * 20;
        audioMixer.SetFloat(sfxVolumeParameter, dB);

        PlayerPrefs.SetFloat("SFXVolume", volume);
        PlayerPrefs.Save();
    }

    // --- Восстановление и загрузка (Load) ---
    private void LoadSettings()
    {
        // Falls back to the current screen state when nothing was saved.
        bool savedFullscreen = PlayerPrefs.GetInt("Fullscreen", Screen.fullScreen ? 1 : 0) == 1;
        SetFullscreen(savedFullscreen);

        int savedFps = PlayerPrefs.GetInt("FpsIndex", 1);
        SetFpsLimit(savedFps);

        float savedMusic = PlayerPrefs.GetFloat("MusicVolume", 0.75f);
        SetMusicVolume(savedMusic);
        // Sliders are set without notify, so their handlers do not call the setters a second time.
        if (musicSlider != null) musicSlider.SetValueWithoutNotify(savedMusic);

        float savedSFX = PlayerPrefs.GetFloat("SFXVolume", 0.75f);
        SetSFXVolume(savedSFX);
        if (sfxSlider != null) sfxSlider.SetValueWithoutNotify(savedSFX);
    }
}
