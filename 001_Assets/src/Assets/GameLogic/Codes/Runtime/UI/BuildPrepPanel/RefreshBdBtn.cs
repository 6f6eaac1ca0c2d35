/*
 * A card redraw button with a cooldown. Once the first wave has started, an MEC coroutine lowers
 * remainingTime in steps of 0.1 s; it waits while the wave is breaking and is paused while the
 * button is disabled. Clicking draws cards through SceneManager_TD, counts the refresh and
 * restarts the cooldown, and drawInterval is 0 while free refreshes remain. RefreshBtnInfo shows
 * the cooldown progress, fires OnRefreshCdEnd when the cooldown ends and redraws automatically if
 * the hand is empty. The detail panel lists the discard, hand and pile cards.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;
using UnityEngine.Events;
using UnityEngine.UI;

public class RefreshBdBtn : PropBtn
{
    private Image barImage, maskImage;
    private Text remainText, freeRefreshText;

    /// <summary>
    /// Counts clicks, and drawInterval compares it with the number of free refreshes.
    /// </summary>
    private int refreshTimes;
    public int RefreshTimes => refreshTimes;
    public static UnityAction OnRefreshCards, OnRefreshCdEnd;
    /// <summary>
    /// Added to the computed interval, and the total is clamped at 0. For example, RedrawInterval
    /// 10 with an offset of -3 gives 7, and an offset of -12 gives 0.
    /// </summary>
    public float drawIntervalOffset;
    public bool IsReady => remainingTime <= 0f;


    private float remainingTime;

    /// <summary>
    /// Falls back to 10 when there is no scene manager. As a side effect it updates
    /// freeRefreshText. For example, 2 initial free refreshes plus 1 extra with refreshTimes at 1
    /// gives an interval of 0 (before the offset) and the text "2".
    /// </summary>
    protected float drawInterval
    {
        get
        {
            var result = 10f;

            if (GameManager.Instance && GameManager.Instance.SceneManager_TD)
            {
                result = GameManager.Instance.SceneManager_TD.RedrawInterval;

                if (GameManager.Instance.SceneManager_TD.currentMission != null &&
                    GameManager.Instance.SceneManager_TD.currentMission.selectedLevelPreset)
                {
                    var initFreeRefreshCount = GameManager.Instance.SceneManager_TD.currentMission.selectedLevelPreset.initFreeRefreshCount;
                    initFreeRefreshCount += GameManager.Instance.extraInitRefreshCount.Value;

                    if (refreshTimes < initFreeRefreshCount)
                    {
                        result = 0f;

                        if (freeRefreshText)
                        {
                            freeRefreshText.text = $"{initFreeRefreshCount - refreshTimes}";
                            freeRefreshText.gameObject.SetActive(true);
                        }
                    }
                    else if (freeRefreshText && freeRefreshText.gameObject.activeSelf)
                    {
                        freeRefreshText.gameObject.SetActive(false);
                    }
                }
            }

            result += drawIntervalOffset;
            if (result < 0f)
                result = 0f;

            return result;
        }
    }

    private CoroutineHandle refreshCoroutinHandle;

    protected override void Start()
    {
        base.Start();

        if (!WaveManager.Instance)
        {
            return;
        }

        // Without a WaveManager no coroutine is started, so remainingTime stays 0.
        remainingTime = drawInterval;

        // CancelWith ends the coroutine when this gameObject goes away.
        refreshCoroutinHandle = Timing.RunCoroutine(RefreshCoroutine().CancelWith(gameObject));
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Pausing and resuming with enable state stops the cooldown from advancing while the
        // button is hidden.
        Timing.ResumeCoroutines(refreshCoroutinHandle);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Timing.PauseCoroutines(refreshCoroutinHandle);
    }

    public void DecreaseRemainTime(float time)
    {
        remainingTime -= time;
        if (remainingTime <= 0)
            remainingTime = 0;
    }

    private IEnumerator<float> RefreshCoroutine()
    {
        // The cooldown does not run before the first wave begins.
        yield return Timing.WaitUntilTrue(() => WaveManager.Instance.WaveCount > 0);

        while (true)
        {
            RefreshBtnInfo();
            // The countdown is frozen while the wave manager is breaking.
            while (WaveManager.Instance.breaking)
            {
                yield return Timing.WaitForOneFrame;
            }

            // The countdown moves in steps of 0.1 s, so a 10 s interval takes about 100 passes.
            yield return Timing.WaitForSeconds(0.1f);
            DecreaseRemainTime(0.1f);
        }
    }

    /// <summary>
    /// Children 1, 2 and 3 of the panel each hold their content at child index 1, filled from the
    /// discard, hand and pile lists. The prop stats are not used.
    /// </summary>
    public override bool SetupDetailPanel()
    {
        var top = detailPanel.GetChild(1).GetChild(1);

        var mid = detailPanel.GetChild(2).GetChild(1);

        var bot = detailPanel.GetChild(3).GetChild(1);

        SetupContentByCardList(top, BuildManager.Instance.DiscardCards);
        SetupContentByCardList(mid, BuildManager.Instance.InHandCards);
        SetupContentByCardList(bot, BuildManager.Instance.InPileCards);

        return true;
    }

    /// <summary>
    /// Reuses existing children and spawns copies of child 0 when there are more cards than slots,
    /// so the content needs at least one template child. Slots beyond the list length stay
    /// inactive.
    /// </summary>
    public void SetupContentByCardList(Transform content, List<FCardInfo> cardList)
    {
        content.DeactivateAllChild();
        var cnt = 0;
        foreach (var card in cardList)
        {
            if (content.childCount <= cnt)
            {
                GameManager.Instance.Spawn(content.GetChild(0).gameObject, content);
            }

            content.GetChild(cnt).GetComponent<BuildPrepBtn>().SetupBtn(card);
            content.GetChild(cnt).gameObject.SetActive(true);

            cnt++;
        }
    }


    /// <summary>
    /// refreshTimes is increased before drawInterval is read, so the new cooldown already counts
    /// the free refresh just used.
    /// </summary>
    public override void OnClicked()
    {
        base.OnClicked();
        if (GameManager.Instance && GameManager.Instance.SceneManager_TD)
        {
            GameManager.Instance.SceneManager_TD.DrawCards();
        }

        refreshTimes++;
        remainingTime = drawInterval;
        OnRefreshCards?.Invoke();
    }

    /// <summary>
    /// maskImage is the parent of the bar image, and freeRefreshText must exist under the name
    /// "freeRefreshText".
    /// </summary>
    public override void GetComps()
    {
        base.GetComps();

        if (!remainText)
            remainText = transform.Find("remain")?.GetComponentInChildren<Text>(true);
        if (!barImage)
            barImage = transform.FindDeepChild("bar")?.GetComponentInChildren<UnityEngine.UI.Image>(true);
        if (!maskImage)
            maskImage = barImage.transform.parent.GetComponent<UnityEngine.UI.Image>();
        if (!freeRefreshText)
            freeRefreshText = transform.Find("freeRefreshText").GetComponent<Text>();
    }

    public override void RefreshBtnInfo()
    {
        base.RefreshBtnInfo();
        if (!barImage || !remainText)
            return;
        // t is cooldown progress from 0 to 1. For example, 2.5 s remaining of 10 gives t = 0.75
        // and a fill of Lerp(0.26, 1, 0.75) = 0.815. A zero interval forces t to 1.
        var t = 1f - remainingTime / drawInterval;
        if (drawInterval <= 0)
        {
            t = 1f;
        }

        maskImage.fillAmount = Mathf.Lerp(0.26f, 1f, t);
        if (GameManager.Instance)
        {
            // Detects the switch from not ready to ready. interactable is updated right after, so
            // OnRefreshCdEnd fires once per cooldown end, and an empty hand triggers an automatic
            // redraw.
            if (interactable == false && IsInteractable())
            {
                if (BuildManager.Instance.InHandCards.Count <= 0)
                {
                    OnClicked();
                }

                OnRefreshCdEnd?.Invoke();
            }

            interactable = IsInteractable();

            image.color = interactable ? Color.white : Color.grey;
            // optImgList needs two entries: index 0 is the ready sprite and index 1 the waiting
            // sprite.
            barImage.sprite = interactable ? optImgList[0] : optImgList[1];
            if (GameManager.Instance.SceneManager_TD)
                remainText.text = BuildManager.Instance.DiscardCards.Count + "|" + BuildManager.Instance.InPileCards.Count;
        }
    }

    /// <summary>
    /// Replaces the base interactable rules and skips the btnImage tint. The button is ready when
    /// the cooldown is done and the hand and pile together hold cards. Before the first wave it is
    /// never ready unless the interval is 0.
    /// </summary>
    public override bool IsInteractable()
    {
        var result = false;

        if (GameManager.Instance)
        {
            var wm = WaveManager.Instance;
            if (wm != null && wm.WaveCount <= 0 && drawInterval > 0)
                return result;

            result = remainingTime <= 0 && ((BuildManager.Instance.InHandCards.Count +
                                             BuildManager.Instance.InPileCards.Count) > 0);
        }

        return result;
    }

    /// <summary>
    /// Skips the DetailController check in the base class, so this panel opens even while that
    /// controller is enabled.
    /// </summary>
    protected override void SetDetailPanelActive(bool bActive)
    {
        SetDetailPanelActiveInternal(bActive);
    }
}
