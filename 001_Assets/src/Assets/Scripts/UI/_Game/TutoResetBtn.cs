/*
 * On release, resets every cached interact-event entry to a new InteractEventInfo and saves each
 * one through GameManager, so tutorial progress restarts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TutoResetBtn : Button
{


    protected override void OnEnable()
    {
        base.OnEnable();
        if (GameManager.Instance)
            this.gameObject.SetActive(true);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        // The keys are copied to a list first, so overwriting entries does not change the
        // dictionary while its key collection is being enumerated.
        foreach(var key in InteractEventManager.InteractEventSavedateCache.Keys.ToList())
        {
            InteractEventManager.InteractEventSavedateCache[key] = new InteractEventInfo();
            GameManager.Instance.SaveInteractEventData(key);
        }
        base.OnPointerUp(eventData);
    }
}
