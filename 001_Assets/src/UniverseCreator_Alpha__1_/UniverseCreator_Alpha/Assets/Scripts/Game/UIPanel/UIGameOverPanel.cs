/*
 * Game-over panel whose data button opens UIManager's data panel. The clear and fail sprites are
 * fields for the result shown.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIGameOverPanel : UIPanel {

    public static string path = "Assets/Prefabs/UI/TowerDefenseUI/UIGameOverPanel.prefab";

    public Button dataBtn;
    public Sprite clear;
    public Sprite fail;
    readonly List<Component> _monoBehaviours = new List<Component>();
    protected float resolutionDiv = 40;
    protected float halfImgScale = 20;

    void Awake()
    {
        // Clearing the listeners first keeps OpenPanel registered only once on the button.
        dataBtn.onClick.RemoveAllListeners();
        dataBtn.onClick.AddListener(OpenPanel);      
    }

    public void OpenPanel()
    {
        UIManager.Instance.UIDataPanel.SetActive(true);
    }
}
