/*
 * Switches a pick-enemy button between normal and special text and tints it for boss waves. It
 * listens to the static Interactable.OnInteractableEnd event from Start until OnDestroy. After
 * each interaction ends, it restores the normal text if no active reward has interactions left.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InfPickEnemyBtn : MonoBehaviour
{
    public Color bossColor;
    public Color normalColor;
    private Transform specialTxt;
    private Transform normalTxt;

    private void Start()
    {
        Interactable.OnInteractableEnd += CheckHideTxt;
    }

    private void OnDestroy()
    {
        Interactable.OnInteractableEnd -= CheckHideTxt;
    }

    private void CheckHideTxt(GameObject interactable)
    {
        // A reward still counts while interactCount is below MaxInteractNum plus
        // MaxInteractNumOffset. For example, 1 interaction against 1 + 1 still leaves one.
        if (UIManager.Instance.UIRewardPanel.AllActiveReward.Count(rwd => rwd.interactCount < (rwd.MaxInteractNum + rwd.MaxInteractNumOffset)) <= 0)
        {
            HideTxt();
        }
    }

    public void SetColor(bool isBossWave)
    {
        // Child 2 gets the accent colour. On a normal wave the root goes white and child 2 takes
        // normalColor.
        Image img = transform.GetChild(2).GetComponent<Image>();
        if (isBossWave)
        {
            GetComponent<Image>().color = bossColor;
            img.color = bossColor;
        }
        else
        {
            GetComponent<Image>().color = Color.white;
            img.color = normalColor;
        }
    }

    /// <summary>
    /// Children 0 and 1 are cached on each enable, so ShowTxt and HideTxt need the object to have
    /// been enabled once.
    /// </summary>
    protected void OnEnable()
    {
        normalTxt = transform.GetChild(0);
        specialTxt = transform.GetChild(1);
    }

    public void ShowTxt()
    {
        normalTxt.gameObject.SetActive(false);
        specialTxt.gameObject.SetActive(true);
    }

    public void HideTxt()
    {
        normalTxt.gameObject.SetActive(true);
        specialTxt.gameObject.SetActive(false);
    }
}
