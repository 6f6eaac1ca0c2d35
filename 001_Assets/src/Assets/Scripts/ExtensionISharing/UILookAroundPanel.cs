/*
 * Moves a look-around anchor in the XY plane, either to a requested position clamped inside the
 * land bounds or by scrolling while the mouse is near the view edge. It also raises its child
 * virtual camera's priority while the panel is active. Both movement paths do nothing while
 * disableMove is set.
 */
using UnityEngine;
using Cinemachine;
using UnityEngine.Events;

public class UILookAroundPanel : UIPanel
{
    public CinemachineVirtualCamera VCam_LookAround { get; private set; }
    
    /// <summary>
    /// Fraction of the world-space view size that forms the centre dead zone for edge scrolling;
    /// with (0.8, 0.8) and no extra scale or offset, the outer 10% on each side of the view
    /// scrolls.
    /// </summary>
    public Vector2 safeZoneScaleOfPlacingDrag;
    /// <summary>
    /// +x为向屏幕右侧拖动的速度，+y为向屏幕上侧拖动的速度
    /// </summary>
    public Vector2 minMoveSpdByPlacingDrag;
    /// <summary>
    /// +x为向屏幕右侧拖动的速度，+y为向屏幕上侧拖动的速度
    /// </summary>
    public Vector2 maxMoveSpdByPlacingDrag;

    public bool disableMove = false;

    /// <summary>
    /// moveDelta is only used while placing a building in click mode.
    /// </summary>
    public void SetMouseFollowerPos(Vector3 pos, Vector3 moveDelta = default)
    {
        if (disableMove)
            return;

        PlayerController pc = PlayerController.Instance;
        LandManager lm = LandManager.Instance;
        pos.z = 0f;
        // 摄像机框在地面容器内
        Bounds b = new Bounds();
        b.center = lm.Bound.position - lm.CenterLandPos;
        bool isPlacingBuilding = GameManager.Instance.PlaceModeIsClick()
            && (pc.skillCircle != null || BuildManager.Instance.newBuilding != null);
        // Subtracting the view size keeps the whole view on the land: land 100 wide and view 20
        // wide allows centres within ±40 of the box centre.
        b.size = lm.Bound.localScale - pc.camSizeInWorldSpace;
        if (isPlacingBuilding)
        {
            // While placing, a target outside the view-limited box falls back to the current
            // position plus moveDelta, and the box then widens to the full land, so the anchor can
            // reach the land edge but no further.
            if (!b.Contains(pos))
                pos = transform.position + moveDelta;
            b.size = lm.Bound.localScale;
        }
        if (!b.Contains(pos))
            pos = b.ClosestPoint(pos);
        transform.position = pos;
    }

    public static UnityAction OnDragByScreenEdge;
    bool draging = false;
    public void TryDragByScreenEdge(Vector3 mousePosInWorld, Vector3 safeZoneScale = default, Vector3 safeZoneOffsetPctg = default)
    {
        if (disableMove)
            return;

        Bounds lookArea = new Bounds(transform.position, 
            PlayerController.Instance.camSizeInWorldSpace);

        Vector3 newCamSize = Vector3.Scale(PlayerController.Instance.camSizeInWorldSpace, safeZoneScaleOfPlacingDrag);

        // 安全区: 相机视野内，地面容器内的部分
        Bounds se = new Bounds(transform.position, newCamSize);

        // An omitted Vector3 argument is the zero vector, so zero scale means no extra scaling and
        // zero offset means centred.
        if (safeZoneScale == default)
            safeZoneScale = Vector3.one;
        if (safeZoneOffsetPctg == default)
            safeZoneOffsetPctg = Vector3.zero;
        se.center += Vector3.Scale(safeZoneOffsetPctg, lookArea.size);
        se.size = Vector3.Scale(safeZoneScale, newCamSize);

        if (se.Contains(mousePosInWorld))
        {
            draging = false; return;
        }


        // 获取相机缩放倍率
        float zoomFactor = 0;
        // zoomFactor stays 0 if either manager is missing, which makes every move below zero.
        if (GameManager.Instance != null && PlayerController.Instance != null)
            zoomFactor = PlayerController.Instance.camZoomFactor;
        

        // 镜头移动速度开关，由小到大时触发事件
        bool firstdrag = draging;
        draging = false;

        if (mousePosInWorld.x > se.max.x)
        {
            // Safe edge at x 8, view edge at x 10 and mouse at x 9 give pctg 0.5, so the speed is
            // halfway from min to max; Mathf.Lerp clamps pctg above 1.
            float pctg = (mousePosInWorld.x - se.max.x) / (lookArea.max.x - se.max.x);
            float spd = Mathf.Lerp(minMoveSpdByPlacingDrag.x, maxMoveSpdByPlacingDrag.x, pctg);
            transform.position += Vector3.right * spd * Time.deltaTime * zoomFactor;
            draging = true;
        }
        else if (mousePosInWorld.x < se.min.x)
        {
            float pctg = (se.min.x - mousePosInWorld.x) / (se.min.x - lookArea.min.x);
            float spd = Mathf.Lerp(minMoveSpdByPlacingDrag.x, maxMoveSpdByPlacingDrag.x, pctg);
            transform.position += Vector3.left * spd * Time.deltaTime * zoomFactor;
            draging = true;
        }


        if (mousePosInWorld.y > se.max.y)
        {
            float pctg = (mousePosInWorld.y - se.max.y) / (lookArea.max.y - se.max.y);
            float spd = Mathf.Lerp(minMoveSpdByPlacingDrag.y, maxMoveSpdByPlacingDrag.y, pctg);
            transform.position += Vector3.up * spd * Time.deltaTime * zoomFactor;
            draging = true;
        }
        else if (mousePosInWorld.y < se.min.y)
        {
            float pctg = (se.min.y - mousePosInWorld.y) / (se.min.y - lookArea.min.y);
            float spd = Mathf.Lerp(minMoveSpdByPlacingDrag.y, maxMoveSpdByPlacingDrag.y, pctg);
            transform.position += Vector3.down * spd * Time.deltaTime * zoomFactor;
            draging = true;
        }
        
        if(!firstdrag && draging)
            OnDragByScreenEdge?.Invoke();
    }

    /// <summary>
    /// Priority 11 while active and 9 afterwards lets this camera take over from, then give way to,
    /// a virtual camera whose priority lies between them.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);

        if (!VCam_LookAround)
        {
            VCam_LookAround 
                = GetComponentInChildren<CinemachineVirtualCamera>();
        }

        VCam_LookAround.Priority = 11;
    }

    public override void OnDeactivate(params object[] objs)
    {
        base.OnDeactivate(objs);

        VCam_LookAround.Priority = 9;
    }

}
