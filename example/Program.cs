// The host's part of the engine: registers the scenes, loads the main menu and runs frames of 1/60 s,
// paced to real time, until the game quits or the input ends. Console lines are the keyboard and mouse.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    private static readonly Queue<Action> steps = new Queue<Action>();

    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        Scenes.Register();
        SceneManager.LoadScene(0);
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        while (!Application.quitRequested)
        {
            if (!Busy)
            {
                if (lines.TryTake(out string line)) Enter(line);
                else if (lines.IsCompleted) break;
            }
            Frame();
            var ahead = TimeSpan.FromSeconds(Engine.frameCount * Engine.FrameTime) - clock.Elapsed;
            if (ahead > TimeSpan.Zero) Thread.Sleep(ahead);
        }
    }

    /// <summary>Whether input from earlier lines still waits for its frames.</summary>
    public static bool Busy => steps.Count > 0;

    /// <summary>Runs one frame with the next waiting input, if any.</summary>
    public static void Frame() => Engine.RunFrame(steps.Count > 0 ? steps.Dequeue() : null);

    /// <summary>
    /// One console line: plain text types its characters, one per frame; /esc, /wait S, /click NAME,
    /// /set NAME TEXT, /slide NAME V, /drop NAME I, /pick [PATH] and /quit act as README says.
    /// </summary>
    public static void Enter(string line)
    {
        if (!line.StartsWith("/"))
        {
            foreach (char c in line) steps.Enqueue(() => Input.Type(c));
            return;
        }
        string[] words = line.Split(' ', 3);
        string name = words.Length > 1 ? words[1] : "", value = words.Length > 2 ? words[2] : "";
        switch (words[0])
        {
            case "/esc":
                steps.Enqueue(() => Input.Press(KeyCode.Escape));
                break;
            case "/wait":
                int frames = (int)Math.Round(float.Parse(name, CultureInfo.InvariantCulture) / Engine.FrameTime);
                for (int i = 0; i < frames; i++) steps.Enqueue(null);
                break;
            case "/click":
                steps.Enqueue(() => Click(name));
                break;
            case "/set":
                steps.Enqueue(() => { if (Find<TMP_InputField>(name) is TMP_InputField field) field.text = value; });
                break;
            case "/slide":
                steps.Enqueue(() => { if (Find<Slider>(name) is Slider slider) slider.value = float.Parse(value, CultureInfo.InvariantCulture); });
                break;
            case "/drop":
                steps.Enqueue(() => { if (Find<TMP_Dropdown>(name) is TMP_Dropdown dropdown) dropdown.value = int.Parse(value); });
                break;
            case "/pick":
                steps.Enqueue(() => FileBrowser.Answer(line.Substring("/pick".Length).Trim()));
                break;
            case "/quit":
                steps.Enqueue(Application.Quit);
                break;
            default:
                Console.WriteLine("Unknown command: " + line);
                break;
        }
    }

    /// <summary>A click on a button (when interactable) or a toggle; a toggle in a group stays on.</summary>
    private static void Click(string name)
    {
        var target = Find<Selectable>(name);
        if (target is Button button)
        {
            if (button.interactable) button.onClick.Invoke();
        }
        else if (target is Toggle toggle)
        {
            toggle.isOn = toggle.group != null || !toggle.isOn;
        }
    }

    private static T Find<T>(string name) where T : Component
    {
        var found = GameObject.Find(name)?.GetComponent<T>();
        if (found == null) Console.WriteLine($"No active {typeof(T).Name} named {name}");
        return found;
    }
}
