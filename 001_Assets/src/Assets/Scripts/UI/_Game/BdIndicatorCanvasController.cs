/*
 * Points this canvas at the UI camera and hands its building-indicator world panel to UIManager
 * during Awake.
 */
using UnityEngine;

public class BdIndicatorCanvasController : MonoBehaviour
{
    void Awake()
    {
        var ui = UIManager.Instance;
        Canvas canvas = GetComponent<Canvas>();
        canvas.worldCamera = UICamera.thisCamera;
        ui.UIBdWorldPanel = GetComponentInChildren<UIBdWorldPanel>(true);
    }
}
