using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Drives the character's reaction triggers and scales each clip's speed so one loop lasts
/// beatsPerCycle beats.
/// </summary>
public class ManAnimController : MonoBehaviour
{
    public readonly string PERFECT_TAG = "Perfect";
    public readonly string BAD_TAG = "Bad";
    public readonly string IDLE_TAG = "Idle";
    public readonly string VIBING_TAG = "Vibing";
    
    public readonly string EASTER_TAG = "Easter";

    private Animator animator;
    
    public static ManAnimController Instance;

    [Tooltip("Сколько ударов (битов) должно пройти за ОДИН полный цикл этой анимации")]
    public float beatsPerCycle = 1f; 
    
    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private async void Start()
    {
        animator = GetComponent<Animator>();
        // Waits briefly before reading the BPM, giving GameManager time to set it.
        await Task.Delay(1);
        SetupAllSpeeds();
    }

    private void SetupAllSpeeds()
    {
        if (animator == null || animator.runtimeAnimatorController == null) return;

        // Example: at 120 BPM a beat is 0.5 s.
        float secondsPerBeat = 60f / GameManager.Instance.bpm;

        AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;

        foreach (var clip in clips)
        {
            float speed = secondsPerBeat * beatsPerCycle;
            // A 1 s clip at 0.5 s per beat and one beat per cycle gets a speed of 2, so it plays
            // once per beat.
            float animationSpeed = clip.length / speed;
            // The Animator needs a float parameter named "Speed_" plus the clip name for each clip
            // it should sync.
            string paramName = "Speed_" + clip.name; 

            // Проверяем, существует ли такой параметр в аниматоре, чтобы избежать ошибок
            if (HasParameter(paramName))
            {
                animator.SetFloat(paramName, animationSpeed);
                Debug.Log($"Успешно настроена скорость для {clip.name}. Множитель: {animationSpeed}");
            }
            else
            {
                Debug.LogWarning($"В Аниматоре не найден Float-параметр с именем: {paramName}");
            }
        }
    }
    
    private bool HasParameter(string paramName)
    {
        // Checks the parameter first because Animator.SetFloat on an unknown name logs an error.
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName) return true;
        }
        return false;
    }
    
    private void OnValidate()
    {
        // Выполняется в редакторе каждый раз, когда ты меняешь переменные компонента
        if (Application.isPlaying)
        {
            // Only runs in play mode, where the animator and GameManager exist.
            SetupAllSpeeds();
        }
    }

    private void OnEnable()
    {
        GameManager.PulseOnBeat += SetVibing;
    }

    private void OnDisable()
    {
        GameManager.PulseOnBeat -= SetVibing;
    }

    public void SetPerfect()
    {
        animator.SetTrigger(PERFECT_TAG);
    }

    public void SetBad()
    {
        animator.SetTrigger(BAD_TAG);
    }

    public async void SetIdle()
    {
        // The short delay lets a trigger set in the same frame, such as Perfect or Bad, be handled
        // before Idle or Vibing.
        await Task.Delay(2);
        // The object may have been destroyed during the delay, for example by a scene change.
        if (animator != null)
            animator.SetTrigger(IDLE_TAG);
    }

    public async void SetVibing()
    {
        await Task.Delay(2);
        if (animator != null)
            animator.SetTrigger(VIBING_TAG);
    }
    
    public void SetEaster()
    {
        animator.SetTrigger(EASTER_TAG);
    }
}
