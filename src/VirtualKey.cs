/*
 * Animates an on-screen key image in step with a keyboard key. Shift keys show the pressed sprite
 * for as long as they are held. Other keys, and direct calls to Press, flash the pressed sprite
 * for a short delay and then restore the normal one.
 */
using System.Collections;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class VirtualKey : MonoBehaviour
{
    [Header("Настройки клавиши")]
    [Tooltip("Выберите, за какую клавишу отвечает этот объект")]
    public KeyCode targetKey;

    [Header("Спрайты")]
    public Sprite normalSprite;
    public Sprite pressedSprite;

    private Image uiImage;
    private bool isShiftKey;

    void Start()
    {
        uiImage = GetComponent<Image>();
        
        if (uiImage != null && normalSprite != null)
        {
            uiImage.sprite = normalSprite;
        }
        else if (uiImage != null)
        {
            // Without a normal sprite the image's own sprite is the one shown between presses.
            normalSprite = uiImage.sprite;
        }
        isShiftKey = targetKey == KeyCode.LeftShift || targetKey == KeyCode.RightShift;
    }

    void Update()
    {
        if (isShiftKey)
        {
            if (Input.GetKeyDown(targetKey))
            {
                uiImage.sprite = pressedSprite;
            }
            if (Input.GetKeyUp(targetKey))
            {
                uiImage.sprite = normalSprite;
            }
        }
        else
        {
            if (Input.GetKeyDown(targetKey))
            {
                Press();
            }
        }
    }

    public void Press(float delay = 0.1f)
    {
        if (uiImage == null) return;
        
        // Stopping the previous flash restarts the delay: presses 0.05 s apart keep the key down
        // until 0.1 s after the last one.
        StopAllCoroutines();
        StartCoroutine(PressRoutine(delay));
    }

    private IEnumerator PressRoutine(float delay)
    {
        uiImage.sprite = pressedSprite;
        // Scaled time, so while timeScale is 0 the key stays shown as pressed.
        yield return new WaitForSeconds(delay);
        uiImage.sprite = normalSprite;
    }
}
