/*
 * Drives one level card in the menu. It shows the level's name, length, tempo and best results for
 * the selected difficulty, and starts or deletes the level. Built-in cards load a save for each
 * difficulty by level name and follow the shared MainMenu.lastDifficulty. Custom cards get one
 * data set through SetData, which fills the normal slots. Starting a level hands the chosen data
 * to GameManager through a static field and loads scene 1. Flags are set so the menu reopens on
 * the right list afterwards.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class LevelGenerator : MonoBehaviour
{
    public string levelName = "";
    public TextMeshProUGUI levelNameTMP;
    public TextMeshProUGUI levelStatsTMP;
    public TextMeshProUGUI levelScoreTMP;
    
    public Toggle[] DifficultyToggles;
    private Toggle activeDiffToggle;
    
    public ScoreByDifficulty easyScore;
    public ScoreByDifficulty normalScore;
    public ScoreByDifficulty hardScore;
    [HideInInspector]
    public ScoreByDifficulty easySave, normalSave, hardSave;
    private ScoreByDifficulty currentScoreByDifficulty;
    private ScoreByDifficulty currentSavedData;
    private TimeSpan time;

    public bool custom = false;

    private void Start()
    {
        levelNameTMP.text = levelName;

        if (!custom)
        {
            // Saves are looked up by LevelData.levelName, not by the Russian display name.
            easySave = SaveManager.Instance.LoadLevelScore(easyScore.LevelData.levelName);
            normalSave = SaveManager.Instance.LoadLevelScore(normalScore.LevelData.levelName);
            hardSave = SaveManager.Instance.LoadLevelScore(hardScore.LevelData.levelName);
            
            // The toggle index is cast to and from Difficulty, so DifficultyToggles must be
            // ordered by the enum's values.
            activeDiffToggle = DifficultyToggles[(int)MainMenu.lastDifficulty];
            activeDiffToggle.isOn = true;
            // OnEnable also runs this, before Start, when the save fields are still null, so the
            // first display shows defaults. This call repeats it with the loaded saves.
            OnDifficultyToggleValueChanged((int)MainMenu.lastDifficulty);
        }
    }
    
    private void OnEnable()
    {
        if (!custom)
        {
            activeDiffToggle = DifficultyToggles[(int)MainMenu.lastDifficulty];
            activeDiffToggle.isOn = true;
            OnDifficultyToggleValueChanged((int)MainMenu.lastDifficulty);
        }
        else
        {
            // Custom cards have one data set, so the first toggle is only checked, with no event
            // and no difficulty change.
            activeDiffToggle = DifficultyToggles[0];
            activeDiffToggle.SetIsOnWithoutNotify(true);
        }
    }

    public void SetData(ScoreByDifficulty data)
    {
        // Custom data goes into the normal slots, and currentScoreByDifficulty is set directly
        // below.
        normalScore = data;
        
        if (SaveManager.Instance != null)
        {
            normalSave = SaveManager.Instance.LoadLevelScore(data.LevelData.levelName);
        }
        if (normalSave == null)
        {
            // Without a save, the level's own data is shown, which is usually zeros and a "-"
            // rating.
            normalSave = data;
        }

        currentScoreByDifficulty = data;
        // The level to play is the given data; the results shown come from its save.
        currentSavedData = normalSave;
        
        levelName = data.LevelData.levelNameRU;
        
        UpdateLevelScoreText();
    }

    public void StartLevelFromData()
    {
        // A static field carries the chosen level across the scene load.
        GameManager.data = currentScoreByDifficulty;
        
        if (custom)
        {
            // MainMenu reads these flags in Start to decide which list to reopen, then clears
            // them.
            MainMenu.OpenLevelsScreenOnStart = false;
            MainMenu.OpenUserLevelsScreenOnStart = true;
        }
        else
        {
            MainMenu.OpenLevelsScreenOnStart = true;
            MainMenu.OpenUserLevelsScreenOnStart = false;
        }
        
        SceneManager.LoadScene(1);
    }

    public void OnDeleteLevel()
    {
        // Stripping and re-adding the extension leaves exactly one ".json", so "song.json" and
        // "song" both become "song.json".
        SaveManager.Instance.DeleteLevel(currentSavedData.LevelData.levelName.Replace(".json", "") + ".json");
        
        MainMenu.OpenUserLevelsScreenOnStart = true;
        SceneManager.LoadScene(0);
    }
    
    public void OnDifficultyToggleValueChanged(int index)
    {
        activeDiffToggle = DifficultyToggles[index];
        
        Difficulty param = (Difficulty)index;
        
        // Static, so the chosen difficulty carries over to other cards and to later scene loads.
        MainMenu.lastDifficulty = param;

        // There is no default case. An index outside the toggle array has already thrown at the
        // array lookup above.
        switch (param)
        {
            case Difficulty.easy:
                if (easySave != null)
                {
                    currentSavedData = easySave;
                }
                else
                {
                    currentSavedData = easyScore;
                }

                // The level to play always comes from the serialized data, while the displayed
                // results come from the save when it exists.
                currentScoreByDifficulty = easyScore;
                break;
            case Difficulty.normal:
                if (normalSave != null)
                {
                    currentSavedData = normalSave;
                }
                else
                {
                    currentSavedData = normalScore;
                }
                
                currentScoreByDifficulty = normalScore;
                break;
            case Difficulty.hard:
                if (hardSave != null)
                {
                    currentSavedData = hardSave;
                }
                else
                {
                    currentSavedData = hardScore;
                }
                
                currentScoreByDifficulty = hardScore;
                break;
        }

        UpdateLevelScoreText();
    }

    private void UpdateLevelScoreText()
    {
        string rating = currentSavedData.rating;
        string accuracy = currentSavedData.accuracyBest.ToString("F1");
        // A best of zero is shown as "-".
        string score = currentSavedData.scoreBest > 0 ? currentSavedData.scoreBest.ToString() : "-";
        string combo = currentSavedData.comboBest > 0 ? currentSavedData.comboBest.ToString() : "-";
        
        // A full combo replaces the combo count with a word.
        string fullComboText = currentSavedData.isFullCombo ? "полное" : combo;
        
        levelScoreTMP.text = $"Оценка: {rating}" +
                             $"\nТочность: {accuracy}%" +
                             $"\nСчет: {score}" +
                             $"\nМакс. комбо: {fullComboText}";
        
        LevelData data = currentScoreByDifficulty.LevelData;
        
        time = TimeSpan.FromSeconds(data.time);
                
        // "mm" is only the minutes component, so 95 s shows as 01:35 and 3700 s as 01:40.
        string timeText = time.ToString(@"mm\:ss");
        levelStatsTMP.text = $"Длительность: {timeText}" +
                             $"\nТемп: {data.bpm} BPM";
                
        // This replaces the name Start set from levelName with the current data's display name.
        levelNameTMP.text = data.levelNameRU;
    }
}
