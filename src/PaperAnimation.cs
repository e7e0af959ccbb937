using System.Collections;
using UnityEngine;

/// <summary>
/// Slides a UI panel up into place when it is enabled, and down out of view before it is disabled.
/// </summary>
public class PaperAnimation : MonoBehaviour
{
    [Header("Настройки")]
    [SerializeField] private float duration = 0.35f;
    [SerializeField] private float slideDistance = 800f;

    private RectTransform rectTransform;
    private Vector2 initialPosition;
    private Vector2 targetHiddenPosition;
    private Coroutine activeCoroutine;
    private bool isInitialized = false;

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Инициализация ссылок и позиций один раз.
    /// </summary>
    private void Init()
    {
        // The positions are read only once. OnEnable runs after each hide, when anchoredPosition
        // is still the hidden one, so reading it again would shift the resting place downward.
        if (isInitialized) return;
        
        rectTransform = GetComponent<RectTransform>();
        initialPosition = rectTransform.anchoredPosition;
        // The hidden position is slideDistance units straight below the resting one.
        targetHiddenPosition = new Vector2(initialPosition.x, initialPosition.y - slideDistance);
        isInitialized = true;
    }

    /// <summary>
    /// Авто-запуск анимации выезда при САМОСТОЯТЕЛЬНОЙ активации объекта (вызове SetActive(true)).
    /// </summary>
    private void OnEnable()
    {
        // Init is called here too, since a component that is enabled at load can have OnEnable run
        // from the same activation as Awake, and the call keeps it safe either way.
        Init();
        
        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
        }

        // Мгновенно ставим объект в нижнюю (скрытую) позицию
        rectTransform.anchoredPosition = targetHiddenPosition;
        
        // Запускаем гладкий выезд в исходную визуальную позицию
        activeCoroutine = StartCoroutine(MoveRoutine(targetHiddenPosition, initialPosition));
    }

    /// <summary>
    /// Запускает анимацию убирания панели вниз и отключения объекта.
    /// Удобно вызывать из родительского MainMenu, если нужна отдельная задержка.
    /// </summary>
    public void HideAndDisable()
    {
        Init();
        
        if (activeCoroutine != null)
        {
            StopCoroutine(activeCoroutine);
        }

        // The slide down starts from the current position, so hiding during a slide-in has no
        // jump.
        activeCoroutine = StartCoroutine(MoveRoutine(rectTransform.anchoredPosition, targetHiddenPosition, () =>
        {
            gameObject.SetActive(false);
        }));
    }

    /// <summary>
    /// Статический метод для неблокирующего переключения панелей из MainMenu.
    /// </summary>
    public static void SwitchPanels(GameObject oldPanel, GameObject newPanel)
    {
        // Мгновенно скрываем предыдущую панель
        if (oldPanel != null && oldPanel.activeSelf)
        {
            // A panel without the component is hidden at once, since it has nothing to animate.
            if (oldPanel.TryGetComponent<PaperAnimation>(out var anim))
            {
                anim.HideAndDisable();
            }
            else
            {
                oldPanel.SetActive(false);
            }
        }
        
        // Мгновенно активируем новую панель: она сама запустит свой выезд из OnEnable!
        if (newPanel != null)
        {
            newPanel.SetActive(true);
        }
    }

    private IEnumerator MoveRoutine(Vector2 start, Vector2 end, System.Action onComplete = null)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            
            // Smoothstep анимация
            t = t * t * (3f - 2f * t);
            
            rectTransform.anchoredPosition = Vector2.Lerp(start, end, t);
            yield return null;
        }
        
        rectTransform.anchoredPosition = end;
        // The handle is cleared before the callback runs, so a callback that disables the object
        // leaves no handle to a finished coroutine.
        activeCoroutine = null;
        
        onComplete?.Invoke();
    }
}
