using UnityEngine;

/// <summary>
/// Gives a reward per interaction up to an adjustable limit, raising a static event each time. Once
/// the count reaches MaxInteractNum plus its offset, the interaction is closed.
/// </summary>
public class RewardShop : InteractiveMachine
{
    public int maxRefreshCount = 999;
    public int choiceNum = 2;
    [HideInInspector] public int waveIndex;
    public bool canGiveUp;
    [HideInInspector] public int MaxInteractNumOffset;
    public int choiceNumOffset;
    
    protected int ModedMaxInteractNum => MaxInteractNum + MaxInteractNumOffset;
    public virtual int ModedChoiceNum => choiceNum + choiceNumOffset;

    public static UnityEngine.Events.UnityAction OnGetClearEnemyReward;

    /// <summary>
    /// Each enable makes the shop interactable again.
    /// </summary>
    public override void OnEnable()
    {
        canInteract = true;
        base.OnEnable();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Offsets are cleared so a later enable starts without them.
        choiceNumOffset = 0;
        MaxInteractNumOffset = 0;
    }

    public override void OnInteract(Transform btn = null)
    {
        // The count is raised before the check. With a limit of 2, the second use brings the count
        // to 2, fails the check and ends the interaction, but still fires the event.
        interactCount++;
        if (!CheckInteractable())
        {
            EndInteract();
        }
        OnGetClearEnemyReward?.Invoke();
    }

    public override bool CheckInteractable()
    {
        Debug.Log($"RewardShop CheckInteractable {canInteract} {interactCount} {this.ModedMaxInteractNum}");
        return canInteract && interactCount < ModedMaxInteractNum;
    }
}
