/*
 * Keeps a hit icon and an arrow for a home base clamped inside screen-space boxes, so they stay in
 * view when the base is off camera. Start builds both boxes from the main camera's pixel size
 * scaled by screenSizeMod and screenSizeModForArrow, and caches child 0 as the icon and child 1 as
 * the arrow. Update then repositions them every frame. Cutscene begin and end events hide and show
 * both children.
 */
using UnityEngine;
using UnityEngine.Events;
public class UIHomebaseHitIndicator : MonoBehaviour
{
    [HideInInspector]
    public HomeBaseController homebase;
    public Vector2 screenSizeMod;
    public Vector2 screenSizeModForArrow;
    private Vector2 screenSize;
    private Bounds screenBound;
    private Bounds screenBoundForArrow;
    private Transform hitIcon;
    private Transform arrow;
    // Start is called before the first frame update
    void Start()
    {
        CutsceneManager cutsceneManager = CutsceneManager.Instance;
        cutsceneManager.OnCutsceneBegin += OnCutsceneBegin;
        CutsceneManager cutsceneManager1 = CutsceneManager.Instance;
        cutsceneManager1.OnCutsceneEnd += OnCutsceneEnd;

        screenSize = new Vector2(GameManager.Instance.MainCamera.pixelWidth, GameManager.Instance.MainCamera.pixelHeight);
        // The box is centred on the screen: at 1920x1080 with a mod of (0.9, 0.8) it covers
        // 1728x864 pixels around (960, 540).
        screenBound = new Bounds(screenSize / 2f, Vector2.Scale(screenSize, screenSizeMod));
        // The centre z is 0, so the added depth lets ClosestPoint keep screen depths between -50
        // and 50 and clamp any others to that range.
        screenBound.size += Vector3.forward * 100;

        screenBoundForArrow = new Bounds(screenSize / 2f, Vector2.Scale(screenSize, screenSizeModForArrow));
        screenBoundForArrow.size += Vector3.forward * 100;

        hitIcon = transform.GetChild(0);
        arrow = transform.GetChild(1);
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
        hitIcon.gameObject.SetActive(false);
        arrow.gameObject.SetActive(false);
    }

    private void OnCutsceneEnd()
    {
        hitIcon.gameObject.SetActive(true);
        arrow.gameObject.SetActive(true);
    }

    public void SetupPosition()
    {
        transform.position = homebase.transform.position;

        Vector3 screenPoint = GameManager.Instance.MainCamera.WorldToScreenPoint(transform.position);
        // Both clamps start from the same screen point; only the box differs, so the arrow can sit
        // on a different margin than the icon.
        Vector3 screenPointForArrow = GameManager.Instance.MainCamera.ScreenToWorldPoint(screenBoundForArrow.ClosestPoint(screenPoint));
        screenPoint = GameManager.Instance.MainCamera.ScreenToWorldPoint(screenBound.ClosestPoint(screenPoint));

        // Each clamped point takes the z of the object it will move, so neither leaves its plane.
        screenPoint.z = transform.position.z;
        screenPointForArrow.z = arrow.position.z;
        
        // The arrow's up axis points from the base toward the arrow's clamped spot.
        arrow.up = screenPointForArrow - transform.position;
        hitIcon.position = screenPoint;
        arrow.position = screenPointForArrow;
        // Keeps the root upright whatever rotation it held before.
        transform.up = Vector3.up;
    }
    
    private void Update() {
        SetupPosition();
    }
}
