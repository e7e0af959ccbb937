/*
 * Runs one level. It loads the level's settings and music from the static data, then each frame
 * walks LevelSequence ahead of the music so each note is handled travelTime before its beat.
 * Letters become player notes spawned through EnemySpawnManager or auto-hit events replayed to the
 * UI when their beat arrives, and '#' is a rest. Key presses from InputManager and misses from
 * KeyEnemy both end in CalculateResult, which updates score, combo, multiplier, accuracy and
 * letter rating and raises the matching events. Once the sequence is used up and the song passes
 * songDuration, EndLevel merges best results into the save and shows the end screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.Networking;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public static event Action PulseOnBeat;
    /// <summary>
    /// Level choice and best results shared across scenes. When it is null, Setup returns early and
    /// inspector values stay in use.
    /// </summary>
    static public ScoreByDifficulty data;
    public AudioSource audioSource;
    
    public Difficulty difficulty = Difficulty.normal;
    public float bpm = 60;
    public float firstDelay = 2;
    public float songDuration = 10;
    public string LevelSequence;
    /// <summary>
    /// Seconds a note takes to reach centerPos. Characters are dequeued this long before their
    /// target beat.
    /// </summary>
    float travelTime = 2;

    Queue<AutoHitEvent> _autoHitQueue = new Queue<AutoHitEvent>();

    public float currentTime = 0f;
    public string durationString;

    /// <summary>
    /// Audio time of the beat the next dequeued character belongs to. It advances one beatInterval
    /// per character, rests included.
    /// </summary>
    float nextTargetBeatTime;
    float beatInterval;
    Queue _charQueue;
    char _nextLetter;

    /// <summary>
    /// Score an all-perfect run would have earned over the results judged so far, using
    /// virtualCurrentMultiplier as that run's multiplier. Accuracy divides _score by this value.
    /// </summary>
    int cumulativeMaxScore = 0;
    float virtualCurrentMultiplier = 1f;
    public int maxPossibleScore = 0;
    public int totalNotes = 0;

    /// <summary>
    /// Comes from level data. When it is above 0, only every autoKeys-th counted character becomes
    /// a player note.
    /// </summary>
    int autoKeys = 0;
    public int keyCount = 0;
    public int notAutoKeyCount = 0;

    // booty
    public int _score = 0;
    public int _combo = 0;
    public int maxComboThisTry = 0;

    public float mult = 1f;
    public float accuracy = 100f;
    public float multLimit = 8f;
    public string rating = "-";

    private FastCameraShake cameraShaker;

    public event Action<int> ScoreUpdate;
    public event Action<int> ComboUpdate;
    public event Action<float> MultUpdate;
    public event Action<float> AccuracyUpdate;
    public event Action<string> RatingUpdate;

    public GamePhase CurrentInGamePhase = GamePhase.Gameplay;

    private InputManager _inputManager;
    private UIManager _uiManager;
    private EnemySpawnManager _enemySpawnManager;

    public static bool skipStartDialogue = false;

    void Awake()
    {
        // Each new GameManager replaces Instance. OnDestroy clears Instance and PulseOnBeat only
        // if this object is still the instance.
        Instance = this;
        _inputManager = GetComponent<InputManager>();
        _uiManager = GetComponent<UIManager>();
        _enemySpawnManager = GetComponent<EnemySpawnManager>();
        // Needs a camera tagged MainCamera. cameraShaker may be null, and each shake call checks
        // for that.
        cameraShaker = Camera.main.GetComponent<FastCameraShake>();
    }
    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            PulseOnBeat = null;
        }
    }
    void OnEnable()
    {
        // OnEnable runs before Start, so the InputManager fetched in Awake must be on the same
        // GameObject.
        KeyEnemy.TriggerMissed += OnInputMissed;
        _inputManager.KeyPressed += TryHitKey;
    }
    void OnDisable()
    {
        KeyEnemy.TriggerMissed -= OnInputMissed;
        _inputManager.KeyPressed -= TryHitKey;
    }
    void Start()
    {

        // Setup assigns LevelSequence before its first await, so the queue below is built from the
        // level's sequence.
        Setup();
        _charQueue = new Queue(LevelSequence.ToCharArray());
    }

    void Update()
    {
        // Nothing advances outside Gameplay or while the music is not playing, which covers
        // dialogue, pause and the level end.
        if (AppStateMachine.Instance.CurrentPhase != GamePhase.Gameplay || audioSource == null || !audioSource.isPlaying)
            return;

        currentTime += Time.deltaTime;
        UIManager.Instance.OnTimeUpdate();

        float audioTime = audioSource.time;
        // Example: bpm 60 and firstDelay 2 give a first target of 3 s. With travelTime 2, that
        // character is handled once audio time reaches 1 s.
        float checkThreshold = nextTargetBeatTime - travelTime;

        // Once the queue is empty the threshold stops moving, and the level ends when audio time
        // passes songDuration. EndLevel leaves Gameplay synchronously, so the check above stops
        // further calls.
        if (audioTime >= checkThreshold)
        {
            // Only one character is handled per frame, so a frame that falls behind by several
            // beats catches up over the following frames.
            if (_charQueue.Count > 0)
            {
                _nextLetter = (char)_charQueue.Dequeue();
                if (_nextLetter == '#')
                {
                    // A rest spawns nothing and does not count toward keyCount.
                    nextTargetBeatTime += beatInterval;
                }
                else
                {
                    //  условия для авто
                    if (CheckIfPunctuation(_nextLetter))
                    {
                        // только знаки, все пропускаем
                        AutoHitEvent autoHit = new AutoHitEvent
                        {
                            targetTime = nextTargetBeatTime,
                            letter = _nextLetter,
                        };
                        _autoHitQueue.Enqueue(autoHit);
                        nextTargetBeatTime += beatInterval;
                    }
                    else if (autoKeys > 0 && keyCount % autoKeys != 0)
                    {

                        // между 2 - каждый второй
                        // между 3 - каждый третий + 2 авто (2 нажатия и 1 - автоудар), после обычный ход. 
                        AutoHitEvent autoHit = new AutoHitEvent
                        {
                            targetTime = nextTargetBeatTime,
                            letter = _nextLetter,
                        };
                        _autoHitQueue.Enqueue(autoHit);
                        nextTargetBeatTime += beatInterval;
                    }
                    else
                    {
                        Debug.Log(_nextLetter);
                        _enemySpawnManager.SpawnNextAhead(audioSource, travelTime, nextTargetBeatTime, _nextLetter);
                        nextTargetBeatTime += beatInterval;
                        notAutoKeyCount++;

                    }
                    // keyCount counts both letters and punctuation. With autoKeys 3, counted
                    // characters 0 and 3 are player notes, and 1 and 2 are auto-hit.
                    keyCount++;

                }
            }
            else if (audioTime >= songDuration)
            {

                //  PLAY ENDSCREEN
                EndLevel();
            }
        }
        // Auto-hits are released in queue order, at most one per frame, once their beat time is
        // reached. They go only to the UI and never through CalculateResult.
        if (_autoHitQueue.Count > 0 && audioTime >= _autoHitQueue.Peek().targetTime)
        {
            var autoHit = _autoHitQueue.Dequeue();
            _uiManager.OnKeyPressed(autoHit.letter, true, false);
        }

        // Beat pulses run on their own clock, independent of rests and of which characters spawn
        // notes.
        if (audioTime >= nextActualBeatTime)
        {

            PulseOnBeat?.Invoke();
            nextActualBeatTime += beatInterval;
        }
    }


    float nextActualBeatTime;
    /// <summary>
    /// Being async void, the part before the first await runs inside Start. With a start dialogue,
    /// the rest waits for it, and beat timing is set only afterwards. Update stays idle meanwhile
    /// because the phase is Dialogue.
    /// </summary>
    async void Setup()
    {
        if (data == null)
        {
            return;
        }


        currentTime = 0f;

        string filePath = System.IO.Path.Combine(Application.streamingAssetsPath, data.LevelData.audioFileName);
        
        Debug.Log("loading song from: " + filePath);
        // The coroutine assigns the clip, then waits for the Gameplay phase before playing. Music
        // therefore starts with the phase change at the end of Setup.
        StartCoroutine(LoadMusicFromStreamingAssets(filePath ));

        songDuration = data.LevelData.time;

        // Example: 125 s becomes 02:05.
        durationString = TimeSpan.FromSeconds(songDuration).ToString(@"mm\:ss");

        difficulty = data.difficulty;
        bpm = data.LevelData.bpm;
        firstDelay = data.LevelData.firstDelay;
        LevelSequence = data.LevelData.levelSequence;
        travelTime = data.LevelData.travelTime;
        autoKeys = data.LevelData.autoKeys;

        //rare booty  - masochist
        data.isFullCombo = true;

        // Reads LevelSequence and HitRater, so it must follow the assignments above.
        maxPossibleScore = CalculateMaxPossibleScore();
        Debug.Log($"max possible score: {maxPossibleScore}");
        if (data.LevelData.startDialogue != null && data.LevelData.startDialogue.Length > 0 && !skipStartDialogue)
        {
            AppStateMachine.Instance.ChangePhase(GamePhase.Dialogue);
            await UIManager.Instance.RunDialogue(data.LevelData.startDialogue);
        }
        // Example: bpm 120 gives 0.5 s between beats.
        beatInterval = 60f / bpm;

        nextActualBeatTime = beatInterval + firstDelay;
        nextTargetBeatTime = beatInterval + firstDelay;

        AppStateMachine.Instance.ChangePhase(GamePhase.Gameplay);
    }

    IEnumerator LoadMusicFromStreamingAssets( string path)
    {


        // UnityWebRequest needs a URI, so a plain disk path gets the file scheme. A path that
        // already contains a scheme is kept as it is.
        if (!path.Contains("://"))
        {
            // Если файл лежит локально на диске в папке сейвов игры (или просто на ПК в билде игры)
            path = "file://" + path;
        }

        // MPEG is the fallback for any extension other than .wav or .ogg, which are matched
        // case-insensitively.
        AudioType audioType = AudioType.MPEG;
        if (path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) audioType = AudioType.WAV;
        if (path.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase)) audioType = AudioType.OGGVORBIS;

        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(path, audioType))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError($"[StreamingAssets] Ошибка загрузки файла: {www.error} по пути: {path}");
            }
            else
            {
                // Получаем сам клип из скачанных данных
                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);

                if (clip != null)
                {
                    // Настраиваем AudioSource как и раньше
                    audioSource.clip = clip;
                    audioSource.clip.name = data.LevelData.audioFileName; // Задаем имя
                    audioSource.time = 0f;

                    // Ждем пока игра перейдет в фазу геймплея
                    yield return new WaitUntil(() => AppStateMachine.Instance.CurrentPhase == GamePhase.Gameplay);

                    // поехали бб
                    audioSource.Play();
                }
                else
                {
                    Debug.LogError($"[StreamingAssets] Файл прочитан, но движок Unity не смог распознать в нем AudioClip.");
                }
            }
        }
    }
    /// <summary>
    /// Also async void. The phase leaves Gameplay before any await, so Update does not call this
    /// again.
    /// </summary>
    async void EndLevel()
    {
        // 0. играем конечный диалог

        if (data.LevelData.endDialogue != null && data.LevelData.endDialogue.Length > 0)
        {
            AppStateMachine.Instance.ChangePhase(GamePhase.Dialogue);
            await UIManager.Instance.RunDialogue(data.LevelData.endDialogue);
        }

        // 1. Последствия

        AppStateMachine.Instance.ChangePhase(GamePhase.LevelEnd);
        // Each best value keeps the larger of the stored value and this run's. The rating is
        // replaced only together with a better accuracy, so the saved grade always matches the
        // saved best accuracy. The stored values come from the level's save, since data may be
        // the menu's unplayed level; the best combo is the run's longest streak.
        var newData = data;
        var stored = SaveManager.Instance.LoadLevelScore(data.LevelData.levelName) ?? data;
        newData.comboBest = (maxComboThisTry > stored.comboBest) ? maxComboThisTry : stored.comboBest;
        newData.scoreBest = (_score > stored.scoreBest) ? _score : stored.scoreBest;
        if (accuracy > stored.accuracyBest)
        {
            newData.accuracyBest = accuracy;
            newData.rating = rating;
        }
        else
        {
            newData.accuracyBest = stored.accuracyBest;
            newData.rating = stored.rating;
        }

        // newData refers to the same object as data, so the best values also change the shared
        // static data.
        SaveManager.Instance.SaveLevelScore(newData);

        UIManager.Instance.EndLevelScreen();
    }
    bool CheckIfCorrectKey(char pressed, char needed)
    {
        Debug.Log($"need {needed}, pressed {pressed}, result {(pressed == needed)}");

        return pressed == needed;
    }

    /// <summary>
    /// This set is also used by CalculateMaxPossibleScore, and these characters are never player
    /// notes.
    /// </summary>
    public static bool CheckIfPunctuation(char c)
    {
        return c == '.' || c == ',' || c == '?' || c == '!' || c == ':' || c == ';' || c == '"';
    }

    /// <summary>
    /// The base score is scaled by the current multiplier and truncated to int before the bonus is
    /// added. Example: a first Good at mult 1 adds 15, then mult becomes 1.2.
    /// </summary>
    public void CalculateResult(Rating rating)
    {
        switch (rating)
        {
            case Rating.Perfect:
                _score += (int)(HitRater.Instance.perfectScore * mult);
                _combo++;
                mult += HitRater.Instance.PerfectMultBonus;
                if (ManAnimController.Instance != null)
                ManAnimController.Instance.SetPerfect();
                if (cameraShaker != null)
                    cameraShaker.Shake(0.05f, 0.1f);
                break;
            case Rating.Good:
                _score += (int)(HitRater.Instance.GoodScore * mult);
                _combo++;
                mult += HitRater.Instance.GoodMultBonus;
                if (cameraShaker != null)
                    cameraShaker.Shake(0.05f, 0.08f);
                break;
            case Rating.Bad:
                _score += (int)(HitRater.Instance.BadScore * mult);
                _combo++;
                mult += HitRater.Instance.BadMultBonus;
                if (cameraShaker != null)
                    cameraShaker.Shake(0.01f, 0.04f); // еле заметный слабый тряск
                break;
            // Miss and Wrong both end the combo, reset the multiplier and clear the full-combo
            // flag.
            default:
                _combo = 0;
                mult = 1;
                data.isFullCombo = false;
                if (ManAnimController.Instance != null)
                    ManAnimController.Instance.SetBad();
                if (cameraShaker != null)
                    cameraShaker.Shake(0.1f, 0.1f);
                break;
        }
        if (_combo > maxComboThisTry)
            maxComboThisTry = _combo;

        if (mult > multLimit)
        {
            mult = multLimit;
        }

        // count maximum score for easy accuracy percentage
        int notePerfectPayout = Mathf.RoundToInt(HitRater.Instance.perfectScore * virtualCurrentMultiplier);
        // Each judged result, misses and wrong presses included, adds what a perfect hit would
        // pay. Wrong presses therefore lower accuracy even without a note. Example: a first Good
        // earns 15 of 20, giving accuracy 75 and rating C.
        cumulativeMaxScore += notePerfectPayout;

        virtualCurrentMultiplier += HitRater.Instance.PerfectMultBonus;
        if (virtualCurrentMultiplier > multLimit)
            virtualCurrentMultiplier = multLimit;

        // Guards the division. After the addition above, this is 0 only if perfectScore rounds to
        // 0.
        if (cumulativeMaxScore > 0)
        {
            accuracy = ((float)_score / cumulativeMaxScore) * 100f;
            accuracy = Math.Clamp(accuracy, 0f, 100f);
        }

        CalculateLevelRatingFromScore(accuracy);

        ScoreUpdate?.Invoke(_score);
        ComboUpdate?.Invoke(_combo);
        MultUpdate?.Invoke(mult);
        AccuracyUpdate?.Invoke(accuracy);
        RatingUpdate?.Invoke(this.rating);
    }

    /// <summary>
    /// Handles each InputManager key press. Pressing a key with no note, or while the closest note
    /// is more than badWindow on the negative side, counts as Wrong unless the key is in its miss
    /// cooldown. Otherwise a matching letter is rated by timing, and a Miss rating removes the
    /// note.
    /// </summary>
    public void TryHitKey(char pressed, bool isAuto, bool isWrong)
    {
        if (InputManager.Instance == null) return;
        KeyEnemy closestNote = InputManager.Instance.GetClosestNoteForLetter(pressed);
        // трай хит кей воспринимается как буква нети - иначе она становится поинтом будет

        Rating rating = Rating.Miss;
        if (closestNote == null)
        {
            // Проверяем, не нажата ли буква с запасом после упущенной ноты ("хвост")
            if (InputManager.Instance.IsInMissCooldown(pressed))
            {
                Debug.Log($"[TryHitKey] Нажатие на '{pressed}' проигнорировано (нота только что упущена).");
                return;
            }

            rating = Rating.Wrong;
            _uiManager.OnKeyPressed(pressed, false, true); // <-- ПЕРВЫМ ДЕЛОМ, чтобы шейдер клавиатуры сработал независимо ни от чего
            SfxManager.Instance.PlaySfx(rating);
            CalculateResult(rating);
            _uiManager.SpawnPopup(rating);
            return;
        }

        // Negative while timeElapsed is still below travelTime. Example: travelTime 2 and
        // timeElapsed 1.95 give -0.05, which is Perfect with the default windows.
        float difference = closestNote.timeElapsed - closestNote.travelTime;
        // защита от перескока - если нота уже давно прошла триггер (мисснула), 
        // а мы нажали другую клавишу, не засчитываем неправильное нажатие в рейтинг
        if (difference < -HitRater.Instance.badWindow)
        {
            if (InputManager.Instance.IsInMissCooldown(pressed))
            {
                Debug.Log($"[TryHitKey] Защита от перескока! Нажатие '{pressed}' заблокировано.");
                return;
            }

            rating = Rating.Wrong;
            _uiManager.OnKeyPressed(pressed, false, true); // <-- ТОЖЕ ПРИ ПЕРЕСКОКЕ
            SfxManager.Instance.PlaySfx(rating);
            CalculateResult(rating);
            _uiManager.SpawnPopup(rating);
            return;
        }

        // A letter that does not match leaves rating at Miss, so that note is removed and scored
        // as a Miss.
        if (CheckIfCorrectKey(pressed, closestNote.TargetLetter))
        {
            rating = HitRater.Instance.EvalueteHit(difference);
        }

        // Play destroyed sfx only if scored not miss/wrong, and destroy the enemy only if it's was actually triggered (rating was changed from miss)
        if (rating != Rating.Miss && rating != Rating.Wrong)
        {
            // The note is unregistered before Destroy so InputManager stops returning it.
            InputManager.Instance.UnregisterNote(closestNote);
            SfxManager.Instance.PlaySfx(rating);
            _uiManager.OnKeyPressed(pressed, false, false); // Очищаем шейдер (shake: 0.0)

            Destroy(closestNote.gameObject);
        }
        else if (rating == Rating.Miss)
        {
            // Also reached when the letter matched but EvalueteHit found the press outside
            // badWindow.
            InputManager.Instance.UnregisterNote(closestNote);

            Destroy(closestNote.gameObject);
            Destroy(closestNote.GetComponent<Pulse>());
        }
        CalculateResult(rating);
        _uiManager.SpawnPopup(rating);
    }
    /// <summary>
    /// Handles KeyEnemy.TriggerMissed. It is scored like a Miss from TryHitKey, but it also starts
    /// the letter's miss cooldown, which lets TryHitKey ignore late presses of that key.
    /// </summary>
    void OnInputMissed(KeyEnemy keyEnemy)
    {
        // Проверяем, не был ли объект уже уничтожен (например, через TryHitKey при нажатии вовремя)
        if (keyEnemy == null)
        {
            return;
        }
        if (InputManager.Instance != null)
        {
            // Start cooldown so pressing this key late doesn't trigger "wrong key"
            InputManager.Instance.SetMissTime(keyEnemy.TargetLetter);
            InputManager.Instance.UnregisterNote(keyEnemy);
        }
        Rating rating = Rating.Miss;

        CalculateResult(rating);
        _uiManager.SpawnPopup(rating);
    }

    /// <summary>
    /// Sums perfect payouts with a multiplier that starts at 1 and rises by PerfectMultBonus per
    /// note until multLimit, using the arithmetic-series closed form. Example: 3 notes,
    /// perfectScore 20 and bonus 0.2 give multipliers 1, 1.2 and 1.4, so 3.6 × 20 = 72.
    /// </summary>
    public int CalculateMaxPossibleScore()
    {
        StringBuilder sb = new StringBuilder();
        foreach (char c in LevelSequence)
        {
            // Punctuation is auto-hit and '#' is a rest, so neither is a note.
            if (!CheckIfPunctuation(c) && c != '#')
            {
                sb.Append(c);
            }
        }
        string validLetters = sb.ToString();
        totalNotes = validLetters.Length;

        int perfectScore = HitRater.Instance.perfectScore;
        float bonusPerNote = HitRater.Instance.PerfectMultBonus;
        // Number of notes paid before the multiplier reaches multLimit. Each later note pays
        // perfectScore × multLimit.
        int maxStepsBeforeLimit = Mathf.CeilToInt((multLimit - 1f) / bonusPerNote);

        if (totalNotes <= maxStepsBeforeLimit)
        {
            float totalMultSum = totalNotes + bonusPerNote * (totalNotes * (totalNotes - 1)) / 2f;
            return Mathf.RoundToInt(perfectScore * totalMultSum);
        }

        // Формула для первых N шагов (где N = maxStepsBeforeLimit):
        // Сумма = N * 1	 + bonusPerNote * (N * (N-1) / 2)
        float safeZoneMultSum = maxStepsBeforeLimit + bonusPerNote * (maxStepsBeforeLimit * (maxStepsBeforeLimit - 1) / 2f);
        float safeZoneScore = perfectScore * safeZoneMultSum;

        // Остальные ноты получают максимальный лимит
        int remainingNotes = totalNotes - maxStepsBeforeLimit;
        float limitZoneScore = (perfectScore * multLimit) * remainingNotes;

        return Mathf.RoundToInt(safeZoneScore + limitZoneScore);

    }
    /// <summary>
    /// Thresholds are strict, so exactly 95 gives A and exactly 20 gives '-'.
    /// </summary>
    public void CalculateLevelRatingFromScore(float accuracy)
    {
        if (accuracy > 99) rating = "S+";
        else if (accuracy > 95) rating = "S";
        else if (accuracy > 90) rating = "A";
        else if (accuracy > 80) rating = "B";
        else if (accuracy > 70) rating = "C";
        else if (accuracy > 40) rating = "D";
        else if (accuracy > 20) rating = "E";
        else rating = "-";
    }
}
