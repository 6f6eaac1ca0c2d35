/*
 * Binds a toggle to GameManager's tutorial setting with inverted meaning: the toggle being on
 * means the tutorial is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TutoToggle : Toggle
{
    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        if (GameManager.Instance)
        {
            // Existing listeners are removed so only ToggleTutorial reacts. isOn is set after the
            // listener is added, so it may write the same value back.
            this.onValueChanged.RemoveAllListeners();
            this.onValueChanged.AddListener(ToggleTutorial);
            this.isOn = !GameManager.Instance.enableTuto.Value;
        }
    }

    public void ToggleTutorial(bool on)
    {
        GameManager.Instance.enableTuto.Value = !on;
    }
}
