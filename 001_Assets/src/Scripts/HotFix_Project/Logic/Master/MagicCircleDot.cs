/*
 * Links same-kind buildings into magic circles. When a building is finished, each dot adds
 * same-kind buildings whose bounds lie in its AI attack range to connectingDot. RefreshDots then
 * looks for at least three free dots shared by this dot's list and a neighbour's list, spawns a
 * circle through the first three and gives them the same group and circle. Removing an activating
 * dot shrinks the circle away. Dragging draws hint lines to reachable free dots, and placed skills
 * cast inside a circle are forwarded through OnSkillInsideCircle.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class MagicCircleDot : MonoBehaviour
{
    public List<MagicCircleDot> connectingDot = new List<MagicCircleDot>();
    public List<MagicCircleDot> activatingDot = new List<MagicCircleDot>();
    [HideInInspector]public Transform magicCircle;
    public GameObject magicCirclePrefab;
    public GameObject connectingHint;
    private Building building;
    private AIController ai;

    public UnityAction<MagicCircleDot> OnActivateMagicCircle;
    public UnityAction<MagicCircleDot> OnDeactivateMagicCircle;
    public UnityAction<PlayerSkill> OnSkillInsideCircle;
    List<Transform> connectingHintList = new();

    /// <summary>
    /// Every member holds a copy of the same ordered group, so all of them agree on the lead; the
    /// value is null outside a circle.
    /// </summary>
    public MagicCircleDot leadActivateDot => activatingDot.Count > 0 ? activatingDot[0] : null;

    void Awake()
    {
        if(!building)
        {
            building = GetComponent<Building>();
        }

        if(!ai)
        {
            ai = GetComponent<AIController>();
        }

        BuildManager.Instance.OnEndBuild += OnEndBuild;
        BuildManager.Instance.OnRemoveBuild += OnRemoveBuild;
        BuildManager.Instance.OnDragBuildingToNewGrid += OnDragBuilding;
        SkillManager.Instance.OnSkillBegin += OnSkillBegin;
    }

    private void OnDestroy()
    {
        if (magicCircle)
        {
            DOTween.Kill(magicCircle);
        }

        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        BuildManager.Instance.OnRemoveBuild -= OnRemoveBuild;
        BuildManager.Instance.OnDragBuildingToNewGrid -= OnDragBuilding;
        SkillManager.Instance.OnSkillBegin -= OnSkillBegin;
    }

    void OnDisable()
    {
        // Removing itself also breaks any circle this dot belongs to before the list is emptied.
        RemoveConnectingDot(this);
        connectingDot.Clear();
    }

    void OnSkillBegin(PlayerSkill skill)
    {
        if (activatingDot.Count <= 0)
        {
            return;
        }
        
        // Only placed skills count, and suicide is excluded even when it is a placed skill.
        if (skill is not PlayerSkillPlaceSkill || skill is PlayerSkillSuicide)
        {
            return;
        }

        var dotUsePos = PlayerController.Instance.skillCircle.transform.position;
        // Squared distance is compared with the squared x scale, which avoids a square root.
        if (Vector2.SqrMagnitude(magicCircle.position - dotUsePos) >= magicCircle.localScale.x * magicCircle.localScale.x)
        {
            return;
        }

        // Star drop fires the event extra times, e.g. extraMagicCircleActivateTimes 2 gives three
        // invocations in total.
        if (skill is PlayerSkillStarDrop psd)
        {
            for (int i = 0; i < psd.extraMagicCircleActivateTimes; i++)
            {
                OnSkillInsideCircle?.Invoke(skill);
            }
        }
        
        OnSkillInsideCircle?.Invoke(skill);
    }

    //留存逻辑：kw = {大师节点}
    private void OnEndBuild(Building buildComp)
    {
        // Hint lines left from a drag are cleared at the end of every build.
        ClearConnectingHint(); 

        if (!buildComp)
        {
            return;
        }

        if (buildComp == building)
        {
            // The new building adds itself and scans every placed same-kind building, while other
            // dots only test the new one.
            AddConnectingDot(this);

            foreach (Building b in BuildManager.Instance.PlacedBuildingsList)
            {
                if (PropManager.IsSameKind(b.id, building.id))
                {
                    // Only the inner 90% of the other building's bounds is passed to the range
                    // test.
                    if (ai.InsideAtkRange(b.GetBound().center, b.GetBound().size * 0.9f))
                    {
                        AddConnectingDot(b.GetComponent<MagicCircleDot>());
                    }
                }
            }
        }
        else
        {
            if (PropManager.IsSameKind(buildComp.id, building.id))
            {
                if (ai.InsideAtkRange(buildComp.GetBound().center, buildComp.GetBound().size * 0.9f))
                {
                    AddConnectingDot(buildComp.GetComponent<MagicCircleDot>());
                }
            }
        }
    }

    private void OnRemoveBuild(Building buildComp, bool bReturnMat)
    {
        MagicCircleDot t = buildComp.GetComponent<MagicCircleDot>();
        if(connectingDot.Contains(t))
        {
            RemoveConnectingDot(t);
        }
    }

    private void OnDragBuilding(Building buildComp, Vector3 pos)
    {
        if(buildComp != building)
        {
            return;
        }

        if(!PropManager.IsSameKind(buildComp.id, building.id))
        {
            return;
        }

        // A dot that is already in a circle shows no hints while it is dragged.
        if (activatingDot.Count > 0)
        {
            return;
        }

        ClearConnectingHint();

        HashSet<MagicCircleDot> allDots = new();
        foreach (Building b in BuildManager.Instance.PlacedBuildingsList)
        {
            if (PropManager.IsSameKind(buildComp.id, b.id))
            {
                MagicCircleDot d = b.GetComponent<MagicCircleDot>();
                // A candidate must be free and in range in either direction, this dot's range or
                // the candidate's.
                if (d != null && !allDots.Contains(d) && d.activatingDot.Count <= 0)
                {
                    if (!ai.InsideAtkRange(d.building.GetBound().center, d.building.GetBound().size * 0.9f))
                    {
                        if (!d.ai.InsideAtkRange(building.GetBound().center, building.GetBound().size * 0.9f))
                        {
                            continue;
                        }
                    }

                    allDots.Add(d);
                }
            }
        }
        
        foreach (var item in allDots)
        {
            AddConnectingHint(building.GetBound().center, item.GetComponent<Building>().GetBound().center);
        }
    }

    public void AddConnectingDot(MagicCircleDot magicCircleDot)
    {
        connectingDot.AddNew(magicCircleDot);
        RefreshDots();
    }

    public void RemoveConnectingDot(MagicCircleDot magicCircleDot)
    {
        connectingDot.TryRemove(magicCircleDot);

        // When the removed dot is in this circle, listeners are told, running tweens are completed
        // and the circle shrinks to unit scale over 0.25 s before it despawns. This dot's group is
        // then cleared so RefreshDots can search again.
        if (activatingDot.Count > 0 && activatingDot.Contains(magicCircleDot))
        {
            if(magicCircle)
            {
                OnDeactivateMagicCircle?.Invoke(magicCircleDot);

                DOTween.Kill(magicCircle, true);
                magicCircle.DOScale(Vector3.one, 0.25f).SetId(magicCircle).OnComplete(() => GameManager.Instance.Despawn(magicCircle));
            }

            activatingDot.Clear();
        }

        RefreshDots();
    }

    private void RefreshDots()
    {
        // A dot that is already in a circle never builds another one.
        if (activatingDot.Count > 0)
        {
            return;
        }

        List<MagicCircleDot> cdl = new();
        foreach (var item in connectingDot)
        {
            if (item != this)
            {
                // For each neighbour, the free dots found in both lists form the candidate group,
                // and the first group of three or more wins. E.g. {this, A, B} and A's {A, this,
                // B} intersect to three dots; when four or more are shared, only the first three
                // shape the circle.
                var l = connectingDot.FindAll(t => t.activatingDot.Count <= 0).ToList().Intersect(item.connectingDot.FindAll(t => t.activatingDot.Count <= 0));
                cdl = l.ToList();
                if (l.Count() >= 3)
                {
                    break;
                }
                else
                {
                    cdl.Clear();
                }
            }
        }

        if (cdl.Count > 0)
        {
            // The helper returns the centre in x and y and the radius in z, and the radius is
            // split out before spawning.
            var center = UnityExtension.GetCircleBy3Point(cdl[0].transform.GetCenter(), cdl[1].transform.GetCenter(), cdl[2].transform.GetCenter());
            var r = center.z;
            center.z = 0;
            DOTween.Kill(magicCircle, true);
            magicCircle = GameManager.Instance.Spawn(magicCirclePrefab, center);
            if (!magicCircle)
            {
                return;
            }

            // The circle turns so its up axis points at the first dot and grows to diameter 2r
            // over one second. Activation is announced only when the scale tween completes.
            magicCircle.DORotate(new Vector3(0, 0, Vector3.SignedAngle(magicCircle.up, cdl[0].transform.GetCenter() - center, Vector3.forward)), 1).SetId(magicCircle);
            magicCircle.DOScale((Vector2.one * (r * 2)), 1).SetId(magicCircle).OnComplete(() => OnActivateMagicCircle?.Invoke(cdl[0]));

            // Each member gets its own copy of the group and the shared circle, so every member
            // now skips RefreshDots.
            foreach (var item in cdl)
            {
                item.activatingDot = cdl.ToList();
                item.magicCircle = magicCircle;
            }
        }
    }
    
    void AddConnectingHint(Vector3 pos1, Vector3 pos2)
    {
        var c = GameManager.Instance.Spawn(connectingHint, pos1);
        // The hint is spawned at pos1, rotated so its x axis runs along the segment to pos2, and
        // scaled in x to the segment's length.
        c.transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.Cross(pos1 - pos2, Vector3.forward));
        c.localScale = new Vector3(Vector3.Distance(pos1, pos2), c.localScale.y, c.localScale.z);
        connectingHintList.Add(c);
    }
    
    void ClearConnectingHint()
    {
        foreach(var item in connectingHintList)
        {
            GameManager.Instance.Despawn(item);
        }
        connectingHintList.Clear();
    }
}
