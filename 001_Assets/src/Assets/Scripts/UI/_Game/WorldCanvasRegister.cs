/*
 * Registers the world-space canvas and its look-around and indicator panels, found even when
 * inactive, with UIManager.
 */
using UnityEngine;

public class WorldCanvasRegister : MonoBehaviour
{
    private void Awake()
    {
        UIManager ui = UIManager.Instance;
        ui.WorldUICanvas = GetComponent<RectTransform>();
        ui.UILookAroundPanel = GetComponentInChildren<UILookAroundPanel>(true);
        ui.UISvIndicatorPanel = GetComponentInChildren<UISvIndicatorPanel>(true);
    }
}
