/*
 * While its Building is established, plays the "produce" animation once and spawns a coin at its
 * centre every interval seconds. The Building and SkeletonAnimation are fetched in OnEnable and
 * used unchecked in Update.
 */
using UnityEngine;

public class RichBox:MonoBehaviour
{
    private Building building;
    private float lastTime;

    public float interval = 1;
    private Spine.Unity.SkeletonAnimation skeleAnim;
    void OnEnable()
    {
        if (!building)
        {
            building = GetComponent<Building>();
        }
        if (!skeleAnim)
        {
            skeleAnim = GetComponent<Spine.Unity.SkeletonAnimation>();
        }
    }

    void Update()
    {
        // The coin count and spread passed to SpawnItem are fixed.
        if (building.bEstablished)
        {
            if (Time.time - lastTime > interval)
            {
                skeleAnim.AnimationState.SetAnimation(0, "produce", false);
                ItemManager.Instance.SpawnItem(EPropId.misc_coin,transform.GetCenter(), default, 1, 30f);
                lastTime = Time.time;
            }
        }
        else
        {
            // Tracking the current time while not established makes the first coin appear one full
            // interval after establishment.
            lastTime = Time.time;
        }
    }

}
