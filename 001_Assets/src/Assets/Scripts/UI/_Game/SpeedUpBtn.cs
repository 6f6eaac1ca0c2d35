/*
 * Cycles the game speed on each press: normal to fast, fast to slow, slow back to normal. speedUp
 * tracks the current step. Each step calls GameManager.MultiplyGameSpeed and recolours and flips
 * the cached "Image" icon, so the current speed is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;

public class SpeedUpBtn : Button
{
    /// <summary>
    /// 0 1倍速 1 2倍速 2 0.5倍速
    /// </summary>
    [HideInInspector] public int speedUp = 0;
    Image speedUpIcon;

    protected override void OnEnable()
    {
        // The icon is looked up once and cached. A missing child named "Image" would throw here.
        if (!this.speedUpIcon)
        {
            this.speedUpIcon = this.transform.Find("Image").GetComponent<Image>();
        }
        base.OnEnable();
        if(GameManager.Instance)
            this.gameObject.SetActive(true);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        // Step 0 to 1: fast speed, red tint, icon not flipped.
        if (speedUp == 0)
        {
            speedUp = 1;
            GameManager.Instance.MultiplyGameSpeed(EGameSpeedMode.Fast);
            if(this.speedUpIcon)
            {
                this.speedUpIcon.color = new Color(1f, 0.4f, 0.4f);
                this.speedUpIcon.GetComponent<UIFlippable>().vertical = false;
            }
        }
        else if (speedUp == 1)
        {
            speedUp = 2;
            GameManager.Instance.MultiplyGameSpeed(EGameSpeedMode.Slow);
            if (this.speedUpIcon)
            {
                this.speedUpIcon.color = new Color(0.4f, 0.7f, 1f);
                this.speedUpIcon.GetComponent<UIFlippable>().vertical = true;
            }
        }
        else if (speedUp == 2)
        {
            speedUp = 0;
            GameManager.Instance.MultiplyGameSpeed(EGameSpeedMode.Normal);
            if (this.speedUpIcon)
            {
                this.speedUpIcon.color = Color.white;
                this.speedUpIcon.GetComponent<UIFlippable>().vertical = false;
            }
        }
        base.OnPointerUp(eventData);
    }
}
