/*
 * Shows a panel of build and inspect buttons around an object and reports each button press as one
 * ControlType through the onControl delegate. SetShowMode picks which buttons are visible and
 * clickable from a set of ShowMode flags. The public click handlers each pass one fixed
 * ControlType through OnButtonClick to the subscriber. Starting a drag on the indicator clears
 * PlayerController's bWaitConfirmBuild flag, and ending the drag sets it again. Update pins the
 * drag button to a fixed point below the indicator on every frame.
 */
using DG.Tweening;
using Extensions;
using Framework;
using Framework.Core;
using Signal_Receiver;
using UIKit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Config.LubanConfig;
using Config;

public class ControlIndicator : BaseMonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public static bool smoothMode = false;
    /// <summary>
    /// Static, so every indicator shares this value. Update multiplies it by 100, so the default
    /// 4.5 places the drag button 450 units below the indicator's origin.
    /// </summary>
    public static float offset = 4.5f;
    /// <summary>
    /// Values sent to onControl. No click handler in this class sends Drag.
    /// </summary>
    public enum ControlType
    {
        Up,
        Down,
        Left,
        Right,
        Confirm, //建造
        Delete,
        Cancel,
        Detail,
        Interact,  // 对物体产生影响，如“打开”、“拉入”
        Clockwise,
        Counterclockwise,
        Drag,
    }
    
    public Button layoutDeleteBtn;
    public Button layoutCancelBtn;
    public Button layoutInteractBtn;
    public Button layoutDetailBtn;
    public Button layoutConfirmBtn;
    public Button layoutRightBtn;
    public Button layoutUpBtn;
    public Button layoutLeftBtn;
    public Button layoutDownBtn;
    public Button layoutClockwiseBtn;
    public Button layoutCounterclockwiseBtn;
    public Button layoutDragBtn; // 这个用于接收输入事件触发拖动，同时可以通过layoutDragBtn获取控制点的位置
    public delegate void OnControl(ControlType controlType);
    /// <summary>
    /// This is the one subscriber point for every button. When nothing is assigned, OnButtonClick
    /// logs an error and drops the click.
    /// </summary>
    public OnControl onControl;

    /// <summary>
    /// DarkState：不可点击模式
    /// </summary>
    [System.Flags]
    public enum ShowMode
    {
        /// <summary>
        /// Flags combine with |, and SetShowMode tests each bit on its own. For example, Checking |
        /// NoDelete (4 | 8 = 12) shows Detail and Cancel but hides Delete.
        /// </summary>
        Building = 1,
        Rotate = 2,
        Checking = 4,
        NoDelete = 8,
        Interact = 16,
        DarkState = 32
    }

    public ShowMode showMode;
    
    /// <summary>
    /// First hides all eleven buttons other than the drag button and sets their interactable state
    /// from DarkState. It then shows buttons again flag by flag, and flags that overlap just show
    /// the same button again. No flag shows Up, Down, Left or Right, so this call always leaves
    /// those four hidden.
    /// </summary>
    public void SetShowMode(ShowMode showMode)
    {
        this.showMode = showMode;
        layoutConfirmBtn.gameObject.SetActive(false);
        layoutDeleteBtn.gameObject.SetActive(false);
        layoutCancelBtn.gameObject.SetActive(false);
        layoutDetailBtn.gameObject.SetActive(false);
        layoutUpBtn.gameObject.SetActive(false);
        layoutDownBtn.gameObject.SetActive(false);
        layoutLeftBtn.gameObject.SetActive(false);
        layoutRightBtn.gameObject.SetActive(false);
        layoutClockwiseBtn.gameObject.SetActive(false);
        layoutCounterclockwiseBtn.gameObject.SetActive(false);
        layoutInteractBtn.gameObject.SetActive(false);

        // DarkState keeps the chosen buttons visible but not clickable. For example, Building |
        // DarkState (1 | 32 = 33) shows Confirm and Cancel greyed out.
        bool interactable = ((showMode & ShowMode.DarkState) == ShowMode.DarkState)
            ? false : true;
        layoutConfirmBtn.interactable = interactable;
        layoutDeleteBtn.interactable = interactable;
        layoutCancelBtn.interactable = interactable;
        layoutDetailBtn.interactable = interactable;
        layoutUpBtn.interactable = interactable;
        layoutDownBtn.interactable = interactable;
        layoutLeftBtn.interactable = interactable;
        layoutRightBtn.interactable = interactable;
        layoutClockwiseBtn.interactable = interactable;
        layoutCounterclockwiseBtn.interactable = interactable;
        layoutInteractBtn.interactable = interactable;
        
        if ((showMode & ShowMode.Building) == ShowMode.Building)
        {
            layoutConfirmBtn.gameObject.SetActive(true);
            layoutCancelBtn.gameObject.SetActive(true);
        }

        if ((showMode & ShowMode.Rotate) == ShowMode.Rotate)
        {
            layoutConfirmBtn.gameObject.SetActive(true);
            layoutCancelBtn.gameObject.SetActive(true);
            layoutCounterclockwiseBtn.gameObject.SetActive(true);
            layoutClockwiseBtn.gameObject.SetActive(true);
        }

        if ((showMode & ShowMode.Checking) == ShowMode.Checking)
        {
            layoutDetailBtn.gameObject.SetActive(true);
            layoutCancelBtn.gameObject.SetActive(true);
            // NoDelete only has an effect together with Checking. Set alone, it shows no button.
            if ((showMode & ControlIndicator.ShowMode.NoDelete) != ControlIndicator.ShowMode.NoDelete)
            {
                layoutDeleteBtn.gameObject.SetActive(true);
            }
        }

        if ((showMode & ShowMode.Interact) == ShowMode.Interact)
        {
            layoutInteractBtn.gameObject.SetActive(true);
        }
    }

    void OnButtonClick(ControlIndicator.ControlType controlType)
    {
        if (onControl == null)
        {
            Builtin.Log.Debugger.Error("onControl is null","E");
            return;
        }
        onControl?.Invoke(controlType);
    }
    
    /// <summary>
    /// Each of these handlers passes one fixed ControlType on to OnButtonClick.
    /// </summary>
    public void OnDeleteButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Delete);
    }
    
    public void OnConfirmButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Confirm);
    }
    
    public void OnInteractButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Interact);
    }

    public void OnCancelButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Cancel);
    }

    public void OnDetailButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Detail);
    }

    public void OnUpButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Up);
    }

    public void OnDownButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Down);
    }

    public void OnLeftButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Left);
    }

    public void OnRightButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Right);
    }

    public void OnClockwiseButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Clockwise);
    }

    public void OnCounterclockwiseButtonClick()
    {
        OnButtonClick(ControlIndicator.ControlType.Counterclockwise);
    }

    // 如果在拖动中，可能会让界面上的物体移动到不合法位置，此时禁用控制项的确认按钮
    public void OnBeginDrag(PointerEventData eventData)
    {
        PlayerController.Instance.bWaitConfirmBuild = false;
    }

    public void OnEndDrag (PointerEventData eventData)
    {
        // Set to true when any drag on this indicator ends, whatever the flag's value was before
        // the drag started.
        PlayerController.Instance.bWaitConfirmBuild = true;
    }

    private void Update()
    {
        // Runs every frame, so it overrides any other code that moves the drag button. It also
        // forces x and z to 0.
        layoutDragBtn.transform.localPosition = new Vector3(0f,  -offset * 100f, 0f);
    }
}
