/*
 * Forwards a toggle's value changes to MainMenu along with this toggle's index, and also hooks up
 * the paper-sound handler. Listeners are added on enable and removed on disable, so re-enabling
 * never stacks them.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class UserLevelToggle : MonoBehaviour
{
    public int thisIndex;
    Toggle toggle;
    void Awake()
    {
        toggle = GetComponent<Toggle>();
    }
    void OnEnable()
    {
        toggle.onValueChanged.AddListener((bool isOn) => 
        {
            MainMenu.instance.OnUserLevelToggleValueChanged(thisIndex);
        });
        toggle.onValueChanged.AddListener(MainMenu.instance.PlayPaperSoundIfToggleOn);
    }
    void OnDisable()
    {
        toggle.onValueChanged.RemoveAllListeners();
    }
}
