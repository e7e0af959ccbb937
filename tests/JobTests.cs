// One test per job of the game, each played from the menu as a player plays it.
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays the game end to end with a player's inputs, given to Enter as script lines: "/click",
/// "/set", "/slide", "/drop" and "/pick" act on the object named after them, "/esc" and bare
/// letters are key presses, and "/wait" lets seconds pass. After each step the tests check the
/// phase, texts read by object name, components found with GameObject.Find, saved scores from Save
/// and values in PlayerPrefs. Tests start on the main menu, and those that need stored results
/// write them through SaveManager first and rebuild the menu with ReloadMenu. Play opens a level at
/// a difficulty, and Hit types one letter at an optional offset in seconds and returns the Rating
/// it earned.
/// </summary>
public class JobTests : GameTest
{
    [Fact]
    public void Start_OpensTheMenuWithMusic()
    {
        Assert.Equal(GamePhase.MainMenu, Phase);
        var music = GameObject.Find("Audio").GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Equal("Тема меню", music.clip.name);
        Assert.StartsWith("Ритм печати", Text("Title"));
        Assert.All(MainMenu.instance.MainScreens, screen => Assert.False(screen.activeSelf));
    }

    [Fact]
    public void BuiltInLevels_PickLevelAndDifficulty_CardShowsTheSavedBest()
    {
        SaveManager.Instance.SaveLevelScore(new ScoreByDifficulty
        {
            LevelData = new LevelData { levelName = "day2_hard" }, difficulty = Difficulty.hard,
            scoreBest = 420, comboBest = 5, accuracyBest = 93.5f, rating = "A",
        });
        Enter("/click Levels");
        Wait(0.4f);
        // Card1 is found only while its screen is active, because Find skips inactive objects, so
        // after Next and Hard below it is no longer found.
        Assert.NotNull(GameObject.Find("Card1"));
        Assert.Equal("Длительность: 00:10\nТемп: 90 BPM", Text("LevelStats"));

        Enter("/click Next", "/click Hard");
        Assert.Null(GameObject.Find("Card1"));
        Assert.Equal("День 2", Text("LevelName"));
        Assert.Equal("Длительность: 00:10\nТемп: 100 BPM", Text("LevelStats"));
        Assert.Equal("Оценка: A\nТочность: 93.5%\nСчет: 420\nМакс. комбо: 5", Text("LevelScore"));

        // Next from День 2 gives День 1 and Previous goes back again, so paging wraps round the
        // built-in levels.
        Enter("/click Next");
        Assert.Equal("День 1", Text("LevelName"));
        Enter("/click Previous");
        Assert.Equal("День 2", Text("LevelName"));
    }

    [Fact]
    public void PlayLevel_DialogueThenLettersRatedOnTheBeat()
    {
        Play(2, "Easy");
        Assert.Equal(GamePhase.Dialogue, Phase);
        var dialogue = GameObject.Find("DialogueText").GetComponent<TMP_Text>();
        Assert.Equal("Новый день, новая смена.", dialogue.text);
        Enter("x");
        // The first key press finishes typing out the current line at once instead of moving on,
        // and only the second press brings up the next line.
        Assert.Equal(dialogue.textInfo.characterCount, dialogue.maxVisibleCharacters);
        Enter("x", "/wait 0.1");
        Assert.StartsWith("Печатай буквы", dialogue.text);
        SkipDialogue();
        Assert.Equal(GamePhase.Gameplay, Phase);

        Assert.Equal(Rating.Perfect, Hit('с'));
        Program.Frame();
        Assert.True(GameObject.Find("Perfect(Clone)").GetComponent<TMP_Text>().colorGradient.topLeft.a > 0.5f);
        Assert.Equal(Rating.Good, Hit('о', 0.1f));
        // The letter о sits on the J key of the Russian layout, and that key's image shows its
        // down sprite after the hit.
        Assert.Equal("down", GameObject.Find("KeyJ").GetComponent<Image>().sprite.name);
        Assert.Equal(Rating.Bad, Hit('н', -0.17f));

        // Perfect, Good and Bad in a row leave the combo at 3, so a Bad still keeps the combo
        // going.
        Assert.Equal("Счет: 52", Text("Score"));
        Assert.Equal("Комбо\n3", Text("Combo"));
        Assert.Equal("x1.6", Text("Multiplier"));
        Assert.Equal("Точность: 72.2%", Text("Accuracy"));
        Assert.Equal("Оценка: C", Text("Rating"));
        Assert.Equal("сон", Text("Typed"));
        var man = GameObject.Find("Man").GetComponent<Animator>();
        Assert.Contains("Perfect", man.triggers);
        Assert.True(GameObject.Find("Beat").transform.localScale.x > 1f);
        Assert.Matches(@"^00:0\d / 00:07$", Text("Time"));
    }

    [Fact]
    public void Pause_StopsTimeAndMusic_ResumeRestartAndExit()
    {
        Play(2, "Easy");
        SkipDialogue();
        Wait(1f);
        var music = GameManager.Instance.audioSource;
        Enter("/esc");
        float songTime = music.time, clock = GameManager.Instance.currentTime;
        Assert.Equal(GamePhase.Pause, Phase);
        Assert.NotNull(GameObject.Find("PausePanel"));
        Assert.Equal(0f, Time.timeScale);
        Assert.False(music.isPlaying);
        Wait(1f);
        Assert.Equal(songTime, music.time);
        Assert.Equal(clock, GameManager.Instance.currentTime);

        Enter("/click Resume", "/wait 0.5");
        Assert.Equal(GamePhase.Gameplay, Phase);
        // Half a second of play must move both clocks on by more than 0.4, which leaves room for
        // frame steps.
        Assert.True(music.time > songTime + 0.4f);
        Assert.True(GameManager.Instance.currentTime > clock + 0.4f);

        Enter("/esc", "/click Restart", "/wait 0.1");
        // Restart builds a new audio source rather than rewinding the old one.
        Assert.NotSame(music, GameManager.Instance.audioSource);
        Assert.Equal(GamePhase.Gameplay, Phase);

        Enter("/esc", "/click PauseExit", "/wait 0.1");
        Assert.Equal(GamePhase.MainMenu, Phase);
        // Leaving from the pause must undo it, with the time scale back at 1 and the audio
        // listener no longer paused.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
        Assert.NotNull(GameObject.Find("LevelsScreen"));
    }

    [Fact]
    public void LevelEnd_EndDialogueResultsAndBestSaved_CardShowsThem()
    {
        Play(2, "Easy");
        SkipDialogue();
        Hit('с');
        Hit('о');
        // Nothing is typed after the first two letters, so the third of the three goes unhit and
        // the level runs on into its closing dialogue.
        RunUntil(() => Phase == GamePhase.Dialogue);
        Assert.Equal("Смена окончена. До завтра!", Text("DialogueText"));
        SkipDialogue();
        Assert.Equal(GamePhase.LevelEnd, Phase);
        var exit = GameObject.Find("FinishExit").GetComponent<Button>();
        // The exit button stays disabled for a while after the level ends, and the results are
        // read only once it can be clicked.
        RunUntil(() => exit.interactable);
        Assert.Equal("44", Text("Result4"));
        Assert.Equal("61.1%", Text("Result6"));
        Assert.Equal("Комбо: 2/3", Text("Result7"));
        Assert.Equal("D", Text("Result9"));
        Assert.Equal("со", Text("Transcript"));

        var saved = Save("day2_easy");
        Assert.Equal((44, 2, false, "D"), (saved.scoreBest, saved.comboBest, saved.isFullCombo, saved.rating));
        Enter("/click FinishExit", "/wait 0.4", "/click Level2");
        Assert.Equal("Оценка: D\nТочность: 61.1%\nСчет: 44\nМакс. комбо: 2", Text("LevelScore"));
    }

    [Fact]
    public void CreateUserLevel_ConfirmWhenComplete_SongCopiedAndLevelSaved()
    {
        string song = Path.Combine(Path.GetTempPath(), "my song.wav");
        File.Copy(Path.Combine(Application.streamingAssetsPath, "day1.wav"), song, true);
        Enter("/click UserLevels", "/wait 0.4", "/click Create");
        var confirm = GameObject.Find("Confirm").GetComponent<Button>();
        Enter("/set LevelNameField Мой", "/set BpmField 90", "/set LengthField 8", "/set SequenceField абв");
        // Every text field is filled, yet Confirm stays disabled until a song is picked.
        Assert.False(confirm.interactable);

        Enter("/click Song", "/pick " + song);
        string copied = Path.Combine(Application.streamingAssetsPath, "my song.wav");
        Assert.True(File.Exists(copied));
        Assert.True(confirm.interactable);
        Enter("/click Confirm");
        // Both song files are removed straight after confirming and before the asserts below, so a
        // failing assert leaves no file behind.
        File.Delete(copied);
        File.Delete(song);

        Assert.Null(GameObject.Find("CreateWindow"));
        Assert.Equal(2, MainMenu.instance.userLevelScreenToggles.Count);
        Assert.Equal(1, MainMenu.instance.userLevelScreenToggles[1].GetComponent<UserLevelToggle>().thisIndex);
        // The save key is user_, then the level name, then the difficulty, the same pattern the
        // next test writes by hand.
        var level = Save("user_Мой_normal").LevelData;
        Assert.Equal(("Мой", "my song.wav", 90, 8f, "абв"), (level.levelNameRU, level.audioFileName, level.bpm, level.time, level.levelSequence));
    }

    [Fact]
    public void UserLevels_ListedFromSaves_BrowsedPlayedAndDeleted()
    {
        foreach (string name in new[] { "Один", "Два" })
        {
            SaveManager.Instance.SaveLevelScore(new ScoreByDifficulty
            {
                LevelData = new LevelData { levelName = $"user_{name}_normal", levelNameRU = name, audioFileName = "day1.wav", bpm = 60, firstDelay = 2, time = 4, levelSequence = "а" },
                difficulty = Difficulty.normal,
            });
        }
        ReloadMenu();
        Enter("/click UserLevels", "/wait 0.4");
        Assert.Equal(3, MainMenu.instance.userLevelScreenObjects.Count);
        // Previous from the first page reaches the last level, and Next from there reaches the
        // create page, so the create page sits between the last level and the first.
        Enter("/click UserPrevious");
        string last = Text("LevelName");
        Enter("/click UserNext");
        Assert.NotNull(GameObject.Find("CreatePage"));
        Enter("/click UserNext");
        string first = Text("LevelName");
        // The test does not fix the order of the two levels, so only the sorted pair is checked.
        Assert.Equal(new[] { "Два", "Один" }, new[] { first, last }.OrderBy(n => n));

        Enter("/click PlayUser", "/wait 0.1");
        Assert.Equal(first, GameManager.data.LevelData.levelNameRU);
        ExitResults();
        Assert.NotNull(GameObject.Find("UserLevelsScreen"));

        Enter("/click UserNext", "/click Delete", "/wait 0.4");
        Assert.Equal(2, MainMenu.instance.userLevelScreenObjects.Count);
        Assert.Null(Save($"user_{first}_normal"));
    }

    [Fact]
    public void Settings_KeptInPlayerPrefsAndApplied_InGameVolume()
    {
        Enter("/click Settings", "/wait 0.4");
        Enter("/drop Resolution 0", "/click Fullscreen", "/slide MusicVolume 0.5");
        Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        Scenes.Mixer.GetFloat("MusicVolume", out float decibels);
        // The expected decibels are 20·log10 of the slider value: 20·log10(0.5) ≈ -6.02 here, and
        // 20·log10(0.25) ≈ -12.04 further down, both checked to two decimals.
        Assert.Equal(-6.02f, decibels, 2);

        Screen.fullScreen = true;
        // Full screen is switched on by hand before the reload, so finding it off afterwards shows
        // that the saved choice is applied again when the menu loads.
        ReloadMenu();
        Assert.False(Screen.fullScreen);
        Enter("/click Settings", "/wait 0.4");
        Assert.Equal(0, GameObject.Find("Resolution").GetComponent<TMP_Dropdown>().value);
        Assert.Equal(0.5f, GameObject.Find("MusicVolume").GetComponent<Slider>().value);

        Play(1, "Easy");
        Enter("/wait 3", "/esc", "/wait 0.05");
        var slider = GameObject.Find("IngameMusicVolume").GetComponent<Slider>();
        Assert.Equal(0.5f, slider.value);
        Enter("/slide IngameMusicVolume 0.25");
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("MusicVolume"));
        Scenes.Mixer.GetFloat("MusicVolume", out decibels);
        Assert.Equal(-12.04f, decibels, 2);
    }

    [Fact]
    public void Exit_QuitsTheGame()
    {
        Enter("/click Exit");
        Assert.True(Application.quitRequested);
    }
}
