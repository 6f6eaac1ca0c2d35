/*
 * Drives a pooled slider. The fill Image, found as the first child's first child, is scaled on x
 * to val/maxVal, with an optional width read from widthCurve and a text readout. OnEnable caches
 * the original size and the bar, then tracks the player's detail layer while enabled to show or
 * hide the text. OnSpawn records the first scale, and OnDespawn restores it along with the text
 * scale, undoing SetScale.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class UISlider : MonoBehaviour,ISpawnable
{
    [Tooltip("use for control slider's width by maxVal")]
    public AnimationCurve widthCurve;
    public Text detailInfo;
    public int infoDetailLayer;
    private Vector2 orgSize;
    private Image bar;
    private Vector3 orgScale = default;
    private void OnEnable()
    {
        // A zero size means nothing has been recorded yet, so only the first enabled size is kept
        // for later restores.
        if (orgSize == Vector2.zero)
        {
            orgSize = (transform as RectTransform).sizeDelta;
        }
        if(!bar)
        {
            bar = transform.GetChild(0).GetChild(0).GetComponent<Image>();
        }
        PlayerController playerController = PlayerController.Instance;
        playerController.OnChangeDetailLayer += ChangeDetailLayer;
        ChangeDetailLayer(PlayerController.detailLayer);        
    }
    private void OnDisable()
    {
        PlayerController playerController = PlayerController.Instance;
        playerController.OnChangeDetailLayer -= ChangeDetailLayer;
    }
    private void ChangeDetailLayer(int detailLayer)
    {
        detailInfo.gameObject.SetActive(detailLayer <= infoDetailLayer);
    }

    public void SetBarColor(Color col)
    {
        bar.color = col;
        // Setting a colour also undoes any dynamic width.
        if (orgSize != Vector2.zero)
        {
            (transform as RectTransform).sizeDelta = orgSize;
        }
        detailInfo.color = col;
    }
    /// <summary>
    /// specific for boss slider
    /// </summary>
    public void SetScale(Vector3 scale)
    {
        var xChange = scale.x != transform.localScale.x;
        var yChange = scale.y != transform.localScale.y;
        var oldScale = transform.localScale;

        transform.localScale = scale;
        // For a width-only change, the text's x scale is divided by the new x and multiplied by y:
        // text x 1 with a new scale of (2,1,1) gives 0.5.
        if (!yChange && xChange)//width
        {
            
            var detailScale = detailInfo.transform.localScale;
            detailScale.x =  detailInfo.transform.localScale.x/scale.x * scale.y;
                detailInfo.transform.localScale= detailScale;
        }
        else if(yChange)
        {
            var detailScale = detailInfo.transform.localScale;
            // When the height changes, each text axis becomes old over new parent scale: going
            // from (1,1) to (2,2) gives (0.5,0.5).
            detailScale.x = oldScale.x/ transform.localScale.x;
            detailScale.y = oldScale.y/ transform.localScale.y;
            
            detailInfo.transform.localScale = detailScale;
        }
        
    }
    public Color GetBarColor()
    {
        return bar.color;
    }
    public void UpdateSliderPos(Vector3 pos = default)
    {
        if (pos != default)
        {
            transform.position = pos;
        }
    }
    public void UpdateSliderState(float val, float maxVal, bool dynamicWidth = false, float maxHpScale = 1f)
    {
        if (maxVal == 0) return;
        if (val > maxVal)
            val = maxVal;
        // Fill width is the ratio: 30 of 120 gives an x scale of 0.25.
        bar.rectTransform.localScale = new Vector3(val / maxVal, 1, 1);

        if (dynamicWidth)
        {
            var width = widthCurve.Evaluate(maxVal * maxHpScale);
            (transform as RectTransform).sizeDelta = new Vector2(width, orgSize.y);
        }

        // From 100000 up, thousands are shown to one decimal: 123456 rounds 1234.56 to 1235, and
        // times 0.1 that reads 123.5k.
        if (maxVal < 100000)
            detailInfo.text = $"{(int)val}";
        else
            detailInfo.text = $"{Mathf.Round(val * 0.01f) * 0.1f}k";
    }
    public void UpdateSlider(float val, float maxVal, Vector3 pos = default,bool dynamicWidth = false,float widthScale = 1f)
    {
        if (maxVal == 0 ) return;
        if (val > maxVal)
            val = maxVal;
        (bar.rectTransform).localScale =new Vector3(val/(maxVal == 0?val:maxVal),1,1);
        if (pos != default)
        {
            transform.position = pos;
        }

        if (dynamicWidth)
        {
            var width = widthCurve.Evaluate(maxVal * widthScale);
            (transform as RectTransform).sizeDelta = new Vector2(width,orgSize.y);
        }

        // only update textInfo when it's active
        if (detailInfo.gameObject.activeSelf)
            detailInfo.text = $"{(int)val}";
    }

    public void OnSpawn()
    {
        // Only the first spawn records the scale, so a scale left by SetScale is not taken as the
        // original.
        if (orgScale == default)
        {
            orgScale = transform.localScale;
        }
    }

    public void OnDespawn()
    {
        // Restores the pooled scale and resets the text scale to one, undoing any SetScale
        // adjustment.
        transform.localScale = orgScale;
        detailInfo.transform.localScale = Vector3.one;
    }
}
