/*
 * Grants bf_trapMaster to buff components inside a box while the unit is on layer 10, and takes
 * them all back when it moves to layer 15 or is disabled. The box is centred on the unit and sized
 * by range. When the unit has a servant barrack, the box is that building's bounds, enlarged. Each
 * granted FBuff is kept in affectDict so the exact instance can be removed. A building that
 * finishes inside the box while the state is active triggers a new scan.
 */
using Framework.Physics;
using System.Collections.Generic;
using UnityEngine;

public class TrapMaster : MonoBehaviour
{
    /// <summary>
    /// Box size when there is no barrack; the cast to Vector3 sets z to 0.
    /// </summary>
    public Vector2 range;

    /// <summary>
    /// Maps each affected component to the FBuff that AddBuff returned, which RemoveBuff needs
    /// later.
    /// </summary>
    Dictionary<BuffComponent, FBuff> affectDict = new Dictionary<BuffComponent, FBuff>();
    AIController ai;
    Servant sv;
    bool bInvisible;

    private void OnEnable()
    {
        // A fresh dictionary on every enable; the components are fetched only if not already
        // cached.
        affectDict = new Dictionary<BuffComponent, FBuff>();
        BuildManager.Instance.OnEndBuild += OnEndBuild;
        if (!ai)
        {
            ai = GetComponent<AIController>();
        }
        if (!sv)
        {
            sv = GetComponent<Servant>();
        }
    }

    private void OnDisable()
    {
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        RemoveBuffFromAllTrap();
        bInvisible = false;
    }

    void OnEndBuild(Building buildComp)
    {
        // The default is a 3-unit cube. With a barrack, the extents grow by 0.8, which adds 1.6 to
        // each side's size. A scan runs only while bInvisible is set.
        Bounds bound = new Bounds(transform.GetCenter(), Vector3.one * 3);
        if (sv && sv.barrack)
        {
            bound = sv.barrack.thisBuilding.GetBound();
            bound.extents += Vector3.one * 0.8f;
        }
        if (buildComp && bInvisible && bound.Intersects(buildComp.GetBound()))
        {
            AddBuffToTrap();
        }
    }
    void Update()
    {
        // Acts only on transitions between the two layers; any other layer keeps the current
        // state.
        if (!bInvisible && gameObject.layer == 10)
        {
            AddBuffToTrap();
            bInvisible = true;
        }
        else if (bInvisible && gameObject.layer == 15)
        {
            RemoveBuffFromAllTrap();
            bInvisible = false;
        }
    }

    void AddBuffToTrap()
    {
        Bounds bound = new Bounds(transform.GetCenter(), (Vector3)range);
        if (sv && sv.barrack)
        {
            bound = sv.barrack.thisBuilding.GetBound();
            bound.extents += Vector3.one * 0.8f;
        }
        var cols = EasyPhysics.OverlapBoxAll(bound.center, bound.size, 0, 4196352);
        foreach (var col in cols)
        {
            if (col)
            {
                BuffComponent buff = col.GetComponent<BuffComponent>();
                // Compared after the add, so the "boost" animation plays once for each new
                // component, possibly several times in one scan.
                int preCount = affectDict.Count;
                // Skips components already affected and any collider that carries a CraftBarrack.
                if (buff && !affectDict.ContainsKey(buff) && !col.GetComponent<CraftBarrack>())
                {
                    affectDict.Add(buff, buff.AddBuff(EBuffId.bf_trapMaster));
                }
                if (affectDict.Count != preCount)
                {
                    ai.SetCurrentAction(new AIActionPlayAnim() { AnimationName = "boost" });
                }
            }
        }
        EasyPhysics.Release(cols);
    }

    /// <summary>
    /// Clearing lets a later AddBuffToTrap grant the buff again to the same components.
    /// </summary>
    void RemoveBuffFromAllTrap()
    {
        foreach (var buffPair in affectDict)
        {
            buffPair.Key.RemoveBuff(buffPair.Value);
        }
        affectDict.Clear();
    }
}
