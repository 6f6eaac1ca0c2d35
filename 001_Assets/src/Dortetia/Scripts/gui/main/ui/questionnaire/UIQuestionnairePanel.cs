/*
 * Drives a two-stage questionnaire button from four persisted indices that record how far each
 * questionnaire has been unlocked, answered, rewarded and auto-shown. A click on the button reads
 * those indices to decide which confirm or reward panel to toggle. Opening a questionnaire
 * launches its URL and records the first open time. Update later counts questionnaire 1 as
 * answered once more than a minute has passed since that time, and CheckAnsweredAsync can also
 * advance the answered index by asking the SDK. GetReward grants 100, then 50, money and advances
 * the rewarded index.
 */
using System;
using DG.Tweening;
using Extensions;
using Generated.BraroNiaSdkClient;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

public class UIQuestionnairePanel : SerializedMonoBehaviour
{
    public string orgQuestionnaireUrl1;
    public string orgQuestionnaireUrl2;

    public Transform questionnaireBtn;
    public Transform rewardRedDot;

    public UIPanel confirmPanel1;
    public UIPanel confirmPanel2;
    public UIPanel answerRewardPanel1;
    public UIPanel answerRewardPanel2;

    /// <summary>
    /// Seconds left until the next bounce hint on the button. It counts down in unscaled time, so
    /// Time.timeScale does not slow it.
    /// </summary>
    private float hintTimer = 0f;
    
    /// <summary>
    /// index for max index has been answered
    /// </summary>
    [SerializeField]
    [Tooltip("0 for never answer any questionnaire")]
    public InstantlySaveLoadValue<int> answeredIndex;
    
    /// <summary>
    /// index for max index has been unlocked
    /// </summary>
    [Tooltip("index for max index has been unlocked")]
    public InstantlySaveLoadValue<int> questionnaireUnlockIndex;
    
    /// <summary>
    /// index for max index has been rewarded
    /// </summary>
    [Tooltip("0 for never get any reward")]
    public InstantlySaveLoadValue<int> gotRewardIndex;
    
    /// <summary>
    /// index for max index has been seen
    /// </summary>
    [Tooltip("0 for never get any reward")]
    public InstantlySaveLoadValue<int> seenQuestionnaireIndex;

    /// <summary>
    /// Persisted under the key "q1OpenTimestamp". default means nothing has been opened yet.
    /// OpenQuestionnaireAsync sets it on the first open of either index.
    /// </summary>
    private InstantlySaveLoadValue<DateTime> questionnaire1OpenTimestamp = new("q1OpenTimestamp");

    /// <summary>
    /// Puts every index back to 0 and the open time back to default, which returns the panel to its
    /// never-unlocked state.
    /// </summary>
    private void ClearData()
    {
        answeredIndex.Value = 0;
        gotRewardIndex.Value = 0;
        questionnaireUnlockIndex.Value = 0;
        seenQuestionnaireIndex.Value = 0;
        questionnaire1OpenTimestamp.Value = default;
    }

    private void Awake()
    {
        // Shows the button with its red dot hidden when the unlocked stage still has no reward.
        // For example, unlock 2 with reward 1 takes the second branch. autoClick is false here, so
        // no panel opens.
        if (questionnaireUnlockIndex.Value == 1 && gotRewardIndex.Value < 1)
        {
            rewardRedDot.gameObject.SetActive(false);
            SetQuestionnaireBtnActive(true);
        }
        else if (questionnaireUnlockIndex.Value == 2 && gotRewardIndex.Value < 2)
        {
            rewardRedDot.gameObject.SetActive(false);
            SetQuestionnaireBtnActive(true);
        }

        // Places this panel second among its siblings. OnClickQuestionnaireBtn repeats this on
        // every click.
        transform.SetSiblingIndex(1);
    }

    // 检查是否完成
    public void Update()
    {
        // In a TD scene the panel deactivates itself, which also stops any further Update calls.
        if (GameManager.Instance.SceneManager_TD != null)
        {
            gameObject.SetActive(false);
            return;
        }


        // The bounce hint is suppressed while the second stage's confirm or reward panel is open.
        var almostAnswered = confirmPanel2.bActive || answerRewardPanel2.bActive;
        if (hintTimer <= 0 && !almostAnswered && questionnaireBtn.gameObject.activeSelf)
        {
            hintTimer = 5;
            // Every 5 seconds the visible button punches 25 units up over 1 second with 4
            // vibrations. SetLink ties the tween to this object's lifetime.
            questionnaireBtn.DOPunchPosition(Vector3.up * 25, 1, 4, 0).SetLink(gameObject);
        }

        hintTimer -= Time.unscaledDeltaTime;

        bool is1Rewarded = questionnaireUnlockIndex.Value >= 1 && gotRewardIndex.Value >= 1;
        bool is2Rewarded = questionnaireUnlockIndex.Value >= 2 && gotRewardIndex.Value >= 2;

        // 每20帧检查一次是否激活, 如果一个问卷
        if (questionnaireBtn.gameObject.activeSelf && Time.frameCount % 20 == 0)
        {
            if (!is1Rewarded || !is2Rewarded)
            {
                // Completion by time. With a stored open time, nothing answered and more than one
                // minute of NTP time elapsed, stage 1 counts as answered. For example, opened at T
                // and checked at T+65s, answeredIndex becomes 1 and the red dot appears.
                if (questionnaire1OpenTimestamp.Value != default && answeredIndex.Value == 0 &&
                    NtpEx.UtcNow - questionnaire1OpenTimestamp.Value > TimeSpan.FromMinutes(1))
                {
                    rewardRedDot.gameObject.SetActive(true);
                    answeredIndex.Value = 1;
                }
            }
        }

        // The panel becomes invisible and non-interactive while an interact event is pending or a
        // cutscene runs. Using alpha instead of SetActive keeps Update running.
        var panelAvailable = InteractEventManager.Instance.eventCount <= 0 && !CutsceneManager.Instance.bOnCutscene;
        GetComponent<CanvasGroup>().alpha = panelAvailable ? 1 : 0;
        GetComponent<CanvasGroup>().interactable = panelAvailable;
    }

    /// <summary>
    /// Index 1 or 2 selects the matching configured URL, which opens externally. Both confirm
    /// panels then close.
    /// </summary>
    public void OpenQuestionnaireAsync(int index)
    {
        string orgUrl = "";
        if (index == 1)
        {
            orgUrl = orgQuestionnaireUrl1;
        }
        else if (index == 2)
        {
            orgUrl = orgQuestionnaireUrl2;
        }

        Application.OpenURL(orgUrl);

        // Only the first open is stamped, so opening again does not restart the one-minute wait in
        // Update.
        if (questionnaire1OpenTimestamp.Value == default)
        {
            questionnaire1OpenTimestamp.Value = NtpEx.UtcNow;
        }

        confirmPanel1.SetActive(false);
        confirmPanel2.SetActive(false);
    }

    /// <summary>
    /// 检查旧代码
    /// </summary>
    public async void CheckAnsweredAsync()
    {
        // Queries run in order, and stage 2 is asked only once stage 1 counts as answered, so one
        // call can move answeredIndex from 0 to 2. Any exception is swallowed and keeps whatever
        // progress was reached before it. Being async void, callers cannot await it.
        try
        {
            var sdk = BraroNiaService.GetSdk();
            if (answeredIndex.Value == 0)
            {
                if (await sdk.core.IsAnswered(orgQuestionnaireUrl1))
                {
                    answeredIndex.Value = 1;
                }
            }


            if (answeredIndex.Value == 1)
            {
                if (await sdk.core.IsAnswered(orgQuestionnaireUrl2))
                {
                    answeredIndex.Value = 2;
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public void SetConfirmPanel1Active(bool active)
    {
        confirmPanel1.SetActive(active);
    }

    public void SetConfirmPanel2Active(bool active)
    {
        confirmPanel2.SetActive(active);
    }

    public void OnClickQuestionnaireBtn()
    {
        // Chooses a panel from the current state. For example, unlock 2, answered 1 and reward 1
        // toggles confirmPanel2. When stage 1 is answered but not rewarded, reward panel 1 wins
        // even if stage 2 is unlocked.
        if (questionnaireUnlockIndex.Value >= 1 && answeredIndex.Value == 0)
        {
            confirmPanel1.SetActive(!confirmPanel1.bActive);
        }
        else if (questionnaireUnlockIndex.Value >= 1 && answeredIndex.Value >= 1 && gotRewardIndex.Value == 0)
        {
            answerRewardPanel1.SetActive(!answerRewardPanel1.bActive);
        }
        else if (questionnaireUnlockIndex.Value == 2 && answeredIndex.Value == 1 && gotRewardIndex.Value == 1)
        {
            confirmPanel2.SetActive(!confirmPanel2.bActive);
        }
        else if (questionnaireUnlockIndex.Value == 2 && answeredIndex.Value == 2 && gotRewardIndex.Value == 1)
        {
            answerRewardPanel2.SetActive(!answerRewardPanel2.bActive);
        }

        transform.SetSiblingIndex(1);
    }

    public void GetReward()
    {
        // With no reward taken yet, this grants 100 and keeps the button only if stage 2 is
        // already unlocked. With stage 2 unlocked and one reward taken, it grants 50 and hides the
        // button. answeredIndex is not checked here.
        if (questionnaireUnlockIndex.Value >= 1 && gotRewardIndex.Value == 0)
        {
            SetQuestionnaireBtnActive(questionnaireUnlockIndex.Value == 2);
            MoneyReward reward = new()
            {
                serverId = ECommonTask.Questionnaire,
                amount = 100
            };
            reward.GetReward();
            
            gotRewardIndex.Value = 1;
        }
        else if (questionnaireUnlockIndex.Value == 2 && gotRewardIndex.Value == 1)
        {
            SetQuestionnaireBtnActive(false);
            MoneyReward reward = new()
            {
                serverId = ECommonTask.Questionnaire,
                amount = 50
            };
            reward.GetReward();
            
            gotRewardIndex.Value = 2;
        }

        // Both reward panels close whether or not a reward was granted.
        answerRewardPanel1.SetActive(false);
        answerRewardPanel2.SetActive(false);
    }

    /// <summary>
    /// With autoClick, the first showing of each stage opens its confirm panel, and
    /// seenQuestionnaireIndex records this so it happens once per stage. For example, unlock 1 with
    /// seen 0 opens confirm panel 1 and sets seen to 1. Unlock 2 with seen still 0 opens nothing.
    /// </summary>
    public void SetQuestionnaireBtnActive(bool active, bool autoClick = false)
    {
        questionnaireBtn.gameObject.SetActive(active);

        if (active)
        {
            if (autoClick)
            {
                // 如果第一次打开, 自动打开对应问卷菜单
                if (questionnaireUnlockIndex.Value == 1 && seenQuestionnaireIndex.Value == 0)
                {
                    SetConfirmPanel1Active(true);
                    seenQuestionnaireIndex.Value = 1;
                }
                else if (questionnaireUnlockIndex.Value == 2 && seenQuestionnaireIndex.Value == 1)
                {
                    SetConfirmPanel2Active(true);
                    seenQuestionnaireIndex.Value = 2;
                }
            }
        }
    }
}
