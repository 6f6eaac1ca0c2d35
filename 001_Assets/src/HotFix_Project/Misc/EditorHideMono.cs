/*
 * Shows or hides the object each frame by comparing its own mode with the shared static curMode.
 */
using Extensions;
using Framework;
using Sirenix.OdinInspector;
using UnityEngine;
using XftWeather;

[RequireComponent(typeof(Camera))]
public class EditorHideMono : BaseMonoBehaviour
{
    public enum HideUIMode
    {
        Feedback = default,
        LeftRight,
        Around,
        None,
    }

    public HideUIMode mode;
    public static HideUIMode curMode;

    public new void Update()
    {
        // Example: with curMode LeftRight, Feedback objects hide while the other modes stay
        // visible.
        base.transform.SetVisible(mode >= curMode);
    }
}
