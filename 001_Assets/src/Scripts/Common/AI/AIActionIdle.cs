/*
 * Puts the owner into the idle body state on begin, then marks itself ready.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class AIActionIdle : AIAction
{
    public override void BeginAction() {
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "", false);
        isReady = true;
    }
}
