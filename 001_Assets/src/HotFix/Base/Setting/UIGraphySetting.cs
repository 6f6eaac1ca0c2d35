/*
 * Drives the graphics settings panel. Two toggles choose optimisation level 0 or 1, and two choose
 * a 30 or 60 frame-rate cap, both saved on GameManager. Start sets isOn from the saved values,
 * attaches the listeners, then syncs each toggle's off child (index 0) and on child (index 1). A
 * change stores the new value and syncs the children again.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
public class UIGraphySetting : MonoBehaviour
{
    public ToggleGroup graphyToggleGrp;
    public Toggle graphyToggle1;  
    public Toggle graphyToggle2;
     
    public ToggleGroup fpsToggleGrp;
    public Toggle fpsToggle1;  
    public Toggle fpsToggle2;

    public int graphyMode
    {
        get => GameManager.Instance.optimizeLv.Value;
        set => GameManager.Instance.optimizeLv.Value = value;
    }
    
    public int fpsMode
    {
        get => GameManager.Instance.fps.Value;
        set => GameManager.Instance.fps.Value = value;
    }

    void Start()
    {
        graphyToggle1.isOn = graphyMode == 0;
        graphyToggle2.isOn = graphyMode == 1;      
        graphyToggle1.onValueChanged.AddListener(OnModeToggleChange); 
        graphyToggle2.onValueChanged.AddListener(OnModeToggleChange);
        
        // Only 30 and 60 are matched, so any other saved fps leaves both toggles off. Start does
        // not apply the saved value to Application.targetFrameRate; only a toggle change does.
        fpsToggle1.isOn = fpsMode == 30;
        fpsToggle2.isOn = fpsMode == 60;   
        fpsToggle1.onValueChanged.AddListener(OnFpsModeChange);
        fpsToggle2.onValueChanged.AddListener(OnFpsModeChange);
        UpdateModeValue();
        UpdateFpsValue();
    }

    
    
    private void OnModeToggleChange(bool on)
    {
        if (on)
        {
            if (graphyToggle1.isOn)
            {
                graphyMode = 0;
            }
            if (graphyToggle2.isOn)
            {    
                graphyMode = 1;
            }
            UpdateModeValue();
        }
    }   
    
    private void OnFpsModeChange(bool on)
    {
        if (on)
        {
            if (fpsToggle1.isOn)
            {
                fpsMode = 30;
                // The cap takes effect at once through Application.targetFrameRate, as well as
                // being saved.
                Application.targetFrameRate = 30;
            }
            if (fpsToggle2.isOn)
            {    
                fpsMode = 60;
                Application.targetFrameRate = 60;
            }
            UpdateFpsValue();
        }
    }
    
    private void UpdateModeValue()
    {
        HandleToggleStatus(graphyToggle1, GameManager.Instance.optimizeLv, 0);
        HandleToggleStatus(graphyToggle2, GameManager.Instance.optimizeLv, 1);
    }
    
    public void UpdateFpsValue()
    {
        HandleToggleStatus(fpsToggle1, GameManager.Instance.fps, 30);
        HandleToggleStatus(fpsToggle2, GameManager.Instance.fps, 60);
    }
    
    /// <summary>
    /// Swaps only the child objects; isOn is left as it is.
    /// </summary>
    private void HandleToggleStatus(Toggle toggle, InstantlySaveLoadValue<int> data, int value)
    {
        if (toggle)
        {
            bool on = value == data.Value;
            GameObject offObj = toggle.transform.GetChild(0).gameObject;
            GameObject onObj = toggle.transform.GetChild(1).gameObject;
            offObj.SetActive(!on);
            onObj.SetActive(on);
        }
    }
}
