/*
 * Shows where a placed player skill will land and fires it there. SetupSkill must run first: it
 * stores the skill, caches the child UI parts, and builds one offset per grid cell of the skill's
 * range. IsSkillAvail tints the marker to show whether the area can be targeted. FireSkill starts
 * one coroutine per skill effect; each coroutine spawns attack props at shuffled cell offsets
 * until its duration ends and announces each spawn through OnSpawnAtkProp. EndFire stops the
 * coroutines.
 */
using Framework.Physics;
using MEC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SkillCircle : Prop
{
    private PlayerSkillPlaceSkill skill;
    private Transform atkRange;
    private Transform border;
    private Transform lightU;
    private Transform lightD;
    /// <summary>
    /// Cell-centre offsets relative to the circle's position, rebuilt on each SetupSkill.
    /// </summary>
    private List<Vector2> pssblePosList = new List<Vector2>();
    private List<CoroutineHandle> fireAtkPropCoroutines = new List<CoroutineHandle>();

    /// <summary>
    /// Static, so every listener hears spawns from every circle and must filter by the skill passed
    /// in.
    /// </summary>
    public static UnityAction<Transform, PlayerSkill> OnSpawnAtkProp;

    public void SetupSkill(PlayerSkillPlaceSkill inSkill)
    {
        skill = inSkill;

        if (!atkRange)
        {
            atkRange = transform.FindDeepChild("atkRange");
        }
        if (!border)
        {
            border = transform.FindDeepChild("border");
        }
        if (!lightU)
        {
            lightU = transform.FindDeepChild("lightU");
        }
        if (!lightD)
        {
            lightD = transform.FindDeepChild("lightD");
        }

        pssblePosList.Clear();
        // Example: range (3,2) gives i 0..2 and j 0..1; the offset (i,j) - (1.5,1) + (0.5,0.5)
        // yields x in -1, 0, 1 and y in -0.5, 0.5, the centres of the cells.
        for (int i = 0; i < Mathf.CeilToInt(inSkill.range.x); i++)
        {
            for (int j = 0; j < Mathf.CeilToInt(inSkill.range.y); j++)
            {
                var pssblePos = new Vector2(i, j) - inSkill.range * 0.5f + Vector2.one * 0.5f;
                pssblePosList.Add(pssblePos);
            }
        }

        atkRange.GetComponent<RectTransform>().sizeDelta = new Vector2(31 * inSkill.range.x, 31 * inSkill.range.y);
        atkRange.gameObject.SetActive(true);
    }

    public void FireSkill()
    {
        if (skill == null)
        {
            return;
        }
        skill.skillCircle = this;
        atkRange.gameObject.SetActive(false);

        // Replaces the handle list, so EndFire only stops the coroutines from the latest fire.
        fireAtkPropCoroutines = new List<CoroutineHandle>();
        for (int i = 0; i < skill.GetSkillEffectNum(); i++)
        {
            var atkProp = skill.GetAtkProp(i);
            var atkPrm = skill.GetAtkPrm(i);
            var atkPropOwner = skill.GetAtkPropOwner();
            var co = Timing.RunCoroutine(FireAtkProp(atkProp, atkPrm, atkPropOwner));
            fireAtkPropCoroutines.Add(co);
        }

        skill.BeginSkill();
    }

    public bool IsSkillAvail()
    {
        // Starts with the red tint and switches to green only when an overlapping collider is
        // found, so every false return leaves the marker red.
        ChangeColor(new Color(1, 0.63f, 0.63f));

        if (UIManager.Instance.UISkillPanel.rectTransform.IsContainMouse(transform.position, default))
        {
            return false;
        }

        // The box is the range shrunk by 0.2 on each axis and only tests skill.activeLayer.
        var cols = Framework.Physics.EasyPhysics.OverlapBoxAll(transform.position, skill.range - Vector2.one * 0.2f, layerMask: skill.activeLayer);

        foreach (var col in cols)
        {
            if (col)
            {
                ChangeColor(new Color(0.63f, 1, 0.63f));
                return true;
            }
        }

        EasyPhysics.Release(cols);

        return false;
    }

    public void ChangeColor(Color color)
    {
        border.GetComponent<Image>().color = color;
        lightU.GetComponent<Image>().color = color;
        lightD.GetComponent<Image>().color = color;
    }

    public void EndFire()
    {
        for (int i = 0; i < fireAtkPropCoroutines.Count; i++)
        {
            Timing.KillCoroutines(fireAtkPropCoroutines[i]);
        }
        fireAtkPropCoroutines.Clear();
    }

    private IEnumerator<float> FireAtkProp(GameObject propGO, FAtkParam atkPrm, Transform atkPropOwner)
    {
        if (!propGO)
        {
            yield break;
        }

        // The delay is waited once, before the first spawn; the duration is measured from after
        // it.
        if (skill.delay > 0)
        {
            yield return Timing.WaitForSeconds(skill.delay);
        }

        float beginTime = Time.time;
        do
        {
            // Reshuffled on every pass, and each spawn point is jittered by up to 0.15 inside a
            // unit circle.
            pssblePosList.Shuffle();
            int i = 0;
            bool spawned = false;
            while (i < pssblePosList.Count)
            {
                var landManager = LandManager.Instance;
                var realPos = (Vector2)transform.position + pssblePosList[i] + Random.insideUnitCircle * 0.15f;

                // A cell tagged -1 or Snow is skipped without waiting, so filtered cells cost no
                // time.
                if (skill.bLandOnly &&
                    (landManager.GetCellTag(realPos) == -1 ||
                    landManager.GetCellTag(realPos) == (int)ELayer.Snow))
                {
                    i++;
                    continue;
                }

                // Centre-only skills still loop over the cells, and the land check above still
                // uses the cell position.
                if (skill.bCenterOnly)
                {
                    realPos = transform.position;
                }
                var propGOClone = GameManager.Instance.Spawn(propGO, realPos).transform;
                if (propGOClone.GetComponent<AttackProp>())
                {
                    if (atkPropOwner == null)
                    {
                        // The fallback owner is written to the parameter, so later spawns in this
                        // coroutine reuse it.
                        atkPropOwner = PlayerController.Instance.transform;
                    }
                    propGOClone.GetComponent<AttackProp>().SetupAllProp(atkPropOwner, atkPrm);
                    if (skill.bCenterOnly)
                    {
                        // A centre spawn is scaled to the whole range; otherwise a positive
                        // scalePortion sets a uniform scale.
                        propGOClone.transform.localScale = skill.range;
                    }
                    else
                    {
                        if (skill.scalePortion > 0)
                        {
                            propGOClone.localScale = Vector3.one * skill.scalePortion;
                        }
                    }
                }
                OnSpawnAtkProp?.Invoke(propGOClone, skill);
                spawned = true;

                // An interval of 999 or more means a single shot: this break and the loop
                // condition below both end the coroutine after one spawn.
                if (skill.interval >= 999)
                {
                    break;
                }
                yield return Timing.WaitForSeconds(skill.interval);

                // Checked after each wait, so the last spawn can land just before the duration
                // runs out.
                if (Time.time - beginTime >= skill.duration)
                {
                    break;
                }

                i++;
            }

            // If a whole pass spawned nothing, waiting one frame keeps the loop from spinning
            // within a single frame.
            if (!spawned)
            {
                yield return Timing.WaitForOneFrame;
            }

        } while (skill.interval < 999 && Time.time - beginTime < skill.duration);
    }
}
