/*
 * Drives the gameplay HUD and the screens around it. It shows score, combo, multiplier, accuracy
 * and rating events from the GameManager on the same object, logs typed keys as coloured rich
 * text, spawns rating popups and shows the clock. Pause, unpause, restart and exit change
 * Time.timeScale, the app phase and the loaded scene. RunDialogue and EndLevelScreen are async:
 * they await the typewriter components line by line and read Unity input each frame. The key log
 * built by OnKeyPressed is replayed on the end screen.
 */
using System;
using System.Threading.Tasks;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using System.Security.Cryptography;
using UnityEngine.Profiling;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; OnDestroy clears it only if it still points at this object.
    /// </summary>
    public static UIManager Instance = null;

    public TextMeshProUGUI ScoreTMP;
    public TextMeshProUGUI ComboTMP;
    public TextMeshProUGUI AccuracyTMP;
    public TextMeshProUGUI RatingTMP;
    public TextMeshProUGUI MultTMP;
    public TextMeshProUGUI InputTMP;
    public Color WrongColor = Color.softRed;
    public Color AutoTextColor = Color.lightGray;
    public TextMeshProUGUI TimeTMP;

    public GameObject pauseObject;
    public GameObject endLevelObject;
    public SimpleTypewriter[] endLevelTextTWs;
    public string[] EndStrings;
    public ScrollToBottom finalInputs;
    public Button finalExitButton;

    public Transform PopupParent;
    public GameObject PopupPerfect;
    public GameObject PopupGood;
    public GameObject PopupBad;
    public GameObject PopupMiss;
    public GameObject PopupWrong;

    public GameObject DialogueObject;
    public SimpleTypewriter dialogueTW;
    private InputManager _inputManager;
    private GameManager _gameManager;

    void OnEnable()
    {
        // Unity runs Awake before OnEnable on the same component, so _gameManager is already set
        // here. Unsubscribing in OnDisable keeps a re-enable from adding the handlers twice.
        _gameManager.ScoreUpdate += OnScoreUpdate;
        _gameManager.ComboUpdate += OnComboUpdate;
        _gameManager.MultUpdate += OnMultUpdate;
        _gameManager.AccuracyUpdate += OnAccuracyUpdate;
        _gameManager.RatingUpdate += OnRatingUpdate;
    }
    void OnDisable()
    {
        _gameManager.ScoreUpdate -= OnScoreUpdate;
        _gameManager.ComboUpdate -= OnComboUpdate;
        _gameManager.MultUpdate -= OnMultUpdate;
        _gameManager.AccuracyUpdate -= OnAccuracyUpdate;
        _gameManager.RatingUpdate -= OnRatingUpdate;
    }

    void Awake()
    {
        Instance = this;
        _inputManager = GetComponent<InputManager>();
        _gameManager = GetComponent<GameManager>();
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void OnKeyPressed(char c, bool isAuto, bool isWrong)
    {
        // Auto takes precedence over wrong; correct keys get no tag and keep the text's own
        // colour.
        if (isAuto)
        {
            InputTMP.text += $"<color=#{AutoTextColor.ToHexString()}>{c}</color>";
        }
        else if (isWrong)
        {
            InputTMP.text += $"<color=#{WrongColor.ToHexString()}>{c}</color>";
        }
        else
        {
            InputTMP.text += c;
        }
    }

    void OnScoreUpdate(int score)
    {
        ScoreTMP.text = $"Счет: {score}";
    }
    void OnComboUpdate(int combo)
    {
        ComboTMP.text = $"Комбо\n{combo}";
    }
    void OnMultUpdate(float mult)
    {
        // One decimal place: 2 shows as x2.0.
        MultTMP.text = $"x{mult:F1}";
    }
    void OnAccuracyUpdate(float accuracy)
    {
        // Example: 98.04 shows as "Точность: 98.0%".
        AccuracyTMP.text = $"Точность: {accuracy:F1}%";
    }
    void OnRatingUpdate(string rating)
    {
        RatingTMP.text = $"Оценка: {rating}";
    }
    public void SpawnPopup(Rating rating)
    {
        GameObject objectToSpawn = null;
        switch (rating)
        {
            case Rating.Perfect:
                objectToSpawn = PopupPerfect; break;
            case Rating.Good:
                objectToSpawn = PopupGood; break;
            case Rating.Bad:
                objectToSpawn = PopupBad; break;
            case Rating.Miss:
                objectToSpawn = PopupMiss; break;
            case Rating.Wrong:
                objectToSpawn = PopupWrong; break;
            default:
                break;
        }
        Instantiate(objectToSpawn, PopupParent);
    }

    public void OnTimeUpdate()
    {
        TimeSpan time = TimeSpan.FromSeconds(GameManager.Instance.currentTime);
        // Only the minutes and seconds components are shown: 75.4 s gives 01:15 and 3725 s gives
        // 02:05.
        string timeString = time.ToString("mm\\:ss");

        TimeTMP.text = timeString + " / " + GameManager.Instance.durationString;
    }

    public void PauseGame()
    {
        pauseObject.SetActive(true);
        SfxManager.Instance.PlayPaperRustle();
        // Freezes scaled time, which also stalls the typewriters' WaitForSeconds.
        Time.timeScale = 0;
        AppStateMachine.Instance.ChangePhase(GamePhase.Pause);
        // Pauses all audio heard through the listener.
        AudioListener.pause = true;
    }

    public void UnpauseGame()
    {
        pauseObject.SetActive(false);
        SfxManager.Instance.PlayPaperRustle();
        Time.timeScale = 1;
        // Returns to GameManager's CurrentInGamePhase instead of a fixed phase, so whichever
        // in-game phase it reports is resumed.
        AppStateMachine.Instance.ChangePhase(GameManager.Instance.CurrentInGamePhase);
        AudioListener.pause = false;
    }

    public async Task RunDialogue(string[] lines)
    {
        if (lines == null || lines.Length == 0)
            return;
        
        if (DialogueObject == null)
            return;

        // No dialogue runs while the app is in the main menu phase.
        if (AppStateMachine.Instance != null && AppStateMachine.Instance.CurrentPhase == GamePhase.MainMenu)
        {
            return;
        }

        DialogueObject.SetActive(true);
        SfxManager.Instance.PlayPaperRustle();
        for (int i = 0; i < lines.Length; i++)
        {
            // Input is polled every frame while a line types; any key jumps to the full line and
            // leaves the loop.
            var typingTask = dialogueTW.StartTypingAsync(lines[i]);
            while (!typingTask.IsCompleted)
            {
                if (Input.anyKeyDown)
                {
                    dialogueTW.SkipTyping();
                    break; 
                }
                await Task.Yield(); 
            }
            // anyKeyDown is true for the whole frame of a press, so yielding first keeps the press
            // that skipped the line from also advancing it.
            await Task.Yield(); 

            while (!Input.anyKeyDown)
            {
                await Task.Yield();
            }
            // Yields again so the press that advanced doesn't also skip the next line's typing.
            await Task.Yield();
        }
        DialogueObject.SetActive(false);
        SfxManager.Instance.PlayBell();
    }
    /// <summary>
    /// async void, so callers cannot await it. It fills slots 1, 2, 4, 6, 7 and 9 of EndStrings,
    /// and the other slots keep their inspector values. Both EndStrings and endLevelTextTWs need at
    /// least 11 entries.
    /// </summary>
    public async void EndLevelScreen()
    {
        SfxManager.Instance.PlayBell();
        EndStrings[1] = GameManager.data.LevelData.levelNameRU;

        string difficultyString = "";
        switch (GameManager.Instance.difficulty)
        {
            case Difficulty.easy:
                difficultyString = "Легкая";
                break;
            case Difficulty.normal:
                difficultyString = "Обычная";
                break;
            case Difficulty.hard:
                difficultyString = "Тяжёлая";
                break;
        }
        EndStrings[2] = difficultyString;
        EndStrings[4] = GameManager.Instance._score.ToString();
        EndStrings[6] = GameManager.Instance.accuracy.ToString("F1") + "%";
        // Example: a best combo of 42 with 50 manual keys gives "Комбо: 42/50".
        EndStrings[7] = $"Комбо: {GameManager.Instance.maxComboThisTry}/{GameManager.Instance.notAutoKeyCount}";
        EndStrings[9] = GameManager.Instance.rating;
        endLevelObject.SetActive(true);

        // Every field is blanked first, so none shows old text before its turn.
        foreach (var item in endLevelTextTWs)
        {
            item.GetComponent<TextMeshProUGUI>().text = "";
        }
        // Slots 0 to 6 are typed strictly one after another, each awaited.
        for (int i = 0; i <= 6; i++)
        {
            await endLevelTextTWs[i].StartTypingAsync(EndStrings[i]);
        }
        Debug.Log(InputTMP.text);
        // The whole key log is then replayed in the scrolling view. Its colour tags keep their
        // effect and do not count as characters.
        await finalInputs.StartTypingAsync(InputTMP.text);
        for (int i = 7; i <= 10; i++)
        {
            await endLevelTextTWs[i].StartTypingAsync(EndStrings[i]);
        }
        // The exit button becomes usable only after everything has been typed.
        finalExitButton.interactable = true;
    }

    public void Restart()
    {
        // Unpausing first restores timeScale and AudioListener.pause. Both are global and would
        // otherwise stay frozen in the reloaded scene.
        UnpauseGame();
        GameManager.skipStartDialogue = true;
        // Reloads scene index 1 with the start dialogue skipped.
        SceneManager.LoadScene(1);
    }

    public void Exit()
    {
        GameManager.skipStartDialogue = false;
        // Resets the phase before loading scene 0.
        AppStateMachine.Instance.ChangePhase(GamePhase.MainMenu);
        SceneManager.LoadScene(0);
    }
}
