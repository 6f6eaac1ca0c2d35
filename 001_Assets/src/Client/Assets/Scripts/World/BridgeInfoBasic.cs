/*
 * While enabled during sea-stage missions, registers this bridge's land tilemap renderer with
 * DrawShadow, and removes it again on disable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BridgeInfoBasic : MonoBehaviour
{
    public bool ud;
    public List<Vector2> availPos = new List<Vector2>();
    private TilemapRenderer _renderer;

    private void OnEnable()
    {
        // Expects a child named land that carries a TilemapRenderer.
        Transform land = transform.Find("land");
        _renderer = land.GetComponent<TilemapRenderer>();
        if (GameManager.Instance.SceneManager_TD.currentMission.Stage == EStage.sea)
        {
            DrawShadow.instance.AddTilemapRenderer(_renderer);
        }
    }

    private void OnDisable()
    {
        // Checks that DrawShadow still exists before unregistering.
        if (DrawShadow.instance && GameManager.Instance.SceneManager_TD.currentMission.Stage == EStage.sea)
        {
            DrawShadow.instance.RemoveTilemapRenderer(_renderer);
        }
    }
}
