/*
 * Serializable data for one level: its audio, beat sequence, tempo, timing and dialogue. Alongside
 * it is a difficulty's best results, which LevelGenerator shows and SaveManager loads by
 * levelName.
 */
using UnityEngine;

[System.Serializable]
public class LevelData
{
    public string levelName;
    public string levelNameRU = "День 0";
    public string audioFileName;
    [Tooltip("'#' == пропуск бита")]
    public string levelSequence = "";
    public float time;
    public int bpm;
    public float firstDelay;
    public int autoKeys = 0;
    public float travelTime = 2f;
    public string[] startDialogue;
    public string[] endDialogue;
}

[System.Serializable]
public class ScoreByDifficulty
{
    public LevelData LevelData;
    public Difficulty difficulty;
    /// <summary>
    /// Zero best score and combo show as "-" in LevelGenerator.
    /// </summary>
    public int scoreBest = 0;
    public int comboBest = 0;
    public bool isFullCombo = false;
    public float accuracyBest = 0f;
    public string rating = "-";
}
