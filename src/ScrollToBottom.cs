/*
 * Reveals a TextMeshPro text one character at a time while keeping its ScrollRect pinned to the
 * bottom, so the newest line stays in view. StartTypingAsync starts a coroutine and returns a
 * Task. That Task finishes when the reveal ends, when SkipTyping shows everything at once, or when
 * another StartTypingAsync call replaces it, so callers can await texts one after another. The
 * coroutine handle, the task source and the text component are state shared by these methods.
 */
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScrollToBottom : MonoBehaviour
{
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private TextMeshProUGUI textComponent;

    /// <summary>
    /// Seconds between characters: 0.04 gives about 25 a second. WaitForSeconds uses scaled time,
    /// so the reveal stalls while Time.timeScale is 0.
    /// </summary>
    [SerializeField] private float timeBetweenChars = 0.04f;

    private Coroutine typingCoroutine;
    private TaskCompletionSource<bool> typingTaskSource;

    public Task StartTypingAsync(string fullText)
    {
        // A running reveal is stopped and its Task completed, so whoever awaits it moves on
        // instead of waiting forever.
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            typingTaskSource?.TrySetResult(true);
        }

        typingTaskSource = new TaskCompletionSource<bool>();
        typingCoroutine = StartCoroutine(TypeTextRoutine(fullText));

        return typingTaskSource.Task;
    }

    public void SkipTyping()
    {
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            typingCoroutine = null;

            // characterCount counts rendered characters, not rich-text tags, so this shows the
            // whole text.
            textComponent.maxVisibleCharacters = textComponent.textInfo.characterCount;

            // 0 is the bottom end of a vertical ScrollRect.
            scrollRect.verticalNormalizedPosition = 0f;

            typingTaskSource?.TrySetResult(true);
        }
    }

    private IEnumerator TypeTextRoutine(string fullText)
    {
        
        // The text is set with nothing visible, then the mesh is rebuilt before and after one
        // frame, so textInfo matches the new text and layout before it is counted.
        textComponent.text = fullText;
        
        textComponent.maxVisibleCharacters = 0;

        textComponent.ForceMeshUpdate();
        yield return null; 

        textComponent.ForceMeshUpdate();
        int totalCharacters = textComponent.textInfo.characterCount;
        
        Debug.Log($"[Typewriter] Начинаем печать. Всего символов обнаружено: {totalCharacters}");
        
        // Empty text completes the Task at once, with no sounds.
        if (totalCharacters <= 0)
        {
            typingCoroutine = null;
            typingTaskSource?.TrySetResult(true);
            yield break;
        }

        // Shows one more character per step: 100 characters at 0.04 s take at least 4 seconds.
        for (int i = 1; i <= totalCharacters; i++)
        {
            textComponent.maxVisibleCharacters = i;

            if (scrollRect != null)
            {
                scrollRect.verticalNormalizedPosition = 0f;
            }
            // PlayTextCharSound throttles itself; with a 0.04 s gap and its 0.06 s cooldown, a
            // sound plays on roughly every second character.
            if (SfxManager.Instance != null)
            {
                SfxManager.Instance.PlayTextCharSound();
            }
            
            yield return new WaitForSeconds(timeBetweenChars);
        }

        typingCoroutine = null;
        typingTaskSource?.TrySetResult(true);
    }
}
