/*
 * Drives the gameplay settings panel: placing-mode, placing-scale, camera-mode and drag-offset
 * toggle sets, each mirrored to a saved value on GameManager through the private properties. Start
 * forces placing mode to 1 and sets every toggle from the saved values before any listener is
 * attached. It then hooks the listeners and runs the four Update methods. A change handler acts
 * only on the turn-on event, stores the chosen value and calls its Update method. That method
 * resets isOn and swaps each toggle's off child (index 0) and on child (index 1) through
 * HandleToggleStatus. The scale group is shown only while placing mode is 1.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
public class UIGameSetting : MonoBehaviour
{
    public Transform placeMode;
    public Transform placeScale;  
    public Transform cameraModePanel;
     
    public ToggleGroup placeScaleToggleGrp;
    public ToggleGroup placeModeToggleGrp;
    public ToggleGroup cameraModeToggleGrp;

    public Toggle scaleToggle1;
    public Toggle scaleToggle2;
    public Toggle scaleToggle3;

    public Toggle modeToggle1;
    public Toggle modeToggle2;
    public Toggle modeToggle3;
    
    public Toggle cameraModeToggle1;
    public Toggle cameraModeToggle2;
     
    public Toggle dragOffsetToggle1;
    public Toggle dragOffsetToggle2;

    /// <summary>
    /// Placing scale is stored as 0, 1 or 2, one value per scale toggle.
    /// </summary>
    private int handleMethod
    {
        get => GameManager.Instance.placingScaleMode.Value;
        set => GameManager.Instance.placingScaleMode.Value = value;
    }

    private int modeValue
    {
        get => GameManager.Instance.placingMode.Value;
        set => GameManager.Instance.placingMode.Value = value;
    }
    
    /// <summary>
    /// Reads from PlayerController but writes both PlayerController and GameManager, which keeps
    /// the saved flag equal to the live one.
    /// </summary>
    private bool cameraMode
    {
        get => PlayerController.Instance.disableAutoCamMove;
        set {
            GameManager.Instance.cameraMode.Value = value;
            PlayerController.Instance.disableAutoCamMove = value;
        }
    }
    
    private bool dragOffset
    {
        get => GameManager.Instance.dragOffset.Value;
        set => GameManager.Instance.dragOffset.Value = value;
    }
    void Start()
    {
        // Placing mode is reset to 1 every time the panel starts, before the toggles read it, so
        // modeToggle2 always starts selected.
        modeValue = 1;
        // isOn is set before the listeners are attached, so none of these assignments runs a
        // handler.
        scaleToggle1.isOn = handleMethod == 0;
        scaleToggle2.isOn = handleMethod == 1;      
        scaleToggle3.isOn = handleMethod == 2;
        modeToggle1.isOn = modeValue == 0;
        modeToggle2.isOn = modeValue == 1;      
        modeToggle3.isOn = modeValue == 2;
        cameraModeToggle1.isOn = !cameraMode;   
        cameraModeToggle2.isOn = cameraMode;     
        dragOffsetToggle1.isOn = dragOffset;
        dragOffsetToggle2.isOn = !dragOffset;
        placeScale.gameObject.SetActive(GameManager.Instance.placingMode.Value == 1);
        
            // The listeners are attached only after the initial state is in place; the Update
            // calls then sync the on/off child objects.
            scaleToggle1.onValueChanged.AddListener(OnMethodToggleChange);
            scaleToggle2.onValueChanged.AddListener(OnMethodToggleChange);     
            scaleToggle3.onValueChanged.AddListener(OnMethodToggleChange);
            modeToggle1.onValueChanged.AddListener(OnModeToggleChange);
            modeToggle2.onValueChanged.AddListener(OnModeToggleChange);     
            modeToggle3.onValueChanged.AddListener(OnModeToggleChange);
            cameraModeToggle1.onValueChanged.AddListener(OnCameraModeToggleChange);
            cameraModeToggle2.onValueChanged.AddListener(OnCameraModeToggleChange);
            dragOffsetToggle1.onValueChanged.AddListener(OnDragOffsetToggleChange);
            dragOffsetToggle2.onValueChanged.AddListener(OnDragOffsetToggleChange);
        UpdateMethodValue();
        UpdateModeValue();
        UpdateCameraModeValue();
        UpdateDragOffsetValue();
    }

    
    private void OnMethodToggleChange(bool on)
    {
        // In a toggle group, one toggle turning on pairs with another turning off. The off event
        // is ignored, so the value is written once. Toggles are checked in order, so if more than
        // one is on, the last one wins.
        if (on)
        {
            if (scaleToggle1.isOn)
            {
                handleMethod = 0;
            }
            if (scaleToggle2.isOn)
            {
                handleMethod = 1;
            }
            if (scaleToggle3.isOn)
            {
                handleMethod = 2;
            }
            UpdateMethodValue();
        }
    }
    
    
    private void OnModeToggleChange(bool on)
    {
        if (on)
        {
            if (modeToggle1.isOn)
            {
                modeValue = 0;
            }
            if (modeToggle2.isOn)
            {
                modeValue = 1;
            }
            if (modeToggle3.isOn)
            {
                modeValue = 2;
            }
            UpdateModeValue();
        }
    }
    
    private void OnCameraModeToggleChange(bool on)
    {
        if (on)
        {
            if (cameraModeToggle1.isOn)
            {
                cameraMode = false;
            }
            if (cameraModeToggle2.isOn)
            {
                cameraMode = true;
            }
            UpdateCameraModeValue();
        }
    }   

    private void OnDragOffsetToggleChange(bool on)
    {
        if (on)
        {
            if (dragOffsetToggle1.isOn)
            {
                dragOffset = true;
            }
            if (dragOffsetToggle2.isOn)
            {
                dragOffset = false;
            }
            UpdateDragOffsetValue();
        }
    }
   
    
    private void UpdateMethodValue()
    {
        HandleToggleStatus(scaleToggle1, GameManager.Instance.placingScaleMode, 0);
        HandleToggleStatus(scaleToggle2, GameManager.Instance.placingScaleMode, 1);
        HandleToggleStatus(scaleToggle3, GameManager.Instance.placingScaleMode, 2);
    }
    
    private void UpdateModeValue()
    {
        HandleToggleStatus(modeToggle1, GameManager.Instance.placingMode, 0);
        HandleToggleStatus(modeToggle2, GameManager.Instance.placingMode, 1);
        HandleToggleStatus(modeToggle3, GameManager.Instance.placingMode, 2);

        // Example: choosing modeToggle1 stores 0, hides the scale group and forces scaleToggle1
        // on. If it was off, that fires OnMethodToggleChange, which stores scale 0.
        placeScale.gameObject.SetActive(modeValue == 1);
        if (modeValue == 0)
        {
            scaleToggle2.isOn = false;
            scaleToggle3.isOn = false;
            scaleToggle1.isOn = true;
        }
    }
    
    private void UpdateCameraModeValue()
    {
        // cameraModeToggle1 stands for false (automatic camera movement not disabled), and
        // cameraModeToggle2 stands for true.
        HandleToggleStatus(cameraModeToggle1, GameManager.Instance.cameraMode, false);
        HandleToggleStatus(cameraModeToggle2, GameManager.Instance.cameraMode, true);

        // Applies the same placing-mode visibility rule as UpdateModeValue after a camera change.
        placeScale.gameObject.SetActive(modeValue == 1);
        if (modeValue == 0)
        {
            scaleToggle2.isOn = false;
            scaleToggle3.isOn = false;
            scaleToggle1.isOn = true;
        }
    }
    
    private void UpdateDragOffsetValue()
    {
        // The drag-offset pair runs the other way from the camera pair: the first toggle stands
        // for true.
        HandleToggleStatus(dragOffsetToggle1, GameManager.Instance.dragOffset, true);
        HandleToggleStatus(dragOffsetToggle2, GameManager.Instance.dragOffset, false);
    }
    
    private void HandleToggleStatus(Toggle toggle, InstantlySaveLoadValue<int> data, int index)
    {
        if (toggle)
        {
            // Setting isOn here can raise onValueChanged again. The handlers ignore a false event,
            // and a true event occurs only when the toggle disagreed with the saved value.
            bool on = index == data.Value;
            toggle.isOn = on;

            // Each toggle needs at least two children: child 0 is shown when off and child 1 when
            // on. With fewer children, GetChild throws.
            GameObject offObj = toggle.transform.GetChild(0).gameObject;
            GameObject onObj = toggle.transform.GetChild(1).gameObject;
            offObj.SetActive(!on);
            onObj.SetActive(on);
        }
    }
    
    /// <summary>
    /// In this bool version, the toggle is on when the saved flag equals the value this toggle
    /// stands for.
    /// </summary>
    private void HandleToggleStatus(Toggle toggle, InstantlySaveLoadValue<bool> data, bool value)
    {
        if (toggle)
        {
            bool on = value == data.Value;
            toggle.isOn = on;

            GameObject offObj = toggle.transform.GetChild(0).gameObject;
            GameObject onObj = toggle.transform.GetChild(1).gameObject;
            offObj.SetActive(!on);
            onObj.SetActive(on);
        }
    }
   
}
