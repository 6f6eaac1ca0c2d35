/*
 * Flashes a full-screen overlay whenever the home base loses hearts. The instance property creates
 * a new GameObject with this component on first access and subscribes it to
 * HomeBaseController.OnHeartMod. A negative change calls TriggerHit, which builds the overlay
 * image on demand and fades its alpha up and then back down.
 */
using DG.Tweening;
using Framework.Resource;
using UnityEngine;
using UnityEngine.UI;

public class ScreenHit:MonoBehaviour
{
    private static ScreenHit _instance;
    [HideInInspector]
    public static ScreenHit instance
    {
        get
        {
            if (!_instance)
            {
                var obj = new GameObject("ScreenHit");
                _instance = obj.AddComponent<ScreenHit>();
                HomeBaseController.Instance.OnHeartMod+=_instance.OnHeartDecrease;
            }
            return _instance;
        }
        private set { _instance = value; }
    }
    public void OnDestroy()
    {
        HomeBaseController.Instance.OnHeartMod-=OnHeartDecrease;
    }
    
    private void OnHeartDecrease(int heartMod)
    {
        if (heartMod < 0)
        {
            TriggerHit();
        }
    }

    private static string _sceneHitPath = "Assets/Prefabs/Res/Lands/effects/SceneHit.prefab";  
    public Image screenHit;
    public float enterTime = 0.5f;
    public float exitTime = 0.5f;
    public void CreateScreenHitImage()
    {
        // An overlay that is still attached to a parent is reused; one whose parent is gone is
        // rebuilt.
        if (screenHit && screenHit.transform.parent)
        {
            return;
        }

        var obj = Instantiate(AssetsLoader.LoadAssetSync<GameObject>(_sceneHitPath, "DefaultPackage"));
        obj.transform.SetParent(DetailController.instance.uiCanvas.transform);
        // As the first sibling, it draws under every other child of the UI canvas.
        obj.transform.SetAsFirstSibling();
        screenHit = obj.GetComponent<Image>();
        screenHit.color = new Color(1, 1, 1, 0);
        var rectTransform = (RectTransform)obj.transform;
        rectTransform.localPosition = Vector3.zero;
        // Anchors from 0 to 1 with a zero sizeDelta stretch the image to fill the canvas exactly.
        rectTransform.sizeDelta = Vector2.zero;
        rectTransform.localScale = Vector3.one;
        rectTransform.anchorMin= Vector2.zero;
        rectTransform.anchorMax= Vector2.one;
    }

    public void TriggerHit()
    {
        if (!screenHit)
        {
            CreateScreenHitImage();
        }
        
        // Killing running tweens lets a new hit restart the fade-in from the current alpha: up
        // over enterTime, then down over exitTime.
        screenHit.DOKill();
        screenHit.DOColor(new Color(1, 1, 1, 1), enterTime).SetEase(Ease.OutCirc).OnComplete(() =>
        {
            screenHit.DOColor(new Color(1, 1, 1,0), exitTime).SetEase(Ease.InCirc);
        });
    }
}
