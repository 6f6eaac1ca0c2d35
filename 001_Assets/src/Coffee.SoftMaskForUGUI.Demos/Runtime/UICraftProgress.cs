/*
 * Shows a progress bar that follows an owner transform in world space, with the fill shrinking as
 * a value grows toward its maximum. Awake subscribes to the player controller's detail-layer event
 * and OnDestroy unsubscribes. On each layer change and each enable, the text or the bar fill is
 * shown or hidden by comparing the layer with two thresholds. Start deactivates the object, so it
 * stays hidden until UpdateBar turns it back on, and Update hides it again once the owner is
 * missing or inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UICraftProgress : MonoBehaviour
{
    [HideInInspector]
    public Transform owner;
    [HideInInspector]
    public Vector3 offset;
    public int detailInfoLayer;
    public int barDetailLayer = 4;
    /// <summary>
    /// Child lookups are cached lazily, and Unity's null check reruns the search if the cached
    /// component has been destroyed.
    /// </summary>
    private Text _DetailText;
    private Text DetailText
    {
        get
        {
            if (!_DetailText)
            {
                _DetailText = UnityExtension.FindDeepChild(transform, "DetailText").GetComponent<Text>();
            }
            return _DetailText;
        }
    }
    private Image _Bar;
    private Image Bar
    {
        get
        {
            if (!_Bar)
            {
                _Bar = UnityExtension.FindDeepChild(transform, "Bar").GetComponent<Image>();
            }
            return _Bar;
        }
    }
    private Image _Image;
    private Image Image
    {
        get
        {
            if (!_Image)
            {
                _Image = UnityExtension.FindDeepChild(transform, "Image").GetComponent<Image>();
            }
            return _Image;
        }
    }
    private void Awake()
    {
        PlayerController playerController = PlayerController.Instance;
        playerController.OnChangeDetailLayer += ChangeDetailLayer;
    }
    private void OnDestroy()
    {
        PlayerController playerController = PlayerController.Instance;
        if (playerController != null)
            playerController.OnChangeDetailLayer -= ChangeDetailLayer;
    }
    private void OnEnable()
    {
        ChangeDetailLayer(PlayerController.detailLayer);
    }
    void Start()
    {
        gameObject.SetActive(false);
    }

    private void ChangeDetailLayer(int detailLayer)
    {
        // Lower layer values show more: the text shows while the layer is at or below
        // detailInfoLayer, and the fill while it is at or below barDetailLayer.
        DetailText.gameObject.SetActive(detailLayer <= detailInfoLayer);
        Bar.enabled = detailLayer <= barDetailLayer;
    }

    // Update is called once per frame
    void Update()
    {
        if (owner && owner.gameObject.activeSelf)
        {
            transform.position = owner.position + offset;
        }
        else
            gameObject.SetActive(false);

    }

    public void SetImgSprite(Sprite sprt)
    {
        Image.sprite = sprt;
        if (sprt)
            Image.enabled = true;
        else
            Image.enabled = false;
    }

    public void UpdateBar(float val, float maxVal)
    {
        // Fill is the remaining fraction: val 3 of maxVal 12 gives 1 - 0.25 = 0.75. A zero maxVal
        // counts as full.
        Bar.fillAmount = (maxVal == 0) ? 1 : 1 - val / maxVal;
        // A full bar comes from val at or below zero with a positive maxVal, or from a zero
        // maxVal, and it hides the whole indicator.
        if (Bar.fillAmount >= 1)
        {
            gameObject.SetActive(false);
        }
        else
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }


        if (gameObject.activeSelf && DetailText.isActiveAndEnabled)
        {
            // The text rounds up, so 2.1 shows as 3.
            DetailText.text = Mathf.Ceil(val).ToString();
        }
    }
}
