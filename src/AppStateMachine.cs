/*
 * Holds one game phase that persists across scenes and applies each phase's side effects on time
 * scale, music and character animation. ChangePhase runs ExitPhase for the old phase, stores the
 * new one, runs EnterPhase, then raises the static OnPhaseChanged. Only leaving Pause has exit
 * work: it restores the time scale and resumes the GameManager music that entering Pause paused.
 * Other components read Instance.CurrentPhase to gate their own work.
 */
using System;
using UnityEngine;

public class AppStateMachine : MonoBehaviour
{
    public static AppStateMachine Instance { get; private set; }

    [SerializeField] private GamePhase initialPhase;

    public GamePhase CurrentPhase { get; private set; }

    public static Action<GamePhase> OnPhaseChanged;

    private void Awake()
    {
        // The first instance survives scene loads. Any later copy destroys its own GameObject, so
        // the phase carries over from scene to scene.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // This first call also runs ExitPhase on the default value of CurrentPhase, which only has
        // an effect if that value is Pause.
        ChangePhase(initialPhase);
    }

    public void ChangePhase(GamePhase newPhase)
    {
        // Exit runs before the new value is stored. Changing from Pause to Pause therefore resumes
        // the music and then pauses it again.
        ExitPhase(CurrentPhase);
        CurrentPhase = newPhase;
        EnterPhase(CurrentPhase);
        
        OnPhaseChanged?.Invoke(CurrentPhase);
    }

    private void EnterPhase(GamePhase phase)
    {
        switch (phase)
        {
            case GamePhase.MainMenu:
                Time.timeScale = 1f;
                AudioListener.pause = false;
                break;

            case GamePhase.Gameplay:
                Time.timeScale = 1f;

                break;
            case GamePhase.Dialogue:
                if (ManAnimController.Instance != null)
                    ManAnimController.Instance.SetIdle();
                Time.timeScale = 1f;
                break;

            case GamePhase.Pause:
                // Stops scaled time, so everything driven by Time.deltaTime freezes until
                // ExitPhase sets the scale back to 1.
                Time.timeScale = 0f;

                if (GameManager.Instance != null && GameManager.Instance.audioSource != null)
                {
                    GameManager.Instance.audioSource.Pause();
                }
                break;

            case GamePhase.LevelEnd:
                Time.timeScale = 1f;
                if (ManAnimController.Instance != null)
                    ManAnimController.Instance.SetPerfect();
                break;
        }

        Debug.Log($"[APP STATE MACHINE] Changed to phase: {phase}");
    }

    private void ExitPhase(GamePhase phase)
    {
        if (phase == GamePhase.Pause)
        {
            Time.timeScale = 1f;
            if (GameManager.Instance != null && GameManager.Instance.audioSource != null)
            {
                GameManager.Instance.audioSource.UnPause();
            }
        }
    }
}
