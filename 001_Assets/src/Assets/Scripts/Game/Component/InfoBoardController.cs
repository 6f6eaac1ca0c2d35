/*
 * Moves a UI info board through its parent transform and pushes it back inside the viewport each
 * frame. The board either follows a target with an offset or sits at a ratio of the grandparent
 * rect. SetTarget and SetInfoBoardPos call Update at once, so the board is clamped without waiting
 * a frame. A count of open indie panels, fed by static UIPanel events, sets the CanvasGroup alpha.
 */
using UnityEngine;

public class InfoBoardController : MonoBehaviour
{
    private int overlayUIPanelCount = 0;
    private bool bHideByIndiePanel = true;

    private Vector3 orgPos;
    Transform tgt;
    Vector3 offset;

    Vector3[] corners;
    Vector2 margin;

    /// <summary>
    /// Start - Add event listeners.
    /// </summary>
    void Start()
    {
        UIPanel.OnActivateIndiePanel += OnOverlayUIPanelActivate;
        UIPanel.OnDeactivateIndiePanel += OnOverlayUIPanelDeactivate;

        // Turns a 40-pixel screen margin into a viewport fraction; with a full-screen 1920x1080
        // camera this is about (0.021, 0.037).
        margin = Camera.main.ScreenToViewportPoint(new Vector3(40f, 40f));
    }

    void Update()
    {
        if (tgt != null)
        {
            transform.parent.position = tgt.position + offset;
        }
        if (corners == null)
        {
            corners = new Vector3[4];
        }
        // Unity fills the corners as bottom-left, top-left, top-right, bottom-right, so index 0
        // and index 2 below are the bottom-left and top-right corners.
        transform.rectTransform().GetWorldCorners(corners);

        bool bFixPos = false;
        Camera cam = Camera.main;
        foreach (var c in corners)
        {
            Vector3 viewPos = cam.WorldToViewportPoint(c);
            Rect rect = new Rect(Vector2.zero, margin * 2f);
            if (!rect.Contains(viewPos))
            {
                bFixPos = true;
                break;
            }
        }
        if (bFixPos)
        {
            Vector3 camViewPos = Camera.main.WorldToViewportPoint(transform.parent.position);

            Vector3 viewLT = Camera.main.WorldToViewportPoint(corners[0]);
            Vector3 viewRB = Camera.main.WorldToViewportPoint(corners[2]);
            // Each edge past its margin shifts the parent's viewport position by the overshoot,
            // e.g. margin.x 0.02 with the left edge at -0.01 moves it right by 0.03; viewport y
            // grows upward, so the y test on corner 0 checks the bottom edge.
            if (viewLT.x < margin.x)
            {
                camViewPos.x = camViewPos.x + (margin.x - viewLT.x);
            }
            if (viewRB.x > 1f - margin.x)
            {
                camViewPos.x = camViewPos.x - (viewRB.x - (1f - margin.x));
            }
            if (viewLT.y < margin.y)
            {
                camViewPos.y = camViewPos.y + (margin.y - viewLT.y);
            }
            if (viewRB.y > 1f - margin.y)
            {
                camViewPos.y = camViewPos.y - (viewRB.y - (1f - margin.y));
            }

            // The z from WorldToViewportPoint is the camera distance, so converting back keeps the
            // board at the same depth.
            transform.parent.position = Camera.main.ViewportToWorldPoint(camViewPos);
        }
    }

    void OnDestroy()
    {
        // Unregister the event handler.
        UIPanel.OnActivateIndiePanel -= OnOverlayUIPanelActivate;
        UIPanel.OnDeactivateIndiePanel -= OnOverlayUIPanelDeactivate;
    }

    public void SetInfoBoardPos(float xRatio, float yRatio)
    {
        // orgPos is captured only on the first repositioning, so ResetInfoBoardPos returns to the
        // starting point; a start exactly at the world origin looks unset and is captured again.
        if (orgPos == default(Vector3))
        {
            orgPos = transform.parent.position;
        }
        tgt = null;

        RectTransform parentTransform = transform.parent.parent.GetComponent<RectTransform>();

        Vector2 parentSize = parentTransform.sizeDelta;
        // Ratios map across the grandparent rect with 0.5 at its centre, e.g. width 800 and xRatio
        // 0.25 give 200 - 400 = -200.
        Vector2 posOffset = new Vector2(parentSize.x * xRatio, parentSize.y * yRatio) - parentSize * 0.5f;

        transform.parent.localPosition = posOffset;
        Update();
    }

    public void ResetInfoBoardPos()
    {
        tgt = null;
        transform.parent.position = orgPos;
    }

    public void SetTarget(Transform tgt, Vector3 offset)
    {
        if (orgPos == default(Vector3))
        {
            orgPos = transform.parent.position;
        }
        this.tgt = tgt;
        this.offset = offset;
        Update();
    }

    public void SetAutoHideByIndiePanel(bool autoHide)
    {
        bHideByIndiePanel = autoHide;
        if (!autoHide)
        {
            transform.GetComponent<CanvasGroup>().alpha = 1f;
        }
        else
        {
            if (overlayUIPanelCount > 0)
            {
                transform.GetComponent<CanvasGroup>().alpha = 0f;
            }
        }
    }

    /// <summary>
    /// When an overlapping UI panel is on - Hide the text.
    /// </summary>
    private void OnOverlayUIPanelActivate()
    {
        overlayUIPanelCount += 1;
        if (bHideByIndiePanel)
        {
            transform.GetComponent<CanvasGroup>().alpha = 0f;
        }
    }

    /// <summary>
    /// When the last overlapping UI panel is off - Show the text again.
    /// </summary>
    private void OnOverlayUIPanelDeactivate()
    {
        overlayUIPanelCount -= 1;
        // Shows the board once the count drops to zero, whatever the auto-hide setting is.
        if (overlayUIPanelCount <= 0)
        {
            transform.GetComponent<CanvasGroup>().alpha = 1f;
        }
    }

}
