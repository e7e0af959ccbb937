/*
 * Animates a spawned UI text popup: it rises at speedY, scales and fades by two curves, and
 * destroys itself after duration seconds.
 */
using UnityEngine;
using TMPro;

public class PopUpEffect : MonoBehaviour
{
    [Header("Настройки анимации")]
    public float duration = 0.5f;
    public float speedY = 100f;
    
    public AnimationCurve scaleCurve;
    public AnimationCurve alphaCurve;

    private TextMeshProUGUI textMesh;
    private RectTransform rectTransform;
    private float timer = 0f;
    private VertexGradient originalGradient;

    void Awake()
    {
        textMesh = GetComponent<TextMeshProUGUI>();
        rectTransform = GetComponent<RectTransform>();
        originalGradient = textMesh.colorGradient;
    }

    void Start()
    {
        // The gradient is read again here, so a gradient set between Awake and Start, such as by
        // the spawner, is the one that fades.
        originalGradient = textMesh.colorGradient;

        // Empty curves fall back to a constant scale of 1 and an alpha that fades linearly from 1
        // to 0.
        if (scaleCurve.keys.Length == 0)
            scaleCurve = AnimationCurve.Linear(0, 1, 1, 1);
        if (alphaCurve.keys.Length == 0)
            alphaCurve = AnimationCurve.Linear(0, 1, 1, 0);

        // Applying progress 0 right away sets the first frame's scale and alpha before any Update.
        ApplyAnim(0f);
    }

    void Update()
    {
        timer += Time.deltaTime;
        float progress = timer / duration;

        // With duration 0.5, the popup is destroyed on the first frame at or after 0.5 s.
        if (progress >= 1f)
        {
            Destroy(gameObject);
            return;
        }

        rectTransform.anchoredPosition += new Vector2(0, speedY * Time.deltaTime);
        ApplyAnim(progress);
    }

    private void ApplyAnim(float progress)
    {
        float scaleMult = scaleCurve.Evaluate(progress);
        rectTransform.localScale = new Vector3(scaleMult, scaleMult, 1f);

        float alphaMult = alphaCurve.Evaluate(progress);
        
        // Alpha is scaled from the original gradient each time, so fades do not compound from
        // frame to frame.
        VertexGradient newGradient = originalGradient;
        newGradient.topLeft.a = originalGradient.topLeft.a * alphaMult;
        newGradient.topRight.a = originalGradient.topRight.a * alphaMult;
        newGradient.bottomLeft.a = originalGradient.bottomLeft.a * alphaMult;
        newGradient.bottomRight.a = originalGradient.bottomRight.a * alphaMult;
        
        textMesh.colorGradient = newGradient;
    }
}
