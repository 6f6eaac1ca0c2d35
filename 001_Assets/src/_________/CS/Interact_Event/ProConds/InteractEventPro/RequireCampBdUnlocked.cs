/// <summary>
/// Satisfied when the camp's building list already contains buildingID.
/// </summary>
public class RequireCampBdUnlocked : InteractEventRequirement
{
    public EPropId buildingID;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return SceneManagerCamp.CampBuildingList.Contains(buildingID);
    }
}
