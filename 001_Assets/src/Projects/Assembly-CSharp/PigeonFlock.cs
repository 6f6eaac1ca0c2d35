/*
 * Flight logic for one flock member serving a master. Each physics step it steers, looks for a
 * target, tries to hit it, then pins its shadow upright at a fixed offset. Without a target it
 * circles the master at a radius taken from the master's search bound. Once off cooldown it takes
 * an enemy within half that radius, flies to it and deals a share of the master's attack on
 * contact. Neighbours within avoidRadius push it apart.
 */
using System;
using UnityEngine;
using UnityEngine.Events;



public class PigeonFlock : SServant
{
    public float moveSpeed;
    public float orbitSpeed;
    public float avoidRadius;
    public float avoidWeight;
    public float atkInterval;
    public float atkDamageInheritPctg;
    public float rotateSpeed;
    public Transform shadow;
    public Sprite[] randomSprites;
    public SpriteRenderer sprite;

    public UnityAction<Transform> OnAttack;

    LayerMask _layerMask;
    Collider2D[] _cols;
    AIController _masterAIController;
    float _orbitRadius;
    float _searchRadius;
    Vector3 _randomDir;
    Transform _targetEnemy;
    float _hitTimestamp;
    Vector3 _shadowBias;

    void Start()
    {
        _layerMask = gameObject.layer;
        _masterAIController = master.GetComponent<AIController>();
        // Fixed buffer for the non-allocating overlap, so at most 10 neighbours are counted.
        _cols = new Collider2D[10];
        _masterAIController.OnModRange += OnModRange;
        // Called once directly so the radii are set before any range change happens.
        OnModRange();
        _randomDir = UnityEngine.Random.insideUnitCircle.normalized;
        _shadowBias = shadow.localPosition;
     }

    void OnEnable()
    {
        sprite.sprite = randomSprites.RandomItem();
        _targetEnemy = null;
        // A timestamp of 0 lets the first target be taken once Time.time reaches atkInterval.
        _hitTimestamp = 0;

        // Turning is slowed to a tenth on enable and restored 0.6 seconds later.
        rotateSpeed *= .1f;
        UpdateEx.DelayRun(.6f, () => rotateSpeed *= 10);
    }

    void OnModRange()
    {
        var Range = _masterAIController.GetSearchBound().size;
        // Example: a bound size of (4,6) gives an orbit radius of 3.5 and a search radius of 1.75.
        _orbitRadius = (Range.x + Range.y) * .35f;
        _searchRadius = _orbitRadius * .5f;
    }

    void FixedUpdate()
    {
        Move(Time.fixedDeltaTime);
        TrySetTargetEnemy();
        TryAttack();
        shadow.rotation = Quaternion.identity;
        shadow.position = transform.position + _shadowBias;
    }

    void Move(float tick)
    {
        Vector3 tgtPos = transform.position;
        if (_targetEnemy != null)
        {
            tgtPos = _targetEnemy.position;
        }
        else
        {
            tgtPos = GetOrbitPosition();
        }

        // Uses an up vector perpendicular to the target direction so transform.right faces the
        // target. With forward +z and the target along +x, up is (0,1,0) and right is (1,0,0).
        Vector3 rotateAxis = Vector3.Cross(tgtPos - transform.position, Vector3.back);
        Quaternion targetRotation = Quaternion.LookRotation(transform.forward, rotateAxis);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotateSpeed * tick);

        // Speed is constant along right; steering happens only through rotation.
        transform.position += transform.right * (moveSpeed * tick);

        var count = Physics2D.OverlapCircleNonAlloc(transform.position, avoidRadius, _cols, ~_layerMask);
        // Min guards against a count larger than the buffer.
        transform.position += GetAvoidVector(Mathf.Min(_cols.Length, count)) * tick;
    }

    Vector3 GetAvoidVector(int count)
    {
        // A single hit or none produces no push.
        if (count <= 1)
        {
            return Vector3.zero;
        }

        Vector3 totalOffset = Vector3.zero; //总偏差
        Vector3 avgPos = Vector3.zero; //平均位置
        for (int i = 0; i < count; i++)
        {
            Transform t = _cols[i].transform;
            Vector3 dis = transform.position - t.position;
            // Each neighbour pushes away, scaled by 1/count, avoidWeight over distance squared
            // (distance floored at 0.1) and a linear falloff to zero at avoidRadius. Example:
            // count 2, distance 0.5, radius 1, weight 1 gives 0.25 * 4 * 0.5 = 0.5.
            dis /= count;
            float distance = Vector3.Distance(t.position, transform.position);
            dis *= avoidWeight / Mathf.Pow(Mathf.Max(distance, 0.1f), 2);
            dis *= Mathf.Lerp(1, 0, distance / avoidRadius);
            totalOffset += dis;

            float weight = Vector3.Distance(avgPos, transform.position) / (avoidRadius * 2);
            avgPos += t.position / count * Mathf.Lerp(1, 0.0001f, weight);
        }

        // A small constant bias along a direction chosen per instance in Start.
        return totalOffset + _randomDir * .25f;
    }

    Vector3 GetOrbitPosition()
    {
        // Dividing by the radius makes orbitSpeed a speed along the circle. The path starts above
        // the master and runs clockwise.
        var time = (Time.time * orbitSpeed / _orbitRadius);
        return new Vector3(Mathf.Sin(time), Mathf.Cos(time), 0) * _orbitRadius + master.transform.position;
    }

    void TrySetTargetEnemy()
    {
        if (_targetEnemy != null)
        {
            return;
        }

        // No new target is taken while the cooldown from the last hit runs.
        if ((Time.time - _hitTimestamp) < atkInterval)
        {
            return;
        }

        var layers = _masterAIController.HitLayers;
        var target = Physics2D.OverlapCircle(transform.position, _searchRadius, layers);
        if (target == null || !target.TryGetComponent<HPComponent>(out _))
        {
            return;
        }

        _targetEnemy = target.transform;
    }

    void TryAttack()
    {
        if (_targetEnemy == null)
        {
            return;
        }

        if ((Time.time - _hitTimestamp) < atkInterval)
        {
            return;
        }

        // A squared distance of 0.25 means contact within 0.5 units.
        if ((_targetEnemy.position - transform.position).sqrMagnitude > .25f)
        {
            return;
        }

        if (_targetEnemy.TryGetComponent<HPComponent>(out var hpComp))
        {
            var hitinfo = new FHitInfo()
            {
                atkParam = new FAtkParam()
                {
                    Damage = _masterAIController.ModedBaseAtk * atkDamageInheritPctg
                },
                sender = transform,
                reciever = _targetEnemy,
            };
            hpComp.GetDamage(hitinfo);
            OnAttack?.Invoke(_targetEnemy);
        }
        // The target is dropped and the cooldown starts even when it had no HPComponent.
        _targetEnemy = null;
        _hitTimestamp = Time.time;
    }

}
