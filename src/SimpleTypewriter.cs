/*
 * Reveals the text of the TextMeshPro component on the same object character by character, with a
 * typewriter sound at each step. StartTypingAsync returns a Task that completes when the reveal
 * ends, when SkipTyping shows everything at once, or when a new call replaces it. Callers can
 * therefore await lines one after another, as the end-of-level screen does.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class SimpleTypewriter : MonoBehaviour
{
    [Header("Настройки")]
    [Tooltip("Время задержки между появлением символов (в секундах)")]
    [SerializeField] private float timeBetweenChars = 0.04f;
    private TextMeshProUGUI textComponent;
    private Coroutine typingCoroutine;
    private TaskCompletionSource<bool> typingTaskSource;

    private void Awake()
    {
        textComponent = GetComponent<TextMeshProUGUI>();
    }

    public Task StartTypingAsync(string fullText)
    {
        if (typingCoroutine != null)
        {
            // The Task of an interrupted reveal is completed so anything awaiting it continues.
            StopCoroutine(typingCoroutine);
            typingTaskSource?.TrySetResult(true);
        }

        typingTaskSource = new TaskCompletionSource<bool>();
        typingCoroutine = StartCoroutine(TypeTextRoutine(fullText));
        
        return typingTaskSource.Task; 
    }

    public void SkipTyping()
    {
        // With no reveal running this does nothing, since the last Task is already complete.
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            typingCoroutine = null;
            // Shows every parsed character at once.
            textComponent.maxVisibleCharacters = textComponent.textInfo.characterCount;
            typingTaskSource?.TrySetResult(true);
        }
    }

    private IEnumerator TypeTextRoutine(string fullText)
    {
        textComponent.text = fullText;
        textComponent.maxVisibleCharacters = 0;
        // One frame lets the component parse the new text so characterCount matches it. Empty text
        // skips the loop and completes the Task immediately.
        yield return null;

        int totalCharacters = textComponent.textInfo.characterCount;

        for (int i = 1; i <= totalCharacters; i++)
        {
            textComponent.maxVisibleCharacters = i;
            
            if (SfxManager.Instance != null)
            {
                SfxManager.Instance.PlayTextCharSound();
            }

            // Scaled time, so the reveal stalls while the game is paused with timeScale 0.
            yield return new WaitForSeconds(timeBetweenChars);
        }
        typingCoroutine = null;
        typingTaskSource?.TrySetResult(true);
    }
}
