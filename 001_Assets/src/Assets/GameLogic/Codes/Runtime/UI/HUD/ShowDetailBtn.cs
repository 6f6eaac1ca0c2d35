/*
 * A simpler hold-to-show button. Its detail child is found by the name "detail" and stays visible
 * only while the pointer is held still past ShowDetailHoldTime. Subclasses fill it by overriding
 * SetupDetailPanel, which here returns false, so this panel never opens unless a subclass fills
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowDetailBtn : Button
{
#region CharacterBtn部分
    protected Transform detailPanel;
    protected float ShowDetailHoldTime = 0.2f;
    protected float pointerDownTime = 0.5f;
    protected Vector3 originDetailPos;
    protected Vector3 mouseDownPos;
#endregion



    protected override void Start()
    {
        base.Start();
        detailPanel = transform.Find("detail");
    }


    public virtual void Update()
    {
        RefreshBtnInfo();
        if (!GameManager.Instance || !detailPanel)
            return;
        if (Time.unscaledTime - pointerDownTime > ShowDetailHoldTime &&
            pointerDownTime > 0 &&
            Vector3.SqrMagnitude(Camera.main.ScreenToViewportPoint(Input.mousePosition) - mouseDownPos) < 0.001f)
        {
            // Setup runs only on the frame the panel opens, and moving it to the last sibling
            // draws it above its siblings.
            if (!detailPanel.gameObject.activeSelf && SetupDetailPanel())
            {
                detailPanel.gameObject.SetActive(true);
                detailPanel.SetAsLastSibling();
            }
        }
        else if (detailPanel.gameObject.activeSelf)
        {
            detailPanel.gameObject.SetActive(false);
        }
    }

    public virtual void RefreshBtnInfo()
    {
    }

    public virtual bool SetupDetailPanel()
    {
        return false;
    }

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        pointerDownTime = Time.unscaledTime;
        mouseDownPos = Camera.main.ScreenToViewportPoint(Input.mousePosition);
    }

    public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        // Clearing the press here makes the next Update close the panel.
        pointerDownTime = 0;
    }

    public virtual void Deactivate()
    {
        pointerDownTime = 0;
        detailPanel?.gameObject.SetActive(false);
    }
}
