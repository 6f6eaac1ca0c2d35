/*
 * Adds an auto-advance toggle beside the infinity mode's next-wave button. While auto mode is on,
 * it clicks that button for the player whenever the button is active with a positive x scale.
 * Switching modes changes tdInf.bAutoNextWave and tweens this button's width. The toggle stays
 * anchored half the next-wave button's width plus 50 to its right.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InfAutoNextBtn : MonoBehaviour
{
    protected Button btn;
    protected RectTransform rectTf;
    protected SceneManagerInfinity tdInf;

    private void Start()
    {
        btn = GetComponent<Button>();
        rectTf = GetComponent<RectTransform>();
        tdInf = GameManager.Instance.SceneManager_TD as SceneManagerInfinity;
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(SwitchAutoMode);
    }

    private void Update()
    {
        // The position and auto-click checks run only on every third frame.
        if(Time.frameCount % 3 != 0)
            return;
        rectTf.anchoredPosition = new Vector2(tdInf.nextWaveBtn.GetComponent<RectTransform>().sizeDelta.x*0.5f + 50, -8);
        if (tdInf.nextWaveBtn.transform.localScale.x > 0 && tdInf.nextWaveBtn.gameObject.activeSelf && tdInf.bAutoNextWave)
        {
            tdInf.nextWaveBtn.onClick?.Invoke();
        }
    }

    private void SwitchAutoMode()
    {
        if (tdInf.bAutoNextWave)
        {
            tdInf.bAutoNextWave = false;
            // Killing tweens tagged with this object stops a half-finished resize before the new
            // one starts. SetUpdate(true) makes the tween run in unscaled time.
            DOTween.Kill(gameObject);
            rectTf.DOSizeDelta(new Vector2(50f, 52),0.2f).SetId(gameObject).SetEase(Ease.InOutBack).SetUpdate(true);
            transform.GetChild(0).gameObject.SetActive(true);
            transform.GetChild(1).gameObject.SetActive(false);
            transform.GetChild(2).gameObject.SetActive(false);
        }
        else
        {
            tdInf.bAutoNextWave = true;
            DOTween.Kill(gameObject);
            rectTf.DOSizeDelta(new Vector2(50f+tdInf.nextWaveBtn.GetComponent<RectTransform>().sizeDelta.x, 52),0.2f).SetId(gameObject).SetEase(Ease.InOutBack).SetUpdate(true)
                .OnComplete(()=>
                {
                    // In auto mode, children 1 and 2 appear only after the widening tween
                    // finishes. Turning auto off swaps them back at once.
                    transform.GetChild(0).gameObject.SetActive(false);
                    transform.GetChild(1).gameObject.SetActive(true);
                    transform.GetChild(2).gameObject.SetActive(true);
                });
        }
    }
}
