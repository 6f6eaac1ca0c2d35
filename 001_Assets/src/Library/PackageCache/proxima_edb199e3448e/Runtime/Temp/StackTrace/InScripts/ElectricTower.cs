/*
 * Keeps an electric attack prop centred on the owner's "elecPoint" child and restricts its hits to
 * paralysed targets. Update respawns the prop about every 0.8 seconds. FixedUpdate refills that
 * prop's collider list from a box overlap over the AI's attack bounds.
 */
using Framework.Physics;
using UnityEngine;

public class ElectricTower : MonoBehaviour
{
    [SerializeField]
    LayerMask layerMask;
    [SerializeField]
    GameObject atkProp;
    [SerializeField]
    GameObject elecVFX;
    [SerializeField]
    FAtkParam AtkPrm;

    AIController ai;
    Transform atkPropEntity;

    float timer;
    void Start()
    {
        ai = GetComponent<AIController>();
        // The flag is set on the prefab, so every instance spawned from it carries it.
        atkProp.GetComponent<AttackProp>().bAddColsExternal = true;
        // The serialized prefab reference is overwritten with the spawned instance, which
        // OnDestroy despawns.
        elecVFX = GameManager.Instance.Spawn(elecVFX, ai.aiInfo.owner.transform.FindDeepChild("elecPoint")).gameObject;
        elecVFX.transform.localPosition = Vector3.zero;
    }

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        if (timer > 0.8f)
        {
            // Resetting to zero rather than subtracting drops any leftover time.
            timer = 0;
            UpdateAtkPropEntity();
        }
    }

    void UpdateAtkPropEntity()
    {
        // The old entity is despawned before a new one spawns, so this tower keeps at most one.
        GameManager.Instance.Despawn(atkPropEntity);
        Vector3 pos = ai.aiInfo.owner.transform.FindDeepChild("elecPoint").transform.position;
        atkPropEntity = GameManager.Instance.Spawn(atkProp, pos);
        atkPropEntity.GetComponent<AttackProp>()?.SetupAllProp(ai.aiInfo.owner.transform, AtkPrm, ai.aiInfo.target?.transform);
    }

    void FixedUpdate()
    {
        if(!atkPropEntity || !atkPropEntity.GetComponent<AttackProp>())
        {
            return;
        }

        AttackProp prop = atkPropEntity.GetComponent<AttackProp>();
        Collider2D[] _cols = EasyPhysics.OverlapBoxAll(ai.GetAtkBound().center,
            ai.GetAtkBound().size, 0, layerMask);
        // The list is cleared each step, so it holds only this step's hits.
        prop.Cols.Clear();
        if (_cols.TryLength() > 0)
        {
            for (int i = 0; i < _cols.Length; ++i)
            {
                if (_cols[i])
                {
                    var cTransform = _cols[i].transform;
                    var bf = cTransform.GetComponent<BuffComponent>();
                    // Only colliders whose buffs include the paralysis debuff are added.
                    if (bf.InBuff.Find((FBuff b) => { return b.id == EBuffId.dbf_paralysis01; }) != null)
                    {
                        prop.Cols.Add(_cols[i]);
                    }
                }
            }
        }
        
        EasyPhysics.Release(_cols);

        // The VFX is shown only while at least one paralysed target is in range.
        elecVFX.SetActive(prop.Cols.Count > 0);
    }

    void OnDestroy()
    {
        GameManager.Instance.Despawn(elecVFX.transform);
    }
}
