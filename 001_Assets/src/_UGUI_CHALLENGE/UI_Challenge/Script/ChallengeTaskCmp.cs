/*
 * Shows one star-requirement row of a challenge: its description, live progress text, and a
 * finished/unfinished icon pair. Init stores the requirement, the row index and an optional finish
 * count, then UpdateComponent fills the texts and sets the icon state. With a finish count of zero
 * or more, the row counts as done when that count is greater than its index. With the default of
 * -1, the row looks up the best recorded clear for the mission's advance and type and checks
 * whether that clear satisfied this row's index, falling back to the requirement's own IsSatisfy.
 * UI references come from serialized fields or, when unset, from child objects found by name and
 * then cached.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class ChallengeTaskCmp : MonoBehaviour
{
    [SerializeField]
    private Text _taskContent;
    [SerializeField]
    private Text _taskSchedule;
    [SerializeField]
    private Image _taskFinish;
    [SerializeField]
    private Image _taskUnFinish;

    /// <summary>
    /// Set by Init; while it is null, UpdateComponent changes nothing and finish reads the icon
    /// instead.
    /// </summary>
    private StarRequirement _starRequirement;
    private int _index;//下标
    /// <summary>
    /// The default of -1 selects the recorded-clear path; otherwise it is the number of finished
    /// rows.
    /// </summary>
    private int _finishNum;

    public Text taskContent
    {
        get
        {
            if (_taskContent == null)
            {
                _taskContent = transform.Find("taskContent").GetComponent<Text>();
            }
            return _taskContent;
        }
    }
    public Text taskSchedule
    {
        get
        {
            if (_taskSchedule == null)
            {
                // Optional child: when no child has this name, the getter returns null, so callers
                // test it before use.
                var findNode = transform.Find("taskSchedule");
                if (findNode)
                {
                    _taskSchedule = findNode.GetComponent<Text>();
                }
            }
            return _taskSchedule;
        }
    }
    public Image taskFinish
    {
        get
        {
            if (_taskFinish == null)
            {
                var findNode = transform.Find("taskFinish");
                if (findNode)
                {
                    _taskFinish = findNode.GetComponent<Image>();
                }
            }
            return _taskFinish;
        }
    }
    public Image taskUnFinish
    {
        get
        {
            if (_taskUnFinish == null)
            {
                var findNode = transform.Find("taskUnFinish");
                if (findNode)
                {
                    _taskUnFinish = findNode.GetComponent<Image>();
                }
            }
            return _taskUnFinish;
        }
    }


    /// <summary>
    /// 是否成功
    /// </summary>
    public bool finish
    {
        get
        {
            if (this._starRequirement != null)
            {
                //以当前实体值为准
                return this._starRequirement.IsSatisfy();

            }
            else
            {
                // Without a requirement, the visible finished icon is the only record of success.
                return this.taskFinish.gameObject.activeInHierarchy;
            }
        }
    }

    private bool status
    {
        get
        {
            return this.taskFinish.gameObject.activeInHierarchy;
        }
        set
        {
            // Completes any tween running on the icon first, so that tween cannot overwrite the
            // state set below.
            DOTween.Kill(this.taskFinish, complete: true);
            this.taskFinish.gameObject.SetActive(value);
            if (taskUnFinish)
            {
                this.taskUnFinish.gameObject.SetActive(!value);
            }

            // 添加是否有星星动画相关逻辑
            if (this._starRequirement != null && GameManager.Instance.SceneManager_TD)
            {
                // The requirement text is the key into the scene's taskStartState; when that entry
                // is true, the setter returns before restoring alpha, so the icon's colour stays
                // as it is.
                var key = this._starRequirement.GetInfo();
                bool runAnim;

                if (GameManager.Instance.SceneManager_TD.taskStartState.TryGetValue(key, out runAnim) && runAnim)
                {
                    return;
                }
            }


            // In every other case the icon is made fully opaque, keeping its RGB.
            var cor = this.taskFinish.color;
            this.taskFinish.color = new Color(cor.r, cor.g, cor.b, 1);
        }
    }

    public void Init(StarRequirement requirement, int index, int FinishNum = -1)
    {
        this._starRequirement = requirement;
        _index = index;
        _finishNum = FinishNum;

        // UpdateComponent reads all three fields, so they must be assigned before it runs.
        this.UpdateComponent();
    }

    /// <summary>
    /// 根据当前实体对象刷新计数
    /// </summary>
    public void UpdateComponent()
    {

        if (_starRequirement != null)
        {
            this.UpdateFinishStatus();

            this.taskContent.text = this._starRequirement.GetInfo();
            if (this.taskSchedule)
            {
                this.taskSchedule.text = this.schedule;
            }

        }
    }

    /// <summary>
    /// 单独觉得需要展示当前实时的文本计数
    /// </summary>
    public string schedule
    {
        get
        {
            if (GameManager.Instance.SceneManager_TD)
            {
                // Returns empty text outside a TD scene.
                return this._starRequirement.GetProgress();

            }

            return "";
        }
    }

    /// <summary>
    /// 根据挑战成功的关卡/UI第几个积木
    /// </summary>
    private void UpdateFinishStatus()
    {


        if (_finishNum <= -1)//当做创积木项目处理了
        {

            if (GameManager.Instance.SceneManager_TD)
            {
                TDStatusHandle(GameManager.Instance.SceneManager_TD.currentMission.advance, GameManager.Instance.SceneManager_TD.MissionType);
            }
            else
            {
                // Outside a TD scene, the first available mission supplies the advance and mission
                // type.
                var mission = MissionManager.Instance.AvailMissionList[0];
                if (mission != null)
                {
                    CMPStatusHandle(mission.advance, mission.missionType);
                }
            }
        }
        else//当做挑战项目处理了
        {
            // For example, a finish count of 2 marks rows 0 and 1 as finished (2 > 1) and leaves
            // row 2 unfinished.
            status = this._finishNum > this._index;
        }





    }

    /// <summary>
    /// Chooses the best-clear dictionary for the mission type, keyed by advance; the first type
    /// that matches and has an entry supplies clearInfo.
    /// </summary>
    private void CMPStatusHandle(int index, EMissionType missionType)
    {




        //当前编辑器的关卡模式，显示对应的成果是多少

        if (
            missionType == EMissionType.encounter && MissionManager.Instance.BestAdvanceClearInfoDict.TryGetValue(index, out var clearInfo)
            || missionType == EMissionType.infinity && MissionManager.Instance.BestInfinityAdClearInfoDict.TryGetValue(index, out clearInfo)
            || missionType == EMissionType.simulateTraining && MissionManager.Instance.BestSimulateTrainingAdClearInfoDict.TryGetValue(index, out clearInfo)
        )
        {
            if (clearInfo.Count > 0)
            {

                // The recorded clear with the most satisfied stars decides; with a tie, the stable
                // sort keeps the earliest one in the list.
                var clear = clearInfo.OrderByDescending(info => info.satisfiedStar.Count).First();
                status = clear.satisfiedStar.Contains(_index);
            }
            else //不含有结算信息，直接取
            {
                // An empty record list falls back to the requirement's live check.
                status = _starRequirement.IsSatisfy();
            }
        }
        else //不含有结算信息，直接取
        {
            status = _starRequirement.IsSatisfy();
        }
    }

    /// <summary>
    /// Makes the same decision as CMPStatusHandle, using the TD scene's current mission.
    /// </summary>
    private void TDStatusHandle(int index, EMissionType missionType)
    {




        //当前编辑器的关卡模式，显示对应的成果是多少

        if (
            missionType == EMissionType.encounter && MissionManager.Instance.BestAdvanceClearInfoDict.TryGetValue(index, out var clearInfo)
            || missionType == EMissionType.infinity && MissionManager.Instance.BestInfinityAdClearInfoDict.TryGetValue(index, out clearInfo)
            || missionType == EMissionType.simulateTraining && MissionManager.Instance.BestSimulateTrainingAdClearInfoDict.TryGetValue(index, out clearInfo)
        )
        {
            if (clearInfo.Count > 0)
            {

                var clear = clearInfo.OrderByDescending(info => info.satisfiedStar.Count).First();
                status = clear.satisfiedStar.Contains(_index);
            }
            else //不含有结算信息，直接取
            {
                status = _starRequirement.IsSatisfy();
            }
        }
        else //不含有结算信息，直接取
        {
            status = _starRequirement.IsSatisfy();
        }
    }

}
