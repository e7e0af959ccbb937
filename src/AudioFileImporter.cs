/*
 * Lets the player pick an audio file with SimpleFileBrowser and copies it into StreamingAssets
 * under its own file name, the folder GameManager later loads level music from by file name. The
 * success and cancel callbacks both end by asking UserLevelGenerator to re-check whether a level
 * can be created.
 */
using UnityEngine;
using SimpleFileBrowser;
using System.IO;
using TMPro;

public class AudioFileImporter : MonoBehaviour
{
    public UserLevelGenerator userLevelGenerator;
    public TextMeshProUGUI buttonTMP;

    public void OpenFileBrowser()
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter("Audio Files", ".mp3", ".wav", ".ogg"));
        FileBrowser.SetDefaultFilter(".mp3");

        FileBrowser.ShowLoadDialog(OnSuccess, OnCancel, FileBrowser.PickMode.Files, initialPath: null, title: "Выберите аудиофайл", loadButtonText: "Импортировать");
    }

    void OnSuccess(string[] filePaths)
    {
        // Only the first picked path is used.
        if (filePaths.Length == 0) return;

        string originalFilePath = filePaths[0];
        string fileName = Path.GetFileName(originalFilePath); 
        // The label changes before the copy, so it shows the name even if the copy fails.
        buttonTMP.text = fileName;
        string streamingPath = Application.streamingAssetsPath;
        string destinationPath = Path.Combine(streamingPath, fileName);

        try
        {
            if (!Directory.Exists(streamingPath))
            {
                Directory.CreateDirectory(streamingPath);
            }
            // Overwrites any file of the same name already in the folder.
            File.Copy(originalFilePath, destinationPath, true);
            
            Debug.Log($"Файл успешно скопирован в StreamingAssets: {destinationPath}");
            userLevelGenerator.CheckIfCanCreate();
        }
        catch (System.Exception e)
        {
            // On failure CheckIfCanCreate is not called.
            Debug.LogError($"Ошибка при копировании файла: {e.Message}");
        }
    }
    void OnCancel()
    {
        Debug.Log("Выбор файла отменен пользователем.");
        userLevelGenerator.CheckIfCanCreate();
    }
}
