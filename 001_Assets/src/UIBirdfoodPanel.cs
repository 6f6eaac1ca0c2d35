/*
 * Shows the bird-food count and hides itself after a delay measured in unscaled time, so pausing
 * the game doesn't stop the timer.
 */
using UnityEngine;
using UnityEngine.UI;
public class UIBirdfoodPanel : UIPanel
{
    private Text text;
    private float delay;
    private float beginTime;

    /// <summary>
    /// The first argument, as a float or an int, sets the delay in seconds. Without it, the
    /// previous delay is kept.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
        beginTime = Time.unscaledTime;
        if (objs.Length > 0 && objs[0] is float != false)
        {
            delay = (float) objs[0];
        }
        else if (objs.Length > 0 && objs[0] is int)
        {
            delay = (int) objs[0];
        }
        transform.SetAsLastSibling();
        base.OnActivate(objs);
        RefreshPanel();
    }

    private void Update()
    {
        if (Time.unscaledTime - beginTime > delay)
            SetActive(false);
    }

    public override void RefreshPanel(params object[] objs)
    {
        base.RefreshPanel(objs);
        
        if (!text)
        {
            text = GetComponentInChildren<Text>(true);
        }
        if(text)
            text.text = ItemManager.birdFood.Value.ToString();
        // A string argument replaces the count text. OnActivate calls RefreshPanel without
        // arguments, so the count shows there.
        if (objs.Length > 0 && objs[0] is string && text)
            text.text = objs[0] as string;
    }
}
