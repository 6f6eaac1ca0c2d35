/*
 * Gives a character a level and experience system. Experience thresholds and stat multipliers come
 * from LvInfoDict, keyed by level. AddExp raises the level and scales health, attack damage and
 * move speed by how much the multipliers changed. FixedUpdate draws an experience bar above the
 * character, but only in a scene with a SceneManager_TD. The bar is spawned lazily and handed back
 * to the game manager when the component is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;

public class NPC : Interactable
{
    /// <summary>
    /// Per-level data: the experience needed to reach the level, plus health, attack and speed
    /// multipliers relative to a base of 1.
    /// </summary>
    public class LvInfo
    {
        public float exp;
        public float hpMod = 1;
        public float atkMod = 1;
        public float spdMod = 1;
    }

    #region PropertyEx

    [HideInInspector] public float exp;
    [HideInInspector] public int lv;

    public bool bShowSlider;
    [HideInInspector] protected UISlider ExpSlider;

    #endregion

    /// <summary>
    /// Every level that lv can take must have an entry, because FixedUpdate and AddExp index it
    /// directly.
    /// </summary>
    public Dictionary<int, LvInfo> LvInfoDict = new();

    protected Vector3 SliderOffset = Vector3.up * 1.4f;
    [HideInInspector] public Vector3 viewPoint;

    public Vector2 personality = Vector2.zero;
    public List<string> emotions = new();
    [HideInInspector] public AIController ai;
    protected HPComponent hpComp;

    public List<FActionRequireInfo> ActionRequirementList = new();

    /// <summary>
    /// Components are cached only when missing, so re-enabling keeps the first references. Actors
    /// that also carry a Prop are registered for cutscenes once, with no duplicates.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        if (!ai)
        {
            ai = GetComponent<AIController>();
        }

        if (!hpComp)
        {
            hpComp = GetComponent<HPComponent>();
        }

        if (TryGetComponent(out Prop _))
        {
            if (!CutsceneManager.cachedActor.Contains(gameObject))
            {
                CutsceneManager.cachedActor.Add(gameObject);
            }
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        if (ExpSlider)
        {
            // Clearing the reference makes FixedUpdate spawn a fresh bar if the object is enabled
            // again.
            GameManager.Instance.Despawn(ExpSlider.transform);
            ExpSlider = null;
        }
    }

    private void FixedUpdate()
    {
        if (GameManager.Instance.SceneManager_TD)
        {
            if (!ExpSlider)
            {
                ExpSlider = UIManager.Instance?.CreateSlider(transform.position + SliderOffset);
                ExpSlider?.SetBarColor(new(0.88f, 0.88f, 0));
            }

            // The bar shows progress inside the current level. With thresholds 0, 10 and 30, lv 1
            // and exp 18 give 8 of 20. At the top level (lv 2, exp 30) there is no next entry, so
            // the width of the previous level is used, giving 0 of 20.
            ExpSlider?.UpdateSlider(exp - LvInfoDict[lv].exp,
                LvInfoDict.ContainsKey(lv + 1)
                    ? LvInfoDict[lv + 1].exp - LvInfoDict[lv].exp
                    : LvInfoDict.ContainsKey(lv - 1)
                        ? LvInfoDict[lv].exp - LvInfoDict[lv - 1].exp
                        : exp - LvInfoDict[lv].exp, transform.position + SliderOffset,
                false, 1);
            ExpSlider?.gameObject.SetActive(bShowSlider);
        }
    }

    public void AddExp(float inExp)
    {
        exp += inExp;
        // Experience is capped at the threshold of the last dictionary entry.
        if (exp > LvInfoDict.Last().Value.exp)
        {
            exp = LvInfoDict.Last().Value.exp;
        }

        int tempLv = lv;
        // Several levels can be gained from one call; the loop stops at the first threshold not
        // yet met or at the last level.
        while (LvInfoDict.ContainsKey(lv + 1) && exp >= LvInfoDict[lv + 1].exp)
        {
            lv++;
        }

        // Stats are scaled by the ratio of new to old multipliers, so skipping levels still lands
        // on the target. For example, hpMod going from 1 to 1.5 multiplies max HP and regen by
        // 1.5.
        if (lv > tempLv)
        {
            //hp
            float hpModFactor = LvInfoDict[lv].hpMod / LvInfoDict[tempLv].hpMod;
            hpComp.MaxHpMod *= hpModFactor;
            hpComp.HPRecoverSpeed *= hpModFactor;
            //atk
            float atkModFactor = LvInfoDict[lv].atkMod / LvInfoDict[tempLv].atkMod;
            // Only spine attack actions in the AI's own requirement list are scaled, both Damage
            // and MDamage.
            foreach (FActionRequireInfo aar in ai.ActionRequirementList)
            {
                foreach (AIAction aa in aar.actions)
                {
                    if (aa is AIActionSpineAttack aasa)
                    {
                        aasa.AtkPrm.Damage *= atkModFactor;
                        aasa.AtkPrm.MDamage *= atkModFactor;
                    }
                }
            }

            //move spd 
            float moveSpdModFactor = LvInfoDict[lv].spdMod / LvInfoDict[tempLv].spdMod;
            ai.aiInfo.ownerBuff.AddBuff(EBuffId.basebf_moveSpdMod, moveSpdModFactor);
        }
    }
}
