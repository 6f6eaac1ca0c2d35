/*
 * Applies card upgrades to a tower's invisible sphere attack: pull force, size, chained splits and
 * energy cost. The buff handlers keep running totals. The pull total, abstractForce, is subtracted
 * from AtkPrm.Force only while a basebf_hawkSoloMark buff is present, and addedForce records
 * whether that subtraction is in effect. Each spawned sphere rolls its split chances, pays energy
 * and subscribes to its own explosion. An exploding sphere with splits left spawns two children at
 * plus and minus splitAngle, each with one split fewer, tracked through atkPropSplitTimes.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;

public class Hawk : MonoBehaviour
{
    public int ivsbAtkActionId = 0;
    public float invisibleEnergyCost = 0;
    public float fearDuration = 3;

    public float splitAngle = 0;

    List<float> splitPsbly = new List<float>();
    /// <summary>
    /// Remaining split depth per live sphere. An entry is removed when a sphere with zero splits
    /// left explodes.
    /// </summary>
    Dictionary<AttackProp, int> atkPropSplitTimes = new Dictionary<AttackProp, int>();

    AIActionSpineAttack invisibleAtkAction;
    BuffComponent buffComp;
    EnergyComponent energyComp;
    AIController aiCtrl;


    FBuff atkPropScaleOffset;

    AttackProp splitAtkProp;
    int splitTimes = 0;

    float abstractForce = 0;
    bool addedForce = false;

    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        energyComp = GetComponent<EnergyComponent>();

        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        invisibleAtkAction = aiCtrl.GetActionById(ivsbAtkActionId) as AIActionSpineAttack;
        if (invisibleAtkAction != null)
            invisibleAtkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        atkPropScaleOffset = new FBuff
        {
            id = EBuffId.basebf_atkPropScaleOffset,
            val = 0
        };
    }

    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }

        if (invisibleAtkAction != null)
            invisibleAtkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_hawkSphereAttract)
        {
            abstractForce += buff.val;
            // If the subtraction is already in effect, only the new amount is applied; otherwise
            // the whole total is applied once a mark is present. Example: attract 2 and then a
            // mark gives Force minus 2, and a further attract 1 makes it minus 3.
            if (addedForce)
                invisibleAtkAction.AtkPrm.Force -= buff.val;

            if (buffComp.InBuff.Any(b => b.id == EBuffId.basebf_hawkSoloMark) && !addedForce)
            {
                invisibleAtkAction.AtkPrm.Force -= abstractForce;
                addedForce = true;
            }
        }
        else if (buff.id == EBuffId.cardbf_hawkSphereSizeOffset)
        {
            atkPropScaleOffset.val += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_hawkSpherePsbltSplit)
        {
            this.splitPsbly.Add(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            this.invisibleEnergyCost *= buff.val;
        }
        else if (buff.id == EBuffId.basebf_hawkSoloMark)
        {
            // Only the first mark applies the force. The buff itself is excluded from the check,
            // so the test holds whether or not InBuff already lists it.
            if (!buffComp.InBuff.Any(b => b != buff && b.id == EBuffId.basebf_hawkSoloMark) && !addedForce)
            {
                invisibleAtkAction.AtkPrm.Force -= abstractForce;
                addedForce = true;
            }
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_hawkSphereAttract)
        {
            abstractForce -= buff.val;
            if (buffComp.InBuff.Any(b => b.id == EBuffId.basebf_hawkSoloMark) && addedForce)
            {
                invisibleAtkAction.AtkPrm.Force += buff.val;
            }            
        }
        else if (buff.id == EBuffId.cardbf_hawkSphereSizeOffset)
        {
            atkPropScaleOffset.val -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_hawkSpherePsbltSplit)
        {
            // Removes the first chance equal to this value, so equal chances from duplicate buffs
            // are removed one per buff.
            this.splitPsbly.Remove(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            // Divides by the factor that was multiplied in: a cost of 10 scaled by 0.5 becomes 5
            // and returns to 10 on removal.
            this.invisibleEnergyCost /= buff.val;
        }
        else if (buff.id == EBuffId.basebf_hawkSoloMark)
        {
            if (!buffComp.InBuff.Any(b => b != buff && b.id == EBuffId.basebf_hawkSoloMark) && addedForce)
            {
                invisibleAtkAction.AtkPrm.Force += abstractForce;
                addedForce = false;
            }
        }
    }

    void OnSpawnAtkProp(AttackProp atkProp)
    {
        // Range is the mean of the search bound's width and height.
        atkProp.maxRange = (aiCtrl.GetSearchBound().size.x + aiCtrl.GetSearchBound().size.y) * 0.5f;

        splitTimes = 0;
        // Each chance is rolled on its own, and each hit adds a split level plus an extra
        // invisibleEnergyCost. If chances 0.5 and 0.3 both hit, splitTimes is 2 and three costs
        // are paid, counting the one at the end.
        foreach (float f in splitPsbly)
        {
            if (UnityEngine.Random.value < f)
            {
                splitTimes++;
                energyComp.CostEnergy(invisibleEnergyCost);
            }
        }
        if (splitTimes > 0)
            atkPropSplitTimes[atkProp] = splitTimes;

        InitSpecialAtkProp(atkProp);
        
        energyComp.CostEnergy(invisibleEnergyCost);
    }

    void InitSpecialAtkProp(AttackProp atkProp)
    {
        // The size bonus applies only while a solo mark is on the tower. Split children get it
        // too, because they also pass through here.
        if (atkPropScaleOffset.val > 0)
        {
            if (buffComp.InBuff.Any(b => b.id == EBuffId.basebf_hawkSoloMark))
            {
                atkProp.AtkPropModBuffList.Add(atkPropScaleOffset);
            }
        }

        atkProp.OnExplode += OnSpecialAtkPropExplode;
    }

    void OnSpecialAtkPropExplode(AttackProp atkProp)
    {
        if (!atkPropSplitTimes.ContainsKey(atkProp))
            return;

        // Zero marks the end of the chain: the entry is dropped and nothing is spawned.
        if (atkPropSplitTimes[atkProp] <= 0)
        {
            atkPropSplitTimes.Remove(atkProp); 
            return;
        }            

        if (splitAtkProp == null)
        {
            splitAtkProp = GameManager.Instance.Spawn(atkProp.gameObject).GetComponent<AttackProp>();
            splitAtkProp.bOutRangeExplode = false;
            splitAtkProp.gameObject.SetActive(false);
        }

        
        // Sets the template's maxRange to the distance the parent covered from BeginPos. With
        // splitTimes 2, the first explosion spawns two children with 1 each, and each of those
        // spawns two with 0, for six extra spheres in all.
        splitAtkProp.maxRange = (atkProp.transform.position - atkProp.BeginPos).magnitude;
        SpawnAtkPropOffsetAngle(splitAtkProp, atkProp.transform.position, splitAngle, atkPropSplitTimes[atkProp] - 1, atkProp);
        SpawnAtkPropOffsetAngle(splitAtkProp, atkProp.transform.position, -splitAngle, atkPropSplitTimes[atkProp] - 1, atkProp);
    }

    void SpawnAtkPropOffsetAngle(AttackProp atkProp, Vector3 beginPos, float angle, int splitTimes = 0, AttackProp setupProp = null)
    {
        AttackProp instProp = GameManager.Instance.Spawn(atkProp.orgAtkProp, beginPos).GetComponent<AttackProp>();
        instProp.gameObject.SetActive(true);
        
        atkPropSplitTimes[instProp] = splitTimes;
        InitSpecialAtkProp(instProp);

        // The direction is the parent's newDir rotated about the z axis by angle, and the parent's
        // OwnerAtkPrm is reused. Without a parent, the template's own values are used.
        Vector3 dir = Quaternion.Euler(0, 0, angle) * (setupProp == null ? atkProp.newDir : setupProp.newDir);
        FAtkParam prm = setupProp == null ? atkProp.OwnerAtkPrm : setupProp.OwnerAtkPrm;
        instProp.SetupAllProp(transform, prm, null, dir);
    }
}
