/*
 * Torch building for the torch relay scene. On start it swaps in the stage's Spine skeleton and,
 * if already established, adds its lit cells to the scene manager's AvailTorchPos counts. It
 * listens to every BuildManager event: while a relay torch is being placed it shows a circle quad
 * of LightSize, unless it is an unestablished building; when its own build ends it counts its
 * cells and, if the end torch lies inside its LandBuffBoard range, triggers the end animation and
 * GameOver(true); its removal decrements the counts.
 */
using System.Collections.Generic;
using MEC;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine;

public class Torch : SerializedMonoBehaviour
{
    public Dictionary<EStage, SkeletonDataAsset> stageSkeletonAsset;
    public Dictionary<EStage, string> stageIdleAnimName;
    public Dictionary<EStage, string> stageActiveAnimName;
    public int LightSize;
    public Material circleMat;
    private GameObject connectRange;
    private SkeletonAnimation skeleAnim;

    private void Start()
    {
        // Subscribed here and unsubscribed in OnDestroy; every torch receives every build event,
        // so the handlers filter by building id or transform.
        BuildManager.Instance.OnBeginBuild += OnBeginBuild;
        BuildManager.Instance.OnEndBuild += OnEndBuild;
        BuildManager.Instance.OnRemoveBuild += OnRemoveBuild;
        BuildManager.Instance.OnCancelBd += OnCancelBd;
        if (TryGetComponent<Building>(out var build))
        {
            // Outside the torch relay scene manager nothing further runs: no skeleton swap and no
            // cells counted.
            if (GameManager.Instance.SceneManager_TD is not SceneManagerTorchRelay sceneManagerTd)
                return;
            SetupSkeleton(sceneManagerTd);
            if (build.id == EPropId.pi_torch_end)
            {
                // The end torch registers itself so OnEndBuild can test other torches' ranges
                // against it and ActivateAnim can recognise it.
                sceneManagerTd.TorchEnd = transform;
            }

            // A torch that is not yet established adds its cells later, in OnEndBuild.
            if (!build.bEstablished)
                return;
            for (var i = 0; i < LightSize; i++)
            for (var j = 0; j < LightSize; j++)
            {
                // Cells lie on a unit grid centred on position plus half a unit up; with LightSize
                // 3, x offsets are -1,0,1 and y offsets -0.5,0.5,1.5, the centre cell is skipped
                // and the corners at distance 1.41 are within radius 1.5, giving 8 cells.
                var pos = transform.position + new Vector3(i - LightSize * 0.5f + 0.5f, j - LightSize * 0.5f + 1);
                if (pos == transform.position + Vector3.up * 0.5f)
                    continue;
                var dist = pos - transform.position - Vector3.up * 0.5f;
                if (dist.magnitude > LightSize * 0.5f)
                    continue;

                // Counts rather than flags, so a cell lit by two torches stays above zero until
                // both are removed.
                if (!sceneManagerTd.AvailTorchPos.ContainsKey(pos))
                    sceneManagerTd.AvailTorchPos[pos] = 0;
                sceneManagerTd.AvailTorchPos[pos]++;
            }
        }
    }

    private void OnDestroy()
    {
        BuildManager.Instance.OnBeginBuild -= OnBeginBuild;
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        BuildManager.Instance.OnRemoveBuild -= OnRemoveBuild;
        BuildManager.Instance.OnCancelBd -= OnCancelBd;
    }

    public void SetupSkeleton(SceneManagerTorchRelay torchRelayManager)
    {
        skeleAnim = gameObject.GetComponentInChildren<SkeletonAnimation>(true);
        // The swap needs both a skeleton asset and an idle animation for the current stage;
        // otherwise the skeleton already in the prefab is left unchanged.
        if (skeleAnim && stageSkeletonAsset.TryGetValue(torchRelayManager.thisStage, out var nextSkeletonDataAsset) && stageIdleAnimName.TryGetValue(torchRelayManager.thisStage, out var nextAnimName))
        {
            skeleAnim.skeletonDataAsset = nextSkeletonDataAsset;
            // ClearState and Initialize(true) rebuild the skeleton from the new data asset before
            // the looping idle animation is set on track 0.
            skeleAnim.ClearState();
            skeleAnim.Initialize(true);
            skeleAnim.AnimationState.SetAnimation(0, nextAnimName, true);
        }
    }

    public void ActivateAnim(SceneManagerTorchRelay torchRelayManager)
    {
        // Only the registered end torch plays its stage's active animation, once and not looping.
        if (transform == torchRelayManager.TorchEnd && skeleAnim && stageActiveAnimName.TryGetValue(torchRelayManager.thisStage, out var animName))
            skeleAnim.AnimationState.SetAnimation(0, animName, false);
    }
        
    private void OnBeginBuild(EPropId bdId, int btnIndex)
    {
        // && binds tighter than ||, so this returns for any other building id, or for a torch
        // whose Building is not yet established.
        if (bdId != EPropId.pi_torch_relay ||
            TryGetComponent<Building>(out var buildComp) && !buildComp.established.Value)
            return;

        if (connectRange == null)
        {
            // The quad is created once on first use and kept as a child, raised to the same centre
            // the light cells use.
            connectRange = GameObject.CreatePrimitive(PrimitiveType.Quad);
            connectRange.transform.parent = transform;
            connectRange.transform.localPosition = Vector3.up * 0.5f;
            connectRange.GetComponent<Renderer>().material = circleMat;
        }

        connectRange.transform.localScale = Vector3.one * LightSize;
        connectRange.SetActive(true);
    }

    private void OnEndBuild(Building buildComp)
    {
        // Only the torch whose own build just ended counts its cells and checks for the end torch.
        if (buildComp && buildComp.transform == transform)
        {
            if (GameManager.Instance.SceneManager_TD is not SceneManagerTorchRelay sceneManagerTd)
                return;
            for (var i = 0; i < LightSize; i++)
            for (var j = 0; j < LightSize; j++)
            {
                var pos = transform.position + new Vector3(i - LightSize * 0.5f + 0.5f, j - LightSize * 0.5f + 1);
                if (pos == transform.position + Vector3.up * 0.5f)
                    continue;
                var dist = pos - transform.position - Vector3.up * 0.5f;
                if (dist.magnitude > LightSize * 0.5f)
                    continue;

                if (!sceneManagerTd.AvailTorchPos.ContainsKey(pos))
                    sceneManagerTd.AvailTorchPos[pos] = 0;
                sceneManagerTd.AvailTorchPos[pos]++;
            }

            // Bounds takes a full size, so the range is doubled: range 3 gives a 6-unit square
            // reaching 3 units each way from the light centre.
            var boardRange = GetComponent<LandBuffBoard>().range * 2f;
            var boardBounds = new Bounds(transform.position + Vector3.up * 0.5f,
                new Vector3(boardRange, boardRange, 1));

            // Reaching the end torch turns on its first child, plays its active animation and runs
            // GameOver(true) as a MEC coroutine.
            if (boardBounds.Contains(sceneManagerTd.TorchEnd.position + Vector3.up * 0.5f))
            {
                sceneManagerTd.TorchEnd.GetChild(0).gameObject.SetActive(true);
                sceneManagerTd.TorchEnd.GetComponent<Torch>().ActivateAnim(sceneManagerTd);
                Timing.RunCoroutine(sceneManagerTd.GameOver(true));
            }
        }

        // Every torch hides its range quad once any relay torch finishes building, as it does on
        // cancel.
        if (buildComp && buildComp.id == EPropId.pi_torch_relay && connectRange)
            connectRange.SetActive(false);
    }

    private void OnCancelBd(Building buildComp)
    {
        if (buildComp && buildComp.id == EPropId.pi_torch_relay && connectRange)
            connectRange.SetActive(false);
    }

    private void OnRemoveBuild(Building buildComp, bool returnMat)
    {
        if (buildComp && buildComp.transform == transform)
        {
            if (GameManager.Instance.SceneManager_TD is not SceneManagerTorchRelay sceneManagerTd)
                return;
            for (var i = 0; i < LightSize; i++)
            for (var j = 0; j < LightSize; j++)
            {
                var pos = transform.position + new Vector3(i - LightSize * 0.5f + 0.5f, j - LightSize * 0.5f + 1);
                if (pos == transform.position + Vector3.up * 0.5f)
                    continue;
                var dist = pos - transform.position - Vector3.up * 0.5f;
                if (dist.magnitude > LightSize * 0.5f)
                    continue;

                // Mirrors the additions; cells whose count drops to zero stay in the dictionary.
                sceneManagerTd.AvailTorchPos[pos]--;
            }
        }
    }
}
