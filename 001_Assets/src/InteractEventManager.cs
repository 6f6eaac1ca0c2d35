/*
 * Runs scripted interaction events and the overlay that goes with them. As a scene singleton it
 * binds each configured InteractEvent to its saved InteractEventInfo in Start. The begin and end
 * callbacks track a count and timestamps of running events, and a begin also saves data through
 * GameManager. Static caches for event ids and saved infos outlive the instance and are dropped
 * only by Logout. The highlight methods cut a window in a dark background: a coroutine animates
 * blackBgMaskVfx toward a target, then blackBgMask is placed there, and Update keeps it on a
 * RectTransform target once the coroutine has finished.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Framework.Utility;
using DelegateManagement;
using Framework.Resource;

/// <summary>
/// Serialized wrapper around a single string id; the implicit conversion lets it be passed wherever
/// a string key is expected, as in the cache lookups and save calls below.
/// </summary>
public struct InteractEventId
{
    [SerializeField]
    string id;
    public static implicit operator string(InteractEventId eventId) => eventId.id;
}

public class InteractEventManager : SerializedMonoBehaviour
{
    public List<InteractEvent> interactEvents = new List<InteractEvent>();

    public static InteractEventManager Instance;

    /// <summary>
    /// Number of events that have begun but not yet ended; raised in EventBegin, lowered in
    /// EventEnd and read by RequireMaxEventCount.
    /// </summary>
    public int eventCount = 0;

    public string currentEventId;
    private static List<string> eventIds;
    /// <summary>
    /// Id list built from the events of the live instance, or, outside play mode when no instance
    /// exists, from the manager prefab loaded through AssetsLoader.
    /// </summary>
    public static List<string> EventIds
    {
        get
        {
            List<InteractEvent> interactEvents;
            if (Instance == null)
            {
                //如果是运行时，直接返回缓存的eventIds，不由表读取直接返回，
                if (Application.isPlaying)
                {
                    return eventIds;
                }
                else interactEvents = AssetsLoader.LoadAssetSync<InteractEventManager>("Assets/Prefabs/Res/Managers/InteractEventManager.prefab", "DefaultPackage").interactEvents;
            }
            else interactEvents = Instance.interactEvents;

            // The cache is rebuilt only when its size differs from the event list, so an id change
            // that keeps the count the same is not picked up until Logout sets the cache to null.
            if (eventIds == null || eventIds.Count != interactEvents.Count)
            {
                eventIds = new List<string>();
                foreach (var item in interactEvents)
                {
                    eventIds.Add(item.id);
                }
            }
            return eventIds;
        }
    }
    /// <summary>
    /// Saved InteractEventInfo per event id, held statically so it survives the instance being
    /// replaced; created on first access.
    /// </summary>
    private static Dictionary<string, InteractEventInfo> interactEventSavedateCache;
    public static Dictionary<string, InteractEventInfo> InteractEventSavedateCache
    {
        get
        {
            if (interactEventSavedateCache == null)
            {
                interactEventSavedateCache = new Dictionary<string, InteractEventInfo>();
            }
            return interactEventSavedateCache;
        }
    }

    /// <summary>
    /// Handle of the running highlight coroutine; Update leaves the mask alone while it runs.
    /// </summary>
    private CoroutineHandle highlightVfxHandler;
    /// <summary>
    /// RectTransform the mask follows each frame; cleared whenever a new highlight starts or the
    /// highlight is disabled.
    /// </summary>
    private RectTransform targetRect;
    [HideInInspector]
    public float lastEventBeginTimestamp;
    [HideInInspector]
    public float lastEventEndTimestamp;
    [HideInInspector]
    public UnityAction<string> OnEventEnd;
    [HideInInspector]
    public bool canClickHighlight;
    [HideInInspector]
    public UnityAction OnClickHighlight;

    public HandIndicator handIndicator;
    public Transform blackBackground;
    public Transform blackBgMask;
    public RectTransform blackBgMaskVfx;
    public Transform uiBlock;
    public Transform infoBoard;
    public Transform importantInfoBoard;
    private Vector3 infoBoardOrgPos;
    [SerializeField]
    private List<InteractEventId> dataToClear;


    /// <summary>
    /// Rebuilds each event's textList by asking GetText for index 0, 1, 2 and so on, stopping at
    /// the first null or empty result; if GetText(0) is empty the list stays empty.
    /// </summary>
    private void SetText()
    {
        foreach (var item in interactEvents)
        {
            if (item.textList == null)
            {
                item.textList = new List<string>();
            }
            item.textList.Clear();
            int i = 0;
            while (true)
            {
                var result = item.GetText(i);
                if (result == null || result == "")
                    break;
                item.textList.Add(result);
                i++;
            }
        }
    }

    /// <summary>
    /// Finds the event by id with a linear search; an unknown id logs an error and does nothing
    /// else.
    /// </summary>
    private void TriggerEvent(InteractEventId id)
    {
        var evt = interactEvents.FirstOrDefault(e => e.id == id);
        if (evt == null)
        {
            Debug.LogError("Invalid event id");
            return;
        }

        evt.TestEventProgression();
    }
    private void ClearData(InteractEventId id)
    {
        // Replaces the cached info with a new default one, then asks GameManager to save data for
        // that id.
        InteractEventSavedateCache[id] = new InteractEventInfo();
        GameManager.Instance.SaveInteractEventData(id);
    }


    private void Awake()
    {
        // A newer manager replaces the old one: the previous instance's GameObject is destroyed
        // and this one becomes Instance.
        if (Instance)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;

        if (dataToClear != null)
        {
            foreach (var item in dataToClear)
            {
                InteractEventSavedateCache[item] = new InteractEventInfo();
                GameManager.Instance.SaveInteractEventData(item);
            }
        }
    }

    private void Start()
    {
        foreach (var interactEvent in interactEvents)
        {
            // Saved data is requested from GameManager only for ids not yet in the static cache,
            // so a later load of the manager reuses what is already cached.
            if (!InteractEventSavedateCache.ContainsKey(interactEvent.id))
            {
                GameManager.Instance.LoadInteractEventData(interactEvent.id);
            }
            interactEvent.AssignEventTrigger();
            // AddOrDiscard is given a fresh InteractEventInfo before the indexer on the next line
            // reads the entry, and the event then holds that same cached object as its eventInfo.
            InteractEventSavedateCache.AddOrDiscard(interactEvent.id, new InteractEventInfo());
            interactEvent.eventInfo = InteractEventSavedateCache[interactEvent.id];
            interactEvent.OnEventBegin += EventBegin;
            interactEvent.OnEventEnd += EventEnd;
            // Forwards each end to the public OnEventEnd callback; this lambda is a separate
            // subscription from EventEnd.
            interactEvent.OnEventEnd += (id) =>
            {
                OnEventEnd?.Invoke(id);
            };
        }

        // Renders the overlay canvas through the UI camera on the UI sorting layer at order 10.
        var canvas = GetComponentInChildren<Canvas>();
        canvas.worldCamera = UICamera.thisCamera.GetComponent<Camera>();
        canvas.sortingLayerName = "UI";
        canvas.sortingOrder = 10;
    }

    /// <summary>
    /// Undoes the trigger assignment and the EventBegin and EventEnd subscriptions made in Start.
    /// </summary>
    private void OnDisable()
    {
        foreach (var interactEvent in interactEvents)
        {
            interactEvent.UnassignEventTrigger();
            interactEvent.OnEventBegin -= EventBegin;
            interactEvent.OnEventEnd -= EventEnd;
        }
    }

    private void Update()
    {
        // Once a RectTransform highlight has finished animating, the mask is re-fitted to the
        // target every frame so it follows the target's position and size.
        if (targetRect && !highlightVfxHandler.IsRunning)
        {
            Vector2 center = Vector2.one * 0.5f;
            Vector3 tgtRtCenterPos = targetRect.TransformPoint(targetRect.rect.center);
            var parentRt = blackBgMaskVfx.parent.GetComponent<RectTransform>();
            Vector3[] corners = new Vector3[4];
            targetRect.GetLocalCorners(corners);
            // Size is the local corner span scaled to world by lossyScale, then divided by the
            // parent's local scale; a 200 by 80 rect with lossyScale 0.01 under a parent with
            // localScale 0.01 gives 200 by 80.
            Vector2 size = corners[2] - corners[0];
            size = Vector3.Scale(size, targetRect.lossyScale);
            size.x /= parentRt.localScale.x;
            size.y /= parentRt.localScale.y;
            // Each side is raised to at least 30 after logging, so 200 by 12 becomes 200 by 30.
            if (size.x < 30 || size.y < 30)
            {
                Debug.LogError("Wrong highlight area size");
                size.x = Mathf.Max(30, size.x);
                size.y = Mathf.Max(30, size.y);
            }
            blackBgMask.rectTransform().anchorMin = center;
            blackBgMask.rectTransform().anchorMax = center;
            blackBgMaskVfx.anchorMin = center;
            blackBgMaskVfx.anchorMax = center;
            blackBgMask.rectTransform().position = tgtRtCenterPos;
            blackBgMask.rectTransform().sizeDelta = size;
        }
    }

    private void EventBegin(string id)
    {
        eventCount++;
        // Begin and end times use unscaled time, which RequireLastEventEndInterval compares
        // against.
        lastEventBeginTimestamp = Time.unscaledTime;
        GameManager.Instance.SaveInteractEventData(id);
        currentEventId = id;
    }

    private void EventEnd(string id)
    {
        lastEventEndTimestamp = Time.unscaledTime;
        eventCount--;
        currentEventId = null;
    }

    /// <summary>
    /// Drops both static caches so the next access rebuilds the id list and starts an empty info
    /// cache.
    /// </summary>
    static public void Logout()
    {
        eventIds = null;
        interactEventSavedateCache = null;
    }
    #region AnimControlFuncs
    public void SetHighLightByWorldPos(Vector2 pos, Vector2 size, float delay)
    {
        // Each SetHighLight variant stops the previous highlight coroutine and clears targetRect
        // first, so Update stops moving the mask while the new animation runs.
        Timing.KillCoroutines(highlightVfxHandler);
        targetRect = null;
        highlightVfxHandler = Timing.RunCoroutine(ShowHighlight(pos, size, delay));
    }

    public void SetHighLight(RectTransform rectTf, float delay, UiPanelId id = UiPanelId.none, int childIndex = -1, bool disableClick = false)
    {
        Timing.KillCoroutines(highlightVfxHandler);
        targetRect = null;
        // Runs in MEC's realtime update segment rather than the default one used by the other
        // variants.
        highlightVfxHandler = Timing.RunCoroutine(ShowHighlight(rectTf, delay, id, childIndex, disableClick), Segment.RealtimeUpdate);
    }

    public void SetHighLight(Vector2 pos, Vector2 size, Vector2 min, Vector2 max, float delay)
    {
        Timing.KillCoroutines(highlightVfxHandler);
        targetRect = null;
        highlightVfxHandler = Timing.RunCoroutine(ShowHighlight(pos, size, min, max, delay));
    }

    /// <summary>
    /// Darkens the screen with a full-size mask, waits delay seconds, then waits until a target
    /// exists or more than 5 seconds of unscaled time have passed since the start.
    /// </summary>
    private IEnumerator<float> ShowHighlight(RectTransform rectTf, float delay, UiPanelId id = UiPanelId.none, int childIndex = -1, bool disableClick = false)
    {
        float timestamp = Time.unscaledTime;
        blackBackground.gameObject.SetActive(true);
        blackBgMask.gameObject.SetActive(true);
        blackBgMask.rectTransform().position = blackBackground.position;
        blackBgMask.rectTransform().sizeDelta = Vector2.zero;
        blackBgMask.rectTransform().anchorMin = Vector2.zero;
        blackBgMask.rectTransform().anchorMax = Vector2.one;
        canClickHighlight = false;
        yield return Timing.WaitForSeconds(delay);
        yield return Timing.WaitUntilTrue(() => rectTf != null || UIManager.Instance.uiPanelDict[id] != null || Time.unscaledTime - timestamp > 5);

        this.targetRect = rectTf;

        // A panel id overrides the passed RectTransform with the panel registered in UIManager.
        if (id != UiPanelId.none)
        {
            targetRect = UIManager.Instance.uiPanelDict[id];
        }

        // childIndex counts active children only: with children A active, B inactive and C active,
        // index 1 selects C. The guard compares against childCount, which includes inactive
        // children, so an index past the active ones leaves the panel itself as the target.
        if (targetRect != null && childIndex > -1 && targetRect.childCount > childIndex)
        {
            int j = 0;
            foreach (Transform child in targetRect.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    if (j == childIndex)
                    {
                        this.targetRect = child.rectTransform();
                        break;
                    }
                    j++;
                }
            }
        }

        // With no target the overlay is hidden and the coroutine ends.
        if (targetRect == null)
        {
            blackBgMask.gameObject.SetActive(false);
            blackBackground.gameObject.SetActive(false);
            yield break;
        }

        Vector2 center = Vector2.one * 0.5f;
        Vector3 tgtRtCenterPos = targetRect.TransformPoint(targetRect.rect.center);
        var parentRt = blackBgMaskVfx.parent.GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        float dur = 0.25f;
        targetRect.GetLocalCorners(corners);
        Vector2 size = corners[2] - corners[0];
        size = Vector3.Scale(size, targetRect.lossyScale);
        size.x /= parentRt.localScale.x;
        size.y /= parentRt.localScale.y;
        if (size.x < 30 || size.y < 30)
        {
            Debug.LogError("Wrong highlight area size");
            size.x = Mathf.Max(30, size.x);
            size.y = Mathf.Max(30, size.y);
        }
        blackBackground.gameObject.SetActive(true);
        blackBgMaskVfx.gameObject.SetActive(true);
        blackBgMask.gameObject.SetActive(false);

        // Tween over dur seconds: k is elapsed time over dur, so after 0.1 s k is 0.4 and the vfx
        // rect is 40% of the way from its start to the target center while its anchors close from
        // full stretch toward the center point.
        float beginTime = Timing.LocalTime;
        blackBgMaskVfx.anchoredPosition = Vector2.zero;
        Vector3 beginPos = blackBgMaskVfx.position;
        blackBgMaskVfx.sizeDelta = Vector2.zero;
        blackBgMaskVfx.anchorMin = Vector2.zero;
        blackBgMaskVfx.anchorMax = Vector2.one;
        while (Timing.LocalTime - beginTime < dur)
        {
            float k = (Timing.LocalTime - beginTime) / dur;
            blackBgMaskVfx.position = Vector3.Lerp(beginPos, tgtRtCenterPos, k);
            blackBgMaskVfx.sizeDelta = Vector2.Lerp(Vector2.zero, size, k);
            blackBgMaskVfx.anchorMin = Vector2.Lerp(Vector2.zero, center, k);
            blackBgMaskVfx.anchorMax = Vector2.Lerp(Vector2.one, center, k);
            yield return Timing.WaitForOneFrame;
        }
        // Swaps the animated rect for the static mask at the final position and size.
        blackBgMaskVfx.gameObject.SetActive(false);
        blackBgMask.gameObject.SetActive(true);
        blackBgMask.rectTransform().anchorMin = center;
        blackBgMask.rectTransform().anchorMax = center;
        blackBgMaskVfx.anchorMin = center;
        blackBgMaskVfx.anchorMax = center;
        blackBgMask.rectTransform().position = tgtRtCenterPos;
        blackBgMask.rectTransform().sizeDelta = size;
        // Clicks on the highlight are enabled one frame after the mask is placed, and never when
        // disableClick is set.
        yield return Timing.WaitForOneFrame;
        if (!disableClick)
        {
            canClickHighlight = true;
        }
    }

    /// <summary>
    /// Here delay is the tween duration rather than a wait before it, and the target is a world
    /// position and size, which Update does not follow afterwards.
    /// </summary>
    private IEnumerator<float> ShowHighlight(Vector2 pos, Vector2 size, float delay)
    {
        canClickHighlight = false;
        blackBackground.gameObject.SetActive(true);
        blackBgMaskVfx.gameObject.SetActive(true);
        blackBgMask.gameObject.SetActive(false);
        float beginTime = Timing.LocalTime;
        blackBgMaskVfx.anchoredPosition = Vector2.zero;
        Vector3 beginPos = blackBgMaskVfx.position;
        blackBgMaskVfx.sizeDelta = Vector2.zero;
        blackBgMaskVfx.anchorMin = Vector2.zero;
        blackBgMaskVfx.anchorMax = Vector2.one;
        Vector2 center = Vector2.one * 0.5f;
        while (Timing.LocalTime - beginTime < delay)
        {
            float k = (Timing.LocalTime - beginTime) / delay;
            blackBgMaskVfx.position = Vector3.Lerp(beginPos, pos, k);
            blackBgMaskVfx.sizeDelta = Vector2.Lerp(Vector2.zero, size, k);
            blackBgMaskVfx.anchorMin = Vector2.Lerp(Vector2.zero, center, k);
            blackBgMaskVfx.anchorMax = Vector2.Lerp(Vector2.one, center, k);
            yield return Timing.WaitForOneFrame;
        }
        blackBgMaskVfx.gameObject.SetActive(false);
        blackBgMask.gameObject.SetActive(true);
        blackBgMaskVfx.anchorMin = center;
        blackBgMaskVfx.anchorMax = center;
        blackBgMask.rectTransform().position = pos;
        blackBgMask.rectTransform().sizeDelta = size;
        yield return Timing.WaitForOneFrame;
        canClickHighlight = true;
    }

    /// <summary>
    /// Animates anchoredPosition and anchors toward the given values instead of a world position;
    /// canClickHighlight is not changed here.
    /// </summary>
    private IEnumerator<float> ShowHighlight(Vector2 pos, Vector2 size, Vector2 min, Vector2 max, float delay)
    {
        blackBackground.gameObject.SetActive(true);
        blackBgMaskVfx.gameObject.SetActive(true);
        blackBgMask.gameObject.SetActive(false);
        float beginTime = Timing.LocalTime;
        blackBgMaskVfx.anchoredPosition = Vector2.zero;
        blackBgMaskVfx.sizeDelta = Vector2.zero;
        blackBgMaskVfx.anchorMin = Vector2.zero;
        blackBgMaskVfx.anchorMax = Vector2.one;
        while(Timing.LocalTime - beginTime < delay)
        {
            float k = (Timing.LocalTime - beginTime) / delay;
            blackBgMaskVfx.anchoredPosition = Vector2.Lerp(Vector2.zero, pos, k);
            blackBgMaskVfx.sizeDelta = Vector2.Lerp(Vector2.zero, size, k);
            blackBgMaskVfx.anchorMin = Vector2.Lerp(Vector2.zero, min, k);
            blackBgMaskVfx.anchorMax = Vector2.Lerp(Vector2.one, max, k);
            yield return Timing.WaitForOneFrame;
        }
        blackBgMaskVfx.gameObject.SetActive(false);
        blackBgMask.gameObject.SetActive(true);
        blackBgMask.rectTransform().anchoredPosition = pos;
        blackBgMask.rectTransform().sizeDelta = size;
        blackBgMask.rectTransform().anchorMin = min;
        blackBgMask.rectTransform().anchorMax = max;
    }

    /// <summary>
    /// Sets the mask directly, with no animation and without stopping a running highlight
    /// coroutine.
    /// </summary>
    public void SetHighLightAbsoluteRect(float posX, float posY, float sizeX, float sizeY)
    {
        blackBgMask.gameObject.SetActive(true);
        blackBackground.gameObject.SetActive(true);
        blackBgMask.rectTransform().anchoredPosition = new(posX, posY);
        blackBgMask.rectTransform().sizeDelta = new(sizeX, sizeY);
    }

    /// <summary>
    /// Collapses both anchors to one point given as a fraction of the parent rect.
    /// </summary>
    public void SetHighLightRelativePivot(float xRatio, float yRatio)
    {
        SetHighLightRelativeRect(xRatio, yRatio, xRatio, yRatio);
    }
    public void SetHighLightRelativeRect(float minX, float minY, float maxX, float maxY)
    {
        blackBgMask.gameObject.SetActive(true);
        blackBackground.gameObject.SetActive(true);
        blackBgMask.rectTransform().anchorMin = new(minX, minY);
        blackBgMask.rectTransform().anchorMax = new(maxX, maxY);
    }

    /// <summary>
    /// Stops the animation, stops Update tracking and hides both overlay parts.
    /// </summary>
    public void DisableHighLight()
    {
        Timing.KillCoroutines(highlightVfxHandler);
        targetRect = null;
        blackBgMask.gameObject.SetActive(false);
        blackBgMask.position = Vector3.one * 100000;
        blackBackground.gameObject.SetActive(false);
    }

    public void SetInfoBoardPos(float xRatio, float yRatio)
    {
        infoBoard.GetComponent<InfoBoardController>().SetInfoBoardPos(xRatio, yRatio);
        infoBoard.gameObject.SetActive(true);
    }

    public void SetInfoBoardTarget(Transform tgt, Vector3 offset)
    {
        infoBoard.GetComponent<InfoBoardController>().SetTarget(tgt, offset);
        infoBoard.gameObject.SetActive(true);
    }

    public void SetInfoBoardText(string info)
    {
        infoBoard.GetComponentInChildren<Text>(true).text = info;
        infoBoard.gameObject.SetActive(true);
    }
    public void SetHandPosRelateToScreen(float xRatio, float yRatio)
    {
        // Ratios are fractions of the screen: 0.5, 0.5 on a 1920 by 1080 screen gives the point
        // 960, 540.
        Vector2 screenTmp = Vector2.Scale(new Vector2(Screen.width, Screen.height), new Vector2(xRatio, yRatio));
        Transform parent = UIManager.Instance.UILookAroundPanel.transform;
        // Converts that point to world space with the main camera, makes it relative to the
        // look-around panel and removes the camera's z offset, giving the offset the hand
        // indicator keeps from that panel.
        Vector3 offset = Camera.main.ScreenToWorldPoint(screenTmp) - parent.position - Camera.main.transform.position.z * Vector3.forward;
        handIndicator.SetTarget(parent, offset);
    }
    /// <summary>
    /// Hides the board and returns it to its default position through InfoBoardController.
    /// </summary>
    public void DisableInfoBoard()
    {
        infoBoard.gameObject.SetActive(false);
        ResetInfoBoardPos();
    }
    public void ResetInfoBoardPos()
    {
        infoBoard.GetComponent<InfoBoardController>().ResetInfoBoardPos();
    }
    #endregion
}
