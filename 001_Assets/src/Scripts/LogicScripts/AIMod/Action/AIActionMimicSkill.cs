/*
 * Makes the owner repeat the placed skills recorded on its barrack's AssemblyArchimage. The skills
 * are scaled by a factor that starts at mimicFactor and grows with size-offset buffs. BeginAction
 * fixes that factor and finds the archimage. Each "shoot" animation event then starts one
 * coroutine per active skill effect. Each coroutine keeps spawning attack props over a grid of
 * cells around the recorded skill position until the scaled duration has passed.
 */
using MEC;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using System;
using System.Collections;
using Spine;
using Event = Spine.Event;
using Random = UnityEngine.Random;

public class AIActionMimicSkill : AIActionPlayAnim
{
    public float mimicFactor = 0.5f;
    /// <summary>
    /// Buff ids allowed to change the factor; a null list lets every buff on the owner count.
    /// </summary>
    public List<EBuffId> relatedBuff = new List<EBuffId>();

    /// <summary>
    /// Factor used for the current action, rebuilt from mimicFactor on each BeginAction so buff
    /// additions do not pile up across actions.
    /// </summary>
    private float actualFactor;
    
    protected AssemblyArchimage archimage;
    
    public override void BeginAction()
    {
        base.BeginAction();
        if (!archimage) archimage = aiInfo.ownerServant.barrack.GetComponent<AssemblyArchimage>();
        actualFactor = mimicFactor;
        foreach (var bf in aiInfo.ownerBuff.InBuff)
        {
            // Each matching buff instance adds its value, so two size-offset buffs of 0.25 on a
            // 0.5 base give 1.0.
            if (relatedBuff == null || relatedBuff.Contains(bf.id)) 
            {
                switch (bf.id)
                {
                    case EBuffId.cardbf_mimicSkillSizeOffset: actualFactor += bf.val; break;
                }
            }
        }
    }

    protected override void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        // Only the "shoot" event fires anything, and only once a barrack archimage and a recorded
        // skill list exist.
        if (e.Data.Name != "shoot" || archimage == null || archimage.lastPlaceSkill == null) return;
        // Skills and positions are read in parallel by index j, so lastSkillPos must hold an entry
        // for every recorded skill.
        var placeSkills = archimage.lastPlaceSkill.ToList();
        var skillPoss = archimage.lastSkillPos.ToList();
        for (int j = 0; j < placeSkills.Count; j++)
        {
            var placeSkill = placeSkills[j];

            if (placeSkill != null)
            {
                for (int i = 0; i < placeSkill.GetSkillEffectNum(); i ++)
                {
                    if (placeSkill.SkillEffects[i].active) 
                    {
                        // Duration and area shrink or grow with the factor while the spawn
                        // interval does not; with factor 0.5 a 4-second, 6x4 skill becomes 2
                        // seconds over 3x2.
                        float duration = placeSkill.duration * actualFactor;
                        float interval = placeSkill.interval;
                        Vector2 range = placeSkill.range * actualFactor;
                        GameObject propGO = placeSkill.GetAtkProp(i);

                        // Damage, MDamage and Heal are scaled by the same factor as size and
                        // duration.
                        FAtkParam atkPrm = placeSkill.GetAtkPrm(i).Mul(new FAtkParam(1f));
                        atkPrm.Damage *= actualFactor;
                        atkPrm.MDamage *= actualFactor;
                        atkPrm.Heal *= actualFactor;
                        bool bCenterOnly = placeSkill.bCenterOnly;

                        // The coroutine is tied to the owner's GameObject with CancelWith, so it
                        // ends with the owner instead of outliving it.
                        Timing.RunCoroutine(FireAtkProp(duration, interval, skillPoss[j], range, propGO, atkPrm, bCenterOnly).
                            CancelWith(aiInfo.owner.gameObject));
                    }

                }
            }
        }
    }

    /// <summary>
    /// Spawns propGO repeatedly around center until duration elapses, trying cells in random order
    /// each pass.
    /// </summary>
    IEnumerator<float> FireAtkProp(float duration, float interval, Vector2 center, Vector2 range, GameObject propGO, FAtkParam atkPrm,bool bCenterOnly)
    {
        if (!propGO) yield break;

        List<Vector2> pssblePosList = new List<Vector2>();

        // Builds one offset per whole cell of the rounded-up range, centred on the origin.
        for (int x = 0; x < Mathf.CeilToInt(range.x); x++)
        {
            for (int y = 0; y < Mathf.CeilToInt(range.y); y++)
            {
                // For range (3,2) this yields x offsets -1, 0, 1 and y offsets -0.5, 0.5: six cell
                // centres around center.
                var offset = new Vector2(x, y) - range * 0.5f + Vector2.one * 0.5f;
                pssblePosList.Add(offset);
            }
        }

        // Buff and auto-despawn times of the repeated props are halved relative to the skill's own
        // parameters.
        atkPrm.buffDuration *= 0.5f;
        atkPrm.autoDespawnTime *= 0.5f;
        float beginTime = Timing.LocalTime;
        // Elapsed time is checked only between passes, so a pass that starts before the duration
        // ends runs to completion.
        while (Timing.LocalTime - beginTime < duration)
        {
            pssblePosList.Shuffle();
            for (int i = 0; i < pssblePosList.Count; i++)
            {
                // Adds up to 0.15 units of jitter so repeated props do not land on exactly the
                // same point.
                var atkPropPos = center + pssblePosList[i] + Random.insideUnitCircle * 0.15f;
                // Cells tagged -1 or Snow are skipped, and skipping them costs no wait.
                if (LandManager.Instance.GetCellTag(atkPropPos) != -1 && LandManager.Instance.GetCellTag(atkPropPos) != (int)ELayer.Snow)
                {
                    // In centre-only mode a valid cell still gates each spawn, but the prop goes
                    // at the centre and is scaled to the whole range.
                    if (bCenterOnly) atkPropPos = center;

                    var fx = GameManager.Instance.Spawn(propGO, atkPropPos);
                    if (bCenterOnly && fx.GetComponent<AttackProp>())
                    {
                        fx.transform.localScale = range;
                    }
                    // Props are set up with the player's transform as their owner.
                    fx.GetComponent<AttackProp>()?.SetupAllProp(PlayerController.Instance.transform, atkPrm);

                    yield return Timing.WaitForSeconds(interval);
                }

            }
            // Yields one frame per pass, so the loop gives up the frame even when every cell was
            // rejected.
            yield return Timing.WaitForOneFrame;
        }
    }


    
}
