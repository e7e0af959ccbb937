/*
 * Holds the timing windows, base scores and multiplier bonuses that GameManager reads through
 * Instance, and turns a press's time offset into a rating.
 */
using UnityEngine;

public class HitRater : MonoBehaviour
{
    /// <summary>
    /// Set by the last HitRater to run Awake. GameManager uses it without null checks.
    /// </summary>
    public static HitRater Instance;
    public float perfectWindow = 0.05f;
    public float goodWindow = 0.12f;
    public float badWindow = 0.2f;
    public int perfectScore = 20;
    public int GoodScore = 15;
    public int BadScore = 10;
    public float PerfectMultBonus = 0.2f;
    public float GoodMultBonus = 0.2f;
    public float BadMultBonus = 0.2f;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Bounds are inclusive and apply to the absolute offset in seconds, early or late alike.
    /// Example with the defaults: 0.1 is Good, 0.15 is Bad and 0.21 is Miss.
    /// </summary>
    public Rating EvalueteHit(float timeDifference)
    {
        float absDiff = Mathf.Abs(timeDifference);
        if (absDiff <= perfectWindow) return Rating.Perfect;
        if (absDiff <= goodWindow) return Rating.Good;
        if (absDiff <= badWindow) return Rating.Bad;
        return Rating.Miss;
    }
}
