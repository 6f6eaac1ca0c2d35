/*
 * Marks where a building is being dragged, tinting a Spine SkeletonGraphic by whether the current
 * spot is valid. Setup stores the building, subscribes to its available and unavailable drag
 * events and to the build manager's drag event, hides all children, and snaps to the building at
 * once. OnDisable moves the object far away and drops the subscriptions. When a servant with an
 * animation is given, its skeleton asset is assigned, and for a card whose team has a preset, the
 * animation and team skin are prepared.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIServantIndicator : MonoBehaviour
{
    public UnityEngine.Color availCol;
    public UnityEngine.Color unavailCol;
    private Building bd;
    public void Setup(Building inBd,Servant sv)
    {
        bd = inBd;
        bd.OnDragToAvailPos += OnDragToAvailPos;
        bd.OnDragToUnavailPos += OnDragToUnavailPos;
        BuildManager.Instance.OnDragBuilding += OnDragToGrid;
        
        UnityExtension.DeactivateAllChild(transform);
        OnDragToGrid(bd);

        if(TryGetComponent<SkeletonGraphic>(out var skeleImg) &&sv&& sv.skeleAnim)
        {
            ETeamId id =  TeamManager.Instance.GetTeamByCard(bd.id);
            if(id != ETeamId.none && TeamManager.Instance.TeamPresetDict.ContainsKey(id))
            {
                skeleImg.startingAnimation = sv.skeleAnim.AnimationName;
                skeleImg.startingLoop = true;
                // The skin falls back to the literal name when the team has no info entry.
                skeleImg.initialSkinName = TeamManager.Instance.TeamInfoDict.TryGetValue(id, out var info) ?info.currentSkin:"i";
                // The graphic is disabled and frozen now, then re-enabled and reinitialised a
                // frame later, after the skeleton data asset below has been assigned.
                skeleImg.enabled = false;
                skeleImg.timeScale = 0;
                UpdateEx.NextFrameRun(() =>
                {
                    skeleImg.enabled = true;
                    skeleImg.Clear();
                    skeleImg.Initialize(true);
                });
            }
            
            skeleImg.skeletonDataAsset = sv.skeleAnim.skeletonDataAsset;
        }
    }
    private void OnDisable()
    {
        transform.position = new Vector3(10000, 10000);
        if (bd != null)
        {
            bd.OnDragToAvailPos -= OnDragToAvailPos;
            bd.OnDragToUnavailPos -= OnDragToUnavailPos;
            bd = null;
        }
        BuildManager.Instance.OnDragBuilding -= OnDragToGrid;
    }
    private void OnDragToGrid(Building buildComp)
    {
        // Drag events from other buildings are ignored by comparing ids.
        if(bd && buildComp && buildComp.id == bd.id)
        transform.position = buildComp.transform.position;
    }
    private void OnDragToAvailPos()
    {
        if (TryGetComponent<SkeletonGraphic>(out var skeleImg))
        {
            skeleImg.color = availCol;
        }
    }
    private void OnDragToUnavailPos()
    {
        if (TryGetComponent<SkeletonGraphic>(out var skeleImg))
        {
            skeleImg.color = unavailCol;
        }
    }
}
