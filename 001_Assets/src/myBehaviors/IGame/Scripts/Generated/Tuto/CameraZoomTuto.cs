/*
 * Tutorial that teaches pinch-zoom on the camera. It starts in one of two ways. The first is after
 * the player has made more than two long drags without ever zooming; this run ends 1 second later.
 * The second is when a spawned land area is too large for the screen and no zoom has happened yet;
 * this run ends 6 seconds later. The first zoom sets zoomCamera, which is never cleared here, so
 * after one zoom neither trigger fires.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class CameraZoomTuto : InteractEvent
{
    private int dragCameraOverDistTimes = 0;
    private bool zoomCamera = false;
    private Vector3 dragBeginPos;

    public override void AssignEventTrigger()
    {
        PlayerController.Instance.OnBeginDragCamera += BeginDrag;
        PlayerController.Instance.OnEndDragCamera += EndDrag;
        PlayerController.Instance.OnZoomCamera += ZoomCamera;
        if(LandManager.Instance)
            LandManager.Instance.OnSpawnLand += SpawnLand;
    }

    public override void UnassignEventTrigger()
    {
        PlayerController.Instance.OnBeginDragCamera -= BeginDrag;
        PlayerController.Instance.OnEndDragCamera -= EndDrag;
        PlayerController.Instance.OnZoomCamera -= ZoomCamera;
        if(LandManager.Instance)
            LandManager.Instance.OnSpawnLand -= SpawnLand;
    }

    private void ZoomCamera()
    {
        zoomCamera = true;
    }
    
    private void BeginDrag()
    {
        //岛屿交互界面相机
        dragBeginPos = UIManager.Instance.UILookAroundPanel.transform.position;
    }

    private void EndDrag()
    {
        var UICam = UICamera.thisCamera;
        //岛屿交互界面相机(相机拖动距离计算)
        Vector3 dragEndPos = UIManager.Instance.UILookAroundPanel.transform.position;
        Vector3 distPos = UICam.WorldToScreenPoint(dragBeginPos) - UICam.WorldToScreenPoint(dragEndPos);
        // A drag counts only if it moves at least 30% of the screen width or 40% of its height. On
        // a 1080x1920 screen, a drag of 300 px across and 700 px down is ignored, because the
        // limits are 324 and 768.
        if (Mathf.Abs(distPos.x) < Screen.width * 0.3f && Mathf.Abs(distPos.y) < Screen.height * 0.4f)
            return;
        dragCameraOverDistTimes++;
        // The first two qualifying drags are only counted; the third and any later ones start the
        // tutorial.
        if (dragCameraOverDistTimes <= 2 || zoomCamera)
            return;
        //开始引导
        TryBeginDetecting();
        UpdateEx.DelayRun(1f, EndDetecting);  //设置结束时间 -- 1s后结束
    }

    private void SpawnLand(FLandInfo info)
    {
        var needZoom = false;
        var sceneManager = GameManager.Instance.SceneManager_TD;
        if (sceneManager != null && sceneManager.currentMission != null)
        {
            var bound = sceneManager.currentMission.LandBound;
            var posOffset = UICamera.thisCamera.WorldToScreenPoint(bound.max) -
                            UICamera.thisCamera.WorldToScreenPoint(bound.min);
            // Land bounds more than 1.6 screen widths or 2 screen heights across, in screen space,
            // need zooming.
            needZoom = posOffset.x > Screen.width * 1.6f || posOffset.y > Screen.height * 2f;
        }

        if (needZoom && !zoomCamera)
        {
            //开始引导
            TryBeginDetecting();
            UpdateEx.DelayRun(6f, EndDetecting);  //设置结束时间 -- 6s后结束
        }
    }
    
    public override IEnumerator<float> EventProgression()
    {
        var infoBoard = InteractEventManager.Instance.infoBoard;
        infoBoard.gameObject.SetActive(true);
        //不要遮挡关卡选台
        InteractEventManager.Instance.SetInfoBoardPos(0.5f, 0.3f);

        var hand = InteractEventManager.Instance.handIndicator;
        SetLocalTime();

        hand.gameObject.SetActive(true);
        //不要遮挡mission信息
        InteractEventManager.Instance.SetHandPosRelateToScreen(0.5f, 0.65f);
        hand.SwitchToPinch();
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));

        yield return Timing.WaitForSeconds(0.7f);
        // SetLocalTime is called only once, so the 6-second limit counts from the start for all
        // three texts. Once it has passed, each later step ends after its 0.7-second pause.
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(6f));
        InteractEventManager.Instance.SetInfoBoardText(GetText(2));
        yield return Timing.WaitForSeconds(0.7f);
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(6f));
        InteractEventManager.Instance.SetInfoBoardText(GetText(3));
        yield return Timing.WaitForSeconds(0.7f);
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(6f));

        //恢复原状
        infoBoard.gameObject.SetActive(false);
        hand.SetTarget(null);
        hand.SwitchToClicker();
        hand.gameObject.SetActive(false);
    }
}
