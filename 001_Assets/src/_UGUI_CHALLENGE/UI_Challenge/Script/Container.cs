/*
 * Holds a typed content component and three rects; SetActive toggles both this object and the
 * content's object.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Container<T> : BaseMonoBehaviour where T : Component
{
    public T actualContent;
    public RectTransform background;
    public RectTransform content;
    public RectTransform foreground;

    public void SetActive(bool value)
    {
        gameObject.SetActive(value);
        actualContent.gameObject.SetActive(value);
    }
}
