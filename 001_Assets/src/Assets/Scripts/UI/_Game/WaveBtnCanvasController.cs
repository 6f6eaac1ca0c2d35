/*
 * Registers the next-wave panels with UIManager and draws this canvas above the land grid while
 * the grid is shown. Awake saves the canvas's original sorting order and layer. OnShowLandGrid
 * moves the canvas to the "UI" layer at order 3, and OnHideLandGrid restores the saved values.
 * OnDestroy removes the LandManager subscriptions.
 */
using UnityEngine;

public class WaveBtnCanvasController : MonoBehaviour
{
    int orgSortingOrder;
    int orgSortingLayer;
    void Awake()
    {
        // These saved values are what OnHideLandGrid restores. They must be read before any grid
        // event changes them.
        orgSortingOrder = GetComponent<Canvas>().sortingOrder;
        orgSortingLayer = GetComponent<Canvas>().sortingLayerID;

        var ui = UIManager.Instance;
        ui.UINextWavePanel = transform.Find("UINextWavePanel").GetComponent<UINextWavePanel>();
        // Both panels use the UINextWavePanel component, found on differently named children.
        ui.UINextWaveSpawnerPanel = transform.Find("UINextWaveSpawnerPanel").GetComponent<UINextWavePanel>();

        LandManager.Instance.OnShowGird += OnShowLandGrid;
        LandManager.Instance.OnHideGird += OnHideLandGrid;
    }

    void Start()
    {
        Canvas canvas = GetComponent<Canvas>();
        canvas.worldCamera = Camera.main;
    }

    void OnDestroy()
    {
        LandManager.Instance.OnShowGird -= OnShowLandGrid;
        LandManager.Instance.OnHideGird -= OnHideLandGrid;
    }

    void OnShowLandGrid()
    {
        GetComponent<Canvas>().sortingOrder = 3;
        GetComponent<Canvas>().sortingLayerName = "UI";
    }
    void OnHideLandGrid()
    {
        GetComponent<Canvas>().sortingOrder = orgSortingOrder;
        GetComponent<Canvas>().sortingLayerID = orgSortingLayer;
    }
}
