/*
 * Builds the menu list of user-made levels and creates new ones from a form. On Start it loads
 * every save whose name begins with user_ and adds a panel and a toggle for each. OnCreateLevel
 * turns the form fields into level data, saves it through SaveManager and adds its panel the same
 * way. totalUserLevels is shared by both paths and numbers the toggles. Each panel and toggle is
 * also appended to MainMenu's lists, in matching order.
 */
using System;
using System.Collections.Generic;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Windows;

public class UserLevelGenerator : MonoBehaviour
{
    public GameObject CreateNewLevelWindow;
    public RectTransform levelPanelParent;
    public GameObject LevelPanelPrefab;
    public ToggleGroup tg;
    public RectTransform ToggleParent;
    public GameObject TogglePrefab;
    public TextMeshProUGUI levelNameInput;
    public TextMeshProUGUI SongNameInput;
    public TextMeshProUGUI BPMInput;
    public TextMeshProUGUI LengthInput;
    public TextMeshProUGUI LevelSequenceInput;
    public Button ConfirmCreateButton;
    private int lastUserLevelIndex;
    /// <summary>
    /// Raised before each panel is set up, so panels are numbered from 1.
    /// </summary>
    private int totalUserLevels;
    public string saveNamePrefix = "user_";
    private readonly string lastUserLevelIndex_saveName = "lastUserLevelIndex";

    void Start()
    {
        lastUserLevelIndex = PlayerPrefs.GetInt(lastUserLevelIndex_saveName, 0);
        Setup();
    }

    void Setup()
    {
        List<string> saveNames = SaveManager.Instance.GetAllSaveNames();
        for (int i = 0; i < saveNames.Count; i++)
        {
            string saveFileName = saveNames[i];
            // The filter uses the literal user_, which matches saveNamePrefix only while the
            // prefix keeps its default.
            if (!saveFileName.StartsWith("user_"))
            {
                continue;
            }
            ScoreByDifficulty newLevelData = SaveManager.Instance.LoadLevelScore(saveFileName);
            // Example: three user saves give toggles with indices 1, 2 and 3.
            totalUserLevels++;
            SetupPanel(newLevelData);
        }
    }
    public void OpenCreationWindow()
    {
        CreateNewLevelWindow.SetActive(true);
    }
    public void CheckIfCanCreate()
    {
        // The song field also counts as empty while it still shows its placeholder prompt. An empty
        // input field still holds TextMeshPro's zero-width space, which is stripped first.
        if (levelNameInput.text.Replace("\u200B", "") == string.Empty || SongNameInput.text == string.Empty || SongNameInput.text == "Выбрать аудиофайл" || BPMInput.text.Replace("\u200B", "") == string.Empty || LengthInput.text.Replace("\u200B", "") == string.Empty || LevelSequenceInput.text.Replace("\u200B", "") == string.Empty)
        {
            ConfirmCreateButton.interactable = false;
        }
        else
        {
            ConfirmCreateButton.interactable = true;
        }
    }
    public void OnCreateLevel()
    {
        // A newly created level takes the next index, e.g. 4 after three loaded saves.
        totalUserLevels++;
        ScoreByDifficulty newLevelData = new ScoreByDifficulty();
        LevelData newData = new LevelData();
        newLevelData.LevelData = newData;
        newLevelData.difficulty = Difficulty.normal;

        newLevelData.LevelData.levelNameRU = levelNameInput.text.Replace("\u200B", "").Trim();
        newLevelData.LevelData.audioFileName = SongNameInput.text.Replace("\u200B", "").Trim();
        // A value that doesn't parse leaves 0, so a BPM field of "abc" stores bpm 0.
        int.TryParse(BPMInput.text.Replace("\u200B", "").Trim(), out int bpm);
        newLevelData.LevelData.bpm = bpm;
        int.TryParse(LengthInput.text.Replace("\u200B", "").Trim(), out int time);
        newLevelData.LevelData.time = time;
        newLevelData.LevelData.levelSequence = LevelSequenceInput.text.Replace("\u200B", "").Trim();
        // The name "Song" gives user_Song_normal, saved as user_Song_normal.json. Reusing a name
        // overwrites that file but still adds another panel.
        newLevelData.LevelData.levelName = saveNamePrefix + levelNameInput.text.Replace("\u200B", "").Trim() + "_normal";
        CreateNewLevelWindow.SetActive(false);
        SaveManager.Instance.SaveLevelScore(newLevelData);
        SetupPanel(newLevelData);
    }
    public void SetupPanel(ScoreByDifficulty newLevelData)
    {
        GameObject newPanel = Instantiate(LevelPanelPrefab, levelPanelParent);
        GameObject newToggle = Instantiate(TogglePrefab, ToggleParent);
        Toggle toggle = newToggle.GetComponent<Toggle>();
        
        MainMenu.instance.userLevelScreenObjects.Add(newPanel);
        MainMenu.instance.userLevelScreenToggles.Add(toggle);
        
        // The shared ToggleGroup keeps at most one level toggle on at a time.
        toggle.group = tg;
        // The index is the count at this moment, matching this panel's place in the MainMenu lists
        // only if they hold nothing else.
        toggle.GetComponent<UserLevelToggle>().thisIndex = totalUserLevels;

        LevelGenerator newLG = newPanel.GetComponent<LevelGenerator>();
        newLG.SetData(newLevelData);
    }
}
