// Drives the game as a player does: the example's scenes, its console input path, frames stepped by
// the engine stand-in. Each test starts from a fresh main menu with no saves and no settings.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
    protected static readonly string SavesFolder = Path.Combine(AppContext.BaseDirectory, "Saves");

    static GameTest() => Scenes.Register();

    protected GameTest()
    {
        Engine.Reset();
        if (Directory.Exists(SavesFolder)) Directory.Delete(SavesFolder, true);
        PlayerPrefs.DeleteAll();
        GameManager.data = null;
        GameManager.skipStartDialogue = false;
        MainMenu.lastDifficulty = Difficulty.normal;
        MainMenu.OpenLevelsScreenOnStart = MainMenu.OpenUserLevelsScreenOnStart = false;
        UnityEngine.Random.InitState(7);
        ReloadMenu();
    }

    /// <summary>Loads the menu anew, as after a restart of the game, and lets it start.</summary>
    protected static void ReloadMenu()
    {
        SceneManager.LoadScene(0);
        Wait(0.05f);
    }

    /// <summary>Console lines, each run to its last frame.</summary>
    protected static void Enter(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Enter(line);
            while (Program.Busy) Program.Frame();
        }
    }

    protected static void Wait(float seconds) => Enter(FormattableString.Invariant($"/wait {seconds}"));

    protected static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;

    protected static GamePhase Phase => AppStateMachine.Instance.CurrentPhase;

    /// <summary>From the menu: opens the built-in levels, picks a card and a difficulty, and plays.</summary>
    protected static void Play(int level, string difficulty)
    {
        Enter("/click Levels");
        Wait(0.4f);
        Enter("/click Level" + level, "/click " + difficulty, "/click Play");
        Program.Frame();
    }

    /// <summary>Waits for the next note of <paramref name="letter"/> and types it <paramref name="late"/> seconds after its beat.</summary>
    protected static Rating Hit(char letter, float late = 0f)
    {
        for (int frame = 0; frame < 3000; frame++)
        {
            var note = InputManager.Instance.GetClosestNoteForLetter(letter);
            if (note != null && note.timeElapsed - note.travelTime >= late - Engine.FrameTime / 2)
            {
                Enter(letter.ToString());
                return (Rating)Enum.Parse(typeof(Rating), Popups().Last());
            }
            Program.Frame();
        }
        throw new TimeoutException("no note for " + letter);
    }

    /// <summary>The ratings on screen, oldest first, read from the popups that have not faded yet.</summary>
    protected static string[] Popups()
    {
        var parent = GameObject.Find("Popups").transform;
        return Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).gameObject.name.Replace("(Clone)", "")).ToArray();
    }

    /// <summary>Presses a key every other frame until the dialogue is over.</summary>
    protected static void SkipDialogue()
    {
        while (Phase == GamePhase.Dialogue) Enter("x", "/wait 0.02");
    }

    /// <summary>Waits for the results to be typed out and goes back to the menu.</summary>
    protected static void ExitResults()
    {
        RunUntil(() => GameObject.Find("FinishExit")?.GetComponent<Button>().interactable == true);
        Enter("/click FinishExit", "/wait 0.4");
    }

    /// <summary>Runs frames until the condition holds.</summary>
    protected static void RunUntil(Func<bool> condition, int maxFrames = 3000)
    {
        for (int frame = 0; !condition(); frame++)
        {
            Assert.True(frame < maxFrames, "timed out");
            Program.Frame();
        }
    }

    protected static ScoreByDifficulty Save(string name) => SaveManager.Instance.LoadLevelScore(name);
}
