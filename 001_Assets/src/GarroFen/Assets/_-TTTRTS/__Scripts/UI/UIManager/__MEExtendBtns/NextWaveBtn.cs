/*
 * Button that starts the next wave and shows the time left in the current one. OnEnable sizes the
 * button to the land spacing, picks a stage sprite and, for a special button, sets up a prompt
 * about unclaimed rewards. OnClicked either sends the player to the first unclaimed reward, or
 * despawns the rewards and starts WaveManager.BeginNextWave once. RefreshBtnInfo fills the timer
 * image, and SetColor switches to the boss style.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using MEC;
using I2.Loc;

public class NextWaveBtn : PropBtn
{
    /// <summary>
    /// Special buttons check the reward panel before starting a wave, and use children 3 and 4 as
    /// the prompt text and icon.
    /// </summary>
    public bool bSpecial;

    [HideInInspector]
    public Transform specialTxt;
    protected Transform specialImg;

    private UILineRenderer _line;

    private Image timeImg;

    private Vector2 originSizeDelta;

    public UILineRenderer line
    {
        get
        {
            if (!_line)
            {
                _line = GetComponentInChildren<UILineRenderer>(true);
            }

            return _line;
        }

        set
        {
            _line = value;
        }
    }

    
    protected override void OnEnable()
    {
        base.OnEnable();

        if (!timeImg)
        {
            // The timer image is the first child of the second child, and it is looked up only
            // once.
            timeImg = transform.GetChild(1).GetChild(0).GetComponent<Image>();
        }

        // The prefab size is recorded once, so repeated enables scale from it instead of
        // compounding.
        if (originSizeDelta == default(Vector2))
        {
            originSizeDelta = GetComponent<RectTransform>().sizeDelta;
        }
        
        if (GameManager.Instance && GameManager.Instance.SceneManager_TD)
        {
            // Scaled by a tenth of LandDist.x, so a 100x100 button with LandDist.x of 12 becomes
            // 120x120.
            GetComponent<RectTransform>().sizeDelta =
                originSizeDelta * GameManager.Instance.SceneManager_TD.LandDist.x / 10;

            if (GameManager.Instance.SceneManager_TD.thisStage is EStage.sea or EStage.snowfield)
            {
                image.sprite = optImgList[0];
            }
            else if (GameManager.Instance.SceneManager_TD.thisStage == EStage.desert)
            {
                image.sprite = optImgList[1];
            }
        }

        line.gameObject.SetActive(true);
        
        if (bSpecial)
        {
            specialTxt = transform.GetChild(3);

            specialTxt.GetComponent<RectTransform>().offsetMax = new Vector2(-20, -20);
            specialTxt.GetComponent<RectTransform>().offsetMin = new Vector2(+20, +20);

            specialTxt.GetComponent<Text>().resizeTextMinSize = 19;
            specialTxt.GetComponent<Text>().resizeTextMaxSize = 24;
            specialTxt.GetComponent<Text>().resizeTextForBestFit = true;
            specialTxt.GetComponent<Text>().text = LocalizationManager.GetTranslation("UI/NextWaveBtn/UnclaimReward");
            
            specialImg = transform.GetChild(4);

            var rewards = UIManager.Instance.UIRewardPanel.AllActiveReward;

            // A reward is unclaimed while its interact count is below its maximum plus offset;
            // when none remain, the icon is shown instead of the prompt.
            if (rewards.Count(rwd => rwd.interactCount < rwd.MaxInteractNum + rwd.MaxInteractNumOffset) <= 0)
            {
                HideTxt();
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        line.gameObject.SetActive(false);
    }


    public override void RefreshBtnInfo()
    {
        base.RefreshBtnInfo();

        if (timeImg)
        {
            // The fill shrinks as the wave progresses, so a portion of 0.25 gives a fill of 0.75.
            timeImg.fillAmount = 1 - WaveManager.Instance.PortionOfWaveNow;
        }
    }

    public void SetColor(bool isBoss)
    {
        if (isBoss)
        {
            image.sprite = optImgList[2];
        }

        // optColorList entry 1 is used for boss waves and entry 0 otherwise.
        timeImg.color = isBoss ? optColorList[1] : optColorList[0];
    }

    public void ShowTxt()
    {
        specialTxt.gameObject.SetActive(true);
        specialImg.gameObject.SetActive(false);
    }

    public void HideTxt()
    {
        specialTxt.gameObject.SetActive(false);
        specialImg.gameObject.SetActive(true);
    }

    public override void OnClicked()
    {
        // With automatic waves on, rewards are neither checked nor despawned.
        if (bSpecial&&!GameManager.Instance.SceneManager_TD.bAutoNextWave)
        {
            var unclaimed = UIManager.Instance.UIRewardPanel.AllActiveReward.FirstOrDefault(rwd => rwd.interactCount < rwd.MaxInteractNum + rwd.MaxInteractNumOffset);
            if (unclaimed != null)
            {
                // The click goes to the reward instead of the wave, so the wave only starts once
                // no reward is unclaimed.
                ShowTxt();
                PlayerController.Instance.Interact(unclaimed);
                return;
            }

            foreach (var reward in UIManager.Instance.UIRewardPanel.AllActiveReward)
            {
                GameManager.Instance.Despawn(reward.transform);
            }
        }

        base.OnClicked();

        var waveManager = WaveManager.Instance;

        // 如果回合已经开始则不能进入下一回合
        if (waveManager.beginNextWaveCoroutineHandler == default)
        {
            // The stored handle guards against starting twice. The coroutine is tied to the
            // WaveManager's GameObject through CancelWith and tagged with the manager's instance
            // id.
            waveManager.beginNextWaveCoroutineHandler =
                Timing.RunCoroutine(waveManager.BeginNextWave(true).CancelWith(WaveManager.Instance.gameObject), waveManager.GetInstanceID());
        }
    }
}
