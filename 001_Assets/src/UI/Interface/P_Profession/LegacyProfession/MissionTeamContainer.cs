/*
 * A team slot that expands and collapses. Awake hides the overlay images and back details, and
 * wires the content click and the buy button to callbacks that receive teamId. ShowMax grows the
 * background to maxHeight and shows the back image, name and buy button. ShowSmall shrinks it to
 * smallHeight and hides them. Both can either jump straight to the result or animate there.
 */
using UnityEngine;
using UnityEngine.UI;
using Extensions;
using DG.Tweening;
using System;

public class MissionTeamContainer : Container<ItemBtn>
{
    public Image            backgroundBackImg;
    public RectTransform    backMain;
    public Text             mainNameTxt;
    public Image            backImage;
    public Button           backGetBtn;
    public Image            getBtnIcon;
    public Text             getBtnNameTxt;
    public ItemBtn          contentItemBtn;
    public Image            foregroundSelectedImg;
    public Image            foregroundEquippedImg;
    public Image            foregroundLockedImg;
    public Image            foregroundPlusImg;

    /// <summary>
    /// The background heights for the collapsed and expanded states; for example, it tweens from 93
    /// to 145 over duration when it expands.
    /// </summary>
    [SerializeField] private float smallHeight = 93;
    [SerializeField] private float maxHeight = 145;
    [SerializeField] private float duration = 0.3f;
    /// <summary>
    /// Read when a click happens, so it can be changed after Awake and the callbacks still report
    /// the current value.
    /// </summary>
    public ETeamId teamId;
    public Action<ETeamId> clickCallback;
    public Action<ETeamId> buyBtnCallback;

    void Awake()
    {
        foregroundLockedImg.SetVisible(false,false);
        foregroundSelectedImg.SetVisible(false,false);
        foregroundEquippedImg.SetVisible(false,false);
        backImage.SetVisible(false,false);
        mainNameTxt.SetVisible(false,false);
        actualContent.onClick.AddListener(()=> {
            clickCallback?.Invoke(teamId);
        });
        backGetBtn.onClick.AddListener(()=>{
            buyBtnCallback?.Invoke(teamId);
        });
    }

    public void ShowMax(bool bAnimation)
    {
        ShowBack(maxHeight, bAnimation);
        
        if (bAnimation)
        {
            backImage.EasyVisible(true, 0.2f);
            mainNameTxt.EasyVisible(true, 0.2f);
            backGetBtn.EasyVisible(true, 0.2f);
        }
        else
        {
            backImage.SetVisible(true,false);
            mainNameTxt.SetVisible(true,false);
            backGetBtn.SetVisible(true,false);
        }
    }

    /// <param name="bAnimation">直接跳转或动画显示</param>
    public void ShowSmall(bool bAnimation = false)
    {
        ShowBack(smallHeight, bAnimation);
        
        if (bAnimation)
        {
            backImage.EasyVisible(false, 0.2f);
            mainNameTxt.EasyVisible(false, 0.2f);
            backGetBtn.EasyVisible(false, 0.2f);
        }
        else
        {
            backImage.SetVisible(false, false);
            mainNameTxt.SetVisible(false,false);
            backGetBtn.SetVisible(false,false);
            // Only the non-animated path deactivates the buy button's GameObject. The animated
            // path leaves it active and only fades it out.
            backGetBtn.gameObject.SetActive(false);
        }
    }

    private void ShowBack(float height, bool bAnimation = false)
    {
        // Width is taken from a copy made when the call starts. The tween keeps that width and
        // moves only y, from the current height to the target.
        var size = backgroundBackImg.rectTransform.sizeDelta;
        if (bAnimation)
        {
            DOTween.To(() => size.y, x => 
            { 
                size.y = x; backgroundBackImg.rectTransform.sizeDelta = size;
            }, height, duration);
        }
        else
        {
            size.y = height;
            backgroundBackImg.rectTransform.sizeDelta = size;
        }
    }
}
