/*
 * Plays an attack animation and, on its "shoot" event, summons every prop in spawnList at
 * positions picked by SpawnAt. BeginAction scales attack speed, sets the body state and subscribes
 * to spine events; ExitAction reverses these, so the two must stay paired. TickAction keeps facing
 * the live target and finishes once the owner's Interval has passed since the start. Each summon
 * unlocks its NPC or enemy entry, is spawned through WaveManager or GameManager and passes through
 * the ModSummon hook. It is then registered as a servant or established as a building, and
 * OnSummon is raised.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine;
using UnityEngine.Events;
using Event = Spine.Event;
using System;

public class AIActionSpineSummon : AIAction
{
    public string AnimationName;
    /// <summary>
    /// Multiplied into the owner's attack speed on begin and divided out on exit, so it must not be
    /// zero.
    /// </summary>
    public float BaseAtkSpdMod = 1f;
    public List<EPropId> spawnList = new List<EPropId>();
    public enum ESpawnPos {self, target, targetLand, mineTowerSurround, firepoint, surrounding};
    public ESpawnPos SpawnAt;
    public bool bHomebaseServant;

    [HideInInspector]
    public UnityAction<Prop> OnSummon;
    protected Vector3 targetDir;
    /// <summary>
    /// Fixed time at which the action began, used to measure the owner's Interval.
    /// </summary>
    protected float fireTime;


    public override void BeginAction()
    {
        aiInfo.owner.AtkSpeedMod *= BaseAtkSpdMod;
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.attack, AnimationName);
            // Subscribed through a named method so ExitAction can remove the same handler.
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_EventBox;
        }

        fireTime = Time.fixedTime;

        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        if (aiInfo.target && aiInfo.target.IsAlive())
        {
            aiInfo.owner.SetFacing(aiInfo.target.transform.position.x);
            // Keeps the IK target on the target's centre while the animation plays.
            aiInfo.fPTarget.position = aiInfo.targetCenter;

            // With a live target the action still ends after the owner's Interval.
            if (Time.fixedTime - fireTime > aiInfo.owner.Interval)
            {
                isDone = true;
                return;
            }
        }
        else
        {
            // A dead or missing target is cleared, and the action still runs until the Interval
            // passes.
            aiInfo.owner.SetTarget(null);
            if (Time.fixedTime - fireTime > aiInfo.owner.Interval)
            {
                isDone = true;
            }
        }


    }

    public override void ExitAction()
    {
        // Base exit runs first; the null check guards the cleanup that follows.
        base.ExitAction();

        if (aiInfo == null) return;

        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "");
            aiInfo.ownerSkeleAnim.AnimationState.Event -= AnimationState_EventBox;
        }
        // An active first child under the fire point is despawned when the action ends.
        if (aiInfo.firePoint && aiInfo.firePoint.childCount > 0 && aiInfo.firePoint.GetChild(0).gameObject.activeSelf)
        {
            GameManager.Instance.Despawn(aiInfo.firePoint.GetChild(0));
        }
        // The IK target returns to the owner's original position only when no live target remains.
        if (!aiInfo.target || !aiInfo.target.IsAlive()) aiInfo.fPTarget.localPosition = aiInfo.owner.orgIkTargetPos;
        if (aiInfo.path != null) aiInfo.path = null;

        // Undoes the multiplication from BeginAction.
        aiInfo.owner.AtkSpeedMod /= BaseAtkSpdMod;
    }

    private void AnimationState_EventBox(TrackEntry trackEntry, Event e)
    {
        // Marks aiInfo dirty before the event is handled.
        aiInfo.SetDirty();
        AnimationState_Event(trackEntry, e);
    }

    /// <summary>
    /// Virtual so subclasses can replace event handling.
    /// </summary>
    protected virtual void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        if (e.Data.Name == "shoot")
        {
            List<Vector3> spawnPosList = new List<Vector3>();

            if (SpawnAt == ESpawnPos.mineTowerSurround)
            {
                // Uses the MineTower's available mine positions, whose count need not match
                // spawnList.
                spawnPosList.AddRange(aiInfo.owner.GetComponent<MineTower>().availMinePos);
            }
            else if (SpawnAt == ESpawnPos.self)
            {
                for (int i = 0; i < spawnList.Count; i++)
                {
                    // One random point within one unit of the owner's centre per summon.
                    spawnPosList.Add(aiInfo.ownerCenter + (Vector3)UnityEngine.Random.insideUnitCircle);
                }
            }    
            else if (SpawnAt == ESpawnPos.surrounding)
            {
                for (int i = 0; i < spawnList.Count; i++)
                {
                    var surPos = UnityEngine.Random.insideUnitCircle;
                    // Pushes the point outward by half a unit, so (0.2, 0) becomes (0.7, 0) and
                    // points fall 0.5 to 1.5 units away, except the centre itself, which stays
                    // put.
                    surPos = surPos + (surPos.normalized * 0.5f);
                    spawnPosList.Add(aiInfo.ownerCenter + (Vector3)surPos);
                }
            }
            else if (SpawnAt == ESpawnPos.firepoint && aiInfo.firePoint != null) 
            {
                for (int i = 0; i < spawnList.Count; i++)
                {
                    var surPos = aiInfo.firePoint.position;
                    spawnPosList.Add(surPos);
                }
            }
            else if (aiInfo.target && aiInfo.target.IsAlive())
            {
                if (SpawnAt == ESpawnPos.target)
                {
                    for (int i = 0; i < spawnList.Count; i++)
                    {
                        spawnPosList.Add(aiInfo.targetCenter + (Vector3)UnityEngine.Random.insideUnitCircle);
                    }
                }
                else if (SpawnAt == ESpawnPos.targetLand)
                {
                    var posPool = LandManager.Instance.GetAllAvailableLandPosNonAlloc(
                        LandManager.Instance.GetClosestLand(aiInfo.target.transform.position), true);
                    // The pooled list is copied before it is released back.
                    spawnPosList.AddRange(posPool);
                    LandManager.Instance.ReleaseGetAllAvailableLandPos(posPool);
                    // Falls back to points around the target when its land has no free positions.
                    if (spawnPosList.Count <= 0)
                    {
                        for (int i = 0; i < spawnList.Count; i++)
                        {
                            spawnPosList.Add(aiInfo.targetCenter + (Vector3)UnityEngine.Random.insideUnitCircle);
                        }
                    }
                };
            }

            // Without positions the summon is skipped entirely.
            if (spawnPosList.Count <= 0) return;

            foreach (var pId in spawnList)
            { 
                // Summoned NPCs and enemies are marked unlocked and saved the first time they
                // appear.
                if (PropManager.IsNpc(pId) && !NpcManager.Instance.UnlockedNPC.Contains(pId))
                {
                    NpcManager.Instance.UnlockedNPC.Add(pId);
                    GameManager.Instance.SaveUnlockedNPC();
                }

                else if (PropManager.IsEnemy(pId) && !MissionManager.Instance.UnlockedEnemyList.Contains(pId))
                {
                    MissionManager.Instance.UnlockedEnemyList.Add(pId);
                    GameManager.Instance.SaveUnlockedEnemyList();
                }

                Transform smmnn;
                if (PropManager.IsEnemy(pId) && WaveManager.Instance)
                {
                    var wav = 0;
                    // An owner missing from the wave dictionary passes wave 0.
                    WaveManager.Instance.EnemyWaveDict.TryGetValue(aiInfo.owner.transform, out wav);
                    // Each summon takes and removes a random position, so summons do not share
                    // one.
                    smmnn = WaveManager.Instance.SpawnEnemy(pId,spawnPosList.RemoveRandom(), wav);
                }
                else
                {
                    smmnn = GameManager.Instance.Spawn(PropManager.GetPropGO(pId), spawnPosList.RemoveRandom());
                }

                // Summons with an SServant are registered with the owner's master.
                if (aiInfo.ownerMaster && smmnn && smmnn.GetComponent<SServant>()) aiInfo.ownerMaster.AddSSv(smmnn.GetComponent<SServant>());

                // Subclasses change the summon here, before it is registered.
                ModSummon(ref smmnn);

                var smmnnServant = smmnn?.GetComponent<Servant>();
                var smmnnBuilding = smmnn?.GetComponent<Building>();

                // Servants are added only when the owner is a servant with a barrack, going to the
                // home base or that barrack depending on bHomebaseServant.
                if (smmnnServant && aiInfo.ownerServant && aiInfo.ownerServant.barrack)
                {
                    if (bHomebaseServant) HomeBaseController.Instance.AddServant(smmnnServant);
                    else aiInfo.ownerServant.barrack.AddServant(smmnnServant);
                }
                else if (smmnnBuilding)
                {
                    // Buildings are moved to the closest available land position, then established
                    // on that land.
                    smmnn.position = LandManager.Instance.GetClosestAvailLandPos(smmnn.position,false,true);
                    smmnnBuilding.Establish(LandManager.Instance.GetLandByPos(smmnn.position));
                }

                OnSummon?.Invoke(smmnn.GetComponent<Prop>());
            }
        }
    }

    /// <summary>
    /// Empty by default; subclasses override it to modify each summon.
    /// </summary>
    public virtual void ModSummon(ref Transform smmnn) 
    {

    }

}
