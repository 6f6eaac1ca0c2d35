/*
 * Builds one button per entry in SkillManager's skill list, cloning the first child as a template.
 * On each begin-fight event, it sweeps a light across interactable skill buttons once
 * SenderReciverDict reaches fightCountThreshold entries and skillHintCd seconds have passed since
 * the last hint.
 */
using DG.Tweening;
using Framework.Log;
using Sirenix.OdinInspector;
using UnityEngine;

public class UISkillPanel : UIPanel
{
    [LabelText("每战斗场次达到阈值后开始high技能按钮")]
    public int fightCountThreshold = 20;
    [LabelText("提示光效cd")]
    public float skillHintCd = 8;
    private float skillHintTimestamp;

    public override void RefreshPanel(params object[] objs)
    {
        // Returns early when the panel has already been destroyed.
        if (!this || !gameObject || !transform)
        {
            return;
        }
        transform.DeactivateAllChild();

        //创建选项
        for (int i = 0; i < SkillManager.Instance.SkillList.Count; i++)
        {
            //创建选择
            if (transform.childCount <= i)
            {
                GameManager.Instance.Spawn(transform.GetChild(0).gameObject, transform);
            }

            transform.GetChild(i).GetComponentInChildren<SkillBtn>(true).SetupBtn(SkillManager.Instance.SkillList[i]);
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    protected override void Start()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            var sceneManager = GameManager.Instance.SceneManager_TD;
            sceneManager.OnBeginFight += TryShowSkillHint;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (GameManager.Instance.SceneManager_TD != null)
        {
            var sceneManager = GameManager.Instance.SceneManager_TD;
            sceneManager.OnBeginFight -= TryShowSkillHint;
        }
    }

    /// <summary>
    /// E.g. with threshold 20 and a cd of 8, a hint fires at 25 entries when 10 s have passed. The
    /// timestamp moves only when some button was lit, so with none interactable the hint is retried
    /// at the next fight.
    /// </summary>
    public void TryShowSkillHint()
    {
        var sceneManager = GameManager.Instance.SceneManager_TD;
        if (sceneManager == null ||
            sceneManager.SenderReciverDict.Count < fightCountThreshold ||
            Time.time - skillHintTimestamp < skillHintCd)
        {
            return;
        }
        if (!transform)
        {
            return;
        }
        var canHint = false;
        foreach (var skillBtn in GetComponentsInChildren<SkillBtn>())
        {
            if (skillBtn.interactable)
            {
                canHint = true;
                skillBtn.SweepLight();
            }
        }
        if (canHint)
        {
            skillHintTimestamp = Time.time;
        }
    }
}
