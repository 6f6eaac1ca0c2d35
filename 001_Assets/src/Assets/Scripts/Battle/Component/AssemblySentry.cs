/*
 * Gives one neighbouring building a range bonus after this sentry is placed, plus an attack speed
 * bonus once speed cards apply. The sentry's own build confirmation starts listening. The next
 * carded building whose bounds overlap a padded copy of the sentry's bounds is buffed, and
 * listening stops. Card buffs on the sentry change shared offsets and reapply the bonuses to every
 * linked building, and disabling the sentry strips them all.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AssemblySentry: MonoBehaviour
{
    public int addRangeVal = 1;

    private int addRangeOffset;

    private float addSpdOffset;

    /// <summary>
    /// Maps each linked building's buff component to the buff handle it received, so the buff can
    /// be removed on reapplication or on disable.
    /// </summary>
    private Dictionary<BuffComponent, FBuff> addedRangeBuffs = new Dictionary<BuffComponent, FBuff>();

    private Dictionary<BuffComponent, FBuff> addedSpdBuffs = new Dictionary<BuffComponent, FBuff>();

    private bool beginListen;

    private Building building;

    private Transform checkBound;

    private BuffComponent buffComp;

    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();

        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
    }
    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
    }

    void OnEnable()
    {
        if (!building)
        {
            building = GetComponent<Building>();
        }
        if (!checkBound) 
        {
            // The first child is the placement marker that Update shows and hides.
            checkBound = transform.GetChild(0); 
        }

        BuildManager.Instance.OnConfirmBuild += OnConfirmBuild;
        addRangeOffset = 0;
        addSpdOffset = 0;
    }

    private void OnDisable()
    {
        BuildManager.Instance.OnConfirmBuild -= OnConfirmBuild;

        foreach (var p in addedRangeBuffs)
        {
            p.Key.RemoveBuff(p.Value);
        }
        foreach (var p in addedSpdBuffs)
        {
            p.Key.RemoveBuff(p.Value);
        }

        addedRangeBuffs.Clear();
        addedSpdBuffs.Clear();
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_sentryIncHelpAtkRng)
        {
            addRangeOffset += (int)buff.val;
            // Keys are copied first because the loop replaces values in this same dictionary.
            var keys = addedRangeBuffs.Keys.ToList();
            foreach(var key in keys)
            {
                // Removing before re-adding keeps the bonus from stacking. With base 1 and the
                // offset raised from 0 to 2, each linked building goes from +1 to +3.
                key.RemoveBuff(addedRangeBuffs[key]);
                addedRangeBuffs.AddOrEdit(key, key.AddBuff(EBuffId.cardbf_atkOrSearchRangeOffset, addRangeVal + addRangeOffset));
            }
        }
        else if (buff.id == EBuffId.cardbf_sentryIncHelpAtkSpd)
        {
            addSpdOffset += buff.val;

            // Iterates the range map because it holds every linked building; buildings without a
            // speed buff yet receive one here.
            foreach(var key in addedRangeBuffs.Keys)
            {
                if (addedSpdBuffs.ContainsKey(key))
                {
                    key.RemoveBuff(addedSpdBuffs[key]);
                }
                addedSpdBuffs.AddOrEdit(key, key.AddBuff(EBuffId.cardbf_atkSpdOffset, addSpdOffset, 999f, 1f));
            }
        }
    }
    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_sentryIncHelpAtkRng)
        {
            addRangeOffset -= (int)buff.val;

            var keys = addedRangeBuffs.Keys.ToList();
            foreach (var key in keys)
            {
                key.RemoveBuff(addedRangeBuffs[key]);
                addedRangeBuffs.AddOrEdit(key, key.AddBuff(EBuffId.cardbf_atkOrSearchRangeOffset, addRangeVal + addRangeOffset));
            }
        }
        else if (buff.id == EBuffId.cardbf_sentryIncHelpAtkSpd)
        {
            addSpdOffset -= buff.val;

            // At zero or below, the existing speed buffs are left as they are and nothing is
            // reapplied.
            if (addSpdOffset <= 0)
            {
                return;
            }
            foreach (var key in addedSpdBuffs.Keys.ToList())
            {
                key.RemoveBuff(addedSpdBuffs[key]);
                addedSpdBuffs.AddOrEdit(key, key.AddBuff(EBuffId.cardbf_atkSpdOffset, addSpdOffset));
            }
        }
    }

    private void Update()
    {
        // The marker is visible only while listening and while a new building is being placed.
        if (!checkBound.gameObject.activeSelf && beginListen && BuildManager.Instance.newBuilding)
        {
            checkBound.gameObject.SetActive(true);
        }
        else if(checkBound.gameObject.activeSelf)
        {
            if(!beginListen || !BuildManager.Instance.newBuilding)
            {
                checkBound.gameObject.SetActive(false);
            }
        }
    }

    private void OnConfirmBuild(Building buildComp)
    {
        // Only carded buildings count, and this includes the sentry's own confirmation.
        if (buildComp && buildComp.inCard != null)
        {
            if (buildComp == building)
            {
                beginListen = true;
            }
            else if (beginListen)
            {
                var otherBuffComp = buildComp.GetComponent<BuffComponent>();
                var bound = building.GetBound();
                // The bounds shrink to 80% and then widen by one unit per side along x, so extents
                // (2,1,2) become (2.6,0.8,1.6).
                bound.extents *= 0.8f;
                bound.extents += Vector3.right;
                if (otherBuffComp && bound.Intersects(buildComp.GetBound()))
                {
                    addedRangeBuffs.Add(otherBuffComp, otherBuffComp.AddBuff(EBuffId.cardbf_atkOrSearchRangeOffset, addRangeVal + addRangeOffset));
                    // Added only if speed cards already apply; later speed cards reach this
                    // building through OnAddBuff.
                    if (addSpdOffset > 0)
                    {
                        addedSpdBuffs.Add(otherBuffComp, otherBuffComp.AddBuff(EBuffId.cardbf_atkSpdOffset, addSpdOffset));
                    }
                    beginListen = false;
                }
            }
        }
    }
}
