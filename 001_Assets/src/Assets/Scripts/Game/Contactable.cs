/*
 * Marks an object that AI agents interact with. Contact replaces the agent's current action with
 * either a looping animation or a hide-and-show action. The animation takes priority. The entrance
 * and exit points come from named children when the inspector has not set them.
 */
using UnityEngine;

public class Contactable : MonoBehaviour
{
    public Transform entrance;
    public Transform exit;
    public bool bHide, bHideShadow;

    public string aiAnimName = "";
    public string selfAnimName = "";
    public Vector2 intervalRange;

    void OnEnable()
    {
        // Falls back to child transforms named "entrance" and "exit".
        if (!entrance) entrance = transform.Find("entrance");
        if (!exit) exit = transform.Find("exit");
    }

    public virtual void Contact(AIController agent)
    {
        if (!string.IsNullOrEmpty(aiAnimName))
        {
            // The animation loops at the deep child "point" for a random interval within
            // intervalRange, then ends at the exit.
            agent.SetCurrentAction(
                new AiActionPlayAnimAtPos()
                {
                    AnimationName = aiAnimName,
                    Interval = Random.Range(intervalRange.x, intervalRange.y),
                    bLoop = true,
                    playPoint = transform.FindDeepChild("point"),
                    endPos = exit.position,
                    bHideShadow = bHideShadow,
                }
            );
            return;
        }
        // Used only when no animation name is set; if neither applies, the agent's action is left
        // unchanged.
        if (bHide)
        {
            agent.SetCurrentAction(
                new AIActionHideAndShow()
                {
                    interval = Random.Range(intervalRange.x, intervalRange.y),
                    showPos = exit.position
                }
            );
        }
    }
}
