/*
 * Tracks the sub servants owned by this object, sets their back-reference to it and raises spawn
 * and despawn callbacks as they are added or removed. AbroadSSv and RecallSSv set or clear one
 * shared target on each of them. OnDisable kills or despawns the whole group and clears the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Master : MonoBehaviour
{
    [HideInInspector] public List<SServant> sservants = new List<SServant>();
    public UnityAction<SServant> OnSpawnSSV;
    public UnityAction<SServant> OnDespawnSSV;

    public bool bAllSSvEmpty { get { return sservants.Count <= 0; } }
    /// <summary>
    /// Also true when the list is empty.
    /// </summary>
    public bool bAllSSvAbroad
    {
        get
        {
            foreach (var ssv in sservants)
            {
                if (!ssv.abroadTarget)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public virtual void AddSSv(SServant ssv)
    {
        ssv.master = this;
        sservants.Add(ssv);
        OnSpawnSSV?.Invoke(ssv);
    }
    public virtual void RemoveSSv(SServant ssv)
    {
        ssv.master = null;
        sservants.TryRemove(ssv);
        OnDespawnSSV?.Invoke(ssv);
    }
    public virtual void DespawnAllSsv()
    {
        // Walks from the end so indices stay valid if despawning removes entries from the list.
        for (int i = sservants.Count - 1; i >= 0; i--)
        {
            if (sservants[i] && sservants[i].transform)
            {
                GameManager.Instance.Despawn(sservants[i].transform);
            }
        }
    }

    public void AbroadSSv(Transform target)
    {
        for (int i = 0; i < sservants.Count; i++)
        {
            sservants[i].abroadTarget = target;
        }
    }

    public void RecallSSv()
    {
        for (int i = 0; i < sservants.Count; i++)
        {
            sservants[i].abroadTarget = null;
        }
    }

    protected virtual void OnDisable()
    {
        // Iterates over a copy because killing a servant may change sservants during the loop;
        // each one dies through its HP component, else its die action, else a plain despawn.
        var copy = new List<SServant>(sservants);
        foreach (var ssv in copy)
        {
            var hp = ssv?.GetComponent<HPComponent>();
            var ai = ssv?.GetComponent<AIController>();
            if (hp)
            {
                hp.InstantKill(false);
            }
            else if (ai && ai.DieAction != null)
            {
                ai.SetCurrentAction(ai.DieAction);
            }
            else
            {
                GameManager.Instance.Despawn(ssv.transform);
            }
        }
        sservants.Clear();
        copy.Clear();
    }
}
