/*
 * Clones the panel's first child as an indicator for a building and servant, shows it, returns its
 * transform.
 */
using UnityEngine;

public class UISvIndicatorPanel : UIPanel
{
    public Transform SpawnIndicator(Building targetBd, Servant sv)
    {
        var go = GameManager.Instance.Spawn(transform.GetChild(0).gameObject, transform);
        go.GetComponent<UIServantIndicator>().Setup(targetBd, sv);
        go.gameObject.SetActive(true);
        return go;
    }
}
