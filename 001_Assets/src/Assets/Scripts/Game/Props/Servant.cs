/*
 * Runs a summoned unit that can expire after a set lifetime and asks its owning barrack for a
 * replacement when it dies. OnEnable hooks the health component's death event and records the
 * spawn time. Update kills the unit once AliveTime has passed. On death, enemy-layer units in a
 * wave spawn what they contain, and a barrack that tracks this prop id is asked to craft it again,
 * unless the unit is a duplication.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class Servant : Prop
{
    [HideInInspector]
    public CraftBarrack barrack;
    [HideInInspector]
    public Vector3 localRallyPoint;
    [HideInInspector]
    public bool setRally;
    protected HPComponent hpComp;

    [Tooltip("duplication can not revive")]
    public bool isDuplication;

    /// <summary>
    /// Zero or below turns off timed expiry; a positive value counts seconds from the last
    /// OnEnable, so a re-enabled unit starts a new lifetime.
    /// </summary>
    public float AliveTime = 0;
    protected float spawnTime;

    public bool bEnemy
    {
        get
        {
            return GameManager.Instance && PropManager.IsEnemy(id);
        }
    }

    protected virtual void OnEnable()
    {
        if (!hpComp)
        {
            hpComp = GetComponent<HPComponent>();
        }
        if (hpComp)
        {
            hpComp.OnDie += HpComp_OnDie;
        }

        spawnTime = Time.time;
    }

    public virtual void OnDisable()
    {
        if (hpComp)
        {
            hpComp.OnDie -= HpComp_OnDie;
        }
    }

    protected virtual void Update()
    {
        if (AliveTime > 0 && Time.time - spawnTime >= AliveTime)
        {
            hpComp.InstantKill(false);
        }
    }

    public void RecoverHp(float rcvValue = 0)
    {
        if (hpComp)
        {
            // A zero argument means a full heal to ModedMaxHP; any other value is added and
            // clamped. Example: HP 30, max 50, rcvValue 40 gives 70, then clamped to 50.
            hpComp.HP = rcvValue == 0 ? hpComp.ModedMaxHP : rcvValue + hpComp.HP;
            hpComp.HP = Mathf.Clamp(hpComp.HP, 0, hpComp.ModedMaxHP);
        }
    }

    public bool IsAlive()
    {
        return hpComp.HP > 0 && gameObject.activeSelf;
    }

    protected void HpComp_OnDie(FHitInfo hitInfo)
    {
        if (WaveManager.Instance && GameManager.Instance.EnemyLayers.Contains(gameObject.layer))
        {
            SpawnContains();

            if (id == EPropId.nenm_set && hitInfo.sender != transform)
            {
                Set.OnSetDefeat?.Invoke();
            }
        }

        if (barrack && !barrack.bDespawnSelf && barrack.PropTimeNumDict.ContainsKey(id))
        {
            // With bReviveAtOnce, the request waits until no servant of the barrack is active, so
            // the group respawns together.
            if (!barrack.bReviveAtOnce || barrack.containServants.Count((sv) => sv.gameObject.activeSelf) <= 0)
            {
                if (!isDuplication)
                {
                    barrack.RequestCraftProp(this);
                }
            }
        }

        // Duplications leave the barrack's list, so later counts of active servants ignore them.
        if (isDuplication)
        {
            barrack.containServants.Remove(this);
        }
    }
}
