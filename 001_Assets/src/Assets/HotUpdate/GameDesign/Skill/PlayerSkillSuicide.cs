/*
 * Walks the colliders found in a box at the skill circle in a coroutine. Each one with a buff
 * component gets an explosion buff sized from its HP and shield, plus revive buffs, and is then
 * instantly killed if it has HP, with a 0.2 s wait before the next. Cooldown buffs on a servant
 * lower the skill's lastUseTime. With delayDie set, a one-shot pre-death handler turns the killing
 * hit into a delayed-death buff. The array is passed to EasyPhysics.Release when the loop ends.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;
using UnityEngine.Events;
using Framework.Physics;
using System.Linq;
using UniRx;

public class PlayerSkillSuicide: PlayerSkillModAssembly
{
    public float explosionMultiplier;
    public float minHpPctg;
    public float reviveTimeMultiplier;
    [SerializeField]
    private float delayDieDuration;
    public float reviveTimeOvrdVal;
    [HideInInspector]
    public float dmgByShieldMultiplier;
    [HideInInspector]
    public float reviveTimeOvrdValScale;
    [HideInInspector]
    public bool delayDie;
    [HideInInspector]
    public float baseDamage;
    public float reviveHpPctgOffset;

    public override void BeginSkill()
    {
        var cols = EasyPhysics.OverlapBoxAll(skillCircle.transform.position, range, 0f, 3441664);

        // Skips only when nothing was found and no base damage is set; with base damage, the skill
        // still starts on an empty area.
        if (EasyPhysics.TryLength(cols) <= 0&&baseDamage<=0f)
        {
            return;
        }

        _ = Timing.RunCoroutine(ServantExplode(cols));

        base.BeginSkill();
    }

    IEnumerator<float> ServantExplode(Collider2D[] svCols)
    {
        foreach (var servant in svCols.Where(t => t != null))
        {
            // The buff comes from BuffManager, and its val is set again for each servant before it
            // is added.
            FBuff explosionBf = BuffManager.Instance.GetBuffById(EBuffId.ecbf_svDieExplode);

            if (servant.TryGetComponent(out HPComponent hp))
            {
                float shieldDmg = dmgByShieldMultiplier * hp.CurrentShieldValue;
                // Example: explosionMultiplier 0.5, max HP 200, shield 40 and
                // dmgByShieldMultiplier 1 give 0.5 × 200 + 40 = 140.
                explosionBf.val = explosionMultiplier * hp.MaxHP + shieldDmg;
            }
            else
            {
                // Without an HPComponent the value falls back to 50 × multiplier, so a multiplier
                // of 2 gives 100.
                explosionBf.val = 50f * explosionMultiplier;
            }

            BuffComponent svBuffComp = servant.GetComponent<BuffComponent>();
            if (svBuffComp)
            {
                foreach (var bf in svBuffComp.InBuff)
                {
                    if (bf.id == EBuffId.skbf_suicideDecSkillCd)
                    {
                        // Each matching buff lowers lastUseTime by its own value, so two such
                        // buffs of 1 lower it by 2.
                        lastUseTime -= bf.val;
                    }
                }

                svBuffComp.AddBuff(explosionBf);
                svBuffComp.AddBuff(EBuffId.bf_reviveMultiplier, reviveTimeMultiplier, 0f, 0f);
                // A zero scale is treated as 1, so an unset scale leaves reviveTimeOvrdVal
                // unchanged; the field keeps the value 1 afterwards.
                if (reviveTimeOvrdValScale == 0)
                {
                    reviveTimeOvrdValScale = 1f;
                }

                svBuffComp.AddBuff(EBuffId.bf_reviveTimeOvrd, reviveTimeOvrdVal * reviveTimeOvrdValScale, 0f, 0f);

                if (reviveHpPctgOffset > 0f)
                {
                    UpdateEx.NextFrameRun(
                       () =>
                       {
                           svBuffComp.AddBuff(EBuffId.skbf_suicideModMaxAndInitHp, reviveHpPctgOffset, 0f, 0f);
                       }
                   );
                }

                if (delayDie && hp != null)
                {
                    // Subscribed before InstantKill below, so the handler is in place when the
                    // killing hit arrives.
                    hp.OnPreGetDeadlyDamage += OnGetDeadlyDmg;
                }
                if (hp != null)
                {
                    hp.InstantKill();
                }
                yield return Timing.WaitForSeconds(0.2f);
            }
        }

        EasyPhysics.Release(svCols);
    }

    private void OnGetDeadlyDmg(FHitInfo hitInfo)
    {
        if (hitInfo.reciever.TryGetComponent(out BuffComponent bufCmp) && delayDie)
        {
            // The delayed-death buff carries the original hit info and lasts delayDieDuration.
            bufCmp.AddBuff(new FBuff
            {
                id = EBuffId.basebf_delayDie,
                duration = delayDieDuration,
                hitInfo = hitInfo
            });
        }

        if (hitInfo.reciever.TryGetComponent(out HPComponent hpCmp))
        {
            // The handler removes itself after the first deadly hit, so each subscription handles
            // one death.
            hpCmp.OnPreGetDeadlyDamage -= OnGetDeadlyDmg;
        }
    }
}
