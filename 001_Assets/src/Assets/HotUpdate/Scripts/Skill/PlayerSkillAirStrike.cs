/*
 * Place skill that charges coins on begin and, for each attack prop, sets its spine attack's
 * parameters and scale and adds a damage modifier buff. On end it can spawn a plane animation at
 * the skill circle. On the first shoot event the plane spawns airforceNum props scattered around
 * it, and when summon2 completes it despawns itself. Both handlers unsubscribe when they fire, and
 * airforceSkeleAnim holds only the latest plane.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class PlayerSkillAirStrike : PlayerSkillPlaceSkill
{
    public int cost = 10;

    [HideInInspector]
    public float airStrikeDmgMod;
    [HideInInspector]
    public int airforceNum;

    public GameObject airforcePlane;

    protected SkeletonAnimation airforceSkeleAnim;

    public override void Setup()
    {
        base.Setup();
        // Setup resets the damage modifier to 1; GetAtkProp passes it on as the bf_modDmg buff
        // value.
        airStrikeDmgMod = 1f;
    }

    public override GameObject GetAtkProp(int index)
    {
        // Expects the first action of the first requirement to be a spine attack; it gets this
        // effect's attack parameters and a scale of scalePortion, or 1 when scalePortion is 0 or
        // less.
        AIController ctrl = SkillEffects[index].atkProp.GetComponent<AIController>();

        (ctrl.ActionRequirementList[0].actions[0] as AIActionSpineAttackOnce).AtkPrm = SkillEffects[index].atkParam;
        (ctrl.ActionRequirementList[0].actions[0] as AIActionSpineAttackOnce).AtkProp.transform.localScale = scalePortion > 0 ? Vector3.one * scalePortion : Vector3.one;

        ctrl.aiInfo.ownerBuff.AddBuff(new FBuffOvrdInfo { id = EBuffId.bf_modDmg, ovrdVal = airStrikeDmgMod, ovrdDuration = 999f });
        return base.GetAtkProp(index);
    }

    public override void BeginSkill()
    {
        PlayerController.Instance.CostCoin(cost);

        base.BeginSkill();
    }

    public override void EndSkill()
    {
        if (skillCircle && airforcePlane && airforceNum > 0)
        {
            airforceSkeleAnim = GameManager.Instance.Spawn(airforcePlane, skillCircle.transform.position).GetComponent<SkeletonAnimation>();
            airforceSkeleAnim.AnimationState.SetAnimation(0, "summon2", false);

            airforceSkeleAnim.AnimationState.Event += AnimationState_Event;
            airforceSkeleAnim.AnimationState.Complete += AnimationState_Complete;
        }

        base.EndSkill();
    }

    private void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == "shoot")
        {
            airforceSkeleAnim.AnimationState.Event -= AnimationState_Event;
            Prop bomb = PropManager.GetProp(EPropId.sv_archer_i);
            for (int i = 0; i < airforceNum; i++)
            {
                // Each prop appears within 0.25 units of the plane's position.
                Vector3 spawnPos = airforceSkeleAnim.transform.position + (Vector3)Random.insideUnitCircle * 0.25f;
                GameManager.Instance.Spawn(bomb.gameObject, spawnPos);
            }
        }
    }

    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == "summon2")
        {
            airforceSkeleAnim.AnimationState.Complete -= AnimationState_Complete;
            GameManager.Instance.Despawn(airforceSkeleAnim.transform);
        }
    }
}
