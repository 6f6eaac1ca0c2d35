/*
 * Hooks the Button on the same GameObject to open UIManager's pause panel when clicked, and
 * removes all of that button's listeners when the object is destroyed.
 */
using UnityEngine;

public class UIPauseBtn : MonoBehaviour
{
    private UnityEngine.UI.Button pauseBtn;

    private void Start()
    {
        pauseBtn = GetComponent<UnityEngine.UI.Button>();
        if (pauseBtn)
        {
            pauseBtn.onClick.AddListener(OnPauseBtnClick);
        }
    }

    private void OnPauseBtnClick()
    {
        UIManager.Instance.PausePanel.Pause();
    }

    private void OnDestroy()
    {
        if (pauseBtn)
        {
            pauseBtn.onClick.RemoveAllListeners();
        }
    }
}
