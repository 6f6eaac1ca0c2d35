/*
 * Holds the per-AI state that actions and requirements share through aiInfo: cached owner
 * components, hit and revive counters, the target, extra targets and the current path. ownerCenter
 * and targetCenter recompute the center from the transform on every read and clear their dirty
 * flag; SetDirty raises both flags again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Vector3 = UnityEngine.Vector3;

public class FAIInfo
{
    public AIController owner;
    public Animator ownerAnimator;
    public Rigidbody2D ownerRigid;
    public Collider2D ownerCollider;
    public Pathfinding.Seeker ownerSeeker;
    public Servant ownerServant;
    public Spine.Unity.SkeletonAnimation ownerSkeleAnim;
    public NPC ownerNPC;
    public Transform firePoint;
    public Transform fPTarget;       // FirePoint 的方向与positon.y
    public SServant ownerSSv;
    public Master ownerMaster;
    public BuffComponent ownerBuff;
    public Transform ownerShadow;
    public FHitInfo damageInfo;
    public float lastHitTimestamp = 0;
    public int hitCount = 0;
    public int reviveTimes = 0;
    public List<Transform> summonPoints = new List<Transform>();
    // 目标
    public HPComponent target;
    // 目标没有确切坐标，有时候只是火焰，所以需要追加额外的目标信息，例如死亡时需要治疗周围友军
    public List<HPComponent> additionalTargets = new List<HPComponent>();
    // 路径
    public Pathfinding.Path path;

    private Vector3 _ownerCenter;
    
    public Vector3 ownerCenter {
        get {_ownerCenter = owner.transform.GetCenter();_isOwnerDirty = false; return _ownerCenter;}
    }

    private Vector3 _targetCenter;

    /// <summary>
    /// Reads target.transform, so it throws while target is null.
    /// </summary>
    public Vector3 targetCenter {
        get {_targetCenter = target.transform.GetCenter();_isTargetDirty = false; return _targetCenter;}
    }

    bool _isOwnerDirty = true;
    bool _isTargetDirty = true;
    public void SetDirty()
    {
        _isOwnerDirty = true;
        _isTargetDirty = true;
    }
}
