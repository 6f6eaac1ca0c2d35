/*
 * Tracks per-finger press and hold input for the player controller. On touch start it records the
 * gesture, its unscaled time and what UI and object were picked. Unless EasyTouch handling is
 * disabled, it then resets the drag state and takes the first case that applies: grab the building
 * being placed, begin removing an established building, or remember the nearest interactable under
 * the finger. On each held frame it marks a long press once, then either moves the placed building
 * and skill circle with the finger or drags the camera.
 */
using System.Linq;
using Framework.Physics;
using HedgehogTeam.EasyTouch;
using UnityEngine;

/// <summary>
/// 触摸按下与按住：记录手势，拖动建筑/技能圈，拖动相机，选中可交互物体（与 EasyTouch_On_TouchUp 对应）
/// </summary>
public partial class PlayerController
{
    /// <summary> 按住不动超过该时长算长按（显示详情） </summary>
    protected const float longPressTime = 0.5f;

    protected virtual void EasyTouch_On_TouchStart(Gesture gesture) {
        int finger = gesture.fingerIndex;
        // These per-finger records are written before the disableEasyTouch check, so they stay
        // current even while touch handling is switched off.
        gestures[finger] = gesture;
        gestureTime[finger] = Time.unscaledTime;
        var pickedUI = gesture.GetCurrentFirstPickedUIElement(false);
        startPickedUI[finger] = pickedUI;
        startPickedGo[finger] = gesture.GetCurrentPickedObject();

        if (disableEasyTouch)
            return;

        bMouseMoved = false;
        bTouchUI = pickedUI != null;
        // Control UI means any picked UI element that has a ControlIndicator among its parents;
        // other UI only sets bTouchUI.
        bTouchControlUI = pickedUI != null && pickedUI.GetComponentInParent<ControlIndicator>() != null;
        DragCameraMoveVector.Clear();
        cameraScrollVelocity = Vector2.zero;

        Vector3 mousePos = gesture.GetTouchToWorldPoint(10000f);

        // 点击建造模式下按住放置中的建筑，可以拖动它
        if (bm.newBuilding && !bTouchUI && gm.PlaceModeIsDragClick()) {
            // The layer mask holds only the placed building's own layer, and the hit must be that
            // building's transform itself.
            var hit = EasyPhysics.OverlapPoint(mousePos, 1 << bm.newBuilding.gameObject.layer);
            if (hit && hit.transform == bm.newBuilding) {
                bWantDragBuilding = true;
                bWaitConfirmBuild = false;
                screenMouseDownPos[finger] = gesture.position;
                // Returning here skips the removal and interactable lookups, so grabbing the
                // building never also selects something.
                return;
            }
        }

        if (bTouchUI)
            return;

        // 拆除模式下按住已放置的建筑：显示拆除进度，按满后拆除（抬起时放弃）
        if (bm.bRemovingBd) {
            var arr = EasyPhysics.OverlapBoxAll(mousePos, Vector2.one, 0f, lm.PlacedBuildLayer);
            // Only hits whose Building is established count; the first such non-null hit in array
            // order is chosen, not the nearest.
            var removing = arr?.Where((t) => t != null).FirstOrDefault((h) => h.TryGetComponent(out Building bd) && bd.bEstablished);
            EasyPhysics.Release(arr);
            if (removing) {
                bm.RemovingBuild(removing.transform);
                screenMouseDownPos[finger] = gesture.position;
                return;
            }
        }

        // Down positions are stored only when neither the building grab nor the removal branch
        // returned early.
        worldMouseDownPos[finger] = mousePos;
        viewportMouseDownPos[finger] = Camera.main.ScreenToViewportPoint(gesture.position);

        // 记下按下位置的可交互物体，抬起时仍是它才交互
        interactableObj = null;
        if (canInteract) {
            var arr = EasyPhysics.OverlapBoxAll(mousePos, Vector2.one, 0f, InteractLayer);
            // Hits are sorted by squared distance, and the nearest one that has any Interactable
            // is taken. Among that object's Interactable components, OrderBy(!canInteract) puts
            // usable ones first, because false sorts before true. For example, components [A with
            // canInteract false, B with canInteract true] give keys [true, false], so B is chosen.
            interactableObj = arr
                ?.Where((t) => t != null)
                .OrderBy((obj) => Vector3.SqrMagnitude(mousePos - obj.transform.position))
                .FirstOrDefault((obj) => obj.GetComponent<Interactable>())
                ?.GetComponents<Interactable>()
                .OrderBy((t) => !t.canInteract)
                .FirstOrDefault();
            EasyPhysics.Release(arr);
        }
    }

    protected virtual void EasyTouch_On_TouchDown(Gesture gesture) {
        int finger = gesture.fingerIndex;
        gestures[finger] = gesture;
        // A long press is stored once per finger: the hold must reach 0.5 s of unscaled time and
        // the finger must not have moved. For example, a start at 3.2 and a current time of 3.8
        // give 0.6, which qualifies.
        if (!longPressGestures.ContainsKey(finger) && gestureTime.TryGetValue(finger, out var beginTime) &&
            Time.unscaledTime - beginTime >= longPressTime && !bMouseMoved) {
            longPressGestures[finger] = gesture;
        }

        if (disableEasyTouch)
            return;

        Vector3 mousePos = gesture.GetTouchToWorldPoint(10000f);

        // 拖拽卡牌/技能，或按住放置中的建筑：跟随手指（点击建造模式下建筑停在视野中心，手指拖动相机）
        bool placing = bm.newBuildingId != EPropId.none || skillCircle;
        // Following the finger needs four things: placement in progress, a place mode that is not
        // click, an active card, skill or building drag, and at most one entry in gestures. If any
        // is missing, control falls through to the camera drag.
        if (placing && !gm.PlaceModeIsClick() && (draggingCard || SkillManager.draggingSkill || bWantDragBuilding) && gestures.Count <= 1) {
            screenMouseDownPos[finger] = gesture.position;
            isDrag = true;
            MovingNewBd(mousePos);
            MovingSkillCircle(mousePos);
            return;
        }

        // 否则拖动相机
        MoveCameraByDragging(gesture);
        // isDrag follows bMouseMoved after the camera step, and once the finger has moved the
        // pending interactable is dropped, so a drag does not act on it.
        isDrag = bMouseMoved;
        if (bMouseMoved)
            interactableObj = null;
    }
}
