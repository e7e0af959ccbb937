/*
 * Moves a single letter note from a start point to a center point over travelTime and animates its
 * scale in and out. Init sets the path, timing and letter, and restarts the spawn animation that
 * OnEnable has already begun. Each frame Update advances the note. Once the hit window after
 * arrival has passed, it records a miss with InputManager, unregisters the note, raises the static
 * TriggerMissed event and destroys the object. Scale animations share one coroutine slot, so a new
 * spawn or despawn stops the one before it.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class KeyEnemy : MonoBehaviour
{
    public TextMeshPro textMesh;

    [Header("Spawn Settings")]
    [Tooltip("Длительность появления ноты")]
    [SerializeField] private float spawnDuration = 0.15f;
    [Tooltip("Кривая масштаба для спавна (рекомендуется с перелетом / Overshoot)")]
    [SerializeField] private AnimationCurve spawnCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [Header("Despawn Settings")]
    [Tooltip("Длительность исчезновения ноты")]
    [SerializeField] private float despawnDuration = 0.08f;
    [Tooltip("Кривая масштаба для деспавна (резкое падение в 0)")]
    [SerializeField] private AnimationCurve despawnCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

    public char TargetLetter;
    public long NoteId;
    public EnemyType enemyType;
    
    public static event Action<KeyEnemy> TriggerMissed;

	private AudioSource audioSource;

    private Vector2 startPosition;
    private Vector2 centerPosition;
    private float spawnTime;
    public float targetTime { get; private set; }
    
    [HideInInspector]
    public float timeElapsed = 0f;
    [HideInInspector]
    public float travelTime;
    
    private Vector3 targetScale;
    private Coroutine activeScaleCoroutine;
    
    public bool isMissProcessed = false;

    private void Awake()
    {
        // Awake runs before the first OnEnable, so the prefab's scale is captured as the spawn
        // target before the note is shrunk to zero.
        targetScale = transform.localScale;
    }

    private void OnEnable()
    {
        // При активации из пула запускаем анимацию появления
        TriggerSpawn();
    }

    private void Update()
    {
        if (GameManager.Instance == null) return;

        timeElapsed += Time.deltaTime;
        // t passes 1 after arrival. Vector2.Lerp clamps it, so the note then stays on the center
        // point.
        float t = timeElapsed / travelTime;

        transform.position = Vector2.Lerp(startPosition, centerPosition, t);

        // With travelTime 2 s, the note sits on center from 2 s until 2 s plus badWindow, and only
        // then counts as missed. isMissProcessed makes this run once.
        if (timeElapsed > travelTime + HitRater.Instance.badWindow && !isMissProcessed)
        {
            isMissProcessed = true;
            if (InputManager.Instance != null)
            {
                InputManager.Instance.SetMissTime(TargetLetter);
                // UnregisterNote also starts the despawn animation, but the Destroy below still
                // removes the object.
                InputManager.Instance.UnregisterNote(this);
            }
            
            // Listeners get the note before Destroy takes effect, which happens at the end of the
            // frame.
            TriggerMissed?.Invoke(this);
            Destroy(gameObject);
        }
    }

    public void Init(AudioSource audio, Vector2 start, Vector2 center, float travelDuration, float targetBeatTime, char c)
    {
        audioSource = audio;
        startPosition = start;
        centerPosition = center;
        travelTime = travelDuration;
        targetTime = targetBeatTime;
        // For a beat at 10 s with travelTime 2 s, the note's path begins at 8 s.
        spawnTime = targetTime - travelTime;

        transform.position = startPosition;
        
        // Обновляем анимацию появления (плавное увеличение)
        TriggerSpawn();
        
        TargetLetter = c;
        // A space is shown as a word, because the character alone would be invisible.
        if (TargetLetter == ' ')
        {
            textMesh.text = "пробел";
        }
        else
        {
            textMesh.text = c.ToString();
        }
    }

    /// <summary>
    /// Анимация появления нового бита.
    /// </summary>
    public void TriggerSpawn()
    {
        // Stopping the running scale coroutine keeps two animations from writing localScale at
        // once.
        if (activeScaleCoroutine != null) StopCoroutine(activeScaleCoroutine);
        
        // При спавне стартуем с 0 и плавно увеличиваем до targetScale
        activeScaleCoroutine = StartCoroutine(AnimateScale(Vector3.zero, targetScale, spawnDuration, spawnCurve, null));
    }

    /// <summary>
    /// Анимация исчезновения бита (по истечении времени до свечения или промаху).
    /// </summary>
    public void TriggerDespawn(bool useObjectPooling = true)
    {
        if (activeScaleCoroutine != null) StopCoroutine(activeScaleCoroutine);

        // По завершении уменьшения до 0 деактивируем GameObject или зачищаем
        Action onComplete = () => 
        {
            if (useObjectPooling)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);
            }
        };

        // Shrinking starts from the current scale, so a despawn during spawn shrinks from that
        // partial size. With pooling the object is deactivated, otherwise destroyed.
        activeScaleCoroutine = StartCoroutine(AnimateScale(transform.localScale, Vector3.zero, despawnDuration, despawnCurve, onComplete));
    }

    private IEnumerator AnimateScale(Vector3 start, Vector3 end, float duration, AnimationCurve curve, Action onComplete)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float normalizedTime = elapsed / duration;
            float curveMultiplier = curve.Evaluate(normalizedTime);
            
            // LerpUnclamped lets an overshoot curve grow the note past its target scale.
            transform.localScale = Vector3.LerpUnclamped(start, end, curveMultiplier);
            yield return null;
        }

        // The loop ends with elapsed past duration, so this sets the exact end scale before the
        // callback runs.
        transform.localScale = end;
        onComplete?.Invoke();
    }
}
