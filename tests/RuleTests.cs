// The rules, branches and error paths that the jobs rest on.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the game through the GameTest helpers (Play, Enter, Hit, Wait, RunUntil, ExitResults) and
/// then checks the state left in GameManager, SaveManager, the UI texts and Unity's settings. Each
/// fact starts from the fixture's state, so saved records are written before Play or ReloadMenu,
/// since the code under test reads them at that point. Within a fact, ExitResults must come between
/// two Play calls. The audio-import fact changes files in streaming assets and restores them in a
/// finally block, so a failed assertion does not leave other facts with altered files.
/// </summary>
public class RuleTests : GameTest
{
    [Fact]
    public void HitRater_WindowsInclusiveAndTheSameEarlyAndLate()
    {
        // The rater is a bare component on a new GameObject, so no level has to be loaded.
        var rater = new GameObject("Rater").AddComponent<HitRater>();
        // Running every boundary with both signs checks that early and late offsets are rated the
        // same way.
        foreach (float sign in new[] { 1f, -1f })
        {
            // Each value sits exactly on a window edge, so every window includes its bound: 0.05
            // is still Perfect, 0.2 is still Bad, and only 0.201 falls to Miss.
            Assert.Equal(Rating.Perfect, rater.EvalueteHit(sign * 0.05f));
            Assert.Equal(Rating.Good, rater.EvalueteHit(sign * 0.12f));
            Assert.Equal(Rating.Bad, rater.EvalueteHit(sign * 0.2f));
            Assert.Equal(Rating.Miss, rater.EvalueteHit(sign * 0.201f));
        }
    }

    [Fact]
    public void CalculateResult_ScoreMultiplierAccuracyGradeAndResets()
    {
        Play(1, "Easy");
        var game = GameManager.Instance;
        game.CalculateResult(Rating.Perfect);
        game.CalculateResult(Rating.Good);
        // Perfect then Good gives 38 points and a combo of 2.
        Assert.Equal((38, 2), (game._score, game._combo));
        Assert.Equal(1.4f, game.mult, 4);
        // Expected accuracy is 38/44 of 100, about 86.4%, which falls between the B and C cutoffs,
        // so the grade is B.
        Assert.Equal(38f / 44f * 100f, game.accuracy, 3);
        Assert.Equal("B", game.rating);

        game.CalculateResult(Rating.Miss);
        // A Miss keeps the score and resets combo and multiplier to 1, but maxComboThisTry keeps
        // the earlier peak of 2.
        Assert.Equal((38, 0, 1f, 2), (game._score, game._combo, game.mult, game.maxComboThisTry));
        Assert.False(GameManager.data.isFullCombo);
        for (int i = 0; i < 40; i++) game.CalculateResult(Rating.Bad);
        // The multiplier is exactly 8 after 40 Bad ratings in a row, so Bad keeps the streak
        // going.
        Assert.Equal(8f, game.mult);
        game.CalculateResult(Rating.Wrong);
        // Wrong resets the streak the same way Miss does, and the run of 40 Bads is now the best
        // combo.
        Assert.Equal((0, 1f, 40), (game._combo, game.mult, game.maxComboThisTry));

        // The pairs pin every edge: each grade needs accuracy strictly above the next cutoff, so
        // 99 is S, 95 is A, and 20 gives "-" while 20.1 is still E.
        var grades = new[] { (99.01f, "S+"), (99f, "S"), (95.5f, "S"), (95f, "A"), (90f, "B"), (80f, "C"), (70f, "D"), (40f, "E"), (20.1f, "E"), (20f, "-") };
        foreach (var (accuracy, grade) in grades)
        {
            game.CalculateLevelRatingFromScore(accuracy);
            Assert.Equal(grade, game.rating);
        }
    }

    [Fact]
    public void Scheduling_RestsPunctuationAutoKeysEasySpawnerAndTheLevelEnd()
    {
        Play(1, "Easy");
        var spawner = GameManager.Instance.GetComponent<EnemySpawnManager>();
        // On Easy the spawner returns index 0 in twenty draws out of twenty.
        Assert.All(Enumerable.Range(0, 20), _ => Assert.Equal(0, spawner.PeekRandomIndex(0)));
        RunUntil(() => Phase == GamePhase.LevelEnd);
        Assert.Equal((4, 4), (GameManager.Instance.keyCount, GameManager.Instance.notAutoKeyCount));
        // Audio time at level end stays between 9 and 9.05, which matches the 00:09 that the level
        // card shows for Easy.
        Assert.InRange(GameManager.Instance.audioSource.time, 9f, 9.05f);

        ExitResults();
        Play(1, "Normal");
        RunUntil(() => Phase == GamePhase.LevelEnd);
        Assert.Equal(7, GameManager.Instance.notAutoKeyCount);
        // The regex strips rich-text tags, so only the typed characters are compared.
        Assert.Equal(",.", Regex.Replace(Text("Typed"), "<[^>]*>", ""));

        ExitResults();
        Play(1, "Hard");
        RunUntil(() => Phase == GamePhase.LevelEnd);
        Assert.Equal(7, GameManager.Instance.notAutoKeyCount);
        // The expected string includes a space, so each character and its position in the Typed
        // text are checked.
        Assert.Equal("аамл ау", Regex.Replace(Text("Typed"), "<[^>]*>", ""));
    }

    [Fact]
    public void TryHitKey_WrongKeysEarlyPressesHitsAndMisses()
    {
        Play(1, "Easy");
        Wait(1.2f);
        Enter("ж");
        // A letter with no pending note shows a Wrong popup.
        Assert.Equal("Wrong", Popups().Last());
        Enter("д");
        // Pressing the right letter too early is also Wrong, and the note for that letter stays
        // pending.
        Assert.Equal(new[] { "Wrong", "Wrong" }, Popups());
        Assert.NotNull(InputManager.Instance.GetClosestNoteForLetter('д'));

        Assert.Equal(Rating.Perfect, Hit('д'));
        // A hit removes the note, so no note is left for that letter.
        Assert.Null(InputManager.Instance.GetClosestNoteForLetter('д'));
        RunUntil(() => Popups().Contains("Miss"));
        int shown = Popups().Length;
        Enter("а");
        // A key pressed after the Miss adds no popup.
        Assert.Equal(shown, Popups().Length);
        Wait(0.3f);
        // This overload lets other popups stay, so it only checks that one Miss was shown and no
        // second one came within 0.3 seconds.
        Assert.Single(Popups(), "Miss");
    }

    [Fact]
    public void EndLevel_KeepsTheBetterOfSavedAndNewResults()
    {
        // The earlier record has a high score but a low combo, accuracy and grade, so the merge
        // must keep each field on its own.
        SaveManager.Instance.SaveLevelScore(new ScoreByDifficulty
        {
            LevelData = new LevelData { levelName = "day1_easy" }, scoreBest = 1000, comboBest = 1, accuracyBest = 50f, rating = "D",
        });
        Play(1, "Easy");
        foreach (char letter in "дада") Hit(letter);
        RunUntil(() => Phase == GamePhase.LevelEnd);
        var saved = Save("day1_easy");
        // Score stays at the saved 1000, while combo, accuracy, grade and full combo come from the
        // new full-combo run.
        Assert.Equal((1000, 4, 100f, "S+", true), (saved.scoreBest, saved.comboBest, saved.accuracyBest, saved.rating, saved.isFullCombo));

        ExitResults();
        Play(1, "Easy");
        // A single hit at a 0.1 offset makes a weaker run, and the saved record must not change.
        Hit('д', 0.1f);
        RunUntil(() => Phase == GamePhase.LevelEnd);
        saved = Save("day1_easy");
        Assert.Equal((1000, 4, 100f, "S+"), (saved.scoreBest, saved.comboBest, saved.accuracyBest, saved.rating));
    }

    [Fact]
    public void SaveManager_NamesMetaFilesMissingAndBrokenSavesAndDelete()
    {
        var saves = SaveManager.Instance;
        // The fixture starts with an empty saves folder.
        Assert.Empty(saves.GetAllSaveNames());
        saves.SaveLevelScore(new ScoreByDifficulty { LevelData = new LevelData { levelName = "user_a_normal" } });
        File.WriteAllText(Path.Combine(SavesFolder, "user_a_normal.json.meta"), "");
        File.WriteAllText(Path.Combine(SavesFolder, "broken.json"), "{ not json");
        // The .meta file is left out of the names, but the unreadable JSON file still counts as a
        // save.
        Assert.Equal(new[] { "broken", "user_a_normal" }, saves.GetAllSaveNames().OrderBy(n => n));
        Assert.Null(saves.LoadLevelScore("missing"));
        // A file that does not parse gives null, the same as a missing name.
        Assert.Null(saves.LoadLevelScore("broken"));
        // Difficulty comes from the stored field, not from the _normal suffix in the save name.
        Assert.Equal(Difficulty.easy, saves.LoadLevelScore("user_a_normal").difficulty);

        // DeleteLevel takes the file name with its .json extension.
        saves.DeleteLevel("user_a_normal.json");
        Assert.Equal(new[] { "broken" }, saves.GetAllSaveNames());
    }

    [Fact]
    public void LevelCard_UnplayedFullComboMinutesAndDifficultySwitch()
    {
        SaveManager.Instance.SaveLevelScore(new ScoreByDifficulty
        {
            LevelData = new LevelData { levelName = "day1_hard" }, scoreBest = 300, comboBest = 7, isFullCombo = true, accuracyBest = 100f, rating = "S+",
        });
        SaveManager.Instance.SaveLevelScore(new ScoreByDifficulty
        {
            LevelData = new LevelData { levelName = "user_Долгий_normal", levelNameRU = "Долгий", bpm = 75, time = 3675 },
        });
        ReloadMenu();
        Enter("/click Levels", "/wait 0.4");
        // The card first shown has no record, so it shows placeholders and 0.0% accuracy.
        Assert.Equal("Оценка: -\nТочность: 0.0%\nСчет: -\nМакс. комбо: -", Text("LevelScore"));
        Enter("/click Hard");
        Assert.Equal("Длительность: 00:10\nТемп: 120 BPM", Text("LevelStats"));
        // The full-combo flag replaces the max combo number in the last line.
        Assert.EndsWith("Макс. комбо: полное", Text("LevelScore"));
        Enter("/click Easy");
        Assert.Equal("Длительность: 00:09\nТемп: 60 BPM", Text("LevelStats"));

        Enter("/click UserLevels", "/wait 0.4", "/click UserNext");
        // The user level's stored time of 3675 shows as 01:15 on the card.
        Assert.Equal("Длительность: 01:15\nТемп: 75 BPM", Text("LevelStats"));
    }

    [Fact]
    public void UserLevelForm_EmptyFieldsUnpickedSongAndWhatOnCreateStores()
    {
        Enter("/click UserLevels", "/wait 0.4", "/click Create");
        var form = UnityEngine.Object.FindObjectOfType<UserLevelGenerator>();
        Enter("/set LevelNameField Дом", "/set BpmField быстро", "/set LengthField 5", "/set SequenceField а б");
        // With no song chosen, confirm stays disabled even though every text field is filled.
        Assert.False(form.ConfirmCreateButton.interactable);
        Assert.Equal("Выбрать аудиофайл", form.SongNameInput.text);

        form.SongNameInput.text = "day1.wav";
        // Setting the song label in code does not update the button, so a field is typed again to
        // run validation.
        Enter("/set LengthField 5");
        Assert.True(form.ConfirmCreateButton.interactable);
        Enter("/set LengthField ");
        Assert.False(form.ConfirmCreateButton.interactable);

        Enter("/set LengthField 5", "/click Confirm");
        var level = Save("user_Дом_normal").LevelData;
        // The text "быстро" in the BPM field is stored as 0 and does not block creation.
        Assert.Equal(("Дом", 0, 5f, "а б", "day1.wav"), (level.levelNameRU, level.bpm, level.time, level.levelSequence, level.audioFileName));
    }

    [Fact]
    public void AudioFileImporter_FailedCopyCancelAndOverwrite()
    {
        Enter("/click UserLevels", "/wait 0.4", "/click Create");
        Enter("/set LevelNameField Дом", "/set BpmField 60", "/set LengthField 5", "/set SequenceField а");
        var confirm = GameObject.Find("Confirm").GetComponent<Button>();
        string blocked = Path.Combine(Application.streamingAssetsPath, "blocked.wav"), target = Path.Combine(Application.streamingAssetsPath, "day2.wav");
        string source = Path.Combine(Path.GetTempPath(), "blocked.wav"), newer = Path.Combine(Path.GetTempPath(), "day2.wav");
        byte[] song = File.ReadAllBytes(target);
        File.WriteAllBytes(source, song);
        File.WriteAllBytes(newer, song.Take(100).ToArray());
        // A directory with the copy's target name makes the copy into streaming assets fail.
        Directory.CreateDirectory(blocked);
        try
        {
            Enter("/click Song", "/pick " + source);
            // After the failed copy the button still shows the picked file's name, but confirm
            // stays disabled.
            Assert.Equal("blocked.wav", UnityEngine.Object.FindObjectOfType<AudioFileImporter>().buttonTMP.text);
            Assert.False(confirm.interactable);
            Enter("/click Song", "/pick");
            // Cancelling the picker makes confirm usable again.
            Assert.True(confirm.interactable);

            Enter("/click Song", "/pick " + newer);
            // Picking a file with the same name as an existing song overwrites it, here with its
            // first 100 bytes.
            Assert.Equal(100, new FileInfo(target).Length);
        }
        finally
        {
            Directory.Delete(blocked);
            File.WriteAllBytes(target, song);
            File.Delete(source);
            File.Delete(newer);
        }
    }

    [Fact]
    public void Settings_FrameLimitResolutionsAndVolumes()
    {
        Enter("/click Settings", "/wait 0.4");
        var resolutions = GameObject.Find("Resolution").GetComponent<TMP_Dropdown>();
        Assert.Equal(new[] { "1280 x 720", "1920 x 1080", "2560 x 1440" }, resolutions.options.Select(o => o.text));
        // The middle resolution is selected from the start.
        Assert.Equal(1, resolutions.value);
        Assert.Equal((0, 60), (QualitySettings.vSyncCount, Application.targetFrameRate));
        Enter("/drop FrameLimit 5");
        // Option 5 switches vsync on and sets targetFrameRate to -1.
        Assert.Equal((1, -1), (QualitySettings.vSyncCount, Application.targetFrameRate));
        Enter("/drop FrameLimit 0");
        // Option 0 turns vsync off, limits to 30 frames, and saves the index in FpsIndex.
        Assert.Equal((0, 30, 0), (QualitySettings.vSyncCount, Application.targetFrameRate, PlayerPrefs.GetInt("FpsIndex")));

        Enter("/slide EffectsVolume 0");
        Scenes.Mixer.GetFloat("SFXVolume", out float decibels);
        // The mixer gets -80 dB while PlayerPrefs keeps the raw slider value 0.
        Assert.Equal((-80f, 0f), (decibels, PlayerPrefs.GetFloat("SFXVolume")));
    }
}
