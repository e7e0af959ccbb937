/*
 * Reads keyboard input each frame and tracks notes that are waiting to be hit. Escape pauses or
 * unpauses through UIManager, based on AppStateMachine's phase. During gameplay a single typed
 * character is raised through KeyPressed. Spawned notes are kept in one list per letter in
 * registration order, so the head of a list is its oldest note. A per-letter time of the last miss
 * backs a short miss cooldown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public static InputManager Instance;
    
    /// <summary>
    /// Keyed by letter. Each list keeps notes in the order they were registered, and Remove takes
    /// them out from anywhere in it.
    /// </summary>
    private Dictionary<char, List<KeyEnemy>> _noteQueues = new Dictionary<char, List<KeyEnemy>>();
    private Dictionary<char, float> _lastMissTimes = new Dictionary<char, float>();
    
    public event Action<char, bool, bool> KeyPressed; // char - key letter, bool - is auto hit, bool - is wrong key

    public float hitCooldownDuration = 0.12f;

    private void Awake()
    {
        // The most recently awakened instance wins. OnDestroy clears the reference only if it
        // still points at this object.
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Update()
    {
        // Обработка паузы через Esc
        if (AppStateMachine.Instance != null && AppStateMachine.Instance.CurrentPhase == GamePhase.Pause)
        {
            // While paused, this branch returns before any other input is read, so Escape only
            // unpauses and typed keys are ignored.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                UIManager.Instance.UnpauseGame();
            }
            return;
        }

        // The pause branch has already returned, so the same Escape press cannot pause and then
        // unpause in one frame.
        if (Input.GetKeyDown(KeyCode.Escape) && AppStateMachine.Instance != null && AppStateMachine.Instance.CurrentPhase == GamePhase.Gameplay)
        {
            UIManager.Instance.PauseGame();
        }

        if (Input.inputString != "" && AppStateMachine.Instance != null && AppStateMachine.Instance.CurrentPhase == GamePhase.Gameplay)
        {
            // Together with the non-empty check, this passes only exactly one character. If two or
            // more characters arrive in one frame, none is reported.
            if (Input.inputString.Length <= 1)
            {
                char key = Input.inputString[0];
                KeyPressed?.Invoke(key, false, false);
            }
        }
    }

    public void RegisterSpawnedNote(KeyEnemy note)
    {
        if (note == null) return;
        
        if (!_noteQueues.ContainsKey(note.TargetLetter))
        {
            _noteQueues.Add(note.TargetLetter, new List<KeyEnemy>());
        }
        // Registering the same note twice adds it twice.
        _noteQueues[note.TargetLetter].Add(note);
    }

    public void UnregisterNote(KeyEnemy note)
    {
        if (note == null) return;

        if (_noteQueues.ContainsKey(note.TargetLetter))
        {
            // For a letter with no list, nothing is removed and no despawn animation starts.
            _noteQueues[note.TargetLetter].Remove(note);
            note.TriggerDespawn(true);
        }
    }

    public KeyEnemy GetClosestNoteForLetter(char letter)
    {
        if (_noteQueues.ContainsKey(letter) && _noteQueues[letter].Count > 0)
        {
            // Returns the earliest-registered note still queued for the letter, or null when none
            // is queued.
            return _noteQueues[letter][0];
        }
        return null;
    }

    public void SetMissTime(char letter)
    {
        if (_lastMissTimes.ContainsKey(letter))
            _lastMissTimes[letter] = Time.time;
        else
            _lastMissTimes.Add(letter, Time.time);
    }

    public bool IsInMissCooldown(char letter)
    {
        // The window is a fixed 0.25 s. For a miss at 10.0 s, this returns true at 10.2 s and
        // false at 10.3 s.
        return _lastMissTimes.ContainsKey(letter) && (Time.time - _lastMissTimes[letter] < 0.25f);
    }
}
