/*
 * NPC name label. Awake finds the red-dot image as the first child of the title text, takes the
 * Spine root as the second child, and hides the dot at start. The sprite and showRedDot properties
 * forward to that image and do nothing when it is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class NpcTitle : MonoBehaviour
{
    public Text title = null;
    public Image redDot = null;
    public Transform spineRoot;

    void Awake()
    {
        if (!title)
        {
            title = transform.GetComponentInChildren<Text>(true);
        }

        if (!spineRoot)
        {
            spineRoot = transform.GetChild(1);
        }

        if (title)
        {
            if (!redDot)
            {
                var redDotObj = title.transform.GetChild(0);
                redDot = redDotObj.GetComponent<Image>();
            }

            redDot.gameObject.SetActive(false);
        }
    }

    public Sprite sprite
    {
        get
        {
            if (redDot != null)
            {
                return redDot.sprite;
            }

            return null;
        }

        set
        {
            if (redDot != null)
            {
                redDot.sprite = value;
            }
        }
    }

    public bool showRedDot
    {
        // Reports the dot as hidden whenever it or any parent is inactive, even after it was set
        // to true.
        get { return redDot != null && redDot.gameObject.activeInHierarchy; }
        set
        {
            if (redDot)
            {
                redDot.gameObject.SetActive(value);
            }
        }
    }
}
