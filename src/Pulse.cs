/*
 * Makes an object jump to a larger scale on each beat or key press and ease back to its default
 * size. The beat and key events are subscribed to according to two flags.
 */
using UnityEngine;

public class Pulse : MonoBehaviour
{
    [Header("Настройки масштаба")]
    public float defaultScale = 1.0f;
    public float beatScale = 1.15f;
    public float hitScale = 1.35f;
    public float shrinkSpeed = 8f;
    
    public bool DoPulseOnHit = false;
    public bool DoPulseOnBeat = false;

    private float currentScaleTarget;

    private void Awake()
    {
        currentScaleTarget = defaultScale;
        transform.localScale = Vector3.one * defaultScale;
    }

    private void Start()
    {
        if (DoPulseOnHit)
        {
            // Subscribes in Start rather than OnEnable because InputManager.Instance is set in
            // Awake. The subscription is released in OnDestroy, so it lasts through a re-enable.
            InputManager.Instance.KeyPressed += PulseOnHit;
        }

        if (DoPulseOnBeat)
        {
            GameManager.PulseOnBeat += PulseOnBeat;
        }
    }

    private void OnDestroy()
    {
        // The check guards against InputManager being destroyed first, for example during scene
        // teardown.
        if (InputManager.Instance != null && DoPulseOnHit)
        {
            InputManager.Instance.KeyPressed -= PulseOnHit;
        }

        if (DoPulseOnBeat)
        {
            GameManager.PulseOnBeat -= PulseOnBeat;
        }
    }

    void Update()
    {
        // Two eases work together: the scale follows the target and the target decays to default.
        // With shrinkSpeed 8 at 60 fps, each closes about 13% of its gap per frame.
        float currentScale = Mathf.Lerp(transform.localScale.x, currentScaleTarget, Time.deltaTime * shrinkSpeed);
        transform.localScale = Vector3.one * currentScale;

        currentScaleTarget = Mathf.Lerp(currentScaleTarget, defaultScale, Time.deltaTime * shrinkSpeed);
    }

    public void PulseOnBeat()
    {
        currentScaleTarget = beatScale;
        // The scale snaps up at once, and Update then eases it back down.
        transform.localScale = Vector3.one * beatScale;
    }

    public void PulseOnHit(char c, bool isAuto, bool isWrong)
    {
        // This reacts to every reported key in the same way, and the letter and flags are not
        // read.
        currentScaleTarget = hitScale;
        transform.localScale = Vector3.one * hitScale;
    }
}
