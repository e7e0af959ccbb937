/*
 * Shakes the camera by offsetting its local position at random on X and Y each frame for a set
 * time, then snaps it back to the offset saved in Awake.
 */
using UnityEngine;
using System.Collections;

public class FastCameraShake : MonoBehaviour
{
    private Vector3 originalLocalPos;

    private void Awake()
    {
        // Запоминаем исходное смещение относительно родителя (CameraHolder)
        originalLocalPos = transform.localPosition;
    }

    public void Shake(float duration = 0.1f, float magnitude = 0.2f)
    {
        // A new shake cancels the running one, and the new one restores the saved offset when it
        // ends.
        StopAllCoroutines();
        StartCoroutine(DoShake(duration, magnitude));
    }

    private IEnumerator DoShake(float duration, float magnitude)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // Только X и Y, Z родителя не трогаем
            float x = Random.Range(-1f, 1f) * magnitude;
            float y = Random.Range(-1f, 1f) * magnitude;
            
            transform.localPosition = originalLocalPos + new Vector3(x, y, 0f);
            // Uses scaled time, so while Time.timeScale is 0 the shake does not progress toward
            // its end.
            elapsed += Time.deltaTime;
            yield return null;
        }
        transform.localPosition = originalLocalPos;
    }
}
