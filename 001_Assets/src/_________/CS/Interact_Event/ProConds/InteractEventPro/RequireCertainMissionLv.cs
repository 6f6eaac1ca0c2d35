/// <summary>
/// Satisfied when the running TD mission's Lv equals targetLv exactly.
/// </summary>
public class RequireCertainMissionLv : InteractEventRequirement
{
    public int targetLv;

    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
       return targetLv == GameManager.Instance.SceneManager_TD.currentMission.Lv;
    }
}
