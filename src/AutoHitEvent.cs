/*
 * Holds a letter together with the target time it is tied to.
 */
using UnityEngine;

public struct AutoHitEvent
{
    public float targetTime;
    public char letter;
}
