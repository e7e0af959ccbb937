/*
 * Stores each level's score data as an indented JSON file in a Saves folder next to
 * Application.dataPath, one file per level name. Awake sets the static Instance and the folder
 * path, so other scripts need it to have run first. GetAllSaveNames lists stored names without the
 * extension, and LoadLevelScore turns such a name back into an object. SaveLevelScore writes a new
 * file or overwrites an existing one, and a missing or unreadable file comes back from
 * LoadLevelScore as null instead of throwing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SaveManager : MonoBehaviour
{
    private string filePath;
    private string folderPath;

    private void Awake()
    {
        Instance = this;
        folderPath = Path.Combine(Directory.GetParent(Application.dataPath).FullName, "Saves");
    }

    void OnDestroy()
    {
        Instance = null;
    }
    public static SaveManager Instance;
    public List<string> GetAllSaveNames()
    {
        List<string> strings = new List<string>();
        if (Directory.Exists(folderPath))
        {
            foreach (var path in Directory.GetFiles(folderPath).ToList())
            {
                string fileName = Path.GetFileName(path);
                if (!fileName.EndsWith(".meta"))
                    strings.Add(fileName.Replace(".json", ""));
            }
        }
        return strings;
    }

    public void SaveLevelScore(ScoreByDifficulty dataToSave)
    {
        // The file is named after LevelData.levelName, so two saves with the same levelName share
        // one file and the later write wins.
        filePath = Path.Combine(folderPath, dataToSave.LevelData.levelName + ".json");
        string json = JsonUtility.ToJson(dataToSave, true);
        // The folder is created on the first save if it does not exist yet.
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        File.WriteAllText(filePath, json);
        Debug.Log("Saved at " + filePath);
    }

    public ScoreByDifficulty LoadLevelScore(string fileName)
    {
        string filePath = Path.Combine(folderPath, fileName + ".json");

        // A name with no file behind it gives null, as does a read or parse error below, so
        // callers must handle null.
        if (!File.Exists(filePath))
        {
            Debug.Log("No such file: " + filePath);
            return null;
        }

        try
        {
            string json = File.ReadAllText(filePath);
            return JsonUtility.FromJson<ScoreByDifficulty>(json);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message);
            return null;
        }
    }

    public void DeleteLevel(string fileName)
    {
        // Unlike LoadLevelScore, the name is used exactly as given, so the caller must include the
        // extension.
        string filePath = Path.Combine(folderPath, fileName);
        File.Delete(filePath);
        Debug.Log("deleted: " + filePath);
    }

}
