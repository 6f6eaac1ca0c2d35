/*
 * Floats a hint over an Interactable and, when enabled, pins it to the edge of a screen box while
 * the target is off camera. Start builds the box from the main camera's pixel size scaled by
 * screenSizeMod. Each Update calls SetupPosition, which places the indicator at followTsf or at
 * the interactable plus its offset, toggles child 0 by CheckInteractable, and then clamps it. A
 * cutscene hides the whole object; when the cutscene ends, the object is shown again only if the
 * interactable is active and CheckInteractable passes.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIInteractiveIndicator : MonoBehaviour
{
    [HideInInspector]
    public Interactable interactable;
    public bool bIndicateWhenOffscreen;
    public bool bIndicateWhenOffscreenOnlyFirstTime;
    public bool bRotateIndicatorWhenOffscreen;
    public Vector2 screenSizeMod;
    private Vector2 screenSize;
    private Bounds screenBound;
    public Transform followTsf;

    void Start()
    {
        CutsceneManager cutsceneManager = CutsceneManager.Instance;
        cutsceneManager.OnCutsceneBegin += OnCutsceneBegin;
        CutsceneManager cutsceneManager1 = CutsceneManager.Instance;
        cutsceneManager1.OnCutsceneEnd += OnCutsceneEnd;

        screenSize = new Vector2(GameManager.Instance.MainCamera.pixelWidth, GameManager.Instance.MainCamera.pixelHeight);
        screenBound = new Bounds(screenSize / 2f, Vector2.Scale(screenSize, screenSizeMod));
        screenBound.size += Vector3.forward * 100;
    }

    private void OnDestroy()
    {
        CutsceneManager cutsceneManager = CutsceneManager.Instance;
        cutsceneManager.OnCutsceneBegin -= OnCutsceneBegin;
        CutsceneManager cutsceneManager1 = CutsceneManager.Instance;
        cutsceneManager1.OnCutsceneEnd -= OnCutsceneEnd;
    }

    private void OnCutsceneBegin()
    {
        gameObject.SetActive(false);
    }

    private void OnCutsceneEnd()
    {
        if (interactable && interactable.gameObject.activeSelf &&
            interactable.CheckInteractable())
            gameObject.SetActive(true);
    }

    public void SetupPosition()
    {
        if (interactable)
        {
            if (followTsf)
            {
                // followTsf replaces only the anchor position; the offset still comes from the
                // interactable.
                transform.position = followTsf.transform.position + interactable.indicatorOffset;
            }
            else
            {
                transform.position = interactable.transform.position + interactable.indicatorOffset;
            }

            GameObject childHint = transform.GetChild(0).gameObject;
            
            // Child 0 is toggled only when its state differs from CheckInteractable, which the
            // else branch calls a second time.
            if (!childHint.activeSelf && interactable.CheckInteractable())
            {
                childHint.SetActive(true);
            }
            else if (childHint.activeSelf && !interactable.CheckInteractable())
            {
                childHint.SetActive(false);
            }
        }

        if (!interactable)
            return;

        // With the first-time flag, the first frame the target is seen on screen turns edge
        // indicating off, and this method never turns it back on.
        if (InScreen() && bIndicateWhenOffscreenOnlyFirstTime)
        {
            bIndicateWhenOffscreen = false;
        }

        if (bIndicateWhenOffscreen && !InScreen())
        {
            //在屏幕外
            Vector3 screenPoint = GameManager.Instance.MainCamera.WorldToScreenPoint(transform.position);
            // Clamping moves the point to the nearest spot on the box, and z is then restored so
            // the indicator stays on its plane.
            screenPoint = GameManager.Instance.MainCamera.ScreenToWorldPoint(screenBound.ClosestPoint(screenPoint));
            screenPoint.z = transform.position.z;
            if (bRotateIndicatorWhenOffscreen)
            {
                // The direction is taken before the move, so the up axis points from the anchored
                // spot toward the screen edge.
                transform.up = screenPoint - transform.position;
            }
            transform.position = screenPoint;
        }
        else
        {
            // When the target is on screen or edge indicating is off, the rotation is reset to
            // upright.
            transform.up = Vector3.up;
        }
    }

    void Update()
    {
        SetupPosition();
    }

    private bool InScreen()
    {
        // The test uses the interactable's own position plus offset, even when followTsf sets the
        // drawn position.
        Vector3 newPos = interactable.transform.position + interactable.indicatorOffset;
        var screenPos = GameManager.Instance.MainCamera.WorldToScreenPoint(newPos);
        // Contains also checks z against the -50 to 50 depth range, so a target farther than 50
        // units from the camera counts as off screen.
        return screenBound.Contains(screenPos);
    }
}
