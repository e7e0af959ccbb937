/*
 * Runs the main menu scene. It switches between main panels, level pages and user-level pages with
 * toggles, and plays menu sounds. Static flags set by LevelGenerator before a scene load choose
 * which main panel opens. Start clears them after use so they apply once. After each start or
 * main-panel switch, the first built-in and first user level are selected after 0.3 s. The next
 * and previous buttons wrap around by turning on a neighbouring toggle. The toggle handlers then
 * show the matching page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    public static MainMenu instance;
    
    public GameObject[] MainScreens;
    private GameObject activeMainScreen;

    public Toggle firstToggle;
    
    public GameObject[] LevelScreenObjects;
    public Toggle[] LevelScreenToggles;
    private GameObject activeLevelScreen;
    
    /// <summary>
    /// Static fields keep their values across scene loads, so the difficulty and selection persist
    /// between menu visits.
    /// </summary>
    public static Difficulty lastDifficulty = Difficulty.normal;
    private static Toggle activeLevelScreenToggle;
    public static int levelIndexSelected = 0;
    
    /// <summary>
    /// Set before loading this scene. Index 0 of MainScreens is treated as the built-in levels
    /// panel and index 1 as the user levels panel.
    /// </summary>
    public static bool OpenLevelsScreenOnStart = false;
    public static bool OpenUserLevelsScreenOnStart = false;
    private GameObject activeUserLevelScreen;
    private Toggle activeUserLevelScreenToggle;
    public int userLevelIndexSelected = 0;
    public List<GameObject> userLevelScreenObjects = new List<GameObject>();
    public List<Toggle> userLevelScreenToggles;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void Start()
    {
        SfxManager.Instance.PlayMenuMusic();
        
        if (AppStateMachine.Instance != null)
        {
            AppStateMachine.Instance.ChangePhase(GamePhase.MainMenu);
        }

        // if this bool is set to true, a command was given to reopen the levels screen instead of the splash screen
        if (OpenLevelsScreenOnStart)
        {
            MainScreens[0].SetActive(true);
        } 
        else if (OpenUserLevelsScreenOnStart)
        {
            MainScreens[1].SetActive(true);
        }
        
        // The same 0.3 s deferred selection is scheduled on every main-panel switch.
        Invoke(nameof(InitLevelToggles), 0.3f);
        
        OpenLevelsScreenOnStart = false;
        OpenUserLevelsScreenOnStart = false;
    }

    private void InitLevelToggles()
    {
        // Every call resets both lists to their first page.
        levelIndexSelected = 0;
        LevelScreenToggles[levelIndexSelected].isOn = true;
        // Setting isOn to a value it already has raises no toggle event, so the handler is called
        // directly to show the page either way.
        OnLevelToggleValueChanged(levelIndexSelected);

        userLevelIndexSelected = 0;
        // With no user level toggles there is nothing to select.
        if (userLevelScreenToggles.Count == 0) return;
        userLevelScreenToggles[userLevelIndexSelected].isOn = true;
        OnUserLevelToggleValueChanged(userLevelIndexSelected);
    }
    
    public void PlayPaperSoundIfToggleOn(bool toggle)
    {
        if (toggle)
        {
            SfxManager.Instance.PlayPaperRustle();
        }
    }
    
    public void PlayKeySoundIfToggleOn(bool toggle)
    {
        if (toggle)
        {
            SfxManager.Instance.PlayUiClick();
        }
    }

    public void ExitButton()
    {
        Application.Quit();
    }

    // Применяем PaperAnimation к главным панелям при переключении
    public void OnMainToggleValueChanged(int option)
    {
        // Быстро скрываем предыдущую панель и показываем новую через статический метод
        PaperAnimation.SwitchPanels(activeMainScreen, MainScreens[option]);
        
        // Every main screen is deactivated and then the chosen one is reactivated, so only it
        // stays active.
        activeMainScreen = MainScreens[option];
        foreach (GameObject screen in MainScreens)
        {
            screen.SetActive(false);
        }
        
        activeMainScreen.SetActive(true);
        
        Invoke(nameof(InitLevelToggles), 0.3f);
    }

    public void OnLevelToggleValueChanged(int level)
    {
        // Toggles in a group also raise the event when they are switched off, and this skips those
        // calls.
        if (!LevelScreenToggles[level].isOn)
        {
            return;
        }

        levelIndexSelected = level;
        Debug.Log("Level index now: " + levelIndexSelected);
        activeLevelScreenToggle = LevelScreenToggles[level];
        activeLevelScreen = LevelScreenObjects[level];
        
        foreach (GameObject screen in LevelScreenObjects)
        {
            screen.SetActive(false);
        }
        
        activeLevelScreen.SetActive(true);
    }
    
    public void OnUserLevelToggleValueChanged(int level)
    {
        if (!userLevelScreenToggles[level].isOn)
        {
            return;
        }
        
        if (userLevelScreenObjects.Count == 0)
        {
            return;
        }

        userLevelIndexSelected = level;
        activeUserLevelScreenToggle = userLevelScreenToggles[level];
        activeUserLevelScreen = userLevelScreenObjects[level];
        
        foreach (GameObject screen in userLevelScreenObjects)
        {
            screen.SetActive(false);
        }
        
        activeUserLevelScreen.SetActive(true);
    }

    public void NextLevelScreen()
    {
        // This relies on the toggle's event calling OnLevelToggleValueChanged, the only place
        // levelIndexSelected changes. With 3 toggles, index 2 wraps to 0.
        LevelScreenToggles[(levelIndexSelected + 1) % LevelScreenToggles.Length].isOn = true;
        
    }

    public void PreviousLevelScreen()
    {
        // Adding the length keeps the modulo non-negative: from index 0 with 3 toggles, (0 - 1 +
        // 3) % 3 = 2.
        LevelScreenToggles[(levelIndexSelected - 1 + LevelScreenToggles.Length) % LevelScreenToggles.Length].isOn = true;
    }
    
    public void NextUserLevelScreen()
    {
        userLevelScreenToggles[(userLevelIndexSelected + 1) % userLevelScreenToggles.Count].isOn = true;
        
    }

    public void PreviousUserLevelScreen()
    {
        userLevelScreenToggles[(userLevelIndexSelected - 1 + userLevelScreenToggles.Count) % userLevelScreenToggles.Count].isOn = true;
    }
}
