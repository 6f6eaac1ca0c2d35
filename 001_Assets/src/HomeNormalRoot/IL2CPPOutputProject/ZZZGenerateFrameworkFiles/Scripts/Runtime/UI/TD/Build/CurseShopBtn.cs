/*
 * Drives a countdown fill beside the curse shop, visible only while the shop is. The fill shows
 * how much of the current wave is left: a PortionOfWaveNow of 0.25 gives a fill of 0.75. The
 * infinity-mode scene manager's portion is used when the TD scene is one; otherwise WaveManager's
 * is.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurseShopBtn : MonoBehaviour
{
    private Image slider;
    private SceneManagerInfinity sceneManagerInfinity;
    
    public CurseShop curseShop;
    private void Start()
    {
        if (!slider)
        {
            slider = transform.Find("CurseCountDown").GetComponent<Image>();
        }

        if (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD is SceneManagerInfinity)
        {
            sceneManagerInfinity = GameManager.Instance.SceneManager_TD as SceneManagerInfinity;
        }
    }

    /// <summary>
    /// Each frame does nothing until the shop, slider, WaveManager and TD scene manager all exist.
    /// </summary>
    private void Update()
    {
        if (!curseShop)
            return;
        if (!slider)
            return;
        if (!WaveManager.Instance)
            return;
        if (!GameManager.Instance.SceneManager_TD)
            return;
        if (!slider.gameObject.activeSelf && curseShop.gameObject.activeSelf)
        {
            slider.gameObject.SetActive(true);
        }
        else if (!curseShop.gameObject.activeSelf)
        {
            slider.gameObject.SetActive(false);
        }
        if (sceneManagerInfinity)
        {
            slider.fillAmount = 1 - sceneManagerInfinity.PortionOfWaveNow;
        }
        else
        {
            slider.fillAmount = 1 - WaveManager.Instance.PortionOfWaveNow;
        }
    }
}
