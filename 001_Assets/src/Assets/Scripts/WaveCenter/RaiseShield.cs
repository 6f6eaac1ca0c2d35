/*
 * Switches an AI back and forth between its normal state and a shield state using two alternating
 * timers. After raiseCd seconds it clears the AI's action and target, then swaps in the shield hit
 * layers and run animation. After raiseInterval seconds it restores the originals saved in Start.
 * With the defaults the AI spends 4 seconds normal, then 6 seconds shielded.
 */
using UnityEngine;

public class RaiseShield : MonoBehaviour
{
    public LayerMask HitLayers;

    public string runAnim;

    public float raiseInterval = 6;

    public float raiseCd = 4;

    float intervalTimer;

    float cdTimer;

    FAIInfo aiInfo;

    LayerMask orgHitLayers;

    string orgRunAnim;


    private void Start()
    {
        // A timer only advances while it is above zero, so setting it to 0.01 starts it and
        // setting it to 0 stops it.
        cdTimer = 0.01f;
        aiInfo = new FAIInfo() { owner = GetComponent<AIController>() };
        orgHitLayers = aiInfo.owner.HitLayers;
        orgRunAnim = aiInfo.owner.RunAnimName;
    }

    private void Update()
    {
        if (intervalTimer >= raiseInterval)
        {
            aiInfo.owner.HitLayers = orgHitLayers;
            cdTimer = 0.01f;
            intervalTimer = 0;
            aiInfo.owner.RunAnimName = orgRunAnim;
        }
        if (cdTimer >= raiseCd)
        {
            aiInfo.owner.SetCurrentAction(null);
            aiInfo.owner.SetTarget(null);
            aiInfo.owner.HitLayers = HitLayers;
            cdTimer = 0;
            intervalTimer = 0.01f;
            aiInfo.owner.RunAnimName = runAnim;
        }
        if (intervalTimer > 0)
            intervalTimer += Time.deltaTime;
        if (cdTimer > 0)
            cdTimer += Time.deltaTime;
    }
}
